/*
 * Argument types carrying a full-screen flag, and a mouse scroll delta with its position.
 */
using System;
using System.Windows;

namespace MainView.Control3D
{
    public class FullScreenChangedEventArgs : EventArgs
    {
        public bool IsFullScreen { get; set; }
    }

    public class MouseActionArgs
    {
        public double ScrollDelta { get; set; }
        public Point Position { get; set; }
    }
}
