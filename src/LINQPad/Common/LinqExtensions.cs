using System.Collections.Generic;
using System.Linq;

namespace LINQPad
{
	public static class LinqExtensions
	{
		/// <summary>The non-null values among the first and the rest, as an array.</summary>
		public static T[] Coalesce<T> (this T first, params T[] rest) => new[] { first }.Concat (rest).Where (x => x != null).ToArray();

		public static bool In<T> (this T value, params T[] values) => values.Contains (value);

		/// <summary>Puts the item before the sequence; with skipNull, a null item adds nothing.</summary>
		public static IEnumerable<T> Prepend<T> (this IEnumerable<T> source, T item, bool skipNull) =>
			skipNull && item == null ? source : new[] { item }.Concat (source);

		/// <summary>Puts the item after the sequence; with skipNull, a null item adds nothing.</summary>
		public static IEnumerable<T> Append<T> (this IEnumerable<T> source, T item, bool skipNull) =>
			skipNull && item == null ? source : source.Concat (new[] { item });
	}
}
