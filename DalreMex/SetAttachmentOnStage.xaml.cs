using System.Windows;

namespace DalreMex
{
    /// <summary>
    /// Interaction logic for SetAttachmentOnStage.xaml: asks the stage on which the attachments start.
    /// </summary>
    public partial class SetAttachmentOnStage : Window
    {
        public SetAttachmentOnStage()
        {
            InitializeComponent();
        }

        private void OkBn_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true.
            DialogResult = true;
        }
    }
}
