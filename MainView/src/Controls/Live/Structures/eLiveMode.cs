/*
 * Ways the live view can lay out its sources.
 */
using System;

namespace MainView.Controls.Live.Structures
{
    public enum eLiveMode
    {
        MultiSplit, Single, Automatic, Combined
    }
}
