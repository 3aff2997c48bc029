/*
 * Event data carrying an invisible-mode flag and an associated numeric value.
 */
using System;

namespace DalreMex
{
    public class InvisibleModeEventArgs : EventArgs
    {
        public bool InvisibleMode { get; set; }
        public double InvisibleModeValue { get; set; }
    }
}
