/*
 * Carries whether a PTZ connection succeeded and any resulting exception.
 */
using System;

namespace Connection.PTZController
{
    public class PTZConnectionArgs
    {
        public bool IsConnected { get; set; }
        public Exception Error { get; set; }
    }
}
