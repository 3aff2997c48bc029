/*
 * Holds the viewing state of a dental case and pushes it into the main window's controls. The
 * constructor creates two timers, hooks the cloud helper's events and starts downloading the blobs
 * for the model number. Downloaded models are merged into FileList, and every visual query here
 * walks that list. ModelStatus is built when the blob list arrives and carries the section,
 * version, base and bracket flags. Setters and MoveTo write into ModelStatus and then call Update,
 * and Pause and Resume stop and restart both timers around work that must not overlap them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using DynamicProperty;
using System.IO;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using Newtonsoft.Json;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using HelixToolkit.Wpf;
using System.Net.Http;
using DalreMex.Modeling;
using System.Windows.Input;
using DalreMex.Aligners;
using Mindscape.Raygun4Net;
using TorviLio;

namespace DalreMex
{
    public partial class MainViewModel : Observable
    {
        /// <summary>
        /// Set in the constructor, which also makes this object the window's MainViewModel; nearly
        /// every method reaches controls through it, so it must be assigned before any of them run.
        /// </summary>
        public MainWindow mainWindow;

        /// <summary>
        /// Stores opacity as a fraction: the setters divide by 100, so setting UpperOpacity to
        /// 100.0 stores 1.0, and reading it back returns 1.0, not 100.
        /// </summary>
        public double _upperOpacity;
        public double _lowerOpacity;
        /// <summary>
        /// Side length of the hover preview image; the mouse wheel changes it in steps of 20, and
        /// it keeps its value between hovers.
        /// </summary>
        public int PatientImageSize { get; set; } = 450;

        /// <summary>
        /// The view model's own arch choice, used by SelectedArch and OpacityEventArgs; models
        /// carry the separate TheModel.Arches.
        /// </summary>
        public enum Arches
        {
            Upper,
            Lower,
            Both,
            None
        }

        public ModelVisual3D _model;
        public CloudHelper cloudHelper;
        public RaygunClient raygun => App._client;
        /// <summary>
        /// Filled in the constructor with 32 codes: upper right, upper left, lower right and lower
        /// left, each numbered 1 to 8.
        /// </summary>
        public List<string> TeethIDs;
        public string CurrentToothID;
        public int CaseID;
        public int count;

        /// <summary>
        /// Flattens every model's Childrens into their Visual3D objects; the query is deferred, so
        /// each property built on it rescans FileList on every read.
        /// </summary>
        public IEnumerable<GalronexVisual3D> AllVisuals
        {
            get
            {
                return FileList.Models.SelectMany(p => p.Models.Childrens).Select(p => p.Visual3D);
            }
        }

        /// <summary>
        /// Returns the VsiList instance itself, not a copy, so callers see later additions.
        /// </summary>
        public IEnumerable<VsiVisual> AllVisuals2
        {
            get
            {
                return VsiList;
            }
        }

        public List<VsiVisual> VsiList { get; set; }
        public List<Stripper> Strippers { get; set; }
        public List<StripperData> CloudStrippers { get; set; }

        public IEnumerable<ToothGalronexVisual3D> AllToothVisual3Ds
        {
            get
            {
                return AllVisuals.OfType<ToothGalronexVisual3D>();
            }
        }

        public Arches SelectedArch { get; set; }
        public int? SelectedVersion { get; set; }

        /// <summary>
        /// Starts true, and the constructor sets ShowBrackets to true again, which runs the
        /// setter's MoveTo and Update.
        /// </summary>
        public bool _showBrackets = true;
        public bool _showBase = true;

        /// <summary>
        /// The setter stores the flag, records it in ModelStatus through MoveTo (which does nothing
        /// while ModelStatus is null) and then calls Update; when ModelStatus exists, Update runs
        /// twice, once inside MoveTo and once here.
        /// </summary>
        public bool ShowBrackets
        {
            get
            {
                return _showBrackets;
            }
            set
            {
                _showBrackets = value;
                MoveTo(showbrackets: value);
                Update();
            }
        }

        public bool ShowBase
        {
            get
            {
                return _showBase;
            }
            set
            {
                _showBase = value;
                MoveTo(showbase: value);
                // MoveTo has already stored the flag and redrawn before each arch's wire plane,
                // where one exists, gets AddToFirst.
                if (value)
                {
                    if (UpperWirePlane != null)
                    {
                        UpperWirePlane.AddToFirst();
                    }
                    if (LowerWirePlane != null)
                    {
                        LowerWirePlane.AddToFirst();
                    }
                }
                Update();
            }
        }

        /// <summary>
        /// Recomputed on every read by scanning all visuals; null when no wire plane belongs to an
        /// upper-arch model.
        /// </summary>
        public WirePlaneGalronexVisual3D UpperWirePlane
        {
            get
            {
                return AllVisuals.OfType<WirePlaneGalronexVisual3D>().FirstOrDefault(p => p.ParentTheModel.Arch == TheModel.Arches.Upper);
            }
        }

        public WirePlaneGalronexVisual3D LowerWirePlane
        {
            get
            {
                return AllVisuals.OfType<WirePlaneGalronexVisual3D>().FirstOrDefault(p => p.ParentTheModel.Arch == TheModel.Arches.Lower);
            }
        }

        public event EventHandler<EventArgs> ApplicationStatusChanged;

        /// <summary>
        /// Copies the handler to a local so an unsubscribe between the null check and the call
        /// cannot leave it null; raised after each block blob download.
        /// </summary>
        public virtual void OnApplicationStatusChanged()
        {
            EventHandler<EventArgs> handler = ApplicationStatusChanged;

            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public event EventHandler<OpacityEventArgs> OpacityChanged;
        protected virtual void OnOpacityChanged(OpacityEventArgs e)
        {
            var handler = OpacityChanged;

            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Null until the blob list arrives or an STL is imported; MoveTo does nothing while it is
        /// null, and EnableDisableMovementsControls reads its Section directly.
        /// </summary>
        public ModelStatus ModelStatus;
        public string DownloadingStatus { get; set; }
        /// <summary>
        /// The event gets the stored fraction, so setting 50 raises NewValue 0.5; an exception from
        /// Update is caught so it does not leave the setter.
        /// </summary>
        public double UpperOpacity
        {
            get
            {
                return _upperOpacity;
            }
            set
            {
                _upperOpacity = value / 100.0;
                OnOpacityChanged(new OpacityEventArgs { Arch = Arches.Upper, NewValue = UpperOpacity });
                try
                {
                    Update();
                }
                catch (Exception e)
                {
                }
            }
        }

        /// <summary>
        /// Same scale and flow as UpperOpacity, for the lower arch.
        /// </summary>
        public double LowerOpacity
        {
            get
            {
                return _lowerOpacity;
            }
            set
            {
                _lowerOpacity = value / 100.0;
                OnOpacityChanged(new OpacityEventArgs { Arch = Arches.Lower, NewValue = LowerOpacity });
                try
                {
                    Update();
                }
                catch (Exception e)
                {
                }
            }
        }
        public ModelVisual3D Model
        {
            get
            {
                return _model;
            }
        }

        /// <summary>
        /// Master list of the case's models; the blob list handler merges into it, and
        /// LoadAllModels appends models produced by ALB loads.
        /// </summary>
        public global::Modeling.FileList FileList { get; set; }

        /// <summary>
        /// Each non-null argument updates ModelStatus and the matching controls, and one Update
        /// follows at the end; the whole call is ignored while ModelStatus is null. For example,
        /// MoveTo(section: 0) labels the left view Pre and the right view Post, MoveTo(section:
        /// 100) swaps them, and any other section blanks both.
        /// </summary>
        public void MoveTo(int? section = null, int? version = null, bool? showbase = null, bool? showbrackets = null)
        {
            Debug.WriteLine(section);
            if (ModelStatus != null)
            {
                if (section != null)
                {
                    // Must be written before EnableDisableMovementsControls, which reads
                    // ModelStatus.Section.
                    ModelStatus.Section = (int)section;

                    EnableDisableMovementsControls();
                    // The mirror view gets the complementary position, so section 30 puts it at
                    // 70.
                    mainWindow.SetMirrorSection(100 - (int)section);

                    // The default button background is captured from PreBn only on the first
                    // section change, so later recolouring can restore it.
                    if (mainWindow.DefaultButtonColors == null)
                    {
                        mainWindow.DefaultButtonColors = mainWindow.PreBn.Background;
                    }

                    if (section == 0)
                    {
                        mainWindow.LeftVpText.Text = mainWindow.FindResource("PreTreatment").ToString();
                        mainWindow.RightVpText.Text = mainWindow.FindResource("PostTreatment").ToString();
                    }
                    else if (section == 100)
                    {
                        mainWindow.LeftVpText.Text = mainWindow.FindResource("PostTreatment").ToString();
                        mainWindow.RightVpText.Text = mainWindow.FindResource("PreTreatment").ToString();
                    }
                    else
                    {
                        mainWindow.LeftVpText.Text = "";
                        mainWindow.RightVpText.Text = "";
                    }

                    // The selected tooth, if any, refreshes its status for the new section.
                    var selected = AllVisuals.OfType<ToothGalronexVisual3D>().FirstOrDefault(p => p.IsSelected);

                    if (selected != null)
                    {
                        selected.UpdateStatus();
                    }

                    // This scans Model's direct children, not AllVisuals; only teeth that have an
                    // axis visual get their manipulators moved.
                    var pt = Model.Children.OfType<ToothGalronexVisual3D>().Where(p => p.AxisToothVisual != null).ToList();

                    foreach (var t in pt)
                    {
                        t.UpdateManipulator();
                    }

                    // The attachments gallery shows only at section 0, and only when aligner
                    // controls or attachments are switched on.
                    if (section == 0 && (mainWindow.ShowAlignerControls || mainWindow.ShowAttachments))
                    {
                        mainWindow.ReviseSetupControl.AttachmentsGallerySp.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        mainWindow.ReviseSetupControl.AttachmentsGallerySp.Visibility = Visibility.Collapsed;
                    }
                }

                if (version != null)
                {
                    ModelStatus.SelectedVersion = (int)version;
                    // The changes panel is enabled only when the chosen version's name matches
                    // LastSetupName, so version 3 must match "Setup 3".
                    if (LastSetupName != "Setup " + ModelStatus.SelectedVersion)
                    {
                        mainWindow.ChangesPanel.IsEnabled = false;
                    }
                    else
                    {
                        mainWindow.ChangesPanel.IsEnabled = true;
                    }
                }

                if (showbase != null)
                {
                    ModelStatus.ShowBase = (bool)showbase;
                }

                if (showbrackets != null)
                {
                    ModelStatus.ShowBrackets = (bool)showbrackets;
                }

                Update();
            }
        }

        /// <summary>
        /// In aligner mode, the first tooth's aligner entry for the current section decides the
        /// setup state: a setup section enables the movements panel and shows the add and delete
        /// buttons; a section with no entry, or a case with no teeth, shows them all. Outside
        /// aligner mode, add and delete stay hidden. The movement boxes then follow the section:
        /// brackets at 0, tooth movements at 100 and above, wire movements at exactly 100, and all
        /// of them when a side-by-side view exists. At section 50 without one, all three are
        /// disabled.
        /// </summary>
        public void EnableDisableMovementsControls()
        {
            if (mainWindow.Aligner)
            {
                var firstVisual = AllVisuals.OfType<ToothGalronexVisual3D>().FirstOrDefault();

                if (firstVisual != null)
                {
                    // Only the first tooth visual's aligner map is consulted for the whole case.
                    if (firstVisual.Aligners.ContainsKey(ModelStatus.Section))
                    {
                        mainWindow.ReviseSetupControl.SelectedToothMovementsPanel.IsEnabled = firstVisual.Aligners[ModelStatus.Section].IsSetup;
                        mainWindow.AddSectionBn.Visibility = firstVisual.Aligners[ModelStatus.Section].IsSetup ? Visibility.Visible : Visibility.Collapsed;
                        mainWindow.DeleteSectionBn.Visibility = firstVisual.Aligners[ModelStatus.Section].IsSetup ? Visibility.Visible : Visibility.Collapsed;
                        mainWindow.SetupSeparator.Visibility = firstVisual.Aligners[ModelStatus.Section].IsSetup ? Visibility.Visible : Visibility.Collapsed;
                    }
                    else
                    {
                        mainWindow.ReviseSetupControl.SelectedToothMovementsPanel.IsEnabled = true;
                        mainWindow.ReviseSetupControl.SelectedToothMovementsPanel.Visibility = Visibility.Visible;
                        mainWindow.AddSectionBn.Visibility = Visibility.Visible;
                        mainWindow.DeleteSectionBn.Visibility = Visibility.Visible;
                        mainWindow.SetupSeparator.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    mainWindow.ReviseSetupControl.SelectedToothMovementsPanel.Visibility = Visibility.Visible;
                    mainWindow.AddSectionBn.Visibility = Visibility.Visible;
                    mainWindow.DeleteSectionBn.Visibility = Visibility.Visible;
                    mainWindow.SetupSeparator.Visibility = Visibility.Visible;
                }
            }
            else
            {
                mainWindow.ReviseSetupControl.SelectedToothMovementsPanel.Visibility = Visibility.Visible;
                mainWindow.AddSectionBn.Visibility = Visibility.Collapsed;
                mainWindow.DeleteSectionBn.Visibility = Visibility.Collapsed;
                mainWindow.SetupSeparator.Visibility = Visibility.Collapsed;
            }

            mainWindow.ReviseSetupControl.BracketsMovementsBox.IsEnabled = ((ModelStatus.Section == 0) || (mainWindow.SideBySideVP != null));
            mainWindow.ReviseSetupControl.BracketsMovementsExpander.IsExpanded = ((ModelStatus.Section == 0) || (mainWindow.SideBySideVP != null));
            mainWindow.ReviseSetupControl.ToothMovementsBox.IsEnabled = (ModelStatus.Section >= 100) || (mainWindow.SideBySideVP != null);
            mainWindow.ReviseSetupControl.ToothMovementsExpander.IsExpanded = (ModelStatus.Section >= 100) || (mainWindow.SideBySideVP != null);

            mainWindow.ReviseSetupControl.MovementsOnWirePanel.IsEnabled = (ModelStatus.Section == 100) || (mainWindow.SideBySideVP != null);
            mainWindow.ReviseSetupControl.MovementsOnWirExpander.IsExpanded = (ModelStatus.Section == 100) || (mainWindow.SideBySideVP != null);

            // A null tooltip removes the hint once the box is enabled; the hint appears only while
            // the box is disabled.
            mainWindow.ReviseSetupControl.BracketsMovementsBox.ToolTip = mainWindow.ReviseSetupControl.BracketsMovementsBox.IsEnabled ? null : new ToolTip() { Content = "Please move to Pre Treatment to move Brackets" };
            mainWindow.ReviseSetupControl.ToothMovementsBox.ToolTip = mainWindow.ReviseSetupControl.ToothMovementsBox.IsEnabled ? null : new ToolTip() { Content = "Please move to Post Treatment to move Teeths" };
        }
        /// <summary>
        /// Only bases that have gum data transformations are refreshed.
        /// </summary>
        private void UpdateGumSections()
        {
            foreach (var bs in Bases.Where(p => p.GumDataTransformations.Count > 0))
            {
                bs.RefreshGumSection();
            }
        }

        /// <summary>
        /// Collections and timers are created first, and mainWindow is assigned before the setters
        /// below, because those setters reach the window through MoveTo and Update. The cloud
        /// helper's events are subscribed before DownloadBlobs is called, so both this object and
        /// the window receive the blob list.
        /// </summary>
        public MainViewModel(string connectionString, int modelNumber, MainWindow mw)
        {
            UpperAligners = new Dictionary<int, string>();
            LowerAligners = new Dictionary<int, string>();
            Strippers = new List<Stripper>();
            CloudStrippers = new List<StripperData>();
            VsiList = new List<VsiVisual>();

            // Ticks once a second; stopping around RefreshGum makes the next second count from the
            // end of each refresh, so slow refreshes do not stack.
            GumTimer = new DispatcherTimer
            {
                Interval = new TimeSpan(0, 0, 0, 1)
            };
            GumTimer.Tick += (s, ea) =>
            {
                GumTimer.Stop();
                RefreshGum();
                GumTimer.Start();
            };

            PenetrationTimer = new DispatcherTimer
            {
                Interval = new TimeSpan(0, 0, 0, 0, 500)
            };

            // Every 500 ms, teeth are processed one after another. Each await hands control back
            // to the dispatcher, so the flag marks a pass in progress: Pause reads it, and a tick
            // that arrives mid-pass is skipped. The timer is stopped for the pass and restarted
            // when the pass ends.
            PenetrationTimer.Tick += async (s, ea) =>
              {
                  if (!CalculatingPenetration)
                  {
                      CalculatingPenetration = true;

                      PenetrationTimer.Stop();
                      foreach (var item in AllVisuals.OfType<ToothGalronexVisual3D>())
                      {
                          await item.BackgroundCalcPenetrationDepth();
                      }
                      PenetrationTimer.Start();
                      CalculatingPenetration = false;
                  }

              };

            GumTimer.Start();
            PenetrationTimer.Start();

            EdgePoints = new List<EdgePoint>();
            mainWindow = mw;

            mainWindow.MainViewModel = this;
            FileList = new global::Modeling.FileList();
            var aux = new CaseService.CaseServiceClient();

            SelectedArch = Arches.Both;
            ShowBrackets = true;
            // Both opacities start at 100, which is stored as 1.0.
            UpperOpacity = 100.0;
            LowerOpacity = 100.0;
            cloudHelper = new CloudHelper(connectionString, mainWindow);
            cloudHelper.CloudBlockBlobDownloaded += cloudHelper_CloudBlockBlobDownloaded;
            cloudHelper.CloudBlobListDownloaded += cloudHelper_CloudBlobListDownloaded;
            cloudHelper.CloudBlobListDownloaded += mw.cloudHelper_CloudBlobListDownloaded;
            // The model number, as text, names the blobs to fetch; completion arrives through the
            // handlers above.
            cloudHelper.DownloadBlobs(modelNumber.ToString());
            TeethIDs = new List<string>() { "UR1", "UR2", "UR3", "UR4", "UR5", "UR6", "UR7", "UR8",
                "UL1", "UL2", "UL3", "UL4", "UL5", "UL6", "UL7", "UL8",
                "LR1", "LR2", "LR3", "LR4", "LR5", "LR6", "LR7", "LR8",
                "LL1", "LL2", "LL3", "LL4", "LL5", "LL6", "LL7", "LL8"};
            // CurrentToothIdNext starts from this -1 index.
            CurrentToothIdIndex = -1;
            CurrentToothIdNext();
            mainWindow.ViewPort1.AllDeselected += ViewPort1_AllDeselected;
        }

        /// <summary>
        /// True while a penetration pass is running; Pause refuses to stop the timers while it is
        /// set.
        /// </summary>
        public bool CalculatingPenetration { get; set; }

        /// <summary>
        /// Hides the selected-tooth text blocks when the viewport reports that nothing is selected.
        /// </summary>
        private void ViewPort1_AllDeselected(object sender, MouseEventArgs e)
        {
            mainWindow.SelectedToothTb.Visibility = Visibility.Collapsed;
            mainWindow.SelectedToothTextTb.Visibility = Visibility.Collapsed;
            mainWindow.SelectedToothSpeedTb.Visibility = Visibility.Collapsed;
        }

        public DispatcherTimer GumTimer { get; set; }
        public DispatcherTimer PenetrationTimer { get; set; }

        /// <summary>
        /// Stops the gum and penetration timers while a save runs; false while a penetration pass is still running.
        /// </summary>
        public bool Pause()
        {
            if (CalculatingPenetration)
                return false;
            // Invoke is synchronous, so both timers have stopped by the time this returns true,
            // even when called from a worker thread.
            mainWindow.Dispatcher.Invoke(new Action(() =>
            {
                GumTimer.Stop();
                PenetrationTimer.Stop();
            }));
            return true;
        }

        /// <summary>
        /// Restarts both timers through the window's dispatcher, so it can be called from a worker
        /// thread; it restarts them whether or not Pause stopped them.
        /// </summary>
        public void Resume()
        {
            mainWindow.Dispatcher.Invoke(new Action(() =>
            {
                GumTimer.Start();
                PenetrationTimer.Start();
            }));
        }
        public Guid? TransformationId { get; set; }
        public DataProperty Transformations { get; set; }
        /// <summary>
        /// Marks the model as downloaded, redraws, then picks the status. The minimum order is
        /// taken over all models, downloaded ones included. For orders 1, 2 and 1000, after order 1
        /// finishes: no model with the minimum order is pending, but order 2 is, so the text reads
        /// "Pre Treatment Ready to Use. Downloading... 2". Models with order 1000 alone never hold
        /// back the ready status.
        /// </summary>
        private void cloudHelper_CloudBlockBlobDownloaded(TheModel model)
        {
            model.Downloaded = true;
            Update();
            int pendingWithMinOrder = FileList.Models.Where(p => !p.Downloaded).Count(p => p.DownloadOrder == FileList.Models.Select(x => x.DownloadOrder).Min());
            int blockingDifferentFromOrderUncoverable = FileList.Models.Where(p => !p.Downloaded).Count(p => p.DownloadOrder != 1000);
            int totalpending = FileList.Models.Where(p => !p.Downloaded).Count();
            if (pendingWithMinOrder != 0)
            {
                DownloadingStatus = "Downloading... " + totalpending + " Pending";
            }
            else
            {
                if (blockingDifferentFromOrderUncoverable != 0)
                {
                    DownloadingStatus = "Pre Treatment Ready to Use. Downloading... " + totalpending;
                }
                else
                {
                    DownloadingStatus = mainWindow.FindResource("Ready").ToString();

                    mainWindow.MainViewModel.DownloadFinished();
                }
            }

            OnApplicationStatusChanged();
        }

        private void DownloadFinished()
        {
        }

        /// <summary>
        /// ModelStatus is rebuilt from each incoming list. An item is added only if no model
        /// already has the same name, compared case-insensitively, and the same version; a matching
        /// name with a new version is added.
        /// </summary>
        private void cloudHelper_CloudBlobListDownloaded(global::Modeling.FileList list)
        {
            ModelStatus = new ModelStatus(list);

            foreach (var item in list.Models)
            {
                if (FileList.Models.Where(p => p.Name.ToLower() == item.Name.ToLower()).Where(p => p.Version == item.Version).Count() == 0)
                {
                    FileList.Models.Add(item);
                }
            }
        }

        /// <summary>
        /// Fetches the case's patient image list as JSON and adds one 95-by-95 thumbnail per entry,
        /// with wheel and hover handlers. The images panel becomes visible once any thumbnail is
        /// added, and any error leaves the panel as it was.
        /// </summary>
        internal void LoadPatientImages()
        {
            try
            {
                String caseid = mainWindow.caseid.ToString();
                // A case id such as 201234 is sent as 1234.
                if (caseid.StartsWith("20"))
                {
                    caseid = caseid.Remove(0, 2);
                }
                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri("https://cases.example");
                    var _response = httpClient.GetAsync(String.Format("/api/Verify/GetPatientImages?id={0}", caseid)).Result;
                    var _responseMessage = _response.Content.ReadAsStringAsync().Result;
                    List<PatientImage> imgs = JsonConvert.DeserializeObject<List<PatientImage>>(_responseMessage);
                    foreach (PatientImage pi in imgs)
                    {
                        Image img = new Image { Width = 95, Height = 95, Margin = new Thickness(5, 0, 0, 0) };
                        img.MouseEnter += Img_MouseEnter;
                        img.MouseLeave += Img_MouseLeave;
                        img.MouseWheel += Img_MouseWheel;
                        BitmapImage src = new BitmapImage();
                        src.BeginInit();
                        src.UriSource = new Uri(pi.url, UriKind.Absolute);
                        // Decoding at 200 pixels wide keeps thumbnail memory small; the full image
                        // is loaded only for the hover preview.
                        src.DecodePixelWidth = 200;
                        src.EndInit();
                        img.Source = src;
                        // The URL is kept in Tag so Img_MouseEnter can load the full image.
                        img.Tag = pi.url;
                        mainWindow.PatientImagesPanelPanel.Children.Add(img);
                        mainWindow.PatientImagesStackPanelGeneral.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// A positive delta grows the preview by 20; a negative one shrinks it by 20 only while it
        /// is above 20, so 40 goes to 20 and 20 stays at 20. The new size is applied to the first
        /// child of the hover panel.
        /// </summary>
        private void Img_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                if (e.Delta > 0)
                {
                    PatientImageSize += 20;
                }
                else
                {
                    if (PatientImageSize > 20)
                        PatientImageSize -= 20;
                }
                Image aux = mainWindow.PatientImageHover.Children[0] as Image;
                aux.Width = PatientImageSize;
                aux.Height = PatientImageSize;
            }
            catch (Exception es)
            {

            }
        }

        /// <summary>
        /// Sources are cleared before the children are removed, dropping the preview bitmaps.
        /// </summary>
        private void Img_MouseLeave(object sender, MouseEventArgs e)
        {
            foreach (Image item in mainWindow.PatientImageHover.Children)
            {
                item.Source = null;
            }
            mainWindow.PatientImageHover.Children.Clear();
        }

        private void Img_MouseEnter(object sender, MouseEventArgs e)
        {
            Point pointToWindow = Mouse.GetPosition(Application.Current.MainWindow);
            // The preview sits at a fixed offset and uses the current PatientImageSize, so a size
            // set with the wheel carries over to the next hover.
            Image imgaux = new Image { Margin = new Thickness { Left = 20, Top = 120 }, Width = PatientImageSize, Height = PatientImageSize, VerticalAlignment = System.Windows.VerticalAlignment.Top, HorizontalAlignment = System.Windows.HorizontalAlignment.Left };
            BitmapImage src = new BitmapImage();
            src.BeginInit();
            src.UriSource = new Uri(((Image)sender).Tag.ToString(), UriKind.Absolute);
            src.EndInit();
            imgaux.Source = src;
            mainWindow.PatientImageHover.Children.Add(imgaux);
        }

        /// <summary>
        /// Among section-0 models of the given type and arch, the one with the highest version is
        /// used and loaded on demand. Its first visual's geometry is wrapped with the tooth
        /// material on both faces. If nothing matches, or anything throws, the result is null; if
        /// loading leaves no visual, the group is returned empty.
        /// </summary>
        public Model3DGroup GetIndividualModel(TheModel.ModelTypes modeltype, TheModel.Arches arch)
        {
            try
            {
                var models = FileList.Models
                            .Where(p => p.Arch == arch).Where(p => p.ModelType == modeltype)
                            .Where(p => p.Section == 0);

                var maxversion = models.Max(p => p.Version);
                var model = models.FirstOrDefault(p => p.Version == maxversion);

                if (model != null)
                {
                    Model3DGroup _rv = new Model3DGroup();
                    var m = HelixToolkit.Wpf.Materials.ToothNormal;

                    if (model.ModelVisual == null)
                    {
                        LoadModel(model, mainWindow.ViewPort1, mainWindow);
                    }

                    if (model.ModelVisual != null)
                    {
                        GeometryModel3D gm = new GeometryModel3D
                        {
                            Geometry = ((GeometryModel3D)model.ModelVisual[0].Content).Geometry,
                            Material = m,
                            BackMaterial = m
                        };

                        _rv.Children.Add(gm);
                    }

                    return _rv;
                }
            }
            catch (Exception e)
            {

            }

            return null;
        }

        /// <summary>
        /// Builds the visuals of every downloaded model not loaded yet; the models of an ALB case join the file list.
        /// </summary>
        public void LoadAllModels()
        {
            // The matches are copied with ToList first, because the loop adds to FileList.Models.
            // Only downloaded models that have a path and no loaded children are picked.
            foreach (var model in FileList.Models.Where(p => p.Downloaded && p.Path != null && p.Models.Childrens.Count == 0).ToList())
            {
                var albModels = LoadModel(model, mainWindow.ViewPort1, mainWindow);
                if (albModels == null)
                    continue;
                // Only ALB loads return models; the ones already in the list are skipped.
                foreach (var albModel in albModels.ToList().Where(p => !FileList.Models.Contains(p)))
                {
                    FileList.Models.Add(albModel);
                }
            }
            Update();
        }

        /// <summary>
        /// An STL file (a dropped or 3Shape-exported arch) becomes a model of the case; the file name tells the arch.
        /// </summary>
        public void ImportStl(string file)
        {
            // A name containing "lower" or "mandib" selects the lower arch, so "case_lowerjaw"
            // becomes Lower and anything else Upper.
            var name = Path.GetFileNameWithoutExtension(file).ToLower();
            var arch = name.Contains("lower") || name.Contains("mandib") ? TheModel.Arches.Lower : TheModel.Arches.Upper;
            var model = StlHelper.Load(file, arch);
            // Joins the newest existing version, or 0 when the list is empty.
            model.Version = FileList.Models.Select(p => p.Version).DefaultIfEmpty(0).Max();
            AddGalronexVisual(model);
            // An import before any blob list arrived still needs a ModelStatus, built from the
            // current file list.
            if (ModelStatus == null)
            {
                ModelStatus = new ModelStatus(FileList);
            }
            ModelStatus.SelectedVersion = model.Version;
            Update();
        }

        /// <summary>
        /// Downloads the media sender's STL to path unless it is cached there, and shows it as its arch's model.
        /// </summary>
        public void LoadStlFile(WCFService.MediasSenders mediaSender, string path)
        {
            // First requires at least one .stl media entry. A code of "U" selects the upper arch,
            // and any other code selects the lower one.
            var media = mediaSender.MediaSenders.First(p => p.Extension.Equals(".stl"));
            if (!File.Exists(path))
            {
                // The downloaded file is copied over path, overwriting it, so later calls find it
                // there and skip the download.
                File.Copy(cloudHelper.Download(media.MSV.LocalFileName, DalreMexService.GetClient().GetToken()), path, true);
            }
            AddGalronexVisual(StlHelper.Load(path, media.Code.Equals("U") ? TheModel.Arches.Upper : TheModel.Arches.Lower));
        }

        /// <summary>
        /// Downloads the media sender's OBJ to path unless it is cached there, and shows it as its arch's model.
        /// </summary>
        public void LoadObjFile(WCFService.MediasSenders mediaSender, string path)
        {
            // Same flow as LoadStlFile, for the first .obj media entry, using the OBJ loader.
            var media = mediaSender.MediaSenders.First(p => p.Extension.Equals(".obj"));
            if (!File.Exists(path))
            {
                File.Copy(cloudHelper.Download(media.MSV.LocalFileName, DalreMexService.GetClient().GetToken()), path, true);
            }
            AddGalronexVisual(GalronexObjHelper.Load(path, media.Code.Equals("U") ? TheModel.Arches.Upper : TheModel.Arches.Lower));
        }

        /// <summary>
        /// The reader is chosen by ".stl" appearing anywhere in the lowercased URI; otherwise the
        /// XML reader is used, with white as the default material. ALB models are delegated and
        /// their extra models returned; every other type loads into model.Models, and null is
        /// returned. Any exception shows its message, deletes the file at model.Path and ends the
        /// process with exit code 1.
        /// </summary>
        public static IEnumerable<TheModel> LoadModel(TheModel model, GalronexViewPort viewPort, MainWindow mainWindow)
        {
            try
            {
                Debug.WriteLine(model.URI.ToString());

                ModelReader reader;

                if (model.URI.AbsoluteUri.ToLower().Contains(".stl"))
                {
                    reader = new StLReader();
                }
                else
                {
                    reader = new TDXMLReader();
                }

                reader.DefaultMaterial = MaterialHelper.CreateMaterial(Colors.White);

                if (model.ModelType == TheModel.ModelTypes.Alb)
                {
                    return LoadAlbModel(model, viewPort, mainWindow);
                }
                else
                {
                    model.Models.LoadChilds(reader.Read(model.Path), model, viewPort);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "\n");
                try
                {
                    File.Delete(model.Path);
                }
                catch (Exception ex)
                {

                }
                Environment.Exit(1);
            }

            return null;
        }

        private static IEnumerable<TheModel> LoadAlbModel(TheModel model, GalronexViewPort viewPort, MainWindow mainWindow)
        {
            return LoadAlbModels(model, viewPort, mainWindow);
        }
    }
}
