using System.Collections.Generic;

/// <summary>
/// One word of the skip-words menu: each selector made is listed in SkipWordSelectors, and a
/// click toggles whether the word is skipped.
/// </summary>
public sealed class SkipWordSelector {
    public enum EnumSkipStatus {
        Kept,
        Skipped
    }

    /// <summary>
    /// The selectors made so far; null until the first.
    /// </summary>
    public static List<SkipWordSelector> SkipWordSelectors;

    public string Key;
    public EnumSkipStatus Status;

    public SkipWordSelector(string key) {
        Key = key;
        if (SkipWordSelectors == null) SkipWordSelectors = new List<SkipWordSelector>();
        SkipWordSelectors.Add(this);
    }

    public void ToggleStatus() {
        Status = Status == EnumSkipStatus.Skipped ? EnumSkipStatus.Kept : EnumSkipStatus.Skipped;
    }

    public override string ToString() {
        return Key;
    }
}
