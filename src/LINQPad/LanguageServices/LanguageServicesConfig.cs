/*
 * Two mutable static settings for Roslyn preview use, defaulting to false and null.
 */
namespace LINQPad.LanguageServices
{
	public static class LanguageServicesConfig
	{
		public static bool UseRoslynPreview;
		public static string RoslynPreviewLocation;
	}
}
