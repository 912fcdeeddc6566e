using System;
using System.Collections.Generic;
using DbTools;
using Lib.SystemComponentModel;

namespace Lib.SettingsTools {
	/// <summary>
	/// One setting: a value stored in the settings database under its key name.
	/// Setting Value does not store it; Save does.
	/// </summary>
	public class SettingsItem<T> : InotifyBase, ISettingItem {
		private readonly ISettingsDbStorage _parentDb;
		private readonly object _lock = new object();
		private T _value;

		public event EventHandler<SettingsChangedArgs<T>> ValueChangedEvent;

		public SettingsItem(ISettingsDbStorage parentDb, string caption, T defaultValue, Keys dataBaseKey, eSettingsGroups group,
			string dialogRelation = null, ISettingItem dependingSettingsItem = null, string comment = null) {
			_parentDb = parentDb;
			// The default lives only in memory until Save; the database is not touched here.
			_value = defaultValue;
			Name = caption;
			DbKey = dataBaseKey;
			Group = group;
			ControlName = dialogRelation;
			DependingSettingsItem = dependingSettingsItem;
			Comment = comment;
		}

		public string Name { get; set; }
		public string Comment { get; set; }
		public Keys DbKey { get; set; }
		public eSettingsGroups Group { get; set; }
		public string ControlName { get; set; }
		public ISettingItem DependingSettingsItem { get; set; }

		public T Value {
			get { lock(_lock) { return _value; } }
			set {
				T oldValue;
				lock(_lock) {
					oldValue = _value;
					// An equal value changes nothing and raises no event, so loading an unchanged
					// value is silent.
					if(EqualityComparer<T>.Default.Equals(oldValue, value))
						return;
					_value = value;
				}
				// Both events are raised outside the lock, so handlers do not block other threads
				// that read or set Value.
				NotifyPropertyChanged(nameof(Value));
				ValueChangedEvent?.Invoke(this, new SettingsChangedArgs<T> { OldValue = oldValue, NewValue = value });
			}
		}

		public void load() {
			// the current value is the fallback: a value set before the first save survives
			Value = _parentDb.Load(DbKey, Value);
		}

		public void Save() {
			_parentDb.Save(DbKey, Value);
		}

		public bool HasValue() {
			// For a non-nullable T such as int or bool, this is always true.
			return Value != null;
		}
	}

	public class SettingsChangedArgs<T> : EventArgs {
		public T OldValue { get; set; }
		public T NewValue { get; set; }
	}
}
