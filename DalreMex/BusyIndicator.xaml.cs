using System.Windows;
using System.Windows.Controls;

namespace DalreMex
{
    /// <summary>
    /// Interaction logic for BusyIndicator.xaml: a "please wait" overlay, shown while IsBusy is true.
    /// </summary>
    public partial class BusyIndicator : UserControl
    {
        public BusyIndicator()
        {
            InitializeComponent();
        }

        public bool IsBusy
        {
            get { return Visibility == Visibility.Visible; }
            // Collapsed rather than Hidden, so the idle overlay takes no layout space; any state
            // other than Visible reads as not busy.
            set { Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }
    }
}
