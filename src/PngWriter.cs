using System.IO;
using System.IO.Compression;

/// <summary>
/// Writes ARGB pixels (width x height, row by row) as a PNG: 8-bit RGBA without interlace, each
/// row with filter 0, all rows zlib-compressed (Optimal) into one IDAT chunk. The level argument
/// is not used: callers pass null. The chunk CRC-32s use Archive's table.
/// </summary>
public sealed class PngWriter
{
    public PngWriter(CompressionLevel? level)
    {
    }

    public void WriteImage(int[] pixels, int width, int height, Stream output)
    {
        output.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
        byte[] header = new byte[13];
        PutInt(header, 0, width);
        PutInt(header, 4, height);
        header[8] = 8;
        header[9] = 6;
        WriteChunk(output, "IHDR", header);
        MemoryStream data = new MemoryStream();
        using (ZLibStream zlib = new ZLibStream(data, CompressionLevel.Optimal, true))
        {
            byte[] row = new byte[1 + width * 4];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int p = pixels[y * width + x];
                    row[1 + x * 4] = (byte)(p >> 16);
                    row[2 + x * 4] = (byte)(p >> 8);
                    row[3 + x * 4] = (byte)p;
                    row[4 + x * 4] = (byte)(p >> 24);
                }
                zlib.Write(row, 0, row.Length);
            }
        }
        WriteChunk(output, "IDAT", data.ToArray());
        WriteChunk(output, "IEND", new byte[0]);
    }

    private static void WriteChunk(Stream output, string type, byte[] data)
    {
        byte[] chunk = new byte[12 + data.Length];
        PutInt(chunk, 0, data.Length);
        for (int i = 0; i < 4; i++)
            chunk[4 + i] = (byte)type[i];
        data.CopyTo(chunk, 8);
        uint crc = uint.MaxValue;
        for (int i = 4; i < 8 + data.Length; i++)
            crc = Archive.CrcTable[(crc ^ chunk[i]) & 0xFF] ^ (crc >> 8);
        PutInt(chunk, 8 + data.Length, (int)~crc);
        output.Write(chunk, 0, chunk.Length);
    }

    private static void PutInt(byte[] buffer, int offset, int value)
    {
        buffer[offset] = (byte)(value >> 24);
        buffer[offset + 1] = (byte)(value >> 16);
        buffer[offset + 2] = (byte)(value >> 8);
        buffer[offset + 3] = (byte)value;
    }
}
