/*
 * Keeps an ordered list of global::D.c entries together with a title, a priority byte and an
 * enabled flag. Every list operation is passed straight to one inner List, so order, duplicates
 * and index checks behave as in List<T>.
 */
using System;
using System.Collections.Generic;
using System.Collections;
namespace App.Collections
{
	public class ItemList : IList<global::D.c>, ICollection<global::D.c>, IEnumerable<global::D.c>, IEnumerable
	{
		/// <summary>
		/// Created in the constructor and never replaced, so all members below act on the same List
		/// instance.
		/// </summary>
		private IList<global::D.c> items;
		public bool Enabled
		{
			get;
			set;
		}
		public string Title
		{
			get;
			set;
		}
		/// <summary>
		/// Being a byte, it ranges from 0 to 255.
		/// </summary>
		public byte Priority
		{
			get;
			set;
		}
		public global::D.c this[int index]
		{
			get
			{
				return items[index];
			}
			set
			{
				items[index] = value;
			}
		}
		public ItemList()
		{
			items = new List<global::D.c>();
			// Title never reads as null; Enabled and Priority keep their defaults, false and 0.
			Title = "";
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
			get
			{
				// Always false, because the inner collection is a writable List.
				return items.IsReadOnly;
			}
		}
		public int IndexOf(global::D.c item)
		{
			return items.IndexOf(item);
		}
		public void Insert(int index, global::D.c item)
		{
			items.Insert(index, item);
		}
		public void RemoveAt(int index)
		{
			items.RemoveAt(index);
		}
		public void Add(global::D.c item)
		{
			items.Add(item);
		}
		public void Clear()
		{
			items.Clear();
		}
		public bool Contains(global::D.c item)
		{
			return items.Contains(item);
		}
		public void CopyTo(global::D.c[] array, int arrayIndex)
		{
			items.CopyTo(array, arrayIndex);
		}
		public bool Remove(global::D.c item)
		{
			return items.Remove(item);
		}
		public IEnumerator<global::D.c> GetEnumerator()
		{
			return items.GetEnumerator();
		}
		/// <summary>
		/// Returns the same enumerator as the generic version, so both walk the entries in index
		/// order.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}
}
