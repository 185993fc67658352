/*
 * Only Write, Flush and CanWrite pass through to the wrapped DeflateStream; Length, Position,
 * Read, Seek and SetLength always throw NotSupportedException, so it is for sequential writing
 * only.
 */
using System;
using System.IO;
using System.IO.Compression;

/// <summary>
/// Write-only raw deflate stream (zip method 8) over a base stream, at a zlib level 0-9; the
/// encoding is DeflateStream's. EndEncoding writes the final block.
/// </summary>
public sealed class ZlibStream : Stream
{
    private DeflateStream deflate;

    public ZlibStream(Stream stream, int level, bool leaveOpen, object options)
    {
        // With leaveOpen true the base stream stays open after EndEncoding.
        deflate = new DeflateStream(stream, new ZLibCompressionOptions { CompressionLevel = level }, leaveOpen);
    }

    /// <summary>
    /// Disposing the DeflateStream flushes and writes the last block. After this, Write fails on
    /// the disposed DeflateStream and CanWrite turns false.
    /// </summary>
    public void EndEncoding() { deflate.Dispose(); }

    public override void Write(byte[] buffer, int offset, int count) { deflate.Write(buffer, offset, count); }
    public override void Flush() { deflate.Flush(); }
    public override bool CanRead { get { return false; } }
    public override bool CanSeek { get { return false; } }
    public override bool CanWrite { get { return deflate.CanWrite; } }
    public override long Length { get { throw new NotSupportedException(); } }
    public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
    public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
    public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
    public override void SetLength(long value) { throw new NotSupportedException(); }
}
