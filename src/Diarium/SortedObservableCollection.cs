using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Diarium
{
	/// <summary>
	/// Keeps its items in the order of their CompareTo. Add and Insert ignore the index they are
	/// given and place the item after all items that sort before or equal to it.
	/// </summary>
	public class SortedObservableCollection<T> : ObservableCollection<T> where T : IComparable<T>
	{
		public SortedObservableCollection() { }

		public SortedObservableCollection(IEnumerable<T> items)
		{
			AddRange(items);
		}

		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(SortedIndex(item, -1), item);
		}

		/// <summary>
		/// Each item is inserted at its sorted place and raises its own Add.
		/// </summary>
		public void AddRange(IEnumerable<T> items)
		{
			foreach (var item in items)
			{
				Add(item);
			}
		}

		/// <summary>
		/// Moves an item whose sort key changed (e.g. Selected, Occurrences or the sorting setting)
		/// to its place; raises Move only when the place differs.
		/// </summary>
		public void RearrangeItem(T item)
		{
			var oldIndex = IndexOf(item);
			if (oldIndex == -1)
			{
				return;
			}

			var newIndex = SortedIndex(item, oldIndex);
			if (newIndex != oldIndex)
			{
				Move(oldIndex, newIndex);
			}
		}

		/// <summary>
		/// The index the item gets in the list without the item at skipIndex (-1: none skipped).
		/// </summary>
		private int SortedIndex(T item, int skipIndex)
		{
			var result = 0;
			for (int i = 0; i < Count; i++)
			{
				if (i == skipIndex)
				{
					continue;
				}
				if (this[i].CompareTo(item) > 0)
				{
					break;
				}
				result++;
			}
			return result;
		}
	}
}
