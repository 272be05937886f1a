/*
 * Supplies the Visual Basic side of a Roslyn-based program model: it parses source into VB syntax
 * trees, builds a VB compilation from a tree plus references, and classifies tokens for the base
 * class. Parsing and compilation both draw their settings from the shared ProgramInput, such as
 * assembly path and name, exe or library, strictness, optimization and platform. The keyword
 * arrays are filled once by the static constructor and handed out unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;

namespace LINQPad.LanguageServices
{
	/// <summary>
	/// Each override plugs VB behaviour into RoslynProgram; the optional parent is passed straight
	/// to the base constructor.
	/// </summary>
	public class VBProgram : RoslynProgram
	{
		/// <summary>
		/// Assigned only in the static constructor, so both are populated before any instance can
		/// call GetKeywords or GetContextualKeywords.
		/// </summary>
		public static readonly string[] Keywords, ContextualKeywords;

		public VBProgram (ProgramInput input, VBProgram parent = null) : base (input, parent) { }

		/// <summary>
		/// Interactive input parses as Script, which accepts statements outside any type; otherwise
		/// the text must be a regular compilation unit.
		/// </summary>
		public static VisualBasicParseOptions GetParseOptions (bool interactive) => new VisualBasicParseOptions (LanguageVersion.Latest, DocumentationMode.Parse, interactive ? SourceCodeKind.Script : SourceCodeKind.Regular);
		
		public override string SourceFileExtension => ".vb";
		public override string ImportKeyword => "Imports";

		/// <summary>
		/// The tree's file path is the assembly path with its extension swapped, so "query.dll"
		/// becomes "query.vb"; partialProgram selects script parsing.
		/// </summary>
		protected internal override SyntaxTree CreateSyntaxTree (string source, bool partialProgram, System.Threading.CancellationToken cancelToken) => VisualBasicSyntaxTree.ParseText (source, GetParseOptions (partialProgram), System.IO.Path.ChangeExtension (Input.AssemblyPath, this.SourceFileExtension), Encoding.UTF8, cancelToken);

		/// <summary>
		/// The compilation's own parse options use LanguageVersion.Default and define one
		/// preprocessor symbol whose name and value come from the string table. Overflow checking
		/// is on whatever the optimization level, and Option Infer and Option Explicit are fixed
		/// on.
		/// </summary>
		protected override Compilation CreateCompilation (SyntaxTree tree, PortableExecutableReference[] refs)
			=> VisualBasicCompilation.Create (
					Input.AssemblyName,
					new[] { tree },
					refs,
					new VisualBasicCompilationOptions (
								Input.IsExe ? OutputKind.ConsoleApplication : OutputKind.DynamicallyLinkedLibrary,
								moduleName: null,
								mainTypeName: null,
								scriptClassName: GetResourceString (14946),
								globalImports: null,
								rootNamespace: null,
								optionStrict: Input.StrictVBMode ? OptionStrict.On : OptionStrict.Off,
								optionInfer: true,
								optionExplicit: true,
								optionCompareText: false,
								parseOptions: new VisualBasicParseOptions (
									LanguageVersion.Default,
									DocumentationMode.Parse,
									SourceCodeKind.Regular,
									new[] { new KeyValuePair<string, object> (GetResourceString (14910), GetResourceString (14928)) }),
								embedVbCoreRuntime: false,
								optimizationLevel: Input.Optimize ? OptimizationLevel.Release : OptimizationLevel.Debug,
								checkOverflow: true,
								cryptoKeyContainer: null,
								cryptoKeyFile: null,
								platform: Input.X86 ? Microsoft.CodeAnalysis.Platform.X86 : Microsoft.CodeAnalysis.Platform.AnyCpu,
								generalDiagnosticOption: ReportDiagnostic.Default,
								specificDiagnosticOptions: null,
								concurrentBuild: true,
								deterministic: false,
								xmlReferenceResolver: null,
								sourceReferenceResolver: null,
								metadataReferenceResolver: null,
								strongNameProvider: null,
								publicSign: false,
								reportSuppressedDiagnostics: false
					)
					.WithAssemblyIdentityComparer (Microsoft.CodeAnalysis.DesktopAssemblyIdentityComparer.Default)
				);


		/// <summary>
		/// Keywords are never type tokens. An identifier counts only when its parent is a simple
		/// name that binds to a named type, as "List" in "Dim x As List(Of Integer)", or when it
		/// names the type in a type declaration header. Every other token returns false.
		/// </summary>
		protected override bool IsResolvedTypeToken (SemanticModel semanticModel, SyntaxToken token)
		{
			bool typeToken;
			if (token.IsKeyword())
				typeToken = false;
			else if (token.RawKind == (int) SyntaxKind.IdentifierToken)
			{
				typeToken = false;

				if (token.Parent is SimpleNameSyntax callSyntax)
				{
					var exprSymbol = semanticModel.GetSymbolInfo (callSyntax);
					if (exprSymbol.Symbol?.Kind == SymbolKind.NamedType)
						typeToken = true;
				}
				else
				{
					if (token.Parent is TypeStatementSyntax def)
					{
						var symbol = semanticModel.GetDeclaredSymbol (def);
						if (symbol?.Kind == SymbolKind.NamedType)
							typeToken = true;
					}
				}
			}
			else
				typeToken = false;

			return typeToken;
		}

		protected override bool IsKeyword (SyntaxToken token) => token.IsKeyword();
		protected override bool IsContextualKeyword (SyntaxToken token) => token.IsContextualKeyword ();
		
		public override string[] GetKeywords () => Keywords;
		public override string[] GetContextualKeywords () => ContextualKeywords;

		/// <summary>
		/// Splitting with an empty separator array breaks the text on whitespace, giving one entry
		/// per word.
		/// </summary>
		static VBProgram ()
		{
			Keywords = @"AddHandler AddressOf Alias And AndAlso As Boolean ByRef Byte ByVal Call Case Catch CBool CByte CChar CDate CDbl CDec Char CInt Class CLng CObj Const Continue CSByte CShort CSng CStr CType CUInt CULng CUShort Date Decimal Declare Default Delegate Dim DirectCast Do Double Each Else ElseIf End EndIf Enum Erase Error Event Exit False Finally For Friend Function Get GetType Global GoTo Handles If Implements Imports In Inherits Integer Interface Is IsNot Let Lib Like Long Loop Me Mod Module MustInherit MustOverride MyBase MyClass Namespace Narrowing New Next Not Nothing NotInheritable NotOverridable Object Of On Option Optional Or OrElse Overloadable Overloads Overridable Overrides ParamArray Partial Private Property Protected Public RaiseEvent ReadOnly ReDim REM RemoveHandler Resume Return SByte Select Set Shadows Shared Short Single Static Step Stop String Structure Sub SyncLock Then Throw To True Try TryCast TypeOf UInteger ULong UShort Using Variant Wend When While Widening With WithEvents WriteOnly Xor"
				.Split (new char[0]).ToArray ();

			ContextualKeywords = @"Aggregate Ansi Assembly Async Auto Await Binary Compare Custom Distinct Equals Explicit Narrowing Error Explicit From Group Infer Into IsFalse IsTrue Iterator Join Key Mid Off Order Preserve Skip Strict Take Text Unicode Until Variant Where Widening"
				.Split (new char[0]).ToArray ();
		}

		/// <summary>
		/// Looks up an entry in the shared string table by numeric id.
		/// </summary>
		static string GetResourceString (int id) => ResourceStrings.StringTable.GetString (id);
	}
}
