/*
 * Base class for controllers that load one media profile from a camera and then read configuration
 * that depends on that profile. Load takes the Media client and the profile at the given index
 * from RemoteConnection, then calls the subclass's LoadInner. It reports Loading, Loaded or
 * ProblemLoading through LoadStatusChangedEvent. LoadAsync queues the same Load on the shared
 * QueueProcessor. Subclasses supply GetDefinitions, LoadInner and Save, because the base versions
 * throw.
 */
using Connection.Controls.Extensions;
using Connection.Extensions;
using Connection.Structures;
using System;
using System.Collections.Generic;
using Lib.Processors;
using Lib.SystemComponentModel;
using MediaWSDL.Media;
using System.ServiceModel.Channels;
using System.Net;


namespace Connection
{
    public class ControllerBase : InotifyBase, IController
    {
        public event EventHandler<LoadEventArgs> LoadStatusChangedEvent;
        protected MediaClient _mediaClient;
        protected Profile _profile;
        protected QueueProcessor _processor;
        protected RemoteConnection _remoteConnection;
        private RemoteSettings _settings;

        public Exception Error { get; private set; }

        public eLoadStatus LoadState { get; set; }

        public ControllerBase(RemoteConnection remoteConnection, RemoteSettings settings, QueueProcessor processor)
        {
            _processor = processor;
            _remoteConnection = remoteConnection;

        }

        public virtual List<SettingsDeffinition> GetDefinitions()
        {
            throw new NotImplementedException();
        }

        protected virtual void LoadInner()
        {
            throw new NotImplementedException();
        }

        public virtual bool Save(int index)
        {
             throw new NotImplementedException();
        }

        public bool IsLoaded()
        {
            // Both fields are assigned before LoadInner runs, so this can return true even when
            // LoadInner threw and LoadState is ProblemLoading.
            return _mediaClient != null && _profile != null;
        }

        protected CustomBinding GetBinding()
        {
            // Builds SOAP 1.2 messages with no WS-Addressing headers over HTTP with Digest
            // authentication, the same binding RemoteConnection.GetMediaClient builds.
            var encoding = new TextMessageEncodingBindingElement() { MessageVersion = MessageVersion.CreateVersion(System.ServiceModel.EnvelopeVersion.Soap12, AddressingVersion.None) };
            var httpTransport = new HttpTransportBindingElement() { AuthenticationScheme = AuthenticationSchemes.Digest };
            return new CustomBinding(encoding, httpTransport);
        }

        protected void UpdateStatus(eLoadStatus status, string id)
        {
            LoadState = status;

            // With no subscribers only LoadState changes; Load always passes a null id here.
            if (LoadStatusChangedEvent != null)
            {
                var loadEvenArgs = new LoadEventArgs(id, LoadState, Error);
                LoadStatusChangedEvent(this, loadEvenArgs);
            }
        }

        public void LoadAsync(int profileIdx)
        {
            // Load runs later on the processor's worker instead of the calling thread.
            var newJobItem = new JobItem<int>(Load, profileIdx);
            _processor.AddJob(newJobItem);
        }
        public bool Load(int index)
        {
            bool success = false;
            // While a load is in progress, a second call returns false and leaves all state
            // untouched.
            if (LoadState != eLoadStatus.Loading)
            {
                // Cleared first so the Loading event doesn't carry the previous failure.
                Error = null;
                try
                {
                    UpdateStatus(eLoadStatus.Loading, null);
                    _mediaClient = _remoteConnection.GetMediaClient();
                    // GetProfile returns null for an index past the end of the list; the
                    // subclass's LoadInner then dereferences it, and that exception lands in the
                    // catch below.
                    _profile = _remoteConnection.ProfileControl.GetProfile(index);
                    LoadInner();
                    success = true;
                    UpdateStatus(eLoadStatus.Loaded, null);
                }
                catch (Exception e)
                {
                    // Set before UpdateStatus so the ProblemLoading event carries the exception.
                    Error = e;
                    success = false; 
                    UpdateStatus(eLoadStatus.ProblemLoading, null);
                    
                }
            }

            return success;
        }
    }
}
