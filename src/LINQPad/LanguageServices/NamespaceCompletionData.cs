/*
 * Holds an offset, length, identifier and NamespaceSuggestion array, nullable-unannotated.
 */
#nullable disable

namespace LINQPad.LanguageServices
{
	public class NamespaceCompletionData
	{
		public int Offset, Length;
		public string Identifier;
		public NamespaceSuggestion[] Suggestions;
	}
}

# nullable restore
