using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Windows;
using DalreMex.Helpers;
using GalronexApiClient;
using Newtonsoft.Json;
using DalreMex.Modeling;

namespace DalreMex
{
    /// <summary>
    /// The bracket (and gum) orders of a case: what the case needs, the schedule the order dialog lists,
    /// and the orders placed on the model service.
    /// </summary>
    public class ExportBracketModel
    {
        private static ExportBracketModel _instance;

        public static ExportBracketModel Instance
        {
            // Created on first access and then reused.
            get { return _instance ?? (_instance = new ExportBracketModel()); }
        }

        private static MainWindow MainWindow
        {
            get { return (MainWindow)Application.Current.MainWindow; }
        }

        /// <summary>One order line per bracket placed on the case.</summary>
        public IEnumerable<BracketOrder> GetOrders()
        {
            // Removed brackets and brackets without a tooth give no line. The query is lazy and
            // rereads the scene each time it is enumerated.
            return MainWindow.MainViewModel.AllVisuals.OfType<BracketGalronexVisual3D>()
                .Where(p => !p.Removed && p.MyTooth != null)
                .Select(p => new BracketOrder { ToothId = p.MyTooth.ToothId, CatalogId = p.CatalogId, Arch = p.ParentTheModel.Arch.ToString() });
        }

        /// <summary>Lists the orders in the order dialog, one line per catalog number.</summary>
        public void CreateSchedule(List<BracketOrder> orders)
        {
            var schedule = BracketsWindow.Instance._scheduleDetails;
            schedule.Clear();
            // For example, two C1 brackets on teeth 11 and 21 are listed as "2 x C1: 11, 21".
            foreach (var group in orders.GroupBy(p => p.CatalogId))
            {
                schedule.Add(string.Format("{0} x {1}: {2}", group.Count(), group.Key, string.Join(", ", group.Select(p => p.ToothId))));
            }
        }

        /// <summary>Places the scheduled orders; nothing when the schedule was emptied.</summary>
        public void PlaceOrders(IEnumerable<object> scheduleDetails, List<BracketOrder> orders)
        {
            // scheduleDetails is only tested for emptiness; what gets posted is the orders
            // argument.
            if (!scheduleDetails.Any()) return;
            Post("BracketOrders", orders);
        }

        /// <summary>Places the gum order ExportGumOrder made, once the user chose to order it, and lists it in the order dialog.</summary>
        public void CreateScheduleGum()
        {
            // PlacedOrder is null, and this throws, unless PlaceGumOrderIfPossible has returned
            // true. Posting comes first, so a failed post leaves the earlier schedule listed.
            Post("GumOrders", ExportGumOrder.PlacedOrder);
            var schedule = BracketsWindow.Instance._scheduleDetails;
            schedule.Clear();
            foreach (var arch in ExportGumOrder.PlacedOrder.Arches)
            {
                schedule.Add(string.Format("Gum: {0}", arch));
            }
        }

        /// <summary>Writes the case's export project (patient, bracket orders, exported teeth) beside the exported teeth.</summary>
        public static void ExportToConfigProj()
        {
            var folder = ExportTeethModel.ExportFolder;
            Directory.CreateDirectory(folder);
            var project = new
            {
                Patient = DataApi.CurrPatient,
                Brackets = Instance.GetOrders().ToList(),
                Teeth = ExportTeethModel.Files.Select(Path.GetFileName).ToList()
            };
            // Teeth lists the files of the last Export run, by file name only.
            File.WriteAllText(Path.Combine(folder, MainWindow.caseid + ".configproj"), JsonConvert.SerializeObject(project, Formatting.Indented));
        }

        internal static void Post(string table, object data)
        {
            using (var client = new GalronexApiHttpClient())
            {
                var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
                // Blocks until the reply; EnsureSuccessStatusCode throws on a non-success status,
                // so callers see a failed order as an exception.
                client.PostAsync($"/api/BigData/DynamicBigData?tablename={table}&uniqueid={MainWindow.caseid}", content)
                    .Result.EnsureSuccessStatusCode();
            }
        }
    }

    public class BracketOrder
    {
        public string ToothId { get; set; }

        public string CatalogId { get; set; }

        public string Arch { get; set; }
    }
}
