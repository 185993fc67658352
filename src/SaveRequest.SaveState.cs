public sealed partial class SaveRequest
{
    /// <summary>
    /// Prepared (0) when the request is made, Uploading while it is sent, Neon (2) when the server
    /// accepted it, Failed (3) when it did not.
    /// </summary>
    public enum SaveState
    {
        Prepared,
        Uploading,
        Neon,
        Failed
    }
}
