using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Security.Permissions;

public sealed partial class SyncGate {
	public static int ActiveCount;
	public static af SyncRoot;
	public static Dictionary<string, bool> FlagCache;
    static SyncGate() {
        ActiveCount = 0;
        SyncRoot = new af();
        FlagCache = null;
    }
    #region Methods

    public static void Acquire() {
        lock (SyncRoot) {
            ActiveCount++;
        }
    }

    public static void Release() {
        lock (SyncRoot) {
            ActiveCount--;
            // A release without a matching acquire drives the count negative; the throw happens
            // after the decrement, so the count stays negative.
            if (ActiveCount < 0) {
                throw new Exception(StringTable.Get(-1126978024));
            }
        }
    }

    #endregion
}

internal sealed class Adler32Checksum {
    #region Methods

    /// <summary>
    /// Returns the running Adler-32 with sumHigh in the upper 16 bits and sumLow in the lower 16.
    /// Start with adler = 1. A null buffer returns 1, the starting value, and ignores adler.
    /// </summary>
    internal long UpdateAdler32(long adler, byte[] buffer, int offset, int length) {
        if (buffer == null) {
            return 1L;
        }
        long sumLow = adler & 65535L;
        long sumHigh = adler >> 0x10 & 65535L;
        while (length > 0) {
            // Blocks of at most 5552 bytes are summed before reducing, the largest count for which
            // sumHigh cannot overflow 32 bits between reductions; a long accumulator leaves extra
            // headroom.
            int chunk = (length < 0x15b0) ? length : 0x15b0;
            length -= chunk;
            // The inner loop is unrolled by 16 only in shape; the leftover bytes of the block go
            // through the loop below.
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
            // 65521 is the largest prime below 65536; both sums are reduced modulo it after every
            // block, not per byte.
            sumLow %= 0xfff1L;
            sumHigh %= 0xfff1L;
        }
        return ((sumHigh << 0x10) | sumLow);
    }

    #endregion
}

public sealed class UniqueKeyRegistry {
	private static UniqueKeyRegistry instance;
    private Dictionary<string, bool> keys = new Dictionary<string, bool>();
    public UniqueKeyRegistry() {
        // The constructor is public, but a second instance is refused once GetInstance has created
        // one.
        if (instance != null) {
            throw new Exception(StringTable.Get(-1126963682));
        }
    }
    #region Methods

    /// <summary>
    /// Lazy creation has no lock, so two threads calling this first could each create an instance.
    /// </summary>
    public static UniqueKeyRegistry GetInstance() {
        if (instance == null) {
            instance = new UniqueKeyRegistry();
        }
        return instance;
    }

    /// <summary>
    /// Returns false for a key seen before; the first registration wins and nothing is overwritten.
    /// </summary>
    public bool TryRegister(string key) {
        if (keys.ContainsKey(key)) {
            return false;
        }
        keys.Add(key, true);
        return true;
    }

    public bool IsRegistered(string key) {
        return keys.ContainsKey(key);
    }

    #endregion
}

[ComVisible(true)]
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple=false, Inherited=false)]
internal sealed class AssemblyVisibilityAttribute : Attribute {
    private bool flag;
    private bool enabled;
    #region  Constructors

    public AssemblyVisibilityAttribute(bool flag) {
        this.flag = flag;
        enabled = true;
    }

    #endregion

    #region Methods

    public bool GetFlag() {
        return flag;
    }

    public bool IsEnabled() {
        return enabled;
    }

    public void SetEnabled(bool value) {
        enabled = value;
    }

    #endregion
}
