/*
 * Collects diagnostics on a worker thread under a caller-plus-timeout token, then returns the
 * start of the earliest diagnostic past the caret, or null.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ActiproSoftware.SyntaxEditor;
using LINQPad;

namespace RoslynServices {
	internal abstract partial class CompletionBridge {
		public async Task<int?> FindOffsetAsync(CancellationToken cancelToken) {

			// Cancels when either the caller cancels or 500 ms pass.
			using var timeoutSource = new CancellationTokenSource(500);
			using var linkedSource = CancellationTokenSource.CreateLinkedTokenSource(cancelToken, timeoutSource.Token);
			var withTimeout = linkedSource.Token;

			var diagnostics = await Task.Run(() => GetParseData().Compilation.GetDiagnostics(withTimeout)).CAF();
			if(cancelToken.IsCancellationRequested)
				return null;
			int? roslynOffset = TryGetOffset(GetEditor().Caret.Offset);

			if(!roslynOffset.HasValue)
				return null;

			foreach (var diag in
				from d in diagnostics
				orderby d.Location.SourceSpan.Start
				where d.Location.SourceSpan.Start > roslynOffset.Value
				select (TextRange?)d.Location.SourceSpan.ToTextRange())
				return diag.Value.StartOffset;

			return null;
		}
	}
}
