/*
 * Once LoadProperties runs, collects the ISettingItem values of the public instance properties of
 * the given type, then passes each Load and Save call on to every collected item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Lib.SettingsTools {
	/// <summary>
	/// Base of a settings class: its public SettingsItem properties load, save and group together.
	/// </summary>
	public class SettingsProperties {
		private readonly Type _type;
		private readonly List<ISettingItem> _items = new List<ISettingItem>();

		public SettingsProperties(Type type, ISettingsDbStorage dbStorage) {
			_type = type;
		}

		/// <summary>
		/// A subclass must call this after assigning its setting properties, since unset ones read
		/// as null and are skipped; calling it twice adds every item again.
		/// </summary>
		protected void LoadProperties() {
			foreach(PropertyInfo property in _type.GetProperties(BindingFlags.Public | BindingFlags.Instance)) {
				if(property.GetValue(this) is ISettingItem item)
					_items.Add(item);
			}
		}

		public void Load() {
			foreach(var item in _items)
				item.load();
		}

		public void Save() {
			foreach(var item in _items)
				item.Save();
		}

		public IEnumerable<ISettingItem> GetProperties(eSettingsGroups group) {
			return _items.Where(i => i.Group == group).ToList();
		}
	}
}
