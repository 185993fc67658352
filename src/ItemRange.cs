/// <summary>
/// The items (words) that an upload hands to a generation request
/// (<c>CloudWorkspace.GenerationRequest.Items</c>), and the character-range test used on text.
/// </summary>
public class ItemRange
{
    /// <summary>
    /// True when every character of <paramref name="text"/> is a Latin one: Basic Latin
    /// (U+0000-U+007F) when <paramref name="basicOnly"/> is set, Latin up to Latin Extended-B
    /// (U+0000-U+024F) otherwise. Null and empty text hold no character outside, so they are in
    /// range. FontFileParser uses it to prefer a family name written in another script (a
    /// localized name) over a plain ASCII one of the same platform and encoding.
    /// </summary>
    public static bool IsInRange(bool basicOnly, string text)
    {
        if (text == null)
            return true;

        char last = basicOnly ? '\u007F' : '\u024F';
        foreach (char c in text)
        {
            if (c > last)
                return false;
        }
        return true;
    }
}
