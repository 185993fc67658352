// Stand-in for Silverlight's System.IO.IsolatedStorage: a store is a folder under the user's profile
// (IsolatedStorageFile.Root, one folder per store) with Silverlight's default quota of 1 MB. .NET has
// a class of the same name in System.IO.IsolatedStorage.dll, which the program's build leaves out of
// its references so that this one is used.
using System;
using System.IO;
using System.Linq;

namespace System.IO.IsolatedStorage {
	public sealed class IsolatedStorageFile {
		public static string Root { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Silverlight", "IsolatedStorage");
		private readonly string folder;

		private IsolatedStorageFile(string store) { folder = Path.Combine(Root, store); Directory.CreateDirectory(folder); }

		public static IsolatedStorageFile GetUserStoreForSite() { return new IsolatedStorageFile("site"); }
		public static IsolatedStorageFile GetUserStoreForApplication() { return new IsolatedStorageFile("application"); }

		public long Quota { get { return 1024 * 1024; } }
		public long AvailableFreeSpace { get { return Quota - new DirectoryInfo(folder).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length); } }

		private string Full(string path) { return Path.Combine(folder, path.TrimStart('/', '\\')); }

		public bool FileExists(string path) { return File.Exists(Full(path)); }
		public bool DirectoryExists(string path) { return Directory.Exists(Full(path)); }
		public void CreateDirectory(string dir) { Directory.CreateDirectory(Full(dir)); }
		public void DeleteDirectory(string dir) { Directory.Delete(Full(dir)); }
		public void DeleteFile(string file) { File.Delete(Full(file)); }

		/// <summary>The names (not paths) of the files matching the pattern's last part in its folder.</summary>
		public string[] GetFileNames(string searchPattern) {
			string full = Full(searchPattern);
			return Directory.GetFiles(Path.GetDirectoryName(full), Path.GetFileName(full)).Select(Path.GetFileName).ToArray();
		}

		public string[] GetDirectoryNames(string searchPattern) {
			string full = Full(searchPattern);
			return Directory.GetDirectories(Path.GetDirectoryName(full), Path.GetFileName(full)).Select(Path.GetFileName).ToArray();
		}

		public IsolatedStorageFileStream CreateFile(string path) { return OpenFile(path, FileMode.Create, FileAccess.ReadWrite); }
		public IsolatedStorageFileStream OpenFile(string path, FileMode mode, FileAccess access) { return new IsolatedStorageFileStream(Full(path), mode, access); }
	}

	public class IsolatedStorageFileStream : FileStream {
		internal IsolatedStorageFileStream(string path, FileMode mode, FileAccess access) : base(path, mode, access) { }
	}
}
