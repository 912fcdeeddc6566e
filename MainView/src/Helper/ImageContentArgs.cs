/*
 * Event arguments that pair a long image identifier with an integer position, both set by the
 * constructor and still publicly writable.
 */
using System;

namespace MainView.Helper
{
    public class ImageContentArgs : EventArgs
    {
        #region Public Properties
        public ImageContentArgs(long id, int position)
        {
            ImageId = id;
            Position = position;
        }

        public long ImageId { get; set; }

        public int Position { get; set; }
        #endregion
    }
}
