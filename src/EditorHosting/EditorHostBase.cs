using Microsoft.CodeAnalysis;

namespace EditorHosting
{
	/// <summary>
	/// What the language engine asks of the editor host: the language it edits, a scratch Roslyn
	/// workspace and whether the caret sits where overrides are completed.
	/// </summary>
	public class EditorHostBase
	{
		public string LanguageName = LanguageNames.VisualBasic;

		/// <summary>
		/// A new scratch workspace. Each engine takes one and keeps it, so each holds a single
		/// project with a single document.
		/// </summary>
		public AdhocWorkspace CreateWorkspace () => new AdhocWorkspace();

		public virtual bool IsPrimaFacieOverrideContext () => false;
	}
}
