using System;
using System.Threading;
using System.Threading.Tasks;

namespace LINQPad.Threading
{
	/// <summary>Starts its task on the first request and hands the same task to every later one.</summary>
	public class LazyTask<T>
	{
		readonly Func<CancellationToken, Task<T>> factory;
		readonly object gate = new object();
		Task<T> task;

		public LazyTask (Func<CancellationToken, Task<T>> factory) { this.factory = factory; }

		/// <summary>True once the task has run to completion.</summary>
		public bool HasValue => task != null && task.Status == TaskStatus.RanToCompletion;

		/// <summary>A cancelled or failed start is made again on the next request.</summary>
		public Task<T> GetValue (CancellationToken cancelToken)
		{
			lock (gate)
			{
				if (task == null || task.IsCanceled || task.IsFaulted)
					task = factory (cancelToken);
				return task;
			}
		}
	}
}
