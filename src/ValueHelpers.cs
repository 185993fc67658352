/// <summary>
/// Small numeric, stream and text helpers
/// </summary>
public sealed class ValueHelpers
{
    /// <summary>
    /// ValueHelpers default constructor
    /// </summary>
    public ValueHelpers()
    {
    }

    public static long IdentityLong(long value)
    {
        return value;
    }

    public static ulong IdentityULong(ulong value)
    {
        return value;
    }

    public static float IdentityFloat(float value)
    {
        return value;
    }

    public static double IdentityDouble(double value)
    {
        return value;
    }

    /// <summary>
    /// Shifts right filling with zeros also for negative values
    /// </summary>
    public static int LogicalShiftRight(int value, int shift)
    {
        if (value >= 0)
        {
            return value >> shift;
        }

        // Emulates an unsigned shift: the added term sets the bit that clears the copies of the
        // sign. For -2 with shift 1: -1 + int.MinValue = 0x7FFFFFFF.
        return (value >> shift) + (2 << ~shift);
    }

    public static int LogicalShiftRightByLong(int value, long shift)
    {
        // The shift amount is truncated to int; C# then uses only its low 5 bits.
        return LogicalShiftRight(value, (int)shift);
    }

    /// <summary>
    /// Shifts right filling with zeros also for negative values
    /// </summary>
    public static long LogicalShiftRightLong(long value, int shift)
    {
        if (value >= 0L)
        {
            return value >> shift;
        }

        // The 64-bit form of the same trick; C# uses only the low 6 bits of the shift.
        return (value >> shift) + (2L << ~shift);
    }

    public static long LogicalShiftRightByLongAmount(long value, long shift)
    {
        return LogicalShiftRightLong(value, (int)shift);
    }

    /// <summary>
    /// Reads from a stream into the buffer, returns -1 at the end of the stream
    /// </summary>
    public static int ReadStreamIntoBuffer(System.IO.Stream stream, byte[] buffer, int offset, int count)
    {
        // An empty buffer returns 0 without touching the stream.
        if (buffer.Length == 0)
        {
            return 0;
        }

        // The temporary array has the same size as the buffer, so offset and count must fit the
        // buffer; data lands at the same offset and is copied back position by position.
        byte[] temp = new byte[buffer.Length];
        int read = stream.Read(temp, offset, count);
        // A read of 0 is turned into -1 as the end marker.
        if (read == 0)
        {
            return -1;
        }

        for (int i = offset; i < offset + read; i++)
        {
            buffer[i] = temp[i];
        }

        return read;
    }

    /// <summary>
    /// Reads characters into the byte buffer, returns -1 at the end of the text
    /// </summary>
    public static int ReadTextIntoBuffer(System.IO.TextReader reader, byte[] buffer, int offset, int count)
    {
        if (buffer.Length == 0)
        {
            return 0;
        }

        // Each char is narrowed to a byte, so only the low 8 bits of each character are kept.
        char[] temp = new char[buffer.Length];
        int read = reader.Read(temp, offset, count);
        if (read == 0)
        {
            return -1;
        }

        for (int i = offset; i < offset + read; i++)
        {
            buffer[i] = (byte)temp[i];
        }

        return read;
    }

    public static byte[] GetUtf8Bytes(string text)
    {
        return System.Text.Encoding.UTF8.GetBytes(text);
    }

    public static char[] GetUtf8Chars(byte[] bytes)
    {
        return System.Text.Encoding.UTF8.GetChars(bytes);
    }
}
