using System.Windows;
using DalreMex;

namespace GalronexApiClient
{
    /// <summary>
    /// The case data the exports and orders read: the open case, its patient and its save state.
    /// </summary>
    public static class DataApi
    {
        private static MainWindow MainWindow
        {
            // Every member here reads the application's main window and needs it to be a
            // MainWindow.
            get { return (MainWindow)Application.Current.MainWindow; }
        }

        public static Patient CurrPatient
        {
            // A new Patient on each read; changing it does not change the case.
            get { return new Patient { CaseId = MainWindow.caseid, Name = MainWindow.PatientName }; }
        }

        /// <summary>True once the case's last save succeeded.</summary>
        public static bool IsCaseSaved()
        {
            return MainWindow.SaveSucceed;
        }

        /// <summary>The key the model service stores a tooth's aligner transformation of one stage under.</summary>
        public static string GetAlignerTransformationId(string toothId, int section)
        {
            // Case 42, tooth "UR1", stage 3 give "42-UR1-3".
            return string.Format("{0}-{1}-{2}", MainWindow.caseid, toothId, section);
        }
    }

    public class Patient
    {
        public int CaseId { get; set; }

        public string Name { get; set; }
    }
}
