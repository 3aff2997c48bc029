using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using MaterialDesignThemes.Wpf;

namespace DalreMex
{
    /// <summary>
    /// Interaction logic for BracketsWindow.xaml: the message and order dialog of the bracket and gum orders.
    /// One instance, hidden rather than closed, so that it can be shown again and its schedule read afterwards.
    /// </summary>
    public partial class BracketsWindow : Window
    {
        private static BracketsWindow _instance;

        /// <summary>
        /// Created on first use and shared by every caller, so the schedule and result carry over
        /// between Show calls.
        /// </summary>
        public static BracketsWindow Instance => _instance ?? (_instance = new BracketsWindow());

        // The order schedule the dialog lists; filled by whoever creates the schedule, read after the dialog closes.
        public ObservableCollection<object> _scheduleDetails = new ObservableCollection<object>();

        private bool _result;

        private BracketsWindow()
        {
            InitializeComponent();
            ScheduleLb.ItemsSource = _scheduleDetails;
        }

        /// <summary>
        /// Blocks until the window is hidden and returns true only when Yes was pressed. Null
        /// captions fall back to Yes and No.
        /// </summary>
        public bool Show(string title, string message, PackIconKind icon, BracketButtons buttons, MessageBracketIcon messageIcon,
            string customYesButton = null, string customNoButton = null)
        {
            Title = title;
            MessageTb.Text = message;
            YesBn.Content = customYesButton ?? "Yes";
            NoBn.Content = customNoButton ?? "No";
            ShowDialog();
            return _result;
        }

        private void YesBn_Click(object sender, RoutedEventArgs e)
        {
            _result = true;
            Hide();
        }

        // Cancel: no order is placed, so the schedule the caller reads afterwards is emptied.
        private void NoBn_Click(object sender, RoutedEventArgs e)
        {
            _result = false;
            _scheduleDetails.Clear();
            Hide();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing is cancelled so the shared instance stays usable; closing counts as No.
            e.Cancel = true;
            NoBn_Click(sender, null);
        }
    }
}
