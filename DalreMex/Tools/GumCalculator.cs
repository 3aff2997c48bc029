/*
 * Runs the gum calculation on the main window in a fixed order: disable IPR on the viewport,
 * update the view model, check and show the base, wait for that to finish, then calculate gums and
 * save.
 */
using System.Threading.Tasks;
using TorviLio;

namespace DalreMex.Tools
{
    public class GumCalculator
    {
        private readonly GalronexLog _logger = GalronexLog.Instance;

        private readonly MainWindow _mainWindow;

        public bool CloseWhenFinished { get; set; }

        public GumCalculator(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            CloseWhenFinished = true;
        }

        public void CalcAsync()
        {
            _mainWindow.ViewPort1.DisableIPR = true;
            _mainWindow.MainViewModel.Update();
            _mainWindow.control.ShowBaseCb.IsChecked = true;
            Task showBaseTask = _mainWindow.control.ShowBase();
            _logger.Log("Waiting for Task ShowBase to Complete!", LoggingLevel.Verbose);
            // Blocks the calling thread, calling Tools.DoEvents and sleeping 500 ms between checks
            // until the ShowBase task completes; a faulted or cancelled task also ends the loop.
            while (!showBaseTask.IsCompleted)
            {
                Tools.DoEvents();
                System.Threading.Thread.Sleep(500);
            }
            _logger.Log("Task ShowBase has Finished!", LoggingLevel.Verbose);
            _mainWindow.CalculateGum(null, null);
            _mainWindow.SaveAlb_OnClick(null, null);
            _logger.Log("CalcGums just finished.", LoggingLevel.Verbose);
        }
    }
}
