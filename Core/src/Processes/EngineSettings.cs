/*
 * Declares the per-device engine settings, each a SettingsItem bound to a storage key with a
 * default, caption and group, all backed by one ISettingsDbStorage. The constructor builds every
 * item, runs LoadProperties, and then writes the given id into DeviceId. Other code reads these
 * items and subscribes to them; for example, Live watches CaptureStatus to track uptime.
 */
using System;
using System.Drawing;

using Connection;

using Core.Analysis;
using Core.Capture;
using Core.Recording;

using DbTools;

using Lib.ImageProcessing;
using Lib.SettingsTools;
using Exceptions;

namespace Core.Processes
{
    public class EngineSettings : SettingsProperties
    {
        /// <summary>
        /// Kept so GetStorage can hand the same storage to RemoteSettings in Live.
        /// </summary>
        private ISettingsDbStorage _dbStorage;

        public EngineSettings(string id, ISettingsDbStorage dbStorage) :
        base(typeof(EngineSettings), dbStorage)
        {
            _dbStorage = dbStorage;
            // Items are built first; the DeviceId.Value assignment below would throw
            // NullReferenceException on a null property.
            CreateSettings(dbStorage);
            LoadProperties();
            // Assigned after loading, so the id passed in is the value held when the constructor
            // returns, whatever loading set.
            DeviceId.Value = id;
        }

        public ISettingsDbStorage GetStorage() => _dbStorage;

        /// <summary>
        /// Each call replaces every item with a new instance, so handlers attached to the old ones,
        /// such as Live's CaptureStatus subscription, stop receiving changes.
        /// </summary>
        public void CreateSettings(ISettingsDbStorage db)
        {
            // DeviceId defaults to None until the constructor overwrites it with the given id.
            DeviceId = new SettingsItem<string>(parentDb: db,
                caption: "Device Id:",
                defaultValue: "None",
                group: eSettingsGroups.Software,
                dataBaseKey: Keys.Id);

            IsAutostart = new SettingsItem<bool>(parentDb: db,
                caption: "Autostart:",
                defaultValue: false,
                dataBaseKey: Keys.IsAutostart,
                group: eSettingsGroups.Save);

            RecordingMode = new SettingsItem<eRecordingMode>(parentDb: db,
                caption: "Recording mode:",
                defaultValue: eRecordingMode.MovementOnly,
                dataBaseKey: Keys.RecordingMode,
                group: eSettingsGroups.Save);
            
            Rotation = new SettingsItem<eRotateFlags>(parentDb: db,
                caption: "Image Rotation",
                defaultValue: eRotateFlags.ROTATE_NONE,
                dataBaseKey: Keys.ImageRotation,
                group: eSettingsGroups.Image);

            Extension = new SettingsItem<string>(parentDb: db,
                caption: "",
                defaultValue: ".avi",
                dataBaseKey: Keys.Extension,
                group: eSettingsGroups.Save);

            Fps = new SettingsItem<double>(parentDb: db,
                caption: "",
                defaultValue: 4.0,
                dataBaseKey: Keys.Fps,
                group: eSettingsGroups.Save);

            HistoryDbPath = new SettingsItem<string>(parentDb: db,
                caption: "Recording folder",
                defaultValue: string.Empty,
                dataBaseKey: Keys.HistoryDbPath,
                dialogRelation: "OpenFolderDialog",
                group: eSettingsGroups.Save);

            // HistoryDbPath must be created above this item because it is passed as the depending
            // item; reordering would pass null.
            IsSaveActive = new SettingsItem<bool>(parentDb: db,
                caption: "Movement recording:",
                defaultValue: false,
                dataBaseKey: Keys.IsSaveActive,
                group: eSettingsGroups.Save,
                dependingSettingsItem: HistoryDbPath);

            IsMemoryBufferEnabled = new SettingsItem<bool>(parentDb: db,
                caption: "",
                defaultValue: false,
                dataBaseKey: Keys.IsMemoryBufferEnabled,
                group: eSettingsGroups.Misc);

            CameraType = new SettingsItem<eCameraType>(parentDb: db,
                caption: "Camera Type",
                defaultValue: eCameraType.Network,
                dataBaseKey: Keys.CameraType,
                group: eSettingsGroups.Image);

            IsFaceDetectionEnabled = new SettingsItem<bool>(parentDb: db,
                caption: "Enable face detection",
                defaultValue: false,
                dataBaseKey: Keys.IsFaceDetectionActive,
                group: eSettingsGroups.Save);

            MinDifferencePerc = new SettingsItem<double>(parentDb: db,
                caption: "Minimal object size",
                defaultValue: 1,
                dataBaseKey: Keys.DetectionDifferencePerc,
                group: eSettingsGroups.Save);

            // The caption is only display text and the value is stored under dataBaseKey, so a
            // caption such as Sensitivity can change without touching the key.
            ThresholdPerc = new SettingsItem<double>(parentDb: db,
                caption: "Sensitivity",
                defaultValue: 15,
                dataBaseKey: Keys.DetectionTresholdPerc,
                group: eSettingsGroups.Save);

            IsShowActive = new SettingsItem<bool>(parentDb: db,
                caption: "",
                defaultValue: false,
                dataBaseKey: Keys.IsShowActive,
                group: eSettingsGroups.Full);

            // Defaults to NotConnected, the only status in which Live.StartAsync accepts a start;
            // ProcessingEngine also forces this value after loading stored settings.
            CaptureStatus = new SettingsItem<Processes.Structures.eCaptureStatus>(parentDb: db,
                caption: null,
                defaultValue:  Processes.Structures.eCaptureStatus.NotConnected,
                dataBaseKey: Keys.CaptureStatus,
                group: eSettingsGroups.Misc);

            IsHistoryActive = new SettingsItem<bool>(parentDb: db,
                caption: "",
                defaultValue: false,
                dataBaseKey: Keys.IsHistoryActive,
                group: eSettingsGroups.Misc);

            InfoStatus = new SettingsItem<string>(parentDb: db,
            caption: "",
            defaultValue: string.Empty,
            dataBaseKey: Keys.InfoStatus,
            group: eSettingsGroups.Save);
        }

        /// <summary>
        /// The setters are public, but CreateSettings is what fills them; assigning one from
        /// outside replaces an item that other code may already be subscribed to.
        /// </summary>
        public SettingsItem<string> HistoryDbPath { get; set; }
        public SettingsItem<string> InfoStatus { get; set; }
        public SettingsItem<bool> IsSaveActive { get; set; }
        public SettingsItem<bool> IsAutostart { get; set; }
        public SettingsItem<bool> IsShowActive { get; set; }
        public SettingsItem<string> DeviceId { get; set; }
        public SettingsItem<eRecordingMode> RecordingMode { get; set; }
        public SettingsItem<eRotateFlags> Rotation { get; set; }
        public SettingsItem<double> MinDifferencePerc { get; set; }
        public SettingsItem<double> ThresholdPerc { get; set; }
        public SettingsItem<bool> IsFaceDetectionEnabled { get; set; }
        public SettingsItem<bool> IsMemoryBufferEnabled { get; set; }
        public SettingsItem<double> Fps { get; set; }
        public SettingsItem<string> Extension { get; set; }
        public SettingsItem<eCameraType> CameraType { get; set; }
        public SettingsItem<Processes.Structures.eCaptureStatus> CaptureStatus { get; set; }
        public SettingsItem<bool> IsHistoryActive { get; set; }

    }
}
