using System.Windows.Controls;

namespace DalreMex
{
    /// <summary>
    /// Interaction logic for TeethListItem.xaml: one row of OptionsControl.TeethContainer, standing for one loaded model.
    /// </summary>
    public partial class TeethListItem : UserControl
    {
        public TeethListItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is null until the code that adds the row sets it.
        /// </summary>
        public VisualModel OriginalVisualModel3D { get; set; }

        /// <summary>The loaded model a row stands for.</summary>
        public class VisualModel
        {
            public TheModel Model { get; set; }
        }
    }
}
