/*
 * Settings view model that saves, loads a profile by index and tracks visibility.
 */
using System;
using DbTools;

namespace MainView.Controls.SettingsControl.MainSettings {
	public interface ISettingsVM {
		void Save();

		void Load(Int32 profileIndex);

		Boolean IsVisible { get; set; }
	}
}
