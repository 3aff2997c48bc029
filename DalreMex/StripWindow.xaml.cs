/*
 * Shows a dialog whose button closes it with DialogResult set to true, so ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DalreMex
{
    public partial class StripWindow : Window
    {
        public StripWindow()
        {
            InitializeComponent();
        }

        private void StripBn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
