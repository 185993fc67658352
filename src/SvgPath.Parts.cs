using System;
using System.Globalization;
using System.Text;

public sealed partial class SvgPath {
    /// <summary>
    /// Where a shape comes from. The shape menu lists higher kinds first.
    /// </summary>
    public enum ShapeKind {
        Builtin,
        Custom,
        Path = Custom,
        Text = Custom,
        Image,
        kMask = Image
    }

    /// <summary>
    /// The label shown after the shape's title: its reduced aspect ratio, as GetAspectRatio names
    /// it (200 x 100 bounds give 2 and 1).
    /// </summary>
    public string GetSourceLabel() {
        return GetAspectRatio().GetUnit();
    }

    /// <summary>
    /// Splits path data into tokens: a command letter, or a number such as "-1.5e3". Spaces and
    /// commas separate tokens; a sign or a second decimal point starts a new number, so "10-5.5.5"
    /// gives "10", "-5.5" and ".5".
    /// </summary>
    public sealed partial class PathTokenizer {
        /// <summary>
        /// The next token, or null at the end.
        /// </summary>
        public string ReadTokenString() {
            return rgPushed.Count > 0 ? rgPushed.Pop() : ReadChunk();
        }

        /// <summary>
        /// The next token without taking it, or null at the end.
        /// </summary>
        public string PeekTokenChunk() {
            if (rgPushed.Count == 0) {
                string szChunk = ReadChunk();
                if (szChunk == null) return null;
                rgPushed.Push(szChunk);
            }
            return rgPushed.Peek();
        }

        /// <summary>
        /// Reads count numbers into rgf; false when the data ends or a token is not a number.
        /// </summary>
        public bool ReadFloats(float[] rgf, int count) {
            for (int i = 0; i < count; i++) {
                string szChunk = ReadTokenString();
                if (szChunk == null || !float.TryParse(szChunk, NumberStyles.Float, CultureInfo.InvariantCulture, out rgf[i])) return false;
            }
            return true;
        }

        private string ReadChunk() {
            while (ich < cch && (char.IsWhiteSpace(rgChars[ich]) || rgChars[ich] == ',')) ich++;
            if (ich >= cch) return null;
            int start = ich;
            if (char.IsLetter(rgChars[ich])) return rgChars[ich++].ToString();
            if (rgChars[ich] == '+' || rgChars[ich] == '-') ich++;
            bool bDot = false, bExp = false;
            while (ich < cch) {
                char c = rgChars[ich];
                if (char.IsDigit(c)) {
                    ich++;
                } else if (c == '.' && !bDot && !bExp) {
                    bDot = true;
                    ich++;
                } else if ((c == 'e' || c == 'E') && !bExp && ich + 1 < cch && (char.IsDigit(rgChars[ich + 1]) || rgChars[ich + 1] == '+' || rgChars[ich + 1] == '-')) {
                    bExp = true;
                    ich += 2;
                } else {
                    break;
                }
            }
            // Any other character is a token of its own.
            if (ich == start) ich++;
            return new string(rgChars, start, ich - start);
        }
    }

    /// <summary>
    /// Collects the pieces of a path string in order.
    /// </summary>
    public sealed partial class PathWriter {
        public void Append(string sz) {
            if (sb == null) sb = new StringBuilder();
            sb.Append(sz);
            count++;
        }

        public string GetText() {
            return count == 0 ? string.Empty : sb.ToString();
        }
    }
}
