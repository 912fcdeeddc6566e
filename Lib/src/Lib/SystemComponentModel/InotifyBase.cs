/*
 * Base for bindable classes; NotifyPropertyChanged called without an argument reports the calling
 * property's name, for example "Probability" from that setter.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Lib.SystemComponentModel {
	public class InotifyBase : INotifyPropertyChanged {
		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "") {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
