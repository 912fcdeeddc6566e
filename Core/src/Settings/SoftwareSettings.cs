/*
 * Declares application-wide tagging settings as SettingsItem values in the Tag group of one
 * storage. Unlike EngineSettings, the constructor also calls Load, so stored values are read as
 * soon as the object is built.
 */
using System;
using DbTools;
using Lib.SettingsTools;
using Logger;

namespace Core.Settings
{
    public class SoftwareSettings: SettingsProperties
    {
        public SoftwareSettings(ISettingsDbStorage dbStorage) : base(typeof(SoftwareSettings), dbStorage)
        {
            _dbStorage = dbStorage;
            // Items are created first so they exist before LoadProperties and Load run.
            CreateSettings(dbStorage);
            LoadProperties();
            Load();
        }

        public ISettingsDbStorage GetStorage() => _dbStorage;

        /// <summary>
        /// Calling this again replaces all six items, dropping handlers attached to the previous
        /// instances.
        /// </summary>
        public void CreateSettings(ISettingsDbStorage db)
        {
            IsTaggingEnabled = new SettingsItem<bool>(parentDb: db, caption: "Enable tagging", defaultValue: false,
                dataBaseKey: Keys.IsTaggingEnabled,
                group: Lib.SettingsTools.eSettingsGroups.Tag);

            // NeuralProcessor reads this value through CoreStatic.SoftwareSettings and passes it
            // to TagMapping.ConvertResponse when tagging contours.
            MinTagConfidencePerc = new SettingsItem<double>(parentDb: db, caption: "Min tag confidence:",
                defaultValue: 15.0,
                dataBaseKey: Keys.MinTagConfidence,
                group: Lib.SettingsTools.eSettingsGroups.Tag);

            MinFilterTagConfidencePerc = new SettingsItem<double>
                (parentDb: db, caption: string.Empty, defaultValue: 75.0, dataBaseKey: Keys.MinFilterTagConfidence,
                group: Lib.SettingsTools.eSettingsGroups.Tag);

            IsScanPastData = new SettingsItem<bool>(parentDb: db, caption: "Scan past days:",
                defaultValue: false,
                dataBaseKey: Keys.IsScanPastData,
                group: Lib.SettingsTools.eSettingsGroups.Tag);

            TaggingCpuThreads = new SettingsItem<int>
                (parentDb: db, caption: "Used CPU threads:", defaultValue: 4, dataBaseKey: Keys.UsedCpuThreads,
                group: Lib.SettingsTools.eSettingsGroups.Tag);

            // Defaults to DateTime.MaxValue, the largest representable DateTime.
            RescanBeforDate = new SettingsItem<DateTime>
                (parentDb: db, caption: "Reset tagged files:", defaultValue: DateTime.MaxValue, dataBaseKey: Keys.ResetBeforeDate,
                group: Lib.SettingsTools.eSettingsGroups.Tag);
        }

        private ISettingsDbStorage _dbStorage;

        public SettingsItem<bool> IsTaggingEnabled { get; set; }
        public SettingsItem<double> MinTagConfidencePerc { get; set; }
        public SettingsItem<double> MinFilterTagConfidencePerc { get; set; }
        public SettingsItem<bool> IsScanPastData { get; set; }
        public SettingsItem<int> TaggingCpuThreads { get; set; }
        public SettingsItem<DateTime> RescanBeforDate { get; set; }
    }
}
