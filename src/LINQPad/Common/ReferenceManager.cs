using System.IO;
using System.Linq;

namespace LINQPad
{
	public static class ReferenceManager
	{
		/// <summary>
		/// The XML documentation files for a reference: the .xml beside it, then one in a folder
		/// named after the current UI culture. Null when there is none.
		/// </summary>
		public static string[] FindDocumentationFiles (string referencePath)
		{
			if (string.IsNullOrEmpty (referencePath)) return null;
			string folder = Path.GetDirectoryName (referencePath) ?? "";
			string xmlName = Path.ChangeExtension (Path.GetFileName (referencePath), ".xml");
			var files = new[]
			{
				Path.Combine (folder, xmlName),
				Path.Combine (folder, System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, xmlName)
			}.Where (File.Exists).ToArray();
			return files.Length == 0 ? null : files;
		}
	}
}
