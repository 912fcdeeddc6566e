/*
 * Holds a device's detection settings as change-notifying properties backed by a settings
 * database. Load reads threshold, minimum difference and the active flag, Save writes the same
 * three back, and each setter notifies only when the value actually changes.
 */
using Core.Storage.Settings;
using Logger;
using System;

namespace Core.CoreInterface.Structures
{
    public class DetectionSettings : InotifyBase
    {

        private SettingsDbStorage _dbStorage;
        private string _deviceId;

        private double _thresholdPerc;
        private double _minDifferencePerc;
        private bool _isDetectionActive;
        private bool _isFaceDetectionEnabled;

        public DetectionSettings(SettingsDbStorage dbStorage)
        {
            _dbStorage = dbStorage;
        }


        public void SetId( string id )
        {
            _deviceId = id;
        }
        public void Load( )
        {
            try
            {
                // The second arguments are passed as defaults: 10.0, 10.0 and false.
                ThresholdPerc = _dbStorage.Load(DbTools.Keys.DetectionTresholdPerc, 10.0);
                MinDifferencePerc = _dbStorage.Load(DbTools.Keys.DetectionDifferencePerc, 10.0);
                IsDetectionActive = _dbStorage.Load(DbTools.Keys.IsDetectionActive, false);
            }
            catch( Exception e )
            {
                // An exception stops loading mid-way and is only logged, so values read before it
                // keep their new values and the rest keep the old ones.
                Logging.Log(e, "Error loading detection settings");
            }
        }
        public void Save()
        {
            _dbStorage.Save(DbTools.Keys.DetectionTresholdPerc,ThresholdPerc);
            _dbStorage.Save(DbTools.Keys.DetectionDifferencePerc, MinDifferencePerc );
            _dbStorage.Save(DbTools.Keys.IsDetectionActive, IsDetectionActive );
        }


        /// <summary>
        /// Comparing first avoids change notifications when the same value is written back.
        /// </summary>
        public double ThresholdPerc { get => _thresholdPerc; set { if( _thresholdPerc != value ) { _thresholdPerc = value; NotifyPropertyChanged(); } } }
        public double MinDifferencePerc { get => _minDifferencePerc; set { if( _minDifferencePerc != value ) { _minDifferencePerc = value; NotifyPropertyChanged(); } } }
        public bool IsDetectionActive { get => _isDetectionActive; set { if( _isDetectionActive != value ) { _isDetectionActive = value;  NotifyPropertyChanged(); } } }

        public bool IsFaceDetectionEnabled { get => _isFaceDetectionEnabled; set { if (_isFaceDetectionEnabled != value) { _isFaceDetectionEnabled = value; NotifyPropertyChanged(); } } }
    }
}
