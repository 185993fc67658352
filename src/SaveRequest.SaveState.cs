public sealed partial class SaveRequest
{
    /// <summary>
    /// Upload state of a save request: NOT_ATTEMPTED when it is registered, Uploading while it is
    /// sent, then SUCCESS or one of the errors. SaveStateConverter (WebParams.cs) reads and writes it.
    /// </summary>
    public enum SaveState
    {
        NOT_ATTEMPTED,
        Uploading,
        SUCCESS,
        ERROR,
        ERROR_MAX_SIZE_LIMIT,
        ERROR_NO_PARSE
    }
}
