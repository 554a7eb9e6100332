/*
 * Base for model classes that raise PropertyChanged with the caller's member name. The event field
 * is NonSerialized, so subscribers are not serialized.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Cylevo.CS3.Model.Common
{
	[Serializable]
	public class NotifyPropertyChangedBase : INotifyPropertyChanged
	{
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			var handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
