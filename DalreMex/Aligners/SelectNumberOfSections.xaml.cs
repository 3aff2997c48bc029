using System.Windows;

namespace DalreMex.Aligners
{
    /// <summary>
    /// Interaction logic for SelectNumberOfSections.xaml: asks how many aligner sections to split into.
    /// </summary>
    public partial class SelectNumberOfSections : Window
    {
        public SelectNumberOfSections()
        {
            InitializeComponent();
        }

        public int Sections { get; private set; }

        /// <summary>
        /// Non-numeric input leaves the dialog open with Sections unchanged. Any integer is
        /// accepted, including zero or negative values.
        /// </summary>
        private void OkBn_Click(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(SectionsTb.Text, out var sections))
            {
                Sections = sections;
                // Setting DialogResult closes a window opened with ShowDialog.
                DialogResult = true;
            }
        }
    }
}
