/*
 * Holds an ordered list of OrderedListItem objects and keeps the owning list's Controls collection
 * in step with it. Adding, inserting or assigning an item also adds it as a child control if it is
 * not one yet. Removing or overwriting an entry removes its control only when no other slot still
 * holds the same item.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;

namespace Valbeto.Glow
{
	public class OrderedListItemCollection : IList<OrderedListItem>
	{
		internal List<OrderedListItem> items;
		internal OrderedList owningList;

		public OrderedListItemCollection(OrderedList list)
		{
			items = new List<OrderedListItem>();
			owningList = list;
		}

		/// <summary>
		/// Compares with string ==, which is ordinal and case-sensitive; returns the first matching
		/// index, or -1 if there is none.
		/// </summary>
		public int IndexOfValue(string value)
		{
			for (int index = 0; index < this.Count; index++)
			{
				if (this[index].Value == value)
				{
					return index;
				}
			}
			return -1;
		}

		/// <summary>
		/// Duplicates are judged by Value, not by reference, and the method stops at the first
		/// repeat; a null Value makes the dictionary throw.
		/// </summary>
		public bool ContainsDuplicates()
		{
			Dictionary<string, bool> set = new Dictionary<string,bool>();
			foreach (OrderedListItem item in this)
			{
				if (set.ContainsKey(item.Value))
				{
					return true;
				}
				set.Add(item.Value, true);
			}
			return false;
		}

		#region IList<OrderedListItem> Members

		public int IndexOf(OrderedListItem item)
		{
			return items.IndexOf(item);
		}

		public void Insert(int index, OrderedListItem item)
		{
			items.Insert(index, item);
			if (!owningList.Controls.Contains(item))
			{
				owningList.Controls.Add(item);
			}
		}

		public void RemoveAt(int index)
		{
			OrderedListItem item = null;
			// An out-of-range index leaves item null, so items.RemoveAt throws before Controls is
			// touched.
			if (index >= 0 && index < this.Count)
			{
				item = this[index];
			}
			items.RemoveAt(index);
			// Checked after removal, so if an item sits at indexes 0 and 3, removing index 0 keeps
			// its control.
			if (!Contains(item) && owningList.Controls.Contains(item))
			{
				owningList.Controls.Remove(item);
			}
		}

		public OrderedListItem this[int index]
		{
			get
			{
				return items[index];
			}
			set
			{
				// The old item is read before it is overwritten, so its control can be dropped if
				// no slot references it any more.
				OrderedListItem item = this[index];
				items[index] = value;
				if (!owningList.Controls.Contains(value))
				{
					owningList.Controls.Add(value);
				}
				if (!Contains(item) && owningList.Controls.Contains(item))
				{
					owningList.Controls.Remove(item);
				}
			}
		}

		#endregion

		#region ICollection<OrderedListItem> Members

		public void Add(OrderedListItem item)
		{
			items.Add(item);
			if (!owningList.Controls.Contains(item))
			{
				owningList.Controls.Add(item);
			}
		}

		public void Clear()
		{
			items.Clear();
			// Walks backwards so RemoveAt does not shift children not yet visited; every
			// OrderedListItem child is removed, even one not in items.
			for (int index = owningList.Controls.Count - 1; index >= 0; index--)
			{
				if (owningList.Controls[index] is OrderedListItem)
				{
					owningList.Controls.RemoveAt(index);
				}
			}
		}

		public bool Contains(OrderedListItem item)
		{
			return items.Contains(item);
		}

		public void CopyTo(OrderedListItem[] array, int arrayIndex)
		{
			items.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get
			{
				return items.Count; 
			}
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public bool Remove(OrderedListItem item)
		{
			// List.Remove drops only the first occurrence.
			bool removed = items.Remove(item);
			if (!Contains(item) && owningList.Controls.Contains(item))
			{
				owningList.Controls.Remove(item);
			}
			return removed;
		}

		#endregion

		#region IEnumerable<OrderedListItem> Members

		public IEnumerator<OrderedListItem> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}

		#endregion
	}
}
