using System;
using System.Threading.Tasks;
using System.Windows;

namespace DalreMex
{
    /// <summary>
    /// Interaction logic for WaitingForm.xaml: a modal "please wait" window that runs the given job
    /// once it is shown and closes when the job ends. The job receives the form.
    /// </summary>
    public partial class WaitingForm : Window, IDisposable
    {
        private readonly Func<object, Task> _job;

        public WaitingForm(Func<object, Task> job, Window owner)
        {
            InitializeComponent();
            _job = job;
            Owner = owner;
        }

        /// <summary>
        /// Runs the job only once the window is loaded, so the owner is already blocked while it
        /// works.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                await _job(this);
            }
            finally
            {
                // In finally so the window closes even when the job throws; the exception then
                // still escapes this async void handler.
                Close();
            }
        }

        // Nothing is held beyond the window itself, which Close releases.
        public void Dispose()
        {
        }
    }
}
