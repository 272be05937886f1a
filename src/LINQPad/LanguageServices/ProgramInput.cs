/*
 * Bundles the source text, output path, reference list and build flags into one object whose
 * fields are set once in the constructor; the assembly name is derived from the output path.
 */
using System.Collections.Generic;
using System.IO;

namespace LINQPad.LanguageServices
{
	public class ProgramInput : InstanceTrackedObject
	{
		public readonly string Source;
		public readonly string AssemblyPath;
		public readonly IEnumerable<string> References;
		public readonly bool IsExe, X86, Optimize, StrictVBMode, EmitXmlDocFile;
		public readonly int[] EditorLineOffsets;
		public readonly int EditorStartLine;
		public readonly int IndentationOffset;
		public readonly DataContextStatus DataContextStatus;

		/// <summary>
		/// Recomputed on every read, so "out/query.dll" yields "query", and a null AssemblyPath
		/// yields null.
		/// </summary>
		public string AssemblyName { get { return Path.GetFileNameWithoutExtension (AssemblyPath); } }

		public ProgramInput(string source, string assemblyPath, IEnumerable<string> references, bool isExe, bool x86,
							bool optimize, bool strictVBMode, bool emitXmlDocFile, int[] editorLineOffsets,
							int editorStartLine, int indentationOffset, DataContextStatus dataContextStatus)
		{
			this.AssemblyPath = assemblyPath;
			this.Source = source;
			// Stored as passed and not materialized here, so a lazy sequence is not enumerated at
			// construction.
			this.References = references;
			this.IsExe = isExe;
			this.X86 = x86;
			this.Optimize = optimize;
			this.StrictVBMode = strictVBMode;
			this.EmitXmlDocFile = emitXmlDocFile;
			// The array is kept by reference, so readonly blocks reassignment but not later
			// changes to its elements.
			this.EditorLineOffsets = editorLineOffsets;
			this.EditorStartLine = editorStartLine;
			this.IndentationOffset = indentationOffset;
			this.DataContextStatus = dataContextStatus;
		}
	}
}
