/*
 * Suggests namespaces and assembly paths for an identifier from two static tables, which must be
 * assigned before use; until the main table is set, the result is empty. Table entries are
 * semicolon-separated: namespace, assembly file and an optional case-corrected identifier. Each
 * assembly file is looked up in the runtime directory, then in its WPF subfolder, and entries
 * whose file is in neither are dropped.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using LINQPad;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Windows.Forms;
using Microsoft.CodeAnalysis.Completion;
using Microsoft.CodeAnalysis.Text;
using System.IO;

namespace LINQPad.LanguageServices
{
	public static class TypeResolver
	{
        public static Dictionary<string, string[]> AutoRefLookup;
		public static ILookup<string, string> AutoRefCaseLookup;
		
		static readonly string rootFolder = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
		
		internal static List<NamespaceSuggestion> FindNamespaceSuggestions(string identifierName)
		{
			if (AutoRefLookup == null) return new List<NamespaceSuggestion>();
			if (!AutoRefLookup.TryGetValue(identifierName, out var results))
			{
			
						if (!AutoRefCaseLookup.Contains(identifierName)) return new List<NamespaceSuggestion>();

						// Each key that the case table gives for the identifier is used to fetch
						// main-table entries, and a resource string plus that key is appended to
						// each.
						var caseFixed = AutoRefCaseLookup[identifierName].SelectMany(s => AutoRefLookup[s].Select(r => r + LookupString(52220) + s));
						results = caseFixed.ToArray();
			}

			return results.Select(r => new {r, split = r.Split(';')})
				.Select(a => new {a, fullPath = FindFullPath(a.split[1])})
				.Where(a => a.fullPath != null)
				.Select(a => new NamespaceSuggestion
				{
					Namespace = a.a.split[0],
					ExtraReference = a.fullPath,
					CaseFixedIdentifier = a.a.split.Length > 2 ? a.a.split[2] : null
				}).ToList();
		}

		public static string FindFullPath(string file)
		{
			// The trimmed name gets a resource-string suffix before both folder checks.
			file = file.Trim();
			file = file + LookupString(14860);

			string path = null;

			path = Path.Combine(rootFolder, file);
			if (File.Exists(path))
			{
			}
			else
			{
				path = Path.Combine(rootFolder, @"WPF\" + file);
                    
				if (!File.Exists(path))
				{
					// When neither folder holds the file, null is returned, so the non-null
					// filter above drops the suggestion.
					return null;
				}
			}

			return path;
		}

		public static void WarmupEngine(string[] extraSharedRefs)
		{
			
		}

		internal static string LookupString(int id)
		{
			return ResourceStrings.StringTable.GetString(id);
		}
	}
}
