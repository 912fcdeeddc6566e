/*
 * Describes one editable setting: its kind and where to read its value, bounds or option list.
 * Each constructor fixes the kind from the arguments it takes, leaving the paths it does not take
 * null and the fixed bounds zero.
 */
namespace Connection.Controls.Extensions
{
    public enum eSettingsTypes
    {
        IntRange,
        IntRangeFixed,
        Options,
        Navigation,
        /// <summary>
        /// Range and Resolution are aliases with the same values as IntRange and Options, so a
        /// switch cannot list both names of a pair.
        /// </summary>
        Range = IntRange,
        Resolution = Options
    }


    public class SettingsDeffinition
    {
        public eSettingsTypes SettingType { get; set; }
        public string Name { get; set; }
        public string  MinPath { get; set; }
        public string MaxPath { get; set; }
        public string  ValuePath { get; set; }
        public string  OptionsPath { get; set; }
        public int  Min { get; set; }
        public int  Max { get; set; }

        /// <summary>
        /// Bounds come from the MinPath and MaxPath strings, so Min and Max stay 0.
        /// </summary>
        public SettingsDeffinition(string name, string valuePath,string minPath, string maxPath)
        {
            Name = name;
            MinPath = minPath;
            MaxPath = maxPath;
            ValuePath = valuePath;
            SettingType = eSettingsTypes.IntRange;
        }
        
        public SettingsDeffinition(string name, string valuePath, string optionsPath)
        {
            Name = name;
            OptionsPath = optionsPath;
            ValuePath = valuePath;
            SettingType = eSettingsTypes.Options;
        }
        
        /// <summary>
        /// Fixed numeric bounds: MinPath, MaxPath and OptionsPath stay null.
        /// </summary>
        public SettingsDeffinition(string name, string valuePath, int min, int max)
        {
            Name = name;
            Min = min;
            Max = max;
            ValuePath = valuePath;
            SettingType = eSettingsTypes.IntRangeFixed;
        }
        
        
        /// <summary>
        /// Name stays null; PTZController passes the name of its command property as the value
        /// path.
        /// </summary>
        public SettingsDeffinition(string valuePath)
        {
            ValuePath = valuePath;
            SettingType = eSettingsTypes.Navigation;
        }
    }
}
