/*
 * Drives an ONVIF camera's pan, tilt and zoom through continuous-move requests and exposes its PTZ
 * configuration for editing and saving. LoadInner must run first. It opens a PTZ client at the
 * media client's endpoint with the same credentials, fetches the profile's configuration and
 * options, and picks the velocity spaces. Each direction method then fills one shared speed object
 * from the option ranges and sends it for one second, while Stop sends a separate all-zero speed.
 * PTZMove turns a direction name from the bound command into that dispatch, and GetDefinitions
 * advertises the command as a navigation setting.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using System.ServiceModel.Channels;
using Connection.Controls.Extensions;

using Connection.Extensions;
using Connection.Structures;
using Lib;
using Structures = Connection.Structures;
using Lib.Processors;
using Logger;
using PtzWSDL.Ptz;
using Lib.Command;

using System.Windows.Input;


namespace Connection.PTZController
{
    public class PTZController : ControllerBase
    {
        private PTZVector _vector;
        /// <summary>
        /// Reused by every move: each direction method overwrites all three components before
        /// sending, so nothing carries over from the previous move.
        /// </summary>
        private PTZSpeed _speed;
        /// <summary>
        /// Zero pan, tilt and zoom with no space set; only Stop sends it.
        /// </summary>
        private PTZSpeed _stopSpeed;

        private RemoteSettings _settings;

        /// <summary>
        /// Null until LoadInner runs; Move and Stop skip sending while it is null, and Save needs
        /// it set.
        /// </summary>
        private PTZClient _PtzClient;

        private PTZConfiguration _pTZConfig;

        private PTZConfigurationOptions _pTZConfigOptions;

        public bool IsConnected { get; set; }

        /// <summary>
        /// Speeds are created here, before any load, so the move methods can assign their fields
        /// directly; their spaces are set only in LoadInner.
        /// </summary>
        public PTZController(RemoteConnection remoteConnection, RemoteSettings settings, QueueProcessor processor):base(remoteConnection, settings, processor)
        {
            _settings = settings;
            InitSpeeds();
            PTZMoveCommand = new RelayCommand(PTZMove);
        }

        /// <summary>
        /// Returns a single Navigation definition whose ValuePath is the name of the PTZMoveCommand
        /// property, so a view can find the command by that name.
        /// </summary>
        public override List<SettingsDeffinition> GetDefinitions()
        {
            var lDefinitions = new List<SettingsDeffinition>();


            lDefinitions.Add(
                 new SettingsDeffinition("PTZMoveCommand"));

            return lDefinitions;
        }

        /// <summary>
        /// Ignores the index and always reports true. The second argument is ONVIF's
        /// ForcePersistence flag, asking the device to keep the configuration across reboots.
        /// </summary>
        public override bool Save(int index)
        {
            _PtzClient.SetConfiguration(PTZConfig, true);

            return true;
        }
       

        private void InitSpeeds()
        {
            _vector = new PTZVector
            {
                PanTilt = new Vector2D(),
                Zoom = new Vector1D(),
            };

            _speed = new PTZSpeed
            {
                PanTilt = new Vector2D(),
                Zoom = new Vector1D()

            };

            _stopSpeed = new PTZSpeed
            {
                PanTilt = new Vector2D
                {
                    x = 0f,
                    y = 0f
                },
                Zoom = new Vector1D
                {
                    x = 0f
                }
            };
        }

        protected override void LoadInner()
        {
            // Reuses the media service's endpoint address for PTZ requests, with the binding from
            // GetBinding.
            _PtzClient = new PTZClient(GetBinding(), new System.ServiceModel.EndpointAddress( _mediaClient.Endpoint.Address.ToString()));

            // The media client's username and password are copied into HTTP digest credentials for
            // the PTZ client.
            _PtzClient.ClientCredentials.HttpDigest.ClientCredential.UserName = _mediaClient.ClientCredentials.UserName.UserName;

            _PtzClient.ClientCredentials.HttpDigest.ClientCredential.Password = _mediaClient.ClientCredentials.UserName.Password;

            // Both requests use the profile's PTZ configuration token, so a profile without a PTZ
            // configuration fails here.
            PTZConfig = _PtzClient.GetConfiguration(_profile.PTZConfiguration.token);

            PTZConfigOptions = _PtzClient.GetConfigurationOptions(_profile.PTZConfiguration.token);

            // Takes the first advertised continuous velocity space for zoom and for pan/tilt. The
            // move methods read their limits from that same first entry, so speed values match
            // their space. An empty list throws here.
            _speed.Zoom.space = PTZConfigOptions.Spaces.ContinuousZoomVelocitySpace[0].URI;
            _speed.PanTilt.space = PTZConfigOptions.Spaces.ContinuousPanTiltVelocitySpace[0].URI;
        }


        /// <summary>
        /// Set in the constructor to call PTZMove with the command parameter.
        /// </summary>
        public ICommand PTZMoveCommand { get; set; }

        /// <summary>
        /// Expects a direction name: "RightUp" is parsed by Enum.Parse into eDirections.RightUp and
        /// sent as a diagonal. Parsing is case-sensitive and also accepts numeric strings, such as
        /// "3" for Right. A null or unknown name throws, and the exception is only written to the
        /// console.
        /// </summary>
        public void PTZMove(object parameters)
        {
            string lDirection = parameters as string;

            try
            {

                eDirections lDirectionEnum = (eDirections)(Enum.Parse(typeof(eDirections), lDirection));

                Move(lDirectionEnum);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

        }

        /// <summary>
        /// With a Y range of -1 to 1, this sends pan 0, tilt 1 and zoom 0.
        /// </summary>
        public void MoveUp()
        {
            _speed.Zoom.x = 0;
            _speed.PanTilt.y = PTZConfigOptions.Spaces.ContinuousPanTiltVelocitySpace[0].YRange.Max;
            _speed.PanTilt.x = 0;

            Move();

        }

        /// <summary>
        /// Tilts at the Y minimum, for example -1 for a range of -1 to 1.
        /// </summary>
        public void MoveDown()
        {
            _speed.Zoom.x = 0;
            _speed.PanTilt.y = PTZConfigOptions.Spaces.ContinuousPanTiltVelocitySpace[0].YRange.Min;
            _speed.PanTilt.x = 0;

            Move();
        }

        /// <summary>
        /// Left uses the X minimum and right the X maximum, with tilt and zoom zeroed.
        /// </summary>
        public void MoveLeft()
        {
            _speed.Zoom.x = 0;
            _speed.PanTilt.y = 0;
            _speed.PanTilt.x = PTZConfigOptions.Spaces.ContinuousPanTiltVelocitySpace[0].XRange.Min;

            Move();
        }

        public void MoveRight()
        {
            _speed.Zoom.x = 0;
            _speed.PanTilt.y = 0;
            _speed.PanTilt.x = PTZConfigOptions.Spaces.ContinuousPanTiltVelocitySpace[0].XRange.Max;

            Move();
        }

        /// <summary>
        /// Diagonals combine both extremes, so right-up sends the X maximum and the Y maximum.
        /// </summary>
        public void MoveRightUp()
        {
            _speed.Zoom.x = 0;
            _speed.PanTilt.y = PTZConfigOptions.Spaces.ContinuousPanTiltVelocitySpace[0].YRange.Max;
            _speed.PanTilt.x = PTZConfigOptions.Spaces.ContinuousPanTiltVelocitySpace[0].XRange.Max;

            Move();
        }

        public void MoveLeftUp()
        {
            _speed.Zoom.x = 0;
            _speed.PanTilt.y = PTZConfigOptions.Spaces.ContinuousPanTiltVelocitySpace[0].YRange.Max;
            _speed.PanTilt.x = PTZConfigOptions.Spaces.ContinuousPanTiltVelocitySpace[0].XRange.Min;

            Move();
        }

        public void MoveLeftDown()
        {
            _speed.Zoom.x = 0;
            _speed.PanTilt.y = PTZConfigOptions.Spaces.ContinuousPanTiltVelocitySpace[0].YRange.Min;
            _speed.PanTilt.x = PTZConfigOptions.Spaces.ContinuousPanTiltVelocitySpace[0].XRange.Min;

            Move();
        }

        public void MoveRightDown()
        {
            _speed.Zoom.x = 0;
            _speed.PanTilt.y = PTZConfigOptions.Spaces.ContinuousPanTiltVelocitySpace[0].YRange.Min;
            _speed.PanTilt.x = PTZConfigOptions.Spaces.ContinuousPanTiltVelocitySpace[0].XRange.Max;

            Move();
        }

        /// <summary>
        /// Zoom speed uses the zoom velocity space's X range: the maximum zooms in and the minimum
        /// zooms out, with pan and tilt zeroed.
        /// </summary>
        public void ZoomIn()
        {
            _speed.PanTilt.y = 0;
            _speed.PanTilt.x = 0;
            _speed.Zoom.x = PTZConfigOptions.Spaces.ContinuousZoomVelocitySpace[0].XRange.Max;

            Move();
        }

        public void ZoomOut()
        {
            _speed.PanTilt.y = 0;
            _speed.PanTilt.x = 0;
            _speed.Zoom.x = PTZConfigOptions.Spaces.ContinuousZoomVelocitySpace[0].XRange.Min;

            Move();
        }

        /// <summary>
        /// Sends _speed as a continuous move with the ISO 8601 timeout PT1S. After one second the
        /// device stops by itself unless another move arrives. The async call is not awaited, so
        /// this returns before the camera replies, and only errors thrown while starting it are
        /// logged.
        /// </summary>
        private void Move()
        {
            try
            {

                if (_PtzClient != null)
                {
                    _PtzClient.ContinuousMoveAsync(_profile.token, _speed, "PT1S");
                }
            }
            catch (Exception ex)
            {
                Logging.Log(ex);
            }
        }

        public void Move(eDirections direction)
        {
            // The options are assigned in LoadInner; until then every direction, Stop included, is
            // ignored.
            if (PTZConfigOptions == null)
            {
                return;
            }
           
            // Every eDirections value has a case, and each one calls the method with the same
            // meaning.
            switch (direction)
            {
                case eDirections.Up:
                    {
                        MoveUp();
                        break;
                    }

                case eDirections.Down:
                    {
                        MoveDown();
                        break;
                    }
                case eDirections.Left:
                    {
                        MoveLeft();
                        break;
                    }
                case eDirections.Right:
                    {
                        MoveRight();
                        break;
                    }
                case eDirections.LeftUp:
                    {
                        MoveLeftUp();
                        break;
                    }
                case eDirections.LeftDown:
                    {
                        MoveLeftDown();
                        break;
                    }
                case eDirections.RightUp:
                    {
                        MoveRightUp();
                        break;
                    }
                case eDirections.RightDown:
                    {
                        MoveRightDown();
                        break;
                    }
                case eDirections.Out:
                    {
                        ZoomOut();
                        break;
                    }
                case eDirections.In:
                    {
                        ZoomIn();
                        break;
                    }
                case eDirections.Stop:
                    {
                        Stop();
                        break;
                    }

            }
        }


        /// <summary>
        /// Stops by sending the zero-speed continuous move rather than a separate stop request;
        /// nothing is sent while no client exists.
        /// </summary>
        public void Stop()
        {
            if (_PtzClient != null)
            {
                _PtzClient.ContinuousMoveAsync(_profile.token, _stopSpeed, "PT1S");
            }
        }

        /// <summary>
        /// The setters raise change notifications, so bound views refresh when LoadInner assigns
        /// the configuration and options.
        /// </summary>
        public PTZConfiguration PTZConfig
        {
            get { return _pTZConfig; }
            set
            {
                _pTZConfig = value;
                NotifyPropertyChanged("PTZConfig");
            }
        }
        public PTZConfigurationOptions PTZConfigOptions
        {
            get { return _pTZConfigOptions; }
            set
            {
                _pTZConfigOptions = value;
                NotifyPropertyChanged("PTZConfigOptions");
            }
        }
    }
}
