/*
 * Caches streams in isolated storage through one static instance. A static StoreLock serializes
 * store lookups. Once opening a store has thrown, every later lookup returns null, and opening,
 * saving and directory creation quietly do nothing. Constructing an instance deletes every
 * top-level folder of the application store except the user folder, together with the files
 * directly inside them. Saving a bitmap when space is short first deletes the cached non-bitmap
 * files.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using System.IO.IsolatedStorage;
using Galtevik;

public sealed class IsolatedStorageCache
{
    private bool userAllow = true;
    private static IsolatedStorageCache fsInstance;
    private static StoreLock storeLock;

    static IsolatedStorageCache()
    {
        // storeLock has to exist before the instance is built, because the constructor's CleanUp
        // calls GetStore, which locks on it.
        storeLock = new StoreLock();
        fsInstance = new IsolatedStorageCache();
    }

    public IsolatedStorageCache()
    {
        CleanUp();
    }

    private void CleanUp()
    {
        StorageLocation[] locations = { StorageLocation.SPECIFIC_SITE, StorageLocation.APPLICATION };
        foreach (StorageLocation location in locations)
        {
            // Only the application store is cleaned, and the site entry is skipped.
            if (location != StorageLocation.APPLICATION) continue;

            IsolatedStorageFile isf = GetStore(location);
            if (isf != null)
            {
                // The user folder is created first, so the loop below keeps it and removes every
                // other top-level folder.
                EnsureDirectory(StoreSeparator + noUser, location);
                string userFolder = GetFolderName(location);
                foreach (string folderName in isf.GetDirectoryNames("*"))
                {
                    if (folderName == userFolder) continue;

                    string path = StoreSeparator + folderName;
                    string[] fileNames = isf.GetFileNames(path + "/*");
                    foreach (string fileName in fileNames)
                    {
                        isf.DeleteFile(path + "/" + fileName);
                    }
                    isf.DeleteDirectory(path);
                }
            }
        }
    }

    public static IsolatedStorageCache GetInstance()
    {
        return fsInstance;
    }

    const string StoreSeparator = "/", noUser = "NULL";
    /// <summary>
    /// Both branches return noUser, so every location uses the same folder name.
    /// </summary>
    public string GetFolderName(StorageLocation type)
    {
        if (type == StorageLocation.SPECIFIC_SITE) return noUser;
        return noUser;
    }

    public static IsolatedStorageFile GetStore(StorageLocation type)
    {
        lock (storeLock)
        {
            if (storeLock.failed) return null;

            IsolatedStorageFile persistentStore = null;
            try
            {
                if (type == StorageLocation.SPECIFIC_SITE)
                {
                    persistentStore = IsolatedStorageFile.GetUserStoreForSite();
                }
                else
                {
                    persistentStore = IsolatedStorageFile.GetUserStoreForApplication();
                }
            }
            catch
            {
                // The failure is remembered and never reset, so no store is opened again for the
                // life of the process.
                storeLock.failed = true;
            }

            return persistentStore;
        }
    }

    public static void EnsureDirectory(string path, StorageLocation type)
    {
        // Walks the path one component at a time and creates each missing level. It does nothing
        // when no store can be opened.
        string[] comps = path.Split('/');
        string folder = string.Empty;
        var store = GetStore(type);
        if (store == null) return;
        for (int i = 0; i < comps.Length; i++)
        {
            folder += "/" + comps[i];
            if (!store.DirectoryExists(folder))
            {
                store.CreateDirectory(folder);
            }
        }
    }

    public Stream OpenCachedFile(string key, StorageLocation type)
    {
        if (!userAllow) return null;

        lock (GetInstance())
        {
            var store = GetStore(type);
            if (store == null) return null;

            string path = StoreSeparator + GetFolderName(type) + StoreSeparator + key;

            if (!store.FileExists(path)) return null;

            var file = store.OpenFile(path, FileMode.Open, FileAccess.Read);
            // An empty file counts as a miss and is closed here. Any stream that is returned is
            // owned by the caller.
            if (file != null && file.Length == 0)
            {
                file.Close();
                return null;
            }

            return file;
        }
    }

    public void SaveFile(string key, string originalKey, Stream stream, StorageLocation type)
    {
        if (!userAllow) return;
        if (stream == null) throw new Exception();
        if (originalKey == null) throw new Exception();

        var store = GetStore(type);
        if (store == null) return;
        // key is used only for this check. The file is written under originalKey.
        if (key.Contains("?")) return;

        string dir = GetFolderName(type);

        // When space is short and the incoming file is a bitmap, every non-bitmap file in the
        // folder is deleted. If space is still short afterwards, or the file is not a bitmap,
        // nothing is saved.
        if (store.AvailableFreeSpace < stream.Length)
        {
            if (CloudWorkspace.ProgressTracker.IsBitmap(originalKey, true))
            {
                EnsureDirectory(StoreSeparator + dir, type);
                string[] keys = store.GetFileNames(StoreSeparator + dir + "/*");
                foreach (string fileName in keys)
                {
                    if (!CloudWorkspace.ProgressTracker.IsBitmap(fileName, true))
                    {
                        store.DeleteFile(StoreSeparator + dir + StoreSeparator + fileName);
                    }
                }
            }
            if (store.AvailableFreeSpace < stream.Length) return;
        }

        IsolatedStorageFileStream file = null;
        try
        {
            EnsureDirectory(StoreSeparator + dir, type);
            string path = StoreSeparator + dir + StoreSeparator + originalKey;

            file = store.CreateFile(path);

            if (file == null) throw new Exception();

            // Rewinds before copying and again afterwards so the caller can reread the stream. Any
            // failure while writing is swallowed, and the part written is closed and deleted.
            stream.Seek(0, SeekOrigin.Begin);
            int sz = 1024 * 1024;
            byte[] buf = new byte[sz];
            while (true)
            {
                int nRead = stream.Read(buf, 0, sz);
                if (nRead <= 0) break;
                file.Write(buf, 0, nRead);
            }
            stream.Seek(0, SeekOrigin.Begin);
            file.Close();
        }
        catch (Exception)
        {
            if (file != null)
            {
                file.Close();
                store.DeleteFile(StoreSeparator + dir + StoreSeparator + originalKey);
            }
        }
    }

    /// <summary>
    /// When opening throws, the file is deleted on a best-effort basis and null is returned.
    /// </summary>
    private Stream OpenStoreFile(string path, StorageLocation type)
    {
        var store = GetStore(type);
        if (store == null) return null;

        if (!store.FileExists(path)) return null;
        try
        {
            return store.OpenFile(path, FileMode.Open, FileAccess.Read);
        }
        catch
        {
            try
            {
                store.DeleteFile(path);
            }
            catch
            {
            }
            return null;
        }
    }

    public enum StorageLocation
    {
        SPECIFIC_SITE,
        APPLICATION
    }

    /// <summary>
    /// Serves both as the lock object and as the holder of the failure flag.
    /// </summary>
    public sealed class StoreLock
    {
        public bool failed;
    }
}
