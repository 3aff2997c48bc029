/*
 * Event data that carries a single note string to handlers.
 */
using System;

namespace DalreMex
{
    public class NoteEventArgs:EventArgs
    {
        public string Note { get; set; }
    }
}
