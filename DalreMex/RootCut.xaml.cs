/*
 * Shows a dialog whose button closes it with DialogResult set to true, so ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DalreMex
{
    public partial class RootCut : Window
    {
        public RootCut()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult  = true;
        }

    }
}
