using System;
using System.IO;

namespace LINQPad.IO
{
	/// <summary>A file path with the write time and length it had when this was made.</summary>
	public class FileWithVersionInfo
	{
		public readonly string Path;
		readonly DateTime lastWriteTimeUtc;
		readonly long length;

		public FileWithVersionInfo (string path)
		{
			Path = path;
			var info = new FileInfo (path);
			lastWriteTimeUtc = info.Exists ? info.LastWriteTimeUtc : DateTime.MinValue;
			length = info.Exists ? info.Length : -1;
		}

		/// <summary>True while the file on disk has the same write time and length.</summary>
		public bool IsCurrent ()
		{
			var info = new FileInfo (Path);
			return info.Exists && info.LastWriteTimeUtc == lastWriteTimeUtc && info.Length == length;
		}
	}
}
