/// <summary>
/// The kind of a text, as KindConverter (WebParams.cs) reads and writes it.
/// </summary>
public enum TextKind
{
    LIST,
    SERIES,
    QUOTE,
    WORDS
}
