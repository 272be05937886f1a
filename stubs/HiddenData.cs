// Stand-in for the protection runtime: its start-up call, the hidden string table and the hidden
// constants. Their data is not in the project, so nothing is decoded: a string reads as its own
// number ("8616" for 8616), a hidden number as 0, a hidden array as zeros.
namespace RuntimeBootstrap
{
	public static class BootstrapHelper
	{
		public static void Initialize () { }
	}
}

namespace ResourceStrings
{
	public static class StringTable
	{
		public static string GetString (int id) => id.ToString (System.Globalization.CultureInfo.InvariantCulture);
	}
}

namespace Platform
{
	public static class ConfigValues
	{
		const int Size = 64;
		public static char[] GetNamespaceSeparators () => new char[Size];
		public static int[] xnET0eUvur () => new int[Size];
		public static int[] T9CTL9ZL5U () => new int[Size];
		public static int b0LTrSvOsM () => 0;
	}
}
