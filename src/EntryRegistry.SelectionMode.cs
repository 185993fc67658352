public sealed partial class EntryRegistry {
    /// <summary>
    /// Which fonts ChooseGroup makes active: all of them, or a random sample of one, two or three.
    /// </summary>
    public enum SelectionMode {
        All,
        One,
        Two,
        Three
    }
}
