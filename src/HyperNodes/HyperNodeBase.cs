/*
 * Base for nodes whose equality and hash come only from the key each subclass returns from GetKey.
 * Nodes with equal keys therefore act as one entry in hashed collections, whatever their Level or
 * NodeFactory.
 */
using ActiproSoftware.SyntaxEditor;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using System;

namespace HyperNodes
{
	abstract class HyperNodeBase
	{
		public abstract bool IsMatch (int value);
		
		public readonly Func<int, Hyperlinq.HNode> NodeFactory;
		public readonly int Level;
		public abstract object GetKey();

		protected HyperNodeBase (Func<int, Hyperlinq.HNode> nodeFactory, int level)
		{
			NodeFactory = nodeFactory;
			Level = level;
		}

		public override bool Equals (object obj)
		{
			var other = obj as HyperNodeBase;
			if (other == null) return false;
			
			return object.Equals (GetKey(), other.GetKey());
		}

		public override int GetHashCode()
		{
			return GetKey() == null ? 0 : GetKey().GetHashCode();
		}
	}
}
