using System.Windows.Controls;

namespace DalreMex
{
    /// <summary>
    /// Interaction logic for AlignerTeethPanel.xaml: the aligner panel of MainWindow (AlignerPanel) with its teeth list.
    /// </summary>
    public partial class AlignerTeethPanel : UserControl
    {
        public AlignerTeethPanel()
        {
            // Builds the XAML tree, including the AlignerTeeth list that AlignerPanelManager
            // edits.
            InitializeComponent();
        }
    }
}
