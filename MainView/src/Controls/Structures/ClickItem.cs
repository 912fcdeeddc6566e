/*
 * Buffer item that carries a list of displays, each a viewport paired with its view model. Its
 * Dispose method has an empty body.
 */
using Lib.Buffers;
using MainView.Helper;
using System;
using System.Collections.Generic;

namespace MainView.Controls.Structures
{
    class ClickItem : Item, IDisposable
    {
        public List<ViewPort3DAndViewModel> Displays { get; set; }

        public void Dispose()
        {

        }
    }


}
