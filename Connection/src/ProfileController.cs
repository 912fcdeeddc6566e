/*
 * Fetches the camera's media profiles from the ONVIF Media service and caches them. GetProfile
 * does this synchronously; LoadProfilesAsync queues it on the QueueProcessor and reports Loading,
 * Loaded or ProblemLoading, with the caller's id, through LoadStatusChangedEvent. Both paths fill
 * the list under the same lock, so it is fetched once and then reused. GetProfile2 asks the Media2
 * service on every call without caching, and SetActiveProfile hands the index to RemoteConnection.
 */
using Connection.Extensions;
using Connection.Structures;
using Lib.Processors;
using Lib.SystemComponentModel;
using MediaWSDL.Media;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connection
{
    public class ProfileController : InotifyBase
    {
        RemoteConnection _connection;
        QueueProcessor _queueProcessor;
        List<Profile> _profiles;
        /// <summary>
        /// Guards only the first fill of Profiles, shared by GetProfile and LoadProfiles.
        /// </summary>
        readonly object _lockObj = new object();

        public event EventHandler<LoadEventArgs> LoadStatusChangedEvent;

        public List<Profile> Profiles
        {
            get { return _profiles; }
            set { _profiles = value; }
        }

        public Exception Error { get; private set; }

        public eLoadStatus ConfigLoadStatus { get; set; }

        public ProfileController(QueueProcessor queueProcessor, RemoteConnection connection)
        {
            _connection = connection;
            _queueProcessor = queueProcessor;
            ConfigLoadStatus = eLoadStatus.NotLoaded;
        }
        public bool IsProfileLoaded()
        {
            // A camera that returns an empty profile list counts as not loaded.
            return Profiles != null && Profiles.Count > 0;
        }
        

        public Profile GetProfile(int index)
        {
            Profile profile = null;
            MediaClient client = _connection.GetMediaClient();

            if (client != null)
            {
                lock (_lockObj)
                {
                    // Checked inside the lock so two threads can't both fetch. Once filled, the
                    // list is not refreshed here, though the public setter can replace it.
                    if (Profiles == null)
                    {
                        Profiles = client.GetProfiles().ToList();
                    }
                }

                // An index at or past the end yields null instead of throwing; a negative index
                // passes this test and makes the indexer throw.
                if (Profiles.Count() > index)
                {
                    profile = Profiles[index];
                }
            }

           return profile;
        }

        public Media2WSDL.Media2.MediaProfile GetProfile2(int index)
        {
            Media2WSDL.Media2.MediaProfile profile = null;
            Media2WSDL.Media2.Media2Client client = _connection.GetMedia2Client();

            if (client != null)
            {
                // Fetched fresh on each call; nothing is stored.
                Media2WSDL.Media2.MediaProfile[] result = client.GetProfiles(null, null);

                if (result.Count() > index)
                {
                    profile = result[index];
                }
            }

            return profile;
        }

        public void LoadProfilesAsync(string id)
        {
            // The id travels unchanged into every LoadEventArgs raised for this job, so listeners
            // can match reports to requests.
            var newJobItem = new JobItem<string>(LoadProfiles, id);
            _queueProcessor.AddJob(newJobItem);
        }

        private void UpdateStatus(eLoadStatus status, string id)
        {
            ConfigLoadStatus = status;
            if (LoadStatusChangedEvent != null)
            {
                var loadEvenArgs = new LoadEventArgs(id, ConfigLoadStatus, Error);
                LoadStatusChangedEvent(this, loadEvenArgs);
            }
        }

        /* Done in a thread */
        private bool LoadProfiles(string id)
        {
            // The method always returns true; failure shows only through ProblemLoading and Error.
            Error = null;
            try
            {
                UpdateStatus(eLoadStatus.Loading, id);
                MediaClient client = _connection.GetMediaClient();
                if (client != null)
                {
                    lock (_lockObj)
                    {
                        if (Profiles == null)
                        {
                            Profiles = client.GetProfiles().ToList();
                        }
                    }
                }
                UpdateStatus(eLoadStatus.Loaded, id);
            }
            catch (Exception e)
            {
                Error = e; 
                UpdateStatus(eLoadStatus.ProblemLoading, id);
               
            }
            return true;
        }


        public void SetActiveProfile(int index)
        {
           // Saves the index and refreshes the RTSP port value in the shared settings.
           _connection.SetActiveProfile(index);
        }
    }
}
