using System.IO;
using System.Linq;

namespace DalreMex
{
    /// <summary>
    /// Started by "exportvideo" on the command line or by the Export Video button: plays the stages of the case and
    /// writes one PNG frame of the viewport per stage to %TEMP%\AViewer\&lt;caseid&gt;\Video\; after the command
    /// line's export the program closes.
    /// </summary>
    public class VideoExporter
    {
        private readonly MainWindow _mainWindow;

        public bool CloseWhenFinished { get; }

        public VideoExporter(MainWindow mainWindow, bool closeWhenFinished = true)
        {
            _mainWindow = mainWindow;
            CloseWhenFinished = closeWhenFinished;
        }

        public void CreateFrames()
        {
            var folder = Path.GetTempPath() + "\\AViewer\\" + _mainWindow.caseid + "\\Video\\";
            // Old frames are deleted so a case with fewer stages leaves no stale frames behind.
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            Directory.CreateDirectory(folder);

            // Sorting keeps the frames in stage order. Frame numbers count positions, not tick
            // values.
            var ticks = _mainWindow.SectionsSlider.Ticks.OrderBy(p => p).ToList();
            for (int i = 0; i < ticks.Count; i++)
            {
                _mainWindow.SectionsSlider.Value = ticks[i];
                _mainWindow.MainViewModel.MoveTo((int)ticks[i]);
                // This lets the viewport render the new stage before it is captured.
                Tools.Tools.DoEvents();
                // Four digits keep names sorting in order, e.g. frame0007.png.
                using (var stream = File.Create(Path.Combine(folder, string.Format("frame{0:d4}.png", i))))
                {
                    PrintView.SaveAsPng(PrintView.GetImage(_mainWindow.ViewPort1), stream);
                }
            }
        }
    }
}
