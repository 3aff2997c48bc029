/*
 * Event data that carries a new opacity value and the arch it targets.
 */
using System;

namespace DalreMex
{
    public class OpacityEventArgs : EventArgs
    {
        public double NewValue { get; set; }
        public MainViewModel.Arches Arch { get; set; }

    }
}
