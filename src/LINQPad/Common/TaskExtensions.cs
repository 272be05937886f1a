using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace LINQPad
{
	public static class TaskExtensions
	{
		/// <summary>ConfigureAwait(false): the continuation need not return to the caller's context.</summary>
		public static ConfiguredTaskAwaitable<T> CAF<T> (this Task<T> task) => task.ConfigureAwait (false);
		public static ConfiguredTaskAwaitable CAF (this Task task) => task.ConfigureAwait (false);

		/// <summary>Blocks until the task ends and returns its result, throwing its own exception.</summary>
		public static T GetResult<T> (this Task<T> task) => task.GetAwaiter().GetResult();
	}
}
