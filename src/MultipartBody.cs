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
        if (value != null)
        {
            ((TextWriter)writer).Write("--");
            ((TextWriter)writer).WriteLine(boundary);
            if (value is FileContent)
            {
                string filename = ((FileContent)value).FileName;
                byte[] contents = ((FileContent)value).Data;
                ((TextWriter)writer).WriteLine("Content-Disposition: file; name=\"{0}\"; filename=\"{1}\"",
                                    (object)key, (object)filename);
                ((TextWriter)writer).WriteLine("Content-Type: content/unknown");
                ((TextWriter)writer).WriteLine("Content-Length: " + contents.Length);
                ((TextWriter)writer).WriteLine();
                ((TextWriter)writer).Flush();
                Stream binaryStream = writer.BaseStream;
                binaryStream.Write(contents, 0, contents.Length);
                binaryStream.Flush();
                ((TextWriter)writer).WriteLine();
            }
            else if (value is string)
            {
                ((TextWriter)writer).WriteLine("Content-Disposition: form-data; name=\"{0}\"", (object)key);
                ((TextWriter)writer).WriteLine();
                ((TextWriter)writer).WriteLine((value.ToString()));
            }
            else
            {
                throw new Exception();
            }
        }
    }

    public void WriteAll(object postParams)
    {
        StreamWriter writer = new StreamWriter(postData);
        ((TextWriter)writer).NewLine = "\r\n";

        if (postParams != null && postParams is Dictionary<string, object>)
            foreach (KeyValuePair<string, object> kvp in (postParams as Dictionary<string, object>))
                AddPostPart(writer, kvp.Key, kvp.Value);

        ((TextWriter)writer).Write("--");
        ((TextWriter)writer).Write(boundary);
        ((TextWriter)writer).WriteLine("--");
        ((TextWriter)writer).Flush();
        length = (int)postData.Length;
    }


    public int GetLength() { return length; }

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
