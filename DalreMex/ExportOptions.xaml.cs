/*
 * Modal choice between axis and global export. Picking either toggle sets AxisMode and enables
 * Export, and both buttons close the dialog through DialogResult.
 */
using System.Windows;

namespace DalreMex
{
    /// <summary>
    /// Interaction logic for ExportOptions.xaml
    /// </summary>
    public partial class ExportOptions
    {
        public ExportOptions()
        {
            InitializeComponent();
        }

        public bool AxisMode { get; set; }

        private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
        {
            AxisMode = true;
            ExportButton.IsEnabled = true;
        }

        private void GlobalToggleButton_OnChecked(object sender, RoutedEventArgs e)
        {
            AxisMode = false;
            ExportButton.IsEnabled = true;
        }

        private void ExportButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it; true tells the
            // caller to export using the chosen AxisMode.
            DialogResult = true;
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
