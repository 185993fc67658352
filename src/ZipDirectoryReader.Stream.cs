/*
 * Reads the entry list through Archive.Open from the held stream, and disposing the reader
 * disposes that stream.
 */
using System.Collections.Generic;
using System.IO;

public sealed partial class ZipDirectoryReader {
    private Stream stream;
    private List<Archive.ZipEntry> entries;

    private List<Archive.ZipEntry> ReadCentralDirectory() {
        return Archive.Open(stream, FileAccess.Read).ReadEntries();
    }

    public void Dispose() {
        stream.Dispose();
    }
}
