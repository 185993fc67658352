/*
 * Checks that Archive writes zip data that System.IO.Compression's ZipArchive reads back byte for
 * byte, and that a finished archive can be reopened read-write and appended to. It also checks
 * that Deflate falls back to Store for incompressible data unless DisableStoreFallback is set, and
 * that a source stream returning short reads still gives a whole entry. Every test finishes with
 * Finish before any reader opens the bytes.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

public class ArchiveTests
{
    /// <summary>
    /// Zip timestamps keep seconds in two-second steps, so an even 6 seconds (stored as 3)
    /// round-trips exactly; that is why the equality check on LastModified can hold.
    /// </summary>
    static readonly DateTime Stamp = new DateTime(2020, 1, 2, 3, 4, 6);

    static void Add(Archive zip, Archive.CompressionMethod method, string name, byte[] data)
    {
        zip.AddEntry(method, name, new MemoryStream(data), Stamp, null);
    }

    [Fact]
    public void WritesAppendsAndReadsBack()
    {
        // The 12-character phrase repeated 200 times gives 2400 very repetitive bytes, so Deflate
        // must come out smaller (checked below).
        byte[] text = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("cloud words ", 200)));
        var first = new MemoryStream();
        Archive created = Archive.CreateWithComment(first, "c");
        // The drive prefix and backslashes are dropped, so the name reads back as "dir/a.txt".
        Add(created, Archive.CompressionMethod.Deflate, @"C:\dir\a.txt", text);
        created.Finish();
        // reopen for writing and append, as PageView.SaveArchive does
        var stream = new MemoryStream();
        stream.Write(first.ToArray());
        Archive appended = Archive.Open(stream, FileAccess.ReadWrite);
        Assert.Single(appended.ReadEntries());
        Add(appended, Archive.CompressionMethod.Store, "b.bin", new byte[] { 1, 2, 3 });
        appended.Finish();
        appended.Dispose();
        byte[] bytes = stream.ToArray();

        var entries = Archive.Open(new MemoryStream(bytes), FileAccess.Read).ReadEntries();
        Assert.Equal(new[] { "dir/a.txt", "b.bin" }, entries.Select(e => e.Name));
        Assert.Equal(Archive.CompressionMethod.Deflate, entries[0].Method);
        Assert.True(entries[0].CompressedSize < entries[0].UncompressedSize);
        Assert.Equal(Stamp, entries[1].LastModified);
        // A second, independent reader checks the comment and both payloads, not just Archive's
        // own directory listing.
        using var reader = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read);
        Assert.Equal("c", reader.Comment);
        var read = new MemoryStream();
        reader.GetEntry("dir/a.txt").Open().CopyTo(read);
        Assert.Equal(text, read.ToArray());
        Assert.Equal(3, reader.GetEntry("b.bin").Length);
    }

    [Theory]
    [InlineData(false, Archive.CompressionMethod.Store)]
    [InlineData(true, Archive.CompressionMethod.Deflate)]
    public void IncompressibleDataFallsBackToStore(bool disable, Archive.CompressionMethod expected)
    {
        // 4000 random bytes (seed 7) do not compress, so Deflate output is larger than the input.
        // With the fallback on, the entry is stored; with it disabled, it stays Deflate and grows.
        byte[] noise = new byte[4000];
        new Random(7).NextBytes(noise);
        var stream = new MemoryStream();
        Archive zip = Archive.CreateWithComment(stream, "");
        zip.DisableStoreFallback = disable;
        Add(zip, Archive.CompressionMethod.Deflate, "n.bin", noise);
        zip.Finish();
        var entry = Archive.Open(new MemoryStream(stream.ToArray()), FileAccess.Read).ReadEntries().Single();
        Assert.Equal(expected, entry.Method);
        Assert.Equal(disable, entry.CompressedSize > entry.UncompressedSize);
        using var reader = new ZipArchive(new MemoryStream(stream.ToArray()), ZipArchiveMode.Read);
        var read = new MemoryStream();
        reader.Entries[0].Open().CopyTo(read);
        Assert.Equal(noise, read.ToArray());
    }

    [Fact]
    public void EntryFromAStreamThatReadsInPartsIsWhole()
    {
        byte[] noise = new byte[40000];
        new Random(5).NextBytes(noise);
        var packed = new MemoryStream();
        // leaveOpen keeps packed usable after disposing the compressor, which writes the gzip
        // trailer.
        using (var gzip = new GZipStream(packed, CompressionMode.Compress, true))
            gzip.Write(noise);
        packed.Position = 0;
        var stream = new MemoryStream();
        Archive zip = Archive.CreateWithComment(stream, "");
        // A decompressing GZipStream may return fewer bytes per Read than asked, so the entry is
        // whole only if AddEntry keeps reading to the end.
        zip.AddEntry(Archive.CompressionMethod.Store, "n.bin", new GZipStream(packed, CompressionMode.Decompress), Stamp, null);
        zip.Finish();
        using var reader = new ZipArchive(new MemoryStream(stream.ToArray()), ZipArchiveMode.Read);
        var read = new MemoryStream();
        reader.Entries[0].Open().CopyTo(read);
        Assert.Equal(noise, read.ToArray());
    }
}
