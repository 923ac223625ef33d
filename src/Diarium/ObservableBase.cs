using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Diarium
{
	/// <summary>
	/// Base of the model classes that views bind to. It adds no public properties, so sqlite-net
	/// maps no extra column for it.
	/// </summary>
	public abstract class ObservableBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Also called from outside, for values that are set directly, e.g. DiaryTag.Selected.
		/// </summary>
		public void RaisePropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
