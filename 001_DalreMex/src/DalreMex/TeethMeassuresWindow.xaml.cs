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

        void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }
    }
}
