using System.IO;
using System.Linq;
using System.Threading;
using LINQPad;
using LINQPad.LanguageServices;

namespace MemberListing
{
	/// <summary>
	/// Editor services for Visual Basic: a VBProgram is made from the editor's text on each change,
	/// and the member list and parameter info go to the VB engine made for it.
	/// </summary>
	class VBEditorServices : MemberListEditorServices
	{
		/// <summary>The framework assemblies that Visual Basic code needs.</summary>
		public static readonly string[] FrameworkReferences = new[] { typeof (object), typeof (System.Uri), typeof (Enumerable), typeof (Microsoft.VisualBasic.Strings) }
			.Select (t => t.Assembly.Location).ToArray();

		public VBProgram Program { get; private set; }
		public BraceFreeLanguage Language { get; private set; }

		public VBEditorServices (EditorContext context) : base (context)
		{
			Editor.Document.TextChanged += (sender, e) => Update();
			Editor.KeyTyped += (sender, e) => OnKeyTyped (e);
			Editor.EditorKeyDown += (sender, e) => OnKeyDown (e);
			Update();
		}

		/// <summary>A new program from the editor's text, its parent the previous one, and an engine for it.</summary>
		void Update ()
		{
			var document = Editor.Document;
			var input = new ProgramInput (document.Text, Path.Combine (Path.GetTempPath(), "UserQuery.dll"), FrameworkReferences,
				false, false, false, false, false, document.Lines.Select (l => l.StartOffset).ToArray(), 0, 0, DataContextStatus.None);
			Program = new VBProgram (input, Program);
			Language = new BraceFreeLanguage (this, Program);
			InvalidateParseData();
		}

		/// <summary>The engine, once its program is parsed.</summary>
		public BraceFreeLanguage ParsedLanguage ()
		{
			Program.ParseWithoutDiagnostics (CancellationToken.None).GetResult();
			return Language;
		}

		protected override CustomMemberListItem[] GetMemberListItems (MemberListMode mode) => ParsedLanguage().GetMemberList (mode);

		protected override bool ShowParams () => ParsedLanguage().ShowParams();
	}
}
