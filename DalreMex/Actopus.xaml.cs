using System;
using System.Windows;
using System.Windows.Threading;

namespace DalreMex
{
    /// <summary>
    /// Interaction logic for Actopus.xaml: a toast that shows its message for a few seconds and closes itself.
    /// </summary>
    public partial class Actopus : Window
    {
        public Actopus(string message)
        {
            InitializeComponent();
            MessageTb.Text = message;
            // The toast closes itself 3 seconds after it is shown. The timer stops on its first
            // tick, so Close runs only once.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                Close();
            };
            Show();
            timer.Start();
        }
    }
}
