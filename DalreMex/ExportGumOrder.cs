using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DalreMex
{
    public static class ExportGumOrder
    {
        public static GumOrder PlacedOrder { get; private set; }

        /// <summary>Makes the gum order when the case has gum models; false when it has none. CreateScheduleGum posts it once the user chose to order.</summary>
        public static bool PlaceGumOrderIfPossible()
        {
            var mainWindow = (MainWindow)Application.Current.MainWindow;
            // One entry per arch that has a gum model, even when the arch has several.
            var arches = mainWindow.MainViewModel.FileList.Models
                .Where(p => p.ModelType == TheModel.ModelTypes.Gum)
                .Select(p => p.Arch.ToString()).Distinct().ToList();
            // A false result leaves any earlier PlacedOrder in place.
            if (!arches.Any()) return false;

            PlacedOrder = new GumOrder { CaseId = mainWindow.caseid, Arches = arches };
            return true;
        }
    }

    public class GumOrder
    {
        public int CaseId { get; set; }

        public List<string> Arches { get; set; }
    }
}
