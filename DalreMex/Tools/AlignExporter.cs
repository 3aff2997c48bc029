/*
 * Runs the main window's aligner export by calling its click handler directly, with
 * CloseWhenFinished set to true at construction.
 */
using System.Windows;
using TorviLio;

namespace DalreMex.Tools
{
    public class AlignExporter
    {
        private readonly GalronexLog _logger = GalronexLog.Instance;

        private readonly MainWindow _mainWindow;

        public bool CloseWhenFinished { get; }

        public AlignExporter(MainWindow mainWindow)
        {
            CloseWhenFinished = true;
            _mainWindow = mainWindow;
        }

        public void Export()
        {
            // Passes null for both sender and event arguments, as no control raised the call.
            _mainWindow.ExportAlignersBn_Click(null, null);
        }
    }
}
