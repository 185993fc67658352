/*
 * Counts active holders in one shared static counter. Acquire adds one and Release takes one away,
 * both under a lock on SyncRoot so concurrent calls don't lose updates. Each Acquire should be
 * matched by one Release.
 */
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
	public static SyncGateLock SyncRoot;
	public static Dictionary<string, bool> FlagCache;
    static SyncGate() {
        ActiveCount = 0;
        SyncRoot = new SyncGateLock();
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
            // An unmatched Release throws, but only after the decrement, so the count is left at
            // -1.
            if (ActiveCount < 0) {
                throw new Exception(StringTable.Get(-1126978024));
            }
        }
    }

    #endregion
}
