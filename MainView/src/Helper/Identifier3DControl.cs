/*
 * Gives each instance a sequential Id from a static counter shared by all instances, together with
 * a settable display type.
 */
using MainView.Control3D.Structures;
using System;

namespace MainView.Helper
{
    public class Identifier3DControl
    {
        public long Id
        {
            get => _id;
        }

        public eDisplayTypes Type { get; set; }

        #region Constructor
        public Identifier3DControl(eDisplayTypes type)
        {
            // Post-increment gives the first instance Id 0 and the next 1, and Id has no setter
            // afterwards.
            _id = _instanceCount++;
            Type = type;
        }
        #endregion

        #region Private Fields
        private static long _instanceCount = 0;
        private long _id;
        #endregion
    }
}
