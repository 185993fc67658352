/*
 * Builds a complete multipart/form-data request body in memory so its byte length is known before
 * sending. The constructor writes every part at once through WriteAll. GetLength then reports the
 * finished size, and CopyTo replays the buffered bytes into a request stream. String values become
 * form fields, FileContent values become file parts carrying their raw bytes, and null values are
 * left out.
 */
using System;
using System.Collections.Generic;
using System.IO;

public sealed class MultipartBody
{
    private string boundary;
    private int length;
    private MemoryStream postData = new MemoryStream();

    public MultipartBody(object requestParamsWithMedia, string boundaryStart)
    {
        boundary = boundaryStart;
        WriteAll(requestParamsWithMedia);
    }

    private void AddPostPart(StreamWriter writer, string key, object value)
    {
        // A null value writes nothing, not even a boundary line.
        if (value != null)
        {
            writer.Write("--");
            writer.WriteLine(boundary);
            if (value is FileContent)
            {
                string filename = ((FileContent)value).FileName;
                byte[] contents = ((FileContent)value).Data;
                writer.WriteLine("Content-Disposition: file; name=\"{0}\"; filename=\"{1}\"",
                                    key, filename);
                writer.WriteLine("Content-Type: content/unknown");
                writer.WriteLine("Content-Length: " + contents.Length);
                writer.WriteLine();
                // Flushing the writer first puts the buffered header text into the stream ahead of
                // the raw file bytes, which are written straight to the base stream below.
                writer.Flush();
                Stream binaryStream = writer.BaseStream;
                binaryStream.Write(contents, 0, contents.Length);
                binaryStream.Flush();
                writer.WriteLine();
            }
            else if (value is string)
            {
                writer.WriteLine("Content-Disposition: form-data; name=\"{0}\"", key);
                writer.WriteLine();
                writer.WriteLine(value.ToString());
            }
            else
            {
                // Any value that is neither FileContent nor string stops the build with an
                // exception.
                throw new Exception();
            }
        }
    }

    public void WriteAll(object postParams)
    {
        StreamWriter writer = new StreamWriter(postData);
        writer.NewLine = "\r\n";

        // Only a Dictionary<string, object> supplies parts; any other object yields a body holding
        // just the closing boundary line.
        if (postParams != null && postParams is Dictionary<string, object>)
            foreach (KeyValuePair<string, object> kvp in (postParams as Dictionary<string, object>))
                AddPostPart(writer, kvp.Key, kvp.Value);

        writer.Write("--");
        writer.Write(boundary);
        writer.WriteLine("--");
        writer.Flush();
        // The length is taken after the final flush, so it counts every byte including the closing
        // boundary.
        length = (int)postData.Length;
    }


    public int GetLength() { return length; }

    public void CopyTo(Stream contentStream)
    {
        // Rewinds to the start, since writing left the position at the end.
        postData.Seek(0, SeekOrigin.Begin);

        int bytesWritten = 0;
        byte[] buffer = new byte[1024];
        while (true)
        {
            int readBytes = postData.Read(buffer, 0, 1024);
            if (readBytes <= 0)
                break;

            contentStream.Write(buffer, 0, readBytes);
            bytesWritten += readBytes;
        }
        // Throws if the copied byte count differs from the length reported earlier, which
        // PostMultipart sets as the request's ContentLength.
        if (bytesWritten != GetLength())
            throw new Exception();
    }
}
