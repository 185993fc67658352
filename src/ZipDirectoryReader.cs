/*
 * Lists zip entry names, reading the central directory only on first access and caching it in
 * entries for both properties.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Browser;

public sealed partial class ZipDirectoryReader : IDisposable {
    public IEnumerable<string> FileNames {
        get {
            if (entries == null)
                entries = ReadCentralDirectory();
            // Names ending in the StringTable suffix count as directories; names with the
            // StringTable prefix are left out of both lists.
            foreach (var entry in entries)
                if (!entry.Name.EndsWith(StringTable.Get(-1127010547)) && !entry.Name.StartsWith(StringTable.Get(-1127016205)))
                    yield return entry.Name;
        }
    }

    public IEnumerable<string> DirectoryNames {
        get {
            if (entries == null)
                entries = ReadCentralDirectory();
            foreach (var entry in entries)
                if (entry.Name.EndsWith(StringTable.Get(-1127010547)) && !entry.Name.StartsWith(StringTable.Get(-1127016205)))
                    yield return entry.Name;
        }
    }
}
