using System;
using System.Collections.Generic;

namespace Dratavo.Common.Extensions
{
	/// <summary>
	/// A node whose children can be walked by EnumerableExtension.Traverse.
	/// </summary>
	public interface IChildren<out T>
	{
		IEnumerable<T> Children { get; }
	}

	/// <summary>
	/// One item of a tree built by EnumerableExtension.ProduceTrees: the item, its child nodes
	/// and its depth (0 for a root).
	/// </summary>
	public sealed class ImmutableTreeNode<T> : IChildren<ImmutableTreeNode<T>>
	{
		public ImmutableTreeNode(T item, ImmutableTreeNode<T>[] children, Int32 depth)
		{
			Item = item;
			Children = children;
			Depth = depth;
		}

		public T Item { get; }

		public IReadOnlyList<ImmutableTreeNode<T>> Children { get; }

		IEnumerable<ImmutableTreeNode<T>> IChildren<ImmutableTreeNode<T>>.Children => Children;

		public Int32 Depth { get; }
	}
}
