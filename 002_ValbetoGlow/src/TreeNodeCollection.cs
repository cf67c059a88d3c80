/*
 * Keeps an ordered list of TreeNode items for a node or Tree owner and mirrors it into the owner's
 * Controls, so the owner holds each listed node as a child control. Adding or replacing attaches a
 * node if it is missing. Removing detaches it only when no other slot still holds it.
 */
using System;
using System.Web.UI;
using System.Collections;
using System.Collections.Generic;

namespace Valbeto.Glow
{
	public class TreeNodeCollection : IList<TreeNode>
	{
		internal List<TreeNode> items;
		/// <summary>
		/// Receives the nodes as child controls; the two constructors differ only in the owner's
		/// type.
		/// </summary>
		internal Control owner;

		public TreeNodeCollection(TreeNode node)
		{
			items = new List<TreeNode>();
			owner = node;
		}

		public TreeNodeCollection(Tree tree)
		{
			items = new List<TreeNode>();
			owner = tree;
		}

		/// <summary>
		/// Linear scan with ordinal string equality; the first match wins, and -1 means no match.
		/// </summary>
		public int IndexOfValue(string value)
		{
			for(int i = 0; i < Count; i++)
			{
				if (this[i].Value == value)
				{
					return i;
				}
			}
			return -1;
		}

		#region IList<TreeNode> Members

		public int IndexOf(TreeNode item)
		{
			return items.IndexOf(item);
		}

		public void Insert(int index, TreeNode item)
		{
			items.Insert(index, item);
			if (!owner.Controls.Contains(item))
				owner.Controls.Add(item);
		}

		public void RemoveAt(int index)
		{
			TreeNode node = null;
			if (index >= 0 && index < Count)
			{
				node = this[index];
			}
			// For an out-of-range index this throws before any control is touched, so the null
			// node is never used.
			items.RemoveAt(index);
			// The same node may sit at several indexes, so its control stays while any copy
			// remains.
			if (!Contains(node) && owner.Controls.Contains(node))
			{
				owner.Controls.Remove(node);
			}
		}

		public TreeNode this[int index]
		{
			get
			{
				return items[index];
			}
			set
			{
				// The old node is read before overwriting so it can be detached afterwards; if
				// value is the same node, Contains keeps it attached.
				TreeNode node = this[index];
				items[index] = value;
				if (!owner.Controls.Contains(value))
				{
					owner.Controls.Add(value);
				}
				if (!Contains(node) && owner.Controls.Contains(node))
				{
					owner.Controls.Remove(node); 
				}
			}
		}

		#endregion

		#region ICollection<TreeNode> Members

		public void Add(TreeNode item)
		{
			items.Add(item);
			if (!owner.Controls.Contains(item))
				owner.Controls.Add(item);
		}

		public void Clear()
		{
			items.Clear();
			// Runs backwards so RemoveAt doesn't shift unvisited indexes; every TreeNode child of
			// the owner is removed, even one not added here, while other controls stay.
			for (int i = owner.Controls.Count - 1; i >= 0; i--)
			{
				if (owner.Controls[i] is TreeNode)
				{
					owner.Controls.RemoveAt(i);
				}
			}
		}

		public bool Contains(TreeNode item)
		{
			return items.Contains(item);
		}

		public void CopyTo(TreeNode[] array, int arrayIndex)
		{
			items.CopyTo(array,arrayIndex);
		}

		public int Count
		{
			get { return items.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public bool Remove(TreeNode item)
		{
			bool removed = items.Remove(item);
			if (!Contains(item) && owner.Controls.Contains(item))
			{
				owner.Controls.Remove(item);
			}
			return removed;
		}

		#endregion

		#region IEnumerable<TreeNode> Members

		public IEnumerator<TreeNode> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}

		#endregion
	}
}
