/*
 * Supplies a UserProgram that does nothing. Parsing and emitting each finish at once with a single
 * diagnostic saying the query language is not installed, parsing is always reported complete, and
 * keyword lists are empty.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Threading;

#nullable disable

namespace LINQPad.LanguageServices
{
	#region NullProgram
	/// <summary>
	/// A program that implements the interface, but does nothing. Used to avoid having to check for null.
	/// </summary>
	public class NullProgram : UserProgram
	{
		public NullProgram (ProgramInput input) : base (input) { }

		/// <summary>
		/// EmitAsync and ParseAsync ignore their arguments and return already-finished tasks, so
		/// callers never wait.
		/// </summary>
		public override Task<SourceDiagnostic[]> EmitAsync (string outputPath, CancellationToken cancelToken) => Task.FromResult (new[] { new SourceDiagnostic (false, "This query language is not installed") });

		public override Task<SourceDiagnostic[]> ParseAsync (CancellationToken cancelToken) => Task.FromResult (new[] { new SourceDiagnostic (false, "This query language is not installed") });

		public override bool IsParseComplete => true;

		public override string SourceFileExtension => "read";

		public override string[] GetKeywords() => new string [0];

		public override string[] GetContextualKeywords() => new string[0];
	}

	#endregion
}
