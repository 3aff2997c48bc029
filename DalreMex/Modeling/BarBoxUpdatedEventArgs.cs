/*
 * Event data carrying an axis and the new number for it.
 */
using System;

namespace DalreMex.Modeling
{
    public class BoxBarUpdatedEventArgs : EventArgs
    {
        public Axis Axis { get; set; }
        public double NewNumber { get; set; }
    }
}
