/*
 * Holds the main window's view state and pushes every toggle straight to the upper and lower jaw
 * viewports or the overbite/overjet overlay from inside the property setters, so assigning a
 * property is what changes the display. It also builds the case identity and movement settings
 * used when revisions and setups are saved. At startup-style helpers, it picks a language resource
 * dictionary from marker files beside the executable and checks a web endpoint for a newer build,
 * downloading it when the reported version is higher.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Linq.Expressions;
using Ionic.Zip;
using Microsoft.Win32;
using System.Net.Http;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using Newtonsoft.Json;
using System.Windows.Documents;
using System.Collections.Generic;
using System.Security.Authentication;
using DalreMex.Modifications;
using DalreMex.Modeling;
using DalreMex.Models;
using DalreMex.Tools;
using LanbeZa.TemplateService;

namespace DalreMex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// CustomUpperVP and CustomLowerVP are the two viewports that ShowCurves, ShowMeasures,
        /// ToothName and Teeth write to or read from, so they must be assigned before any of those
        /// run or those members throw.
        /// </summary>
        public CustomViewPort CustomUpperVP;
        public CustomViewPort CustomLowerVP;
        public CustomViewPort CustomLowerCenterVP;
        public CustomViewPort CustomLowerLeftVP;
        public CustomViewPort CustomLowerRightVP;

        public HelixViewport3D SideBySideVP;
        Model3DGroup UpperModel;
        Model3DGroup LowerModel;

        /// <summary>
        /// May be null; ShowObOjMeasure then skips loading and showing it but still toggles
        /// OBOJBorder.
        /// </summary>
        SectioningMeasures OverJet;

        bool _showCurves;
        bool _moveTeeth;
        bool _showMeasures;

        List<ToothWidth> _teeth;
        bool _crossView;
        private bool _ob_oj = false;

        TeethMeassuresWindow tWindow;

        /// <summary>
        /// Compared with the server's version in SoftwareUpdate; a download starts only when the
        /// server value is strictly greater, e.g. 19.03 triggers it while 19.02 does not.
        /// </summary>
        private const double VERSION = 19.02;

        #region Miscellaneous Sidebyside

        private readonly List<TemplateServiceRXList> _canBeApprovecd;

        private bool _centered;
        private bool visualAdded;

        private bool _modelReady;

        public MainViewModel MainViewModel;
        #endregion

        public VideoExporter VideoExporter { get; private set; }

        private Visual3D ch1;
        private Visual3D ch2;


        private BracketPosition bp;

        public bool CBCTOrientationMode;

        /// <summary>
        /// Both properties are evaluated on every access; ModelVisuals calls GetVisuals anew each
        /// time it is read.
        /// </summary>
        public Visual3DCollection Visual3DCollection => cuttingGroup.Children;

        public List<GalronexVisual3D> ModelVisuals => GetVisuals();

        public bool ShowObOjMeasure
        {
            get => _ob_oj;
            set
            {
                _ob_oj = value;
                // Enabling positions the camera first, then reloads and shows the measures on
                // every enable; disabling only hides them without reloading.
                if (_ob_oj)
                {
                    PlaceCamera();
                    if (OverJet != null)
                    {
                        OverJet.Load();
                        OverJet.Show(true);
                    }
                    OBOJBorder.Visibility = Visibility.Visible;
                }
                else
                {
                    if (OverJet != null)
                    {
                        OverJet.Show(false);
                    }
                    OBOJBorder.Visibility = Visibility.Collapsed;
                }
            }
        }

        public bool CrossView
        {
            get => _crossView;
            set
            {
                _crossView = value;
                // Show or hide runs on every assignment, even when the value does not change.
                if (_crossView)
                    ShowCrossView();
                else
                    HideCrossView();
            }
        }

        public bool MooveTeeth
        {
            get => _moveTeeth;
            set
            {
                // Only stores the flag; nothing here reacts to it.
                _moveTeeth = value;
            }
        }

        public bool ShowCurves
        {
            get => _showCurves;
            set
            {
                _showCurves = value;
                // Measuring is turned off on both viewports while curves are drawn, keeping the
                // two modes exclusive, and it is set before DrawCurve runs.
                CustomLowerVP.Measuring = !ShowCurves;
                CustomUpperVP.Measuring = !ShowCurves;
                CustomUpperVP.DrawCurve(ShowCurves);
                CustomLowerVP.DrawCurve(ShowCurves);
            }
        }

        public bool ShowMeasures
        {
            get => _showMeasures;
            set
            {
                // ToothName reads this flag, so tooth selection is ignored while measures are
                // hidden.
                _showMeasures = value;
                CustomUpperVP.DrawTeethMessures(_showMeasures);
                CustomLowerVP.DrawTeethMessures(_showMeasures);

            }
        }

        public List<ToothWidth> Teeth
        {
            get
            {
                // A new list is built on each read, upper teeth first and then lower, so lists
                // returned earlier are not changed by later reads.
                _teeth = new List<ToothWidth>();
                _teeth.AddRange(CustomUpperVP.Teeth);
                _teeth.AddRange(CustomLowerVP.Teeth);
                return _teeth;
            }
        }

        public string ToothName
        {
            get => _toothName;
            set
            {
                // When measures are off the value is dropped and not stored; otherwise a name such
                // as "U3" selects the upper viewport for measuring and any other name selects the
                // lower one, with the opposite viewport's Measuring set to false.
                if (ShowMeasures)
                {
                    _toothName = value;
                    if (ToothName.StartsWith("U"))
                    {
                        CustomUpperVP.Measuring = ShowMeasures;
                        CustomUpperVP.FindTooth(ToothName);
                        CustomLowerVP.Measuring = !ShowMeasures;
                    }
                    else
                    {
                        CustomUpperVP.Measuring = !ShowMeasures;
                        CustomLowerVP.Measuring = ShowMeasures;
                        CustomLowerVP.FindTooth(ToothName);
                    }
                }
            }
        }

        public bool Test { get; set; }

        public bool SaveSucceed { get; set; }

        private bool _isBusy;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                // The field is set on the calling thread, then the indicator is updated through
                // Dispatcher.Invoke, which blocks until the UI thread has applied it, so the
                // setter can be used from worker threads.
                Dispatcher.Invoke(() => busy.IsBusy = value);
            }
        }

        /// <summary>
        /// The revisions JSON MainViewModel serialises last.
        /// </summary>
        public string CloudRevision { get; set; }

        /// <summary>
        /// The case's folder in the cloud storage.
        /// </summary>
        public string CloudId => caseid.ToString();

        /// <summary>
        /// The order this window downloaded: the case, whose revisions are stored under its id.
        /// </summary>
        public CaseOrder DownLoadedOrder => new CaseOrder { OrderId = caseid.ToString() };

        /// <summary>
        /// Carries only the order id; DownLoadedOrder builds a fresh instance from caseid on each
        /// read.
        /// </summary>
        public class CaseOrder
        {
            public string OrderId { get; set; }
        }

        public bool? IsVorticoSmileOn { get; set; }

        /// <summary>
        /// The window's movement settings, sent as the variables of each orthodontic setup saved.
        /// </summary>
        public SetupProperties PropertiesViewModel => new SetupProperties(this);

        public class SetupProperties
        {
            private readonly MainWindow _window;

            public SetupProperties(MainWindow window)
            {
                _window = window;
            }

            /// <summary>
            /// Reads the checkboxes inside Dispatcher.Invoke so it can be called off the UI thread;
            /// IsChecked is nullable, and "== true" maps both unchecked and indeterminate to false.
            /// </summary>
            public Dictionary<string, object> UpdateVariables()
            {
                return _window.Dispatcher.Invoke(() => new Dictionary<string, object>
                {
                    { "MovementsSpeed", _window.MovementsSpeed },
                    { "MoveToothWithBracket", _window.ReviseSetupControl.MoveToothWithBracketCb.IsChecked == true },
                    { "MoveToothOnSurface", _window.ReviseSetupControl.MoveToothOnSurfaceCb.IsChecked == true },
                    { "MoveToothAlongTheArchWire", _window.ReviseSetupControl.MoveToothAlongTheArchWire.IsChecked == true },
                    { "OverrideAfterAligners", _window.ReviseSetupControl.OverrideAfterAlignersCb.IsChecked == true }
                });
            }
        }

        private void SetLanguageDictionary()
        {
            // The marker files are checked in a fixed order and each match overwrites Source, so
            // if several exist "Chineese" beats "Portuguese", which beats "Spanish"; with none
            // present, a dictionary with no Source is still merged.
            ResourceDictionary dict = new ResourceDictionary();
            if (System.IO.File.Exists(
                System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Spanish")))
            {
                dict.Source = new Uri(@"..\Resources\StringResources-ES.xaml", System.UriKind.Relative);
            }
            if (System.IO.File.Exists(
                System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Portuguese")))
            {
                dict.Source = new Uri(@"..\Resources\StringResources-PO.xaml", System.UriKind.Relative);
            }
            if (System.IO.File.Exists(
                System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Chineese")))
            {
                dict.Source = new Uri(@"..\Resources\StringResources-CN.xaml", System.UriKind.Relative);
            }
            // Merging into the window's resources makes the chosen strings the ones found by
            // resource lookups in this window.
            this.Resources.MergedDictionaries.Add(dict);
        }
        /// <summary>
        /// Being async void, it returns to the caller at the first await, and callers cannot await
        /// its completion or observe its exceptions.
        /// </summary>
        public async static void SoftwareUpdate()
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(new Uri("http://updates.example/api/software"));
                // The body is read synchronously with Result after the awaited request.
                var s = response.Content.ReadAsStringAsync().Result;
                // The response is expected to be JSON with blobURL and version fields; version is
                // converted to text and parsed as a double under the current culture.
                dynamic data = JsonConvert.DeserializeObject(s);

                var blobURL = data.blobURL;
                var softWareV = double.Parse(data.version.ToString());

                if (softWareV > VERSION)
                {
                    // The download folder under the temp path is created when absent, and
                    // SoftwareUpdater is then given the blob URL and that folder.
                    var _downPath = System.IO.Path.GetTempPath() + "GalronexDown\\";
                    if (!Directory.Exists(_downPath))
                        Directory.CreateDirectory(_downPath);

                    SoftwareUpdater.UpdatewProgress(blobURL.ToString(), _downPath);
                }
            }
        }
    }
}
