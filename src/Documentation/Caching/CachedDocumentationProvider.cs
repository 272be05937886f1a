/*
 * Serves XML documentation text to Roslyn from one or more documentation files. For each file it
 * keeps an index from a 16-byte SHA1 prefix of each member ID to the byte offset of that member's
 * <member> element. Providers are shared through a static weak-reference table keyed by their
 * first path. Any further paths form a chain of nested providers, which are asked in order when
 * the current file has no entry. A lookup hashes the ID and rebuilds the index when the file's
 * write time has changed. It then seeks to the stored offset and reads that single element, all
 * under a per-instance lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;

namespace Documentation.Caching
{
	class CachedDocumentationProvider : Microsoft.CodeAnalysis.DocumentationProvider
	{
		/// <summary>
		/// Keyed case-insensitively by the first documentation path. The weak references let unused
		/// providers be collected, and a dead entry is overwritten by the next request for that
		/// path.
		/// </summary>
		static Dictionary<string, WeakReference<CachedDocumentationProvider>> AllInstances = new Dictionary<string, WeakReference<CachedDocumentationProvider>>(StringComparer.OrdinalIgnoreCase);

		public static CachedDocumentationProvider GetForReferences(object parm)
			=> GetOrCreate(LINQPad.ReferenceManager.FindDocumentationFiles((string)parm));

		/// <summary>
		/// Element 0 of the path array is the key. Returns null for a null or empty array or a null
		/// first path. The lock makes concurrent requests for one path receive the same live
		/// instance.
		/// </summary>
		public static CachedDocumentationProvider GetOrCreate(object parm)
		{
			var files = (object[])parm;
			if (files == null || files.Length == 0) return null;

			var path = (string)files[0];
			if (path == null) return null;
			
			lock (AllInstances)
			{
				CachedDocumentationProvider doc;

				if (AllInstances.TryGetValue(path, out var weakDoc) && weakDoc.TryGetTarget(out doc))
					return doc;

				doc = new CachedDocumentationProvider((string[])parm);
								
				AllInstances[path] = new WeakReference<CachedDocumentationProvider>(doc);

				return doc;
			}
		}


		readonly object gate = new object();
		public readonly object PrimaryPath;
		readonly SHA1 Hasher = SHA1.Create();

		readonly CachedDocumentationProvider Extra;

		/// <summary>
		/// Builds a chain in which the first path is this provider's own file and each remaining
		/// path becomes a nested provider, so [a, b, c] gives a → b → c. Only the head is
		/// registered in AllInstances.
		/// </summary>
		CachedDocumentationProvider(string[] files)
		{
			if (files.Length > 1)
				Extra = new CachedDocumentationProvider(files.Skip(1).ToArray());

			PrimaryPath = files.First();
		}

		public override bool Equals(object obj)
		{
			// Equality and hashing depend only on PrimaryPath, compared case-sensitively.
			return obj is CachedDocumentationProvider doc && (string)doc.PrimaryPath == (string)PrimaryPath;
		}

		public override int GetHashCode() => PrimaryPath.GetHashCode();
		
		public string Lookup(string id)
			=> GetDocumentationForSymbol(id, CultureInfo.CurrentCulture, default);

		protected override string GetDocumentationForSymbol(string documentationMemberID, CultureInfo preferredCulture, CancellationToken cancellationToken = default)
		{
			var docs = GetOwnDocumentationForSymbol(documentationMemberID, cancellationToken);
			// An empty string means "no entry", so a miss falls through to Extra. The last
			// provider in the chain returns "" rather than null, and preferredCulture is only
			// passed along.
			if (docs == "")
				return Extra != null ? Extra.GetDocumentationForSymbol(documentationMemberID, preferredCulture, cancellationToken) : docs;
			
			return docs;
		}

		string GetOwnDocumentationForSymbol(string documentationMemberID, CancellationToken cancellationToken = default)
		{
			// Cancellation is checked once here; index rebuilds and file reads are not
			// interrupted.
			cancellationToken.ThrowIfCancellationRequested();

			Guid hashId;

			// Serialises use of the shared hasher, index rebuilds and reads of MemberOffsets for
			// this provider.
			lock (gate)
			{
				// Takes the first 16 of SHA1's 20 bytes over the UTF-8 ID, exactly as BuildIndex
				// does, so keys match.
				hashId = new Guid(Hasher.ComputeHash(Encoding.UTF8.GetBytes(documentationMemberID)).Take(16).ToArray());
				return GetDoc();
			}

			string GetDoc()
			{
				if (!UpdateCache())
					return "";
				
				if (!MemberOffsets.TryGetValue(hashId, out var offset))
					return "";

				try
				{
					// Reopens the file on every lookup, seeks to the indexed '<' and reads that
					// element with its children as a fragment. Any IO or XML error counts as not
					// found.
					using (var fs = File.OpenRead((string)PrimaryPath))
					{
						fs.Position = offset;
						var settings = new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment };
						
						using (var reader = XmlReader.Create(fs, settings))
						{
							reader.MoveToContent();
							return XNode.ReadFrom(reader).ToString();
						}
					}

				}
				catch
				{
					return "";
				}
			}
		}

		DateTime cachedModTime;
		/// <summary>
		/// Both fields are read and replaced only under gate.
		/// </summary>
		Dictionary<Guid, int> MemberOffsets;

		bool UpdateCache()
		{
			var file = new FileInfo((string)PrimaryPath);
			if (!file.Exists)
				return false;
			
			// Rebuilds on first use or whenever the write time differs from the recorded one, so
			// an edited file is re-indexed on its next lookup.
			if (MemberOffsets == null || file.LastWriteTimeUtc != cachedModTime)
			{
				MemberOffsets = BuildIndex((string)PrimaryPath);
				cachedModTime = file.LastWriteTimeUtc;
			}

			return true;
		}

		Dictionary<Guid, int> BuildIndex(string path)
		{
			// Scan for '<member name="*">'

			var index = new Dictionary<Guid, int>();
			var content = File.ReadAllBytes(path);
			
			var inMemReader = new MemoryStream(content);

			// try optimizing by fully reading the file into memory, then scanning into memory.

			for (int i = 0; i < content.Length - 20; i++)
			{
				// The scan stops 20 bytes early, which keeps i+13 in range. The fast path needs
				// '<member', one whitespace byte, then name=" exactly.
				if (content[i] == '<' && content[i + 1] == 'm' && content[i + 2] == 'e' && content[i + 3] == 'm' && content[i + 4] == 'b' && content[i + 5] == 'e' && content[i + 6] == 'r' && Char.IsWhiteSpace((char)content[i + 7]))
				{
					//  try to match name="
					if (content[i + 8] == 'n' && content[i + 9] == 'a' && content[i + 10] == 'm' && content[i + 11] == 'e' && content[i + 12] == '=' && content[i + 13] == '\"')
					{
						int j = i + 14;
						while (j < content.Length && content[j] != '"')
							j++;

						// For <member name="M:A.B"> at i, j stops at the closing quote and str is
						// "M:A.B". The hash then maps to i, and the scan resumes at j+2.
						var str = Encoding.UTF8.GetString(content, i + 14, j - i - 14);

						index[new Guid(Hasher.ComputeHash(Encoding.UTF8.GetBytes(str)).Take(16).ToArray())] = i;

						i = j + 1; // our loop increments will add 1
					}
					else                   
					{
						try
						{
							// attempt to parse with XmlReader and modify our loop iteration position
							inMemReader.Position = i;

							// Any other layout is parsed from offset i in the in-memory copy. If
							// the parse fails, the scan steps past '<member'.
							var reader = XmlReader.Create(inMemReader, new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment });
							reader.Read();

							string nameAttribute = reader.GetAttribute("name");
							if (nameAttribute != null)
							{
								index[new Guid(Hasher.ComputeHash(Encoding.UTF8.GetBytes(nameAttribute)).Take(16).ToArray())] = i;
								i += 7 + nameAttribute.Length; // our loop increments will make us resume along the >
							}
						}
						catch
						{
							i += 8;
						}
					}
				}
			}

			return index;
		}		
	}
}
