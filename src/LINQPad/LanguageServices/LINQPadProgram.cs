/*
 * Defines the base that a language program derives from: it keeps its input, and subclasses supply
 * parsing, emitting, the source file extension and keyword lists, while semantic highlights and
 * member listing default to empty results.
 */
using System.Threading;
using System.Threading.Tasks;

namespace LINQPad.LanguageServices
{
	/// <summary>
	/// One member entry with its parameter text and line, as returned by GetMembers.
	/// </summary>
	public class MemberReference
	{
		public string Name;
		public string ParamText;
		public int Line;
	}


	public abstract class UserProgram : InstanceTrackedObject
	{
		public readonly ProgramInput Input;

		protected UserProgram (ProgramInput input)
		{
			Input = input;
		}

		public abstract string SourceFileExtension { get; }

		public virtual Task<HighlightInfo[]> GetSemanticHighlights (CancellationToken cancelToken) => Task.FromResult (new HighlightInfo[0]);

		public virtual Task<MemberReference[]> GetMembers (CancellationToken cancelToken = default) => Task.FromResult (new MemberReference[0]);

		public abstract bool IsParseComplete { get; }

		public abstract Task<SourceDiagnostic[]> ParseAsync (CancellationToken cancelToken);
		public abstract Task<SourceDiagnostic[]> EmitAsync (string outputPath, CancellationToken cancelToken);
		
		public abstract string[] GetKeywords();
		public abstract string[] GetContextualKeywords();
	}
}
