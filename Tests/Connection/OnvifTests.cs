/*
 * Drives Connection's discovery, stream address, profile, encoder, imaging, PTZ and authentication
 * jobs against a StandInCamera listening on the loopback address. Before each test, StartCamera
 * builds a new camera and a new engine under a unique id and points the engine's remote settings
 * at the camera's ONVIF port; after it, StopCamera tears both down. Asynchronous results are
 * awaited either with WaitFor polling or with a ManualResetEventSlim. The checks read back the
 * camera's own state (Encoders, Imaging, PtzConfigs, Ptz), so each save is proven by what the
 * camera stored, not by what the client sent.
 */
using Connection;
using Connection.Extensions;
using Core.CoreInterface;
using Core.Processes;
using Core.Processes.Structures;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using OnvifCamera;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Security;
using System.Threading;

namespace Tests.Connection
{
    /// <summary>
    /// Connection's jobs against the stand-in ONVIF camera on 127.0.0.1, through an engine's Live as the program builds it.
    /// </summary>
    [TestClass]
    public class OnvifTests
    {
        /// <summary>
        /// Per-test state, replaced by StartCamera before every test method.
        /// </summary>
        StandInCamera _camera;
        ProcessingEngine _engine;
        RemoteSettings _settings;

        [TestInitialize]
        public void StartCamera()
        {
            // Start returns the same camera, so construction and start fit in one expression.
            _camera = new StandInCamera().Start();
            // The "N" format gives 32 hex digits without hyphens, so every test gets its own
            // engine id and its own saved settings.
            _engine = CoreStatic.CreateEngine(Guid.NewGuid().ToString("N"), false);
            _settings = _engine.Live.RemoteSettings;
            // Ip and OnvifPort hold text, so the port number is stored as a string.
            _settings.Ip.Value = "127.0.0.1";
            _settings.OnvifPort.Value = _camera.OnvifPort.ToString();
        }

        [TestCleanup]
        public void StopCamera()
        {
            // Live is stopped before the engine is removed, and the camera is disposed last.
            _engine.Live.Stop();
            CoreStatic.RemoveEngine(_engine.DeviceId);
            _camera.Dispose();
        }

        /// <summary>
        /// Polls every 50 ms until the condition holds or the deadline passes, then evaluates it
        /// once more so the result reflects the final state; with the default 10 s that is about
        /// 200 polls, and a condition already true returns without sleeping.
        /// </summary>
        static bool WaitFor(Func<bool> condition, int seconds = 10)
        {
            for (var end = DateTime.UtcNow.AddSeconds(seconds); !condition() && DateTime.UtcNow < end;)
            {
                Thread.Sleep(50);
            }
            return condition();
        }

        [TestMethod]
        public void DiscoveryFindsTheCameraThenCompletes()
        {
            // The variable is process-wide and names the camera's discovery port as the
            // WS-Discovery endpoint; it is set before the Discovery instance is built.
            Environment.SetEnvironmentVariable("WSDISCOVERY_ENDPOINT", "127.0.0.1:" + _camera.DiscoveryPort);
            var found = new List<DiscoveryEventArgs>();
            var completed = new ManualResetEventSlim();
            var discovery = new Discovery();
            // Every DeviceFoundEvent is kept so duplicate answers would show up as a count above
            // one.
            discovery.DeviceFoundEvent += (s, e) => found.Add(e);
            discovery.SearchCompletedEvent += (s, e) => completed.Set();

            discovery.DiscoverDevices();

            // the search lasts the 20 s the code asks for; the three probes sent give one device
            Assert.IsTrue(completed.Wait(TimeSpan.FromSeconds(40)));
            Assert.AreEqual(1, found.Count);
            Assert.AreEqual("StandInCam", found[0].Name);
            Assert.AreEqual("127.0.0.1", found[0].IpAddress);
            Assert.AreEqual(_camera.OnvifPort.ToString(), found[0].OnvifPort);

            // a search stopped by the user ends at once, not after its 20 s
            completed.Reset();
            // Reset above makes this wait see only the completion of this second search, not the
            // first one.
            discovery.DiscoverDevices();
            // StopSearch follows DiscoverDevices at once, so completion within 5 s can only come
            // from the stop.
            discovery.StopSearch();
            Assert.IsTrue(completed.Wait(TimeSpan.FromSeconds(5)));
        }

        [TestMethod]
        public void StreamAddressComesFromTheCameraThenCarriesCredentialsAndFollowsTheActiveProfile()
        {
            var connection = _engine.Live.RemoteConnection;
            string port = _camera.RtspPort.ToString();

            // With no password set, the address carries no credentials; the host and port are the
            // camera's RTSP endpoint and the path comes from profile 0.
            Assert.AreEqual("rtsp://127.0.0.1:" + port + "/stream1", connection.LoadRtsp());
            _settings.Password.Value = "pw";
            // Once a password exists, "user:pw@" is inserted; the user part is whatever UserName
            // holds, here "user".
            Assert.AreEqual("rtsp://user:pw@127.0.0.1:" + port + "/stream1", connection.LoadRtsp());

            // Switching to profile 1 changes the stream path to stream2 and is also persisted: a
            // RemoteSettings freshly loaded from the engine's storage reads ProfileIdx 1.
            connection.ProfileControl.SetActiveProfile(1);
            Assert.AreEqual("rtsp://user:pw@127.0.0.1:" + port + "/stream2", connection.LoadRtsp());
            var stored = new RemoteSettings(_engine.Settings.GetStorage());
            stored.Load();
            Assert.AreEqual(1, stored.ProfileIdx.Value);
        }

        [TestMethod]
        public void StreamAddressNeedsAnIpAddress()
        {
            // Text that is neither an IP nor a resolvable name; ThrowsException requires the exact
            // type Exception, not a subclass, with this message.
            _settings.Ip.Value = "No Ip";
            var e = Assert.ThrowsException<Exception>(() => _engine.Live.RemoteConnection.LoadRtsp());
            Assert.AreEqual("Invalid IP or Domain name", e.Message);
        }

        [TestMethod]
        public void ProfilesLoadWithTheCameraNames()
        {
            var profiles = _engine.Live.RemoteConnection.ProfileControl;
            var statuses = new List<eLoadStatus>();
            // Statuses are recorded in the order the events arrive.
            profiles.LoadStatusChangedEvent += (s, e) => statuses.Add(e.LoadStatus);

            profiles.LoadProfilesAsync("id");

            // Exactly two changes are expected: Loading then Loaded, and the profile names come
            // from the camera.
            Assert.IsTrue(WaitFor(() => statuses.Count == 2));
            CollectionAssert.AreEqual(new[] { eLoadStatus.Loading, eLoadStatus.Loaded }, statuses);
            CollectionAssert.AreEqual(new[] { "MainStream", "SubStream" }, profiles.Profiles.Select(p => p.Name).ToList());
        }

        [TestMethod]
        public void ProfilesOfACameraThatDoesNotAnswerEndInProblemLoadingWithTheError()
        {
            // The camera is disposed before loading so nothing answers; loading must end in
            // ProblemLoading with Error set, not hang in Loading.
            _camera.Dispose();
            var profiles = _engine.Live.RemoteConnection.ProfileControl;

            profiles.LoadProfilesAsync("id");

            Assert.IsTrue(WaitFor(() => profiles.ConfigLoadStatus == eLoadStatus.ProblemLoading));
            Assert.IsNotNull(profiles.Error);
        }

        [TestMethod]
        public void EncoderResolutionSavedIsWhatTheCameraReports()
        {
            var video = _engine.Live.VideoControl;
            // Load(0) reads profile 0's encoder configuration and its options; the camera reports
            // width 1920 and three H264 resolutions.
            Assert.IsTrue(video.Load(0));
            Assert.AreEqual(eLoadStatus.Success, video.LoadState);
            Assert.AreEqual(1920, video.EncoderConfig.Resolution.Width);
            Assert.AreEqual(3, video.EncoderConfigOptions.H264.ResolutionsAvailable.Length);

            // Picking resolution index 1 must reach the camera as 1280x720 in encoder VEC_1, and a
            // reload returns height 720.
            video.EncoderConfig.Resolution = video.EncoderConfigOptions.H264.ResolutionsAvailable[1];
            Assert.IsTrue(video.Save(0));

            Assert.AreEqual((1280, 720), (_camera.Encoders["VEC_1"].Width, _camera.Encoders["VEC_1"].Height));
            Assert.IsTrue(video.Load(0));
            Assert.AreEqual(720, video.EncoderConfig.Resolution.Height);
        }

        [TestMethod]
        public void BrightnessSavedIsWhatTheCameraReportsAndARefusedOneIsReported()
        {
            var source = _engine.Live.VideoSourceControl;
            // The camera reports a brightness range whose maximum is 100.
            Assert.IsTrue(source.Load(0));
            Assert.AreEqual(100f, source.ImgOptions.Brightness.Max);

            // 70 is inside the range, so the save succeeds and the camera stores 70.
            source.ImgSettings.Brightness = 70;
            Assert.IsTrue(source.Save(0));
            Assert.AreEqual(70f, _camera.Imaging.Brightness);

            // 150 exceeds the maximum of 100; the camera refuses it, Save throws with this
            // message, and the camera keeps 70.
            source.ImgSettings.Brightness = 150;
            var e = Assert.ThrowsException<Exception>(() => source.Save(0));
            Assert.AreEqual("Imaging setting changes are prohibited by the camera", e.Message);
            Assert.AreEqual(70f, _camera.Imaging.Brightness);
        }

        [TestMethod]
        public void PtzConfigurationLoadsAndSavesButNotForAProfileWithoutPtz()
        {
            var ptz = _engine.Live.PtzControl;
            // Profile 0 has PTZ: its configuration token is PTZCFG_1 and the continuous pan-tilt
            // velocity space starts at -1.
            Assert.IsTrue(ptz.Load(0));
            Assert.AreEqual("PTZCFG_1", ptz.PTZConfig.token);
            Assert.AreEqual(-1f, ptz.PTZConfigOptions.Spaces.ContinuousPanTiltVelocitySpace[0].XRange.Min);

            // The renamed configuration is stored by the camera under the same token.
            ptz.PTZConfig.Name = "Gate";
            Assert.IsTrue(ptz.Save(0));
            Assert.AreEqual("Gate", _camera.PtzConfigs["PTZCFG_1"].Name);

            // Profile 1 has no PTZ, so Load returns false and LoadState becomes ProblemLoading
            // instead of throwing.
            Assert.IsFalse(ptz.Load(1));
            Assert.AreEqual(eLoadStatus.ProblemLoading, ptz.LoadState);
        }

        [TestMethod]
        public void PtzLeftPansLeftAndStopStops()
        {
            var ptz = _engine.Live.PtzControl;
            Assert.IsTrue(ptz.Load(0));

            // "Left" must start a continuous move with negative pan and no tilt.
            ptz.PTZMoveCommand.Execute("Left");
            Assert.IsTrue(WaitFor(() => _camera.Ptz.IsMoving && _camera.Ptz.Pan < 0));
            Assert.AreEqual(0, _camera.Ptz.Tilt);

            // After Stop, the pan is sampled, then sampled again 300 ms later; equal values prove
            // the camera is no longer moving.
            ptz.PTZMoveCommand.Execute("Stop");
            Assert.IsTrue(WaitFor(() => !_camera.Ptz.IsMoving));
            double pan = _camera.Ptz.Pan;
            Thread.Sleep(300);
            Assert.AreEqual(pan, _camera.Ptz.Pan);
            // stopped before the move's 1 s timeout would have taken it to -0.5
            Assert.IsTrue(pan < 0 && pan > -PtzState.FullSpeed * 0.9, "pan " + pan);
        }

        [TestMethod]
        public void DigestCameraAnswersTheRightPasswordOnly()
        {
            // Chained assignments give the camera and the settings the same credentials; profile,
            // imaging and second-profile requests must all succeed with them.
            _camera.UserName = _settings.UserName.Value = "admin";
            _camera.Password = _settings.Password.Value = "secret";
            Assert.AreEqual("MainStream", _engine.Live.RemoteConnection.ProfileControl.GetProfile(0).Name);
            Assert.IsTrue(_engine.Live.VideoSourceControl.Load(0));
            Assert.IsNotNull(_engine.Live.RemoteConnection.ProfileControl.GetProfile2(1));

            _settings.Password.Value = "wrong";
            // A new RemoteConnection is built on the settings now holding the wrong password; the
            // camera's refusal surfaces as a MessageSecurityException.
            var connection = new RemoteConnection(_settings, null);
            Assert.ThrowsException<MessageSecurityException>(() => connection.ProfileControl.GetProfile(0));
        }

        [TestMethod]
        public void LiveStartOpensTheCameraStream()
        {
            // StartAsync returns at once; the Connected state is then awaited for up to 40 s.
            Assert.IsTrue(_engine.Live.StartAsync());

            Assert.IsTrue(WaitFor(() => _engine.Settings.CaptureStatus.Value == eCaptureStatus.Connected, 40));
            // After connecting, RtspPort holds the camera's RTSP port followed by the profile 0
            // stream path.
            Assert.AreEqual(_camera.RtspPort + "/stream1", _settings.RtspPort.Value);
        }
    }
}
