using System;

namespace LINQPad.LanguageServices
{
	/// <summary>Why the member list was asked for. The first two are the plain requests.</summary>
	public enum MemberListMode { CtrlSpace = 0, KeyChar = 1, NoExtensions = 2, Tables = 3, MemberOverride = 4, Constructor = 5, Enum = 6 }

	public enum DataContextStatus { None = 0, Building = 1, Failed = 2, Ready = 3 }

	public enum SemanticHighlightKind { None = 0, Keyword = 1, TypeName = 2 }

	public class HighlightInfo
	{
		public readonly int Line, Column, Length;
		public readonly SemanticHighlightKind Kind;

		public HighlightInfo (int line, int column, int length, SemanticHighlightKind kind)
		{
			Line = line; Column = column; Length = length; Kind = kind;
		}
	}

	/// <summary>A warning or error, with its line relative to the editor.</summary>
	public class SourceDiagnostic
	{
		public readonly int Line, Column, Length;
		public readonly bool IsWarning;
		public readonly string Id;
		public readonly bool IsUnreachableCode, IsSyntaxExpectation;
		readonly Func<string> invariantMessage, localMessage, fullText;

		public SourceDiagnostic (bool isWarning, string message) : this (-1, 0, 0, isWarning, null, false, false, () => message, () => message, () => message) { }

		public SourceDiagnostic (int line, int column, int length, bool isWarning, string id, bool isUnreachableCode, bool isSyntaxExpectation,
			Func<string> invariantMessage, Func<string> localMessage, Func<string> fullText)
		{
			Line = line; Column = column; Length = length; IsWarning = isWarning; Id = id;
			IsUnreachableCode = isUnreachableCode; IsSyntaxExpectation = isSyntaxExpectation;
			this.invariantMessage = invariantMessage; this.localMessage = localMessage; this.fullText = fullText;
		}

		public string InvariantMessage => invariantMessage();
		public string Message => localMessage();
		public override string ToString () => fullText();
	}

	/// <summary>A namespace that holds a type of the name being fixed.</summary>
	public class NamespaceSuggestion
	{
		public string Namespace, CaseFixedIdentifier, ExtraReference;

		public override bool Equals (object obj) => obj is NamespaceSuggestion o && o.Namespace == Namespace && o.CaseFixedIdentifier == CaseFixedIdentifier && o.ExtraReference == ExtraReference;
		public override int GetHashCode () => (Namespace ?? "").GetHashCode() ^ (CaseFixedIdentifier ?? "").GetHashCode() ^ (ExtraReference ?? "").GetHashCode();
	}

	/// <summary>What a chosen quick fix does to the editor.</summary>
	public class CodeChangeAction
	{
		public readonly int Offset, Length;
		public readonly string Text;
		public string[] NamespacesToAdd = new string[0];
		public string[] ReferencesToAdd = new string[0];
		/// <summary>Edits in editor offsets: start, length, new text.</summary>
		public Tuple<int, int, string>[] TextReplacements = new Tuple<int, int, string>[0];
		public bool LeaveCaret;

		public CodeChangeAction () { }
		public CodeChangeAction (int offset, int length, string text) { Offset = offset; Length = length; Text = text; }
	}

	/// <summary>One quick fix: its title, and the action made when it is chosen (null for a heading).</summary>
	public class CodeChangeSuggestion
	{
		public readonly string Text;
		public readonly Func<CodeChangeAction> Action;

		public CodeChangeSuggestion (string text, Func<CodeChangeAction> action) { Text = text; Action = action; }
		public CodeChangeSuggestion (Func<CodeChangeAction> action, string text) : this (text, action) { }
	}

	/// <summary>The quick fixes for one editor range.</summary>
	public class CodeChangeSuggestions
	{
		public readonly int Offset, Length;
		public readonly CodeChangeSuggestion[] Suggestions;

		public CodeChangeSuggestions (int offset, int length, CodeChangeSuggestion[] suggestions) { Offset = offset; Length = length; Suggestions = suggestions; }
	}

	/// <summary>The CLR hosting interface ICLRMetaHost, as far as ClrHostLocator uses it.</summary>
	[System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid ("D332DB9E-B9B3-4125-8207-A14884F53216")]
	[System.Runtime.InteropServices.InterfaceType (System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
	public interface IClrMetaHost
	{
		[return: System.Runtime.InteropServices.MarshalAs (System.Runtime.InteropServices.UnmanagedType.Interface)]
		object GetRuntime ([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs (System.Runtime.InteropServices.UnmanagedType.LPWStr)] string version,
			[System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs (System.Runtime.InteropServices.UnmanagedType.LPStruct)] Guid interfaceId);
	}
}
