using System;
using System.Collections.Generic;
using System.Linq;

public sealed partial class CloudEditorPage {
    /// <summary>
    /// How the zoom overlay is switched: ToggleOverlay acts on Toggle, Show and Hide; Auto, the
    /// zoom button's request, is Toggle; Restore is the request of the page's panels.
    /// </summary>
    public enum OverlayMode {
        Toggle,
        Show,
        Hide,
        Restore,
        Auto = Toggle
    }

    public sealed partial class ColorScheme {
        /// <summary>
        /// How ToPalette picks the background. The ColourLovers background buttons set the k-named
        /// modes (CloudEditorPage.Constructor.cs:176-182 with Galtevik.xaml): kWebsafe is the Auto button,
        /// kColourLovers Black, kCoffeeLark White, k30 Darkest, k3dPastels Brightest, kGrandeur
        /// Farthest and kTrends First. Full takes the scheme as listed, background first.
        /// </summary>
        public enum LayoutMode {
            Auto,
            Full,
            kColourLovers,
            kCoffeeLark,
            k30,
            k3dPastels,
            kGrandeur,
            kTrends = Full,
            kWebsafe = Auto
        }

        /// <summary>
        /// Reads a scheme back from the text that ColourLoversRespinButton_Click writes for one
        /// (CloudEditorPage.ImageShape.cs): name, colours in hex with the background first, then title, note
        /// and source. Null when the text has no colour list or a colour that is not hex.
        /// </summary>
        public static ColorScheme Parse(string text) {
            string colors = Between(text, StringTable.Get(-1126979628), StringTable.Get(-1126979599));
            if (colors == null) return null;
            ColorScheme scheme = new ColorScheme();
            scheme.SourceKey = Between(text, StringTable.Get(-1126979648), StringTable.Get(-1126998009));
            scheme.SourceTitle = Between(text, StringTable.Get(-1126979833), StringTable.Get(-1126995838));
            scheme.SourceNote = Between(text, StringTable.Get(-1126995838), StringTable.Get(-1126979794));
            scheme.SourceName = Between(text, StringTable.Get(-1126979794), StringTable.Get(-1126979807));
            foreach (string hex in colors.Split(new string[] { StringTable.Get(-1126979590) }, StringSplitOptions.RemoveEmptyEntries)) {
                uint color;
                if (!TryParseHex(hex.Trim(), out color)) return null;
                scheme.Samples.Add(color);
            }
            return scheme.Samples.Count > 0 ? scheme : null;
        }

        /// <summary>
        /// The scheme as a Mixed palette named by its key, else its title, with the background the
        /// mode picks: black, white, black or white against the colours' mean grey (Auto), or one of
        /// the colours, which then leaves the word colours. Null when no word colour is left.
        /// </summary>
        public ColorPalette ToPalette(LayoutMode mode) {
            List<uint> words = new List<uint>(Samples);
            uint background = 0u;
            if (mode == LayoutMode.Auto) {
                if (words.Count > 0 && words.Average(c => ClientHelpers.ToGrayscale((int)c)) < 128) background = 0xFFFFFFu;
            } else if (mode == LayoutMode.kCoffeeLark) {
                background = 0xFFFFFFu;
            } else if (mode != LayoutMode.kColourLovers) {
                int pick = PickBackground(mode);
                if (pick < 0) return null;
                background = words[pick];
                words.RemoveAt(pick);
            }
            if (words.Count == 0) return null;
            words.Insert(0, background);
            return new ColorPalette(SourceKey ?? SourceTitle, PaletteStore.PaletteKind.Mixed, words.ToArray());
        }

        /// <summary>
        /// The index of the colour that becomes the background: the darkest (k30), the brightest
        /// (k3dPastels), the one with the largest RGB distance to the others (kGrandeur), else the
        /// first; -1 without colours.
        /// </summary>
        private int PickBackground(LayoutMode mode) {
            int best = -1;
            double bestScore = 0;
            for (int i = 0; i < Samples.Count; i++) {
                int gray = ClientHelpers.ToGrayscale((int)Samples[i]);
                double score = mode == LayoutMode.k30 ? -gray : mode == LayoutMode.k3dPastels ? gray
                    : mode == LayoutMode.kGrandeur ? Samples.Sum(c => Distance(c, Samples[i])) : -i;
                if (best < 0 || score > bestScore) {
                    best = i;
                    bestScore = score;
                }
            }
            return best;
        }

        private static double Distance(uint a, uint b) {
            double sum = 0;
            for (int shift = 0; shift < 24; shift += 8) {
                int d = (int)(a >> shift & 255) - (int)(b >> shift & 255);
                sum += d * d;
            }
            return Math.Sqrt(sum);
        }

        /// <summary>
        /// The text between the first <paramref name="start"/> and the next <paramref name="end"/>,
        /// or null.
        /// </summary>
        private static string Between(string text, string start, string end) {
            int from = text.IndexOf(start, StringComparison.Ordinal);
            if (from < 0) return null;
            from += start.Length;
            int to = text.IndexOf(end, from, StringComparison.Ordinal);
            return to < 0 ? null : text.Substring(from, to - from);
        }
    }
}
