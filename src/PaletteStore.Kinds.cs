public sealed partial class PaletteStore {
    /// <summary>
    /// The kind of colours a palette holds; PickRandom's Primaries and Secondaries filters also
    /// take Mixed palettes.
    /// </summary>
    public enum PaletteKind {
        Mixed,
        Primaries,
        Secondaries
    }

    /// <summary>
    /// Which palettes PickRandom may choose: any, those on a light or a dark background, or those
    /// of a kind.
    /// </summary>
    public enum ColorFilter {
        Any,
        Light,
        Dark,
        Primaries,
        Secondaries
    }
}
