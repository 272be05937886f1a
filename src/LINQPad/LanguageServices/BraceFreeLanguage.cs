/*
 * Supplies Visual Basic behaviour to the shared member-list machinery of its base class:
 * completion, code fixes, tooltips, parameter info and the test for where a member list opens.
 * Roslyn's Visual Basic feature types are looked up by name in the features assembly and created
 * through reflection, non-public constructors included. Caret-based answers start from the token
 * just before the caret in the current parse tree and resolve it through the semantic model.
 * Member lists draw only on PresetSymbols, which callers set beforehand.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using Hyperlinq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeFixes;
using Microsoft.CodeAnalysis.Completion;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;

namespace LINQPad.LanguageServices
{
	/// <summary>The language engine for Visual Basic, whose blocks end in keywords rather than braces.</summary>
	internal class BraceFreeLanguage : CodeSuggestions.MemberListBuilder
	{
		/// <summary>
		/// Loaded when the class is first used; if the assembly cannot be found, type
		/// initialisation fails and the class is unusable.
		/// </summary>
		static readonly Assembly featuresAssembly = Assembly.Load ("Microsoft.CodeAnalysis.VisualBasic.Features");
		/// <summary>
		/// Created on the first request and then shared by all instances.
		/// </summary>
		static readonly Lazy<CodeFixProvider[]> codeFixProviders = new Lazy<CodeFixProvider[]> (CreateCodeFixProviders);

		/// <summary>Set to list these symbols, and nothing else, in every member list.</summary>
		public ISymbol[] PresetSymbols;

		public BraceFreeLanguage (EditorHosting.EditorHostBase editor, RoslynProgram program) : base (editor, program) { }

		/// <summary>
		/// The true passed to GetType makes an unknown name throw instead of yielding null; the
		/// true passed to CreateInstance lets a non-public constructor be used.
		/// </summary>
		static object CreateFeature (string typeName) => Activator.CreateInstance (featuresAssembly.GetType (typeName, true), true);

		protected override CompletionProvider OverrideCompletionProvider { get; } =
			(CompletionProvider)CreateFeature ("Microsoft.CodeAnalysis.VisualBasic.Completion.Providers.OverrideCompletionProvider");

		/// <summary>A Visual Basic completion service with the given providers built in.</summary>
		protected override CompletionService CreateCompletionService (params CompletionProvider[] completionProviders) =>
			new ProviderCompletionService (GetWorkspace(), completionProviders.ToImmutableArray());

		/// <summary>
		/// A completion service that offers exactly the providers it was given, under the default
		/// completion rules.
		/// </summary>
		sealed class ProviderCompletionService : CompletionServiceWithProviders
		{
			readonly ImmutableArray<CompletionProvider> providers;
			public ProviderCompletionService (Workspace workspace, ImmutableArray<CompletionProvider> providers) : base (workspace) { this.providers = providers; }
			public override string Language => LanguageNames.VisualBasic;
			public override CompletionRules GetRules () => CompletionRules.Default;
			protected override ImmutableArray<CompletionProvider> GetBuiltInProviders () => providers;
		}

		/// <summary>
		/// Visual Basic's code fix providers whose actions need no dialog: missing imports and
		/// implementing interfaces and abstract classes.
		/// </summary>
		static CodeFixProvider[] CreateCodeFixProviders () =>
			new[] { "AddImport.VisualBasicAddImportCodeFixProvider", "ImplementInterface.VisualBasicImplementInterfaceCodeFixProvider", "ImplementAbstractClass.VisualBasicImplementAbstractClassCodeFixProvider" }
				.Select (name => featuresAssembly.GetType ("Microsoft.CodeAnalysis.VisualBasic." + name))
				.Where (t => t != null)
				.Select (t => (CodeFixProvider)Activator.CreateInstance (t, true))
				.ToArray();

		protected override CodeFixProvider[] GetCodeFixProviders () => codeFixProviders.Value;

		public override SymbolTooltips.SymbolTooltipFormatter GetDescriptionBuilder (int level) => new VBTooltipFormatter (level, GetSemanticModel());

		protected override ISymbol[] GetSymbols () => PresetSymbols;

		public override ISymbol[] GetSymbolsAt (int position) => GetSemanticModel().LookupSymbols (position).ToArray();

		/// <summary>
		/// Looks one character back so a caret just after a word finds that word's token; Math.Max
		/// keeps offset 0 from becoming -1.
		/// </summary>
		SyntaxToken TokenBeforeCaret => ParseData().Root.FindToken (Math.Max (0, GetCaretOffset() - 1));

		/// <summary>The type a declaration's As clause names, for the constructor list after New.</summary>
		public override ISymbol GetSymbolUnderCaret ()
		{
			var declarator = TokenBeforeCaret.Parent?.AncestorsAndSelf().OfType<VariableDeclaratorSyntax>().FirstOrDefault();
			// "Dim x As Foo" has a simple As clause; "Dim x As New Foo()" has an As New clause,
			// whose type comes from its Type() extension.
			var type = (declarator?.AsClause as SimpleAsClauseSyntax)?.Type ?? (declarator?.AsClause as AsNewClauseSyntax)?.Type();
			return type == null ? null : GetSemanticModel().GetSymbolInfo (type).Symbol;
		}

		/// <summary>The expression a power tick follows, when the caret stands just after one.</summary>
		protected override SyntaxNode GetCurrentNode ()
		{
			int caret = GetSyntaxEditor().Caret.Offset;
			// At offset 0 there is no preceding character, so the method returns null before
			// indexing the document.
			if (caret == 0 || GetSyntaxEditor().Document[caret - 1] != AutocompletionManager.PowerTickCharacter) return null;
			return TokenBeforeCaret.Parent;
		}

		public override KeyValuePair<string, Func<HNode>>[] GetSnippetFactories () => new KeyValuePair<string, Func<HNode>>[0];

		/// <summary>Shows the signature of the method whose argument list holds the caret.</summary>
		public override bool ShowParams ()
		{
			var argumentList = TokenBeforeCaret.Parent?.AncestorsAndSelf().OfType<ArgumentListSyntax>().FirstOrDefault();
			if (argumentList == null) return false;
			var info = GetSemanticModel().GetSymbolInfo (argumentList.Parent);
			// Falls back to the first candidate, then to the member group of the invoked
			// expression, so an unresolved overload still gives a signature to show.
			var symbol = info.Symbol ?? info.CandidateSymbols.FirstOrDefault()
				?? (argumentList.Parent is InvocationExpressionSyntax invocation ? GetSemanticModel().GetMemberGroup (invocation.Expression).FirstOrDefault() : null);
			if (symbol == null) return false;
			// The argument index is the number of commas before the caret: in "Foo(a, b" with the
			// caret at the end, one comma precedes it, so the index is 1.
			int argument = argumentList.Arguments.GetSeparators().Count (s => s.SpanStart < GetCaretOffset());
			// Counts every member of that name in the containing type; a symbol with no containing
			// type counts as one overload.
			int overloads = symbol.ContainingType?.GetMembers (symbol.Name).Length ?? 1;
			var node = GetDescriptionBuilder (0).FormatMethodOrProperty (symbol, argument, overloads, false);
			if (node == null) return false;
			GetSyntaxEditor().IntelliPrompt.ParameterInfo.Show (node.ToHtml());
			return true;
		}

		protected override bool IsWordChar (char c) => char.IsLetterOrDigit (c) || c == '_';

		/// <summary>True where a member access is being typed: just after a dot.</summary>
		protected override bool IsMatchAt (int position)
		{
			var token = ParseData().Root.FindToken (Math.Max (0, position - 1));
			// A caret inside a token, as in "list.Co|unt", steps back to the token before it.
			if (token.Span.End > position) token = token.GetPreviousToken();
			// With "list.Cou|", the identifier ending at the caret is skipped, so the dot before
			// it still opens the member list.
			if (token.IsKind (SyntaxKind.IdentifierToken) && token.Span.End == position) token = token.GetPreviousToken();
			return token.IsKind (SyntaxKind.DotToken);
		}

		/// <summary>
		/// Only expressions have a name here; any other node gives null.
		/// </summary>
		protected override string GetNodeName (SyntaxNode node) => (node as ExpressionSyntax)?.ToString();

		/// <summary>The namespaces the program imports.</summary>
		protected override string[] GetImportedNamespaces () =>
			ParseData().Root.DescendantNodes().OfType<SimpleImportsClauseSyntax>().Select (c => c.Name.ToString()).ToArray();

		/// <summary>Tooltips in Visual Basic's own syntax.</summary>
		sealed class VBTooltipFormatter : SymbolTooltips.SymbolTooltipFormatter
		{
			public VBTooltipFormatter (int level, SemanticModel semanticModel) : base (level, semanticModel) { }

			/// <summary>
			/// Puts the return type last, as in "Foo(x As Integer) As String"; with no return type,
			/// the signature stands alone.
			/// </summary>
			protected override HNode FormatSignature (HNode returnType, HNode signature) =>
				returnType == null ? signature : signature + (HNode)" As " + returnType;

			/// <summary>
			/// Renders type arguments as "(Of Integer, String)"; with none, the result is null.
			/// </summary>
			protected override HNode BuildTypeArgumentList (IEnumerable<ITypeSymbol> taTypes) =>
				taTypes.Any() ? (HNode)("(Of " + string.Join (", ", taTypes.Select (t => t.ToDisplayString())) + ")") : null;

			protected override char OpenDelimiter () => '(';
			protected override char CloseDelimiter () => ')';

			/// <summary>
			/// ParamArray wins over ByRef, and ref and out parameters both print as ByRef, giving
			/// "ByRef name As Type".
			/// </summary>
			protected override HNode FormatParameter (HNode type, HNode name, bool isRef, bool isOut, bool isParams) =>
				(HNode)(isParams ? "ParamArray " : isRef || isOut ? "ByRef " : "") + name + (HNode)" As " + type;

			protected override bool IncludeReceiver () => false;
		}
	}
}
