/*
 * Holds process-wide state: the static constructor sets up the settings database, software
 * settings, logging and tagger, and processing engines live in a concurrent dictionary keyed by
 * device id. PrepareEngines loads every saved device on a background thread, creating an engine
 * for each and starting it when autostart is set, then raises EnginesAreReadyEvent, which starts
 * the tagger. CreateEngine, RemoveEngine and UnloadEngine raise EngineCollectionChanged when they
 * succeed. The selected engine is tracked separately, and changing it raises
 * SelectedEngineChangedEvent.
 */
using Core.Analysis;
using Core.CoreInterface;
using Core.CoreInterface.Structures;
using Core.Processes;
using Core.Settings;
using Core.Storage.Settings;
using Lib.Processors;
using Logger;
using Lib.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Core.Tagging;

namespace Core.CoreInterface
{
    public class CoreStatic
    {
        /// <summary>
        /// Keyed by device id; TryAdd and TryRemove keep the collection consistent when the loading
        /// thread and other callers use it at once.
        /// </summary>
        public static ConcurrentDictionary<string, ProcessingEngine> Engines { get; set; } = new ConcurrentDictionary<string, ProcessingEngine>();
        /// <summary>
        /// The loading thread, checked in PrepareEngines so a second call while it runs starts
        /// nothing.
        /// </summary>
        private static Thread _thread;

        private static Structures.Settings Settings { get; set; }
        public static Core.Settings.SoftwareSettings SoftwareSettings { get; set; }
        public static DataTagger Tagger { get; set; }
        public static string SettingsFolder { get; private set; }

        public static event EventHandler<EventArgs> FileCompletedEvent;
        public static event EventHandler<SelectedProcessingEngEventArgs> SelectedEngineChangedEvent;
        public static event EventHandler<EnginesReadyArgs> EnginesAreReadyEvent;
        public static event EventHandler<EnginesReadyArgs> StartLoadEnginesEvent;
        public static event EventHandler<EngineCollectionChnagedArgs> EngineCollectionChanged;

        static CoreStatic()
        {
            // Settings live in a fixed subfolder of the user's roaming application data folder.
            string settingsFolder = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ), "Orbital Works", "OW Surveillance");
            SettingsFolder = settingsFolder;
            // Settings are built before logging, because logging takes its storage from the device
            // settings.
            Settings = new Structures.Settings(settingsFolder);
            SoftwareSettings = new Core.Settings.SoftwareSettings(new Storage.Settings.SoftwareDbStorage(Settings.SoftwareSettings));
            Logging.Init(Settings.DeviceSettings.GetLogStorage(), settingsFolder);
            Tagger = new DataTagger();
            // Subscribing here ties starting the tagger to the end of engine loading.
            EnginesAreReadyEvent += OnEnginesAreReady;
        }

        public static void SignalFileCompleted()
        {
            FileCompletedEvent?.Invoke(null, new EventArgs() );
        }
        private static void OnEnginesAreReady(object sender, EnginesReadyArgs e)
        {
            Tagger.Start();
        }
        public static ProcessingEngine CreateEngine(string id, Boolean isLoadSettings)
        {
            // The device's settings database is created before the duplicate check, so it exists
            // even when the engine is rejected.
            var settingsSorage = new SettingsDbStorage(id, Settings.DeviceSettings);
            settingsSorage.CreateDb();
            var settings = new EngineSettings(id, settingsSorage);
            var engine = new ProcessingEngine(settings, isLoadSettings);
            // TryAdd fails on a duplicate id; for example, a second CreateEngine("cam1") releases
            // its new engine and returns null, leaving the first in place.
            if (Engines.TryAdd(id, engine))
            {
                EngineCollectionChanged?.Invoke(null, new EngineCollectionChnagedArgs( engine, true )); 
                return engine;
            }
            engine.Release();
            return null;
        }

        public static void RemoveEngine(string id)
        {
            ProcessingEngine engine;
            // Releases the engine, deletes its stored device row and per-device table, then
            // notifies; an unknown id does nothing.
            if (Engines.TryRemove(id, out engine))
            {
                engine.Release();
                Settings.DeviceSettings.RemoveDevice(id);
                EngineCollectionChanged?.Invoke(null, new EngineCollectionChnagedArgs(engine, false));
            }
        }

        public static void UnloadEngine(string id)
        {
            ProcessingEngine engine;
            // Unlike RemoveEngine, this neither calls Release nor touches stored device settings,
            // so the device is created again on the next PrepareEngines.
            if (Engines.TryRemove(id, out engine))
            {
                EngineCollectionChanged?.Invoke(null, new EngineCollectionChnagedArgs(engine, false));
            }

        }

        public static ProcessingEngine GetEngine( string id )
        {
            // The null check comes first because ConcurrentDictionary throws on a null key.
            if( id != null && Engines.TryGetValue( id, out ProcessingEngine engine ) )
            {
                return engine;
            }
            return null;
        }

        public static List<ProcessingEngine> GetAllEngines( )
        {
            // Returns a copy, so callers can iterate while engines are added or removed.
            List<ProcessingEngine> engines = new List<ProcessingEngine>();
            foreach( var engine in Engines )
            {
                engines.Add( engine.Value );
            }
            return engines;
        }


        public static void StopEngines()
        {
            try
            {
                // Engines are released but stay in the dictionary; an exception stops the loop and
                // is only logged.
                foreach (var engine in Engines)
                {
                    engine.Value.Release();
                }
                Lib.Processors.ThreadManager.ReleaseAll();
            }
            catch (Exception e)
            {
                Logging.Log( e );
            }
            Logging.Log("Software shutdown");
        }

        public static void PrepareEngines()
        {
            try
            {

                // Only one loading thread runs at a time; a call while it is alive does nothing.
                if (_thread == null || !_thread.IsAlive)
                {
                    _thread = new Thread(new ThreadStart(PrepareEnginesOnThread));
                    _thread.Start();
                }
            }
            catch (Exception e)
            {
                Logging.Log( e );
                Console.WriteLine( e );
            }
            Logging.Log("All engines are loaded");
        }

        private static void PrepareEnginesOnThread()
        {
            // Subscribers see IsLoading true here and false in EnginesAreReadyEvent, which is
            // raised even if loading throws part way.
            StartLoadEnginesEvent?.Invoke(null, new EnginesReadyArgs() { IsLoading = true });
            try
            {
                foreach ( string id in Settings.DeviceSettings.LoadSavedDevices() )
                {
                    // A null result means an engine with this id already exists, so it is skipped.
                    var engine = CreateEngine(id, true);
                    if (engine == null)
                        continue;
                    if (engine.Settings.IsAutostart.Value)
                    {
                        engine.Live.StartAsync();
                    }
                    Logging.Log("Processing engine " + engine.DeviceName + " standby", eLogLevels.Info, id);
                }
            }
            catch( Exception e )
            {
                Logging.Log( e );
            }
            EnginesAreReadyEvent?.Invoke(null, new EnginesReadyArgs(){IsLoading = false});
        }

        public static ProcessingEngine SelectedEngine
        {
            get { return _selectedProcessingEngine; }
            set
            {
                // The change event fires only when a different engine, including null, is
                // assigned.
                if (_selectedProcessingEngine != value)
                {
                    _selectedProcessingEngine = value;
                    SelectedEngineChangedEvent?.Invoke(null, new SelectedProcessingEngEventArgs() { SelectedProcessingEngine = value });
                }
            }
        }
        public static string GetSelectedId( )
        {
            if( SelectedEngine == null )
                return null;
            return SelectedEngine.DeviceId;
        }

        private static ProcessingEngine _selectedProcessingEngine;

        public static void SelectEngine(ProcessingEngine engine)
        {
            SelectedEngine = engine;
        }

        public static void SelectEngine(string deviceId)
        {
            if( deviceId == null )
            {
                SelectedEngine = null;
                return;
            }

            // An unknown id makes GetEngine return null, so selecting it clears the selection; the
            // current id keeps the engine without raising an event.
            if (SelectedEngine == null || SelectedEngine.DeviceId != deviceId)
            {
                SelectedEngine = GetEngine(deviceId);
            }
        }


    }
}
