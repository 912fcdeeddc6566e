/*
 * Contracts for named settings that load, save and report whether they hold a value; a keyed
 * database store with typed Save and Load that takes a default; and the groups that settings
 * belong to.
 */
using DbTools;
using System;

namespace Lib.SettingsTools {
	public interface ISettingItem {
		String Name { get; set; }
		String Comment { get; set; }
		Keys DbKey { get; set; }
		eSettingsGroups Group { get; set; }
		String ControlName { get; set; }

		void load();

		void Save();

		Boolean HasValue();
	}

	public interface ISettingsDbStorage {
		void Save<T>(Keys key, T value);
		T Load<T>(Keys dbKey, T def);
		void CreateDb();
	}

	public enum eSettingsGroups {
		Connection,
		Remote,
		Detection,
		Video,
		Audio,
		DeviceInfo,
		Recording,
		System,
		Neural,
		Save,
		Tag,
		Misc,
		Image,
		Full,
		Software,
		Stream
	}
}
