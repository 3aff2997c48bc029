using System.Windows;
using System.Windows.Controls;

namespace DalreMex.Modifications
{
    /// <summary>
    /// The small note window of a revised tooth; the doctor's note is in NoteBox.
    /// </summary>
    public class ToothRevision : Window
    {
        /// <summary>
        /// A fixed-size tool window kept off the taskbar. The note box takes Enter as a new line,
        /// wraps text, and shows a scroll bar only when needed.
        /// </summary>
        public ToothRevision()
        {
            WindowStyle = WindowStyle.ToolWindow;
            ShowInTaskbar = false;
            ResizeMode = ResizeMode.NoResize;
            Title = "Note";
            NoteBox = new TextBox
            {
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            Content = NoteBox;
        }

        public TextBox NoteBox { get; private set; }
    }
}
