using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Diarium
{
	/// <summary>
	/// An ObservableCollection that adds several items with a single Add notification.
	/// </summary>
	public class ObservableRangeCollection<T> : ObservableCollection<T>
	{
		public ObservableRangeCollection() { }

		public ObservableRangeCollection(IEnumerable<T> items) : base(items) { }

		/// <summary>
		/// Appends the items and raises one Add that carries all of them and the index of the
		/// first; nothing is raised for an empty range.
		/// </summary>
		public void AddRange(IEnumerable<T> items)
		{
			CheckReentrancy();

			var added = items.ToList();
			if (added.Count == 0)
			{
				return;
			}

			var startIndex = Count;
			foreach (var item in added)
			{
				Items.Add(item);
			}

			OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
			OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, (IList)added, startIndex));
		}
	}
}
