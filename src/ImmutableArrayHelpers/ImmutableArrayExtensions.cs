/*
 * Extension helpers that turn sequences into immutable arrays, mapping a null sequence or a
 * default (uninitialised) array to an empty array so callers always get a usable value.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using LINQPad.LanguageServices;

namespace ImmutableArrayHelpers
{
	static class ImmutableArrayExtensions
	{
		public static ImmutableArray<T> ToImmutableArray<T> (this IEnumerable<T> items)
																														{ return ImmutableArray.CreateRange (items); }
		internal static ImmutableArray<T> ToImmutableArrayOrEmpty<T> (this IEnumerable<T> items)
																														{ return items == null ? ImmutableArray.Create<T>() : ImmutableArray.CreateRange (items); }
		/// <summary>
		/// A default ImmutableArray has no backing array and throws on most operations, unlike an
		/// empty one.
		/// </summary>
		internal static ImmutableArray<T> EnsureNotDefault<T> (this ImmutableArray<T> array)
																														{ return array.IsDefault ? ImmutableArray.Create<T>() : array; }
	}
}
