/// <summary>
/// Holds a named byte payload that MultipartBody writes as a file part.
/// </summary>
public sealed class FileContent
{
    public string FileName;
    public byte[] Data;

    public FileContent()
    {
    }
}
