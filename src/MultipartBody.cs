using System;
using System.Collections.Generic;
using System.IO;

public sealed class MultipartBody
{
    private string boundary;
    private int bytesLeft;
    private MemoryStream postData = new MemoryStream();

    public MultipartBody(object requestParamsWithMedia, string boundaryStart)
    {
        boundary = boundaryStart;
        WriteAll(requestParamsWithMedia);
    }

    private void AddPostPart(StreamWriter stream, string key, object value)
    {
        if (value != null)
        {
            ((TextWriter)stream).Write("--");
            ((TextWriter)stream).WriteLine(boundary);
            if (value is FileContent)
            {
                string filename = ((FileContent)value).FileName;
                byte[] contents = ((FileContent)value).Data;
                ((TextWriter)stream).WriteLine("Content-Disposition: file; name=\"{0}\"; filename=\"{1}\"",
                                    (object)key, (object)filename);
                ((TextWriter)stream).WriteLine("Content-Type: content/unknown");
                ((TextWriter)stream).WriteLine("Content-Length: " + contents.Length);
                ((TextWriter)stream).WriteLine();
                ((TextWriter)stream).Flush();
                Stream binaryStream = stream.BaseStream;
                binaryStream.Write(contents, 0, contents.Length);
                binaryStream.Flush();
                ((TextWriter)stream).WriteLine();
            }
            else if (value is string)
            {
                ((TextWriter)stream).WriteLine("Content-Disposition: form-data; name=\"{0}\"", (object)key);
                ((TextWriter)stream).WriteLine();
                ((TextWriter)stream).WriteLine((value.ToString()));
            }
            else
            {
                throw new Exception();
            }
        }
    }

    public void WriteAll(object PostParams)
    {
        StreamWriter stream = new StreamWriter(postData);
        ((TextWriter)stream).NewLine = "\r\n";

        if (PostParams != null && PostParams is Dictionary<string, object>)
            foreach (KeyValuePair<string, object> kvp in (PostParams as Dictionary<string, object>))
                AddPostPart(stream, kvp.Key, kvp.Value);

        ((TextWriter)stream).Write("--");
        ((TextWriter)stream).Write(boundary);
        ((TextWriter)stream).WriteLine("--");
        ((TextWriter)stream).Flush();
        bytesLeft = (int)postData.Length;
    }


    public int GetLength() { return bytesLeft; }

    public void CopyTo(Stream contentStream)
    {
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
        if (bytesWritten != GetLength())
            throw new Exception();
    }
}
