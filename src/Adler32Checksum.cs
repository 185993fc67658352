/*
 * Updates a running Adler-32 checksum over a byte range: the packed value is split into its low
 * and high 16-bit sums, the bytes are added in blocks, and each block ends with a reduction modulo
 * 65521 before the sums are packed back.
 */
using System;

internal sealed class Adler32Checksum {
    #region Methods

    internal long UpdateAdler32(long adler, byte[] buffer, int offset, int length) {
        if (buffer == null) {
            // A null buffer gives 1, the checksum's starting value.
            return 1L;
        }
        long sumLow = adler & 65535L;
        long sumHigh = adler >> 0x10 & 65535L;
        while (length > 0) {
            // Blocks hold at most 5552 bytes, which keeps the sums small between reductions.
            int chunk = (length < 0x15b0) ? length : 0x15b0;
            length -= chunk;
            for (; chunk >= 0x10; chunk -= 0x10) {
                for (int k = 0; k < 0x10; k++) {
                    sumLow += buffer[offset++] & 0xff;
                    sumHigh += sumLow;
                }
            }
            if (chunk != 0) {
                do {
                    sumLow += buffer[offset++] & 0xff;
                    sumHigh += sumLow;
                }
                while (--chunk != 0);
            }
            sumLow %= 0xfff1L;
            sumHigh %= 0xfff1L;
        }
        return ((sumHigh << 0x10) | sumLow);
    }

    #endregion
}
