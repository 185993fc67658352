/*
 * Holds one save's data and its progress: image and thumbnail bytes, colour, page view, id and
 * title, and the key and state set when the upload finishes. It can turn either byte array into a
 * data-URI string.
 */
using System;

public sealed partial class SaveRequest
{
    public SaveState State;
    public string ResultKey;
    public VisualKit.ArgbColor Options;
    public byte[] ImageBytes;
    public byte[] ThumbnailBytes;
    public string FileName;
    public bool IsPublic;
    public PageView PageView;
    public string requestId = string.Empty;
    public string title = string.Empty;

    public static string DataUriPrefix = StringTable.Get(-1126972629);

    /// <summary>
    /// The prefix is followed by the Base64 of ImageBytes; Convert.ToBase64String throws
    /// ArgumentNullException if the bytes are null.
    /// </summary>
    public string GetImageDataUri()
    {
        return StringTable.Get(-1126972663) + Convert.ToBase64String(ImageBytes);
    }

    public string GetThumbnailDataUri()
    {
        // Same as GetImageDataUri, but uses ThumbnailBytes, the preview captured before the JPEG
        // was written.
        return StringTable.Get(-1126972663) + Convert.ToBase64String(ThumbnailBytes);
    }
}
