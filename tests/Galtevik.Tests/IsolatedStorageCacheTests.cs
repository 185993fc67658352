/*
 * Checks that a file saved into the isolated-storage cache under a key reads back byte for byte,
 * once for the application location and once for the site location. Each run points the storage
 * root at a fresh temporary folder and deletes that folder afterwards.
 */
extern alias Silverlight;
using System;
using System.IO;
using Xunit;

public class IsolatedStorageCacheTests
{
    // The stand-in's store is pointed at a folder of the test's own, not the user's profile.
    [Theory]
    [InlineData(IsolatedStorageCache.StorageLocation.APPLICATION)]
    [InlineData(IsolatedStorageCache.StorageLocation.SPECIFIC_SITE)]
    public void FileSavedUnderAKeyReadsBackWhole(IsolatedStorageCache.StorageLocation location)
    {
        Silverlight::System.IO.IsolatedStorage.IsolatedStorageFile.Root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        byte[] data = new byte[300000];
        // Seed 3 makes the 300000 bytes the same on every run, so a failure can be repeated.
        new Random(3).NextBytes(data);
        var cache = IsolatedStorageCache.GetInstance();
        cache.SaveFile("cloud.png", "cloud.png", new MemoryStream(data), location);
        var read = new MemoryStream();
        using (Stream cached = cache.OpenCachedFile("cloud.png", location))
            cached.CopyTo(read);
        Assert.Equal(data, read.ToArray());
        Directory.Delete(Silverlight::System.IO.IsolatedStorage.IsolatedStorageFile.Root, true);
    }
}
