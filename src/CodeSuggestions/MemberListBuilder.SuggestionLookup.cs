/*
 * Finds code-change suggestions for a diagnostic position, and finds namespaces that would resolve
 * an unknown identifier. The state machine first asks the owner for code fixes. Only when that
 * returns null without cancellation does it fall back to the slower suggestion lookup, and its
 * state field records which await to resume. The collector holds the position, compilation,
 * identifiers and result lists as shared fields. It filters diagnostics near the offset, scans the
 * named types of the referenced assemblies for exact or case-insensitive name matches, and turns
 * each namespace it finds into a suggestion over the start/length span.
 */
using ActiproSoftware.SyntaxEditor;
using Hyperlinq;
using LINQPad;
using LINQPad.LanguageServices;
using LinqPadSymbols;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace CodeSuggestions
{
	internal abstract partial class MemberListBuilder
	{
		private sealed partial class CodeChangeStateMachine : IAsyncStateMachine
		{
			/// <summary>
			/// State values are -1 while running, 0 while suspended on the code-fix await, 1 while
			/// suspended on the slow-suggestion await, and -2 when finished. Both awaits share the
			/// single awaiter field, so each resume clears it, sets -1 and continues in the branch
			/// that matches the saved state.
			/// </summary>
			void IAsyncStateMachine.MoveNext()
			{
				int currentState = this.state;
				CodeChangeSuggestions result;
				try
				{
					if (currentState != 1)
					{
						ConfiguredTaskAwaitable<CodeChangeSuggestions>.ConfiguredTaskAwaiter firstAwaiter;
						if (currentState != 0)
						{
							ConfiguredTaskAwaitable<CodeChangeSuggestions> configuredTaskAwaitable = this.owner.GetCodeFixes(this.diagnostics, this.roslynOffset, this.cancelToken).CAF();
							firstAwaiter = configuredTaskAwaitable.GetAwaiter();
							if (!firstAwaiter.IsCompleted)
							{
								// The state and awaiter must be stored before the continuation is
								// registered, because MoveNext may run again as soon as the call
								// below schedules it; returning leaves the task pending.
								currentState = (this.state = 0);
								this.awaiter = firstAwaiter;
								MemberListBuilder.CodeChangeStateMachine stateMachine = this;
								this.builder.AwaitUnsafeOnCompleted<ConfiguredTaskAwaitable<CodeChangeSuggestions>.ConfiguredTaskAwaiter, MemberListBuilder.CodeChangeStateMachine>(ref firstAwaiter, ref stateMachine);
								return;
							}
						}
						else
						{
							firstAwaiter = this.awaiter;
							this.awaiter = default(ConfiguredTaskAwaitable<CodeChangeSuggestions>.ConfiguredTaskAwaiter);
							currentState = (this.state = -1);
						}
						this.fetchedSuggestions = firstAwaiter.GetResult();
						this.resultSuggestions = this.fetchedSuggestions;
						this.fetchedSuggestions = null;
						// Cancellation takes priority over any fetched result, so a cancelled
						// request completes with null even when fixes were found.
						if (this.cancelToken.IsCancellationRequested)
						{
							result = null;
						}
						else if (this.resultSuggestions != null)
						{
							result = this.resultSuggestions;
						}
						else
						{
							// A null result from the first lookup means no fixes, so the slower
							// lookup is tried with the same diagnostics, offset and token.
							ConfiguredTaskAwaitable<CodeChangeSuggestions> configuredTaskAwaitable = this.owner.GetSuggestionsSlow(this.diagnostics, this.roslynOffset, this.cancelToken).CAF();
							ConfiguredTaskAwaitable<CodeChangeSuggestions>.ConfiguredTaskAwaiter secondAwaiter = configuredTaskAwaitable.GetAwaiter();
							if (!secondAwaiter.IsCompleted)
							{
								currentState = (this.state = 1);
								this.awaiter = secondAwaiter;
								MemberListBuilder.CodeChangeStateMachine stateMachine = this;
								this.builder.AwaitUnsafeOnCompleted<ConfiguredTaskAwaitable<CodeChangeSuggestions>.ConfiguredTaskAwaiter, MemberListBuilder.CodeChangeStateMachine>(ref secondAwaiter, ref stateMachine);
								return;
							}
							this.currentSuggestions = secondAwaiter.GetResult();
							result = this.currentSuggestions;
						}
					}
					else
					{
						ConfiguredTaskAwaitable<CodeChangeSuggestions>.ConfiguredTaskAwaiter secondAwaiter = this.awaiter;
						this.awaiter = default(ConfiguredTaskAwaitable<CodeChangeSuggestions>.ConfiguredTaskAwaiter);
						currentState = (this.state = -1);
						this.currentSuggestions = secondAwaiter.GetResult();
						result = this.currentSuggestions;
					}
				}
				catch (Exception exception)
				{
					// Any exception from either lookup, including one rethrown by GetResult,
					// faults the returned task instead of escaping MoveNext.
					this.state = -2;
					this.builder.SetException(exception);
					return;
				}
				this.state = -2;
				this.builder.SetResult(result);
			}
			
			[DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
			}
		}
		
		/// <summary>
		/// Holds the inputs of one request (offsets, identifiers, existing usings, built-in
		/// namespaces) and its output lists, so each method needs only its single argument.
		/// </summary>
		private sealed class NamespaceSuggestionCollector
		{
			public int roslynOffset;
			
			public bool isAttribute;
			
			public Compilation comp;
			
			public MemberListBuilder provider;
			
			public CancellationToken cancelToken;
			
			public int offset;
			
			public string identifier;
			
			public string attributedIdentifier;
			
			public HashSet<string> existingUsings;
			
			public List<NamespaceSuggestion> suggestions;
			
			public List<NamespaceSuggestion> caseCorrectedSuggestions;
			
			public HashSet<string> builtIn;
			
			public int start;
			
			public int length;
			
			internal bool IsRelevantDiagnostic(Diagnostic d)
			{
				TextSpan span = d.Location.SourceSpan;
				// A diagnostic counts if its span covers roslynOffset and its id is in
				// IgnoredDiagnosticIds. For attributes it also counts if its span covers the next
				// position, its id is CS0616 and its invariant-culture message contains a closing
				// bracket.
				if (span.IntersectsWith(this.roslynOffset) && MemberListBuilder.IgnoredDiagnosticIds.Contains(d.Id))
				{
					return true;
				}
				return span.IntersectsWith(this.roslynOffset + 1) & this.isAttribute && d.Id == "CS0616" && d.GetMessage(CultureInfo.InvariantCulture).Contains("]");
			}
			
			internal bool CollectNamespaceSuggestions()
			{
				using (IEnumerator<MetadataReference> referenceEnumerator = this.comp.References.GetEnumerator())
				{
					while (referenceEnumerator.MoveNext())
					{
						MetadataReference metadataReference = referenceEnumerator.Current;
						IAssemblySymbol assemblySymbol = (IAssemblySymbol)this.comp.GetAssemblyOrModuleSymbol(metadataReference);
						INamespaceSymbol globalNamespace = assemblySymbol == null ? null : assemblySymbol.GlobalNamespace;
						using (IEnumerator<INamedTypeSymbol> typeEnumerator = this.provider.GetAllNamedTypes(globalNamespace).GetEnumerator())
						{
							while (typeEnumerator.MoveNext())
							{
								INamedTypeSymbol namedTypeSymbol = typeEnumerator.Current;
								if (this.cancelToken.IsCancellationRequested)
								{
									return true;
								}
								// Types in the global namespace have an empty containing name and
								// so nothing to import; types not accessible at offset are skipped
								// too.
								if (SymbolNameHelper.GetContainingName(namedTypeSymbol, "") == "" || !this.provider.GetSemanticModel().IsAccessible(this.offset, namedTypeSymbol))
								{
									continue;
								}
								if (namedTypeSymbol.Name == this.identifier || namedTypeSymbol.Name == this.attributedIdentifier)
								{
									// If the namespace of an exact match is already imported, the
									// scan stops with true and leaves the lists as collected so
									// far.
									if (this.existingUsings.Contains(SymbolNameHelper.GetContainingName(namedTypeSymbol, "")))
									{
										return true;
									}
									this.suggestions.Add(new NamespaceSuggestion
									{
										Namespace = SymbolNameHelper.GetContainingName(namedTypeSymbol, "")
									});
									continue;
								}
								if (!String.Equals(namedTypeSymbol.Name, this.identifier, StringComparison.InvariantCultureIgnoreCase) && !String.Equals(namedTypeSymbol.Name, this.attributedIdentifier, StringComparison.InvariantCultureIgnoreCase))
								{
									continue;
								}
								string name = namedTypeSymbol.Name;
								// For example, with identifier "obsolete", attributedIdentifier
								// "obsoleteAttribute" and type ObsoleteAttribute, the suffix is
								// dropped and CaseFixedIdentifier becomes "Obsolete". When both
								// identifiers are equal the name is kept whole.
								if (this.identifier != this.attributedIdentifier && name.EndsWith("Attribute"))
								{
									name = name.Substring(0, name.Length - "Attribute".Length);
								}
								this.caseCorrectedSuggestions.Add(new NamespaceSuggestion
								{
									Namespace = SymbolNameHelper.GetContainingName(namedTypeSymbol, ""),
									CaseFixedIdentifier = name
								});
							}
						}
					}
				}
				// False means the scan ended without cancellation and without finding an
				// already-imported exact match.
				return false;
			}
			
			internal bool IsNotBuiltIn(NamespaceSuggestion r)
			{
				return !this.builtIn.Contains<string>(r.Namespace);
			}
			
			internal CodeChangeSuggestion CreateExactSuggestion(NamespaceSuggestion ns)
			{
				// Both creators pass the same start, length and identifier; only the final flag
				// differs, true for exact-name matches and false for case-corrected ones.
				return this.provider.CreateNamespaceSuggestion(ns, this.start, this.length, this.identifier, true);
			}
			
			internal CodeChangeSuggestion CreateSuggestion(NamespaceSuggestion ns)
			{
				return this.provider.CreateNamespaceSuggestion(ns, this.start, this.length, this.identifier, false);
			}
		}
	}
}
