/*
 * Event data that passes a single 2D WPF Point to its handlers.
 */
using System;
using System.Windows;

namespace DalreMex
{
    public class CapturePointEventsArgs : EventArgs
    {
        public Point Point { get; set; }
    }
}
