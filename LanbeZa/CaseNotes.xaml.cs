/*
 * Shows a notes window for a case and saves edited notes through TemplateService. The caller sets
 * CaseID, Title and Notes before showing it, and Window_Loaded copies them into the text boxes.
 * The window cancels every close until canclose is true. The minimize button collapses the window
 * to its header at the bottom of the primary screen's working area.
 */
using System.Windows;
using System.Windows.Controls;

namespace LanbeZa
{
    /// <summary>
    /// Логика взаимодействия для CaseNotes.xaml
    /// </summary>
    public partial class CaseNotes : Window
    {
        public int CaseID = -1;
        public CaseNotes()
        {
            InitializeComponent();
        }
        public string Notes;
        public string Title;
        public NoteType notetype = NoteType.Doctor;
        public bool canclose = false;
        public TemplateService.TemplateServiceRXList[] canapprove;
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CaseInfoTB.Text = Title;
            NotesTB.Text = Notes;
        }
        public void Button_Click(object sender, RoutedEventArgs e)
        {
            if (NotesTB.Visibility == System.Windows.Visibility.Visible)
            {
                NotesTB.Visibility = System.Windows.Visibility.Hidden;
                // The collapsed height equals the notes box's top margin, so only the part above
                // the notes stays visible. Top then keeps the window's bottom edge on the working
                // area's bottom.
                Height = NotesTB.Margin.Top;
                Top = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - Height;
                MinimizeBN.Content = "+";
                SaveBN.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                SaveBN.Visibility = System.Windows.Visibility.Visible;
                NotesTB.Visibility = System.Windows.Visibility.Visible;
                Height = 215;
                Top = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - Height;
                MinimizeBN.Content = "-";
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (canclose == false)
            {
                e.Cancel = true;
            }
        }
        private void NotesTB_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Save is enabled when the text differs from the last saved Notes, or when Notes is
            // null and the text is non-empty.
            if (NotesTB.Text != Notes && Notes != null || (Notes == null && NotesTB.Text != "" ))
            {
                SaveBN.IsEnabled = true;
            }
            else
            {
                SaveBN.IsEnabled = false;
            }
        }

        private void SaveBN_Click(object sender, RoutedEventArgs e)
        {
            SaveBN.IsEnabled = false;
            TemplateService.TemplateServiceClient teService = new TemplateService.TemplateServiceClient();
            // On success Notes takes the saved text, so later edits are compared against it. On
            // failure the button is re-enabled for another try.
            if (teService.SaveCaseDoctorNotes(CaseID, NotesTB.Text, "ServiceUser1") == true)
            {
                Notes = NotesTB.Text;
            }
            else
            {
                SaveBN.IsEnabled = true;
            }
        }

        public enum NoteType
        {
            Company = 1, Doctor = 2
        }
    }
}
