/*
 * Base for view models that raise INotifyPropertyChanged when a property's backing field actually
 * changes, so WPF bindings refresh.
 */
using System;
using System.ComponentModel;

namespace DrateVan.PhonTunes.Common
{
	public class BindableBase : INotifyPropertyChanged
	{
		/// <summary>
		/// Stores and notifies only when object.Equals finds the values differ, and returns whether
		/// it did.
		/// </summary>
		protected virtual bool SetProperty<T>(ref T storage, T value,
												string propertyName)
		{
			if (!object.Equals(storage, value))
			{
				storage = value;
				OnPropertyChanged(propertyName);
				return true;
			}
			return false;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			// With no subscribers there is nothing to raise, so nothing happens.
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new
					PropertyChangedEventArgs(propertyName));
		}
	}
}
