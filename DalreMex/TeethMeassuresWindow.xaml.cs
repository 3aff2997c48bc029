/*
 * Shows the reports box that the mainWindow setter feeds. Closing only hides the window, so it can
 * be shown again later.
 */
using System.ComponentModel;
using System.Windows;

namespace DalreMex
{
    public partial class TeethMeassuresWindow : Window
    {

        public MainWindow mainWindow
        {
            set
            {
                reportsBox.mainWindow = value;
            }
        }

        public TeethMeassuresWindow()
        {
            InitializeComponent();
        }

        public void ShowActivateTopmost()
        {
            Show();
            Activate();
            Topmost = true;
        }

        void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
            // Raises Closed anyway, so Closed handlers still run even though the window stays
            // alive.
            OnClosed(e);
        }
    }
}
