/*
 * Checks whether a diagnostic falls on the name being looked up. It then scans the accessible
 * named types of every referenced assembly for exact or case-insensitive matches to identifier or
 * attributedIdentifier, filling suggestions and caseCorrectedSuggestions, which the remaining
 * methods filter and turn into code changes.
 */
using System;
using System.Globalization;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis.Diagnostics;
using LINQPad.LanguageServices;

namespace RoslynServices
{
	internal abstract partial class CodeEditorService
	{
		private sealed partial class NamespaceLookupState
		{
			internal bool IsInsideSuggestionSpan(Diagnostic d)
			{
				var span = d.Location.SourceSpan;

				// A diagnostic counts when its span meets roslynOffset and its Id is in NameParts.
				if (span.IntersectsWith(roslynOffset) && NameParts.Contains(d.Id))
					return true;

				span = d.Location.SourceSpan;

				// For attributes, a CS0616 diagnostic whose message contains ']' also counts when
				// its span meets the position one past roslynOffset.
				return span.IntersectsWith(roslynOffset + 1) && isAttribute && d.Id == "CS0616" && d.GetMessage(CultureInfo.InvariantCulture).Contains(']');
			}

			/// <summary>
			/// Returns true, ending the scan early, on cancellation or when an exact match is
			/// already in existingUsings, and false once every reference is scanned.
			/// </summary>
			internal bool CollectNamespaceSuggestions()
			{
				foreach (var mr in comp.References)
				{
					var a = (IAssemblySymbol)comp.GetAssemblyOrModuleSymbol(mr);

					foreach (var v in Owner.GetAllNamedTypes(a == null ? null : a.GlobalNamespace))
					{
						if (cancelToken.IsCancellationRequested)
							return true;

						// Types with an empty metadata name give no usable suggestion.
						if (LinqPadSymbols.SymbolNameHelper.GetContainingName(v, "") == "")
							continue;

						if (!Owner.GetSemanticModel().IsAccessible(offset, v))
							continue;

						if (v.Name == identifier || v.Name == attributedIdentifier)
						{
							if (existingUsings.Contains(LinqPadSymbols.SymbolNameHelper.GetContainingName(v, "")))
								return true;

							suggestions.Add(new NamespaceSuggestion { Namespace = LinqPadSymbols.SymbolNameHelper.GetContainingName(v, "") });
							continue;
						}

						if (!string.Equals(v.Name, identifier, StringComparison.InvariantCultureIgnoreCase) && !string.Equals(v.Name, attributedIdentifier, StringComparison.InvariantCultureIgnoreCase))
							continue;

						var txt = v.Name;

						// With identifier "Foo" and attributedIdentifier "FooAttribute", a type
						// named "fooAttribute" yields "foo".
						if (identifier != attributedIdentifier && txt.EndsWith("Attribute"))
							txt = txt.Substring(0, txt.Length - "Attribute".Length);

						caseCorrectedSuggestions.Add(new NamespaceSuggestion { Namespace = LinqPadSymbols.SymbolNameHelper.GetContainingName(v, ""), CaseFixedIdentifier = txt });
					}
				}

				return false;
			}

			internal bool IsNotBuiltIn(NamespaceSuggestion r) => !builtIn.Contains(r.Namespace);

			/// <summary>
			/// The two factories differ only in the final flag passed to CreateNamespaceSuggestion.
			/// </summary>
			internal CodeChangeSuggestion CreateUsingSuggestion(NamespaceSuggestion ns) => Owner.CreateNamespaceSuggestion(ns, start, length, identifier, true);

			internal CodeChangeSuggestion CreateQualifiedSuggestion(NamespaceSuggestion ns) => Owner.CreateNamespaceSuggestion(ns, start, length, identifier, false);
		}
	}
}
