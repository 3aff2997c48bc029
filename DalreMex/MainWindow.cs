/*
 * Sets up the main viewer window at startup. It reads the case, user, approval level, patient
 * name, role and video-export request from the command-line arguments, then falls back to a local
 * Cache folder or a Test marker file for the case id. Once the case id is settled it builds the
 * MainViewModel that loads the case data. Marker files beside the executable switch feature flags
 * and pick one branding branch, which sets the logo, title, colours and hidden controls. It then
 * fetches approval records, notes and revision work orders from the template service, wires
 * view-model events, and starts a background loop that polls the temp download folder to drive the
 * loading progress bar. Any exception inside the main setup block is logged, shown, reported, and
 * ends the process with exit code 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using DalreMex.CustomUIs;
using DalreMex.Helpers;
using DalreMex.Tools;
using Ionic.Zip;
using Newtonsoft.Json;
using Size = System.Windows.Size;
using TemplateService = LanbeZa.TemplateService;

namespace DalreMex {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {
        #region Local Variables
        /// <summary>
        /// Case identifier, where -1 means no case was found. The constructor ends the process
        /// quietly if it is still -1 after the arguments, the Cache folder and the Test marker have
        /// all been checked.
        /// </summary>
        public int caseid = -1;
        /// <summary>
        /// Set from the UserID argument, or to "cacheUser" when a Cache folder exists. When
        /// argument parsing leaves it empty, the crash-reporter identity and UserName fall back to
        /// "unknown".
        /// </summary>
        private string userid = "";
        /// <summary>
        /// Approval level indicator for the applicaction .
        /// The minimum level (not approved) is 1.
        /// </summary>
        public int approvalLevel = 1;
        /// <summary>
        /// Trimmed value of the PatientName argument; it is added to the window title only when it
        /// is not empty.
        /// </summary>
        public string PatientName = "";
        /// <summary>
        /// First approval record returned by the service, or a new empty record when the service
        /// returns none, so the constructor never leaves it null.
        /// </summary>
        private TemplateService.TemplateServiceRXList rx = null;
        /// <summary>
        /// Matches the Width of the orthographic camera the constructor gives the main viewport.
        /// </summary>
        public double CameraWidth = 165;
        private string _toothName = "";

        internal bool exportVideo = false;
        /// <summary>
        /// Shared logger instance used for every startup step and for the exception path.
        /// </summary>
        readonly TorviLio.GalronexLog _logger = TorviLio.GalronexLog.Instance;
        /// <summary>
        /// Static, so one semaphore is shared by every MainWindow in the process; an initial and
        /// maximum count of 1 lets only one holder in at a time.
        /// </summary>
        public static readonly SemaphoreSlim ToothSpinLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Default tick colour. The pink-themed branding branch replaces this and the accent brush
        /// with black and an accent colour.
        /// </summary>
        public Brush TickNormalForeground { get; set; } = Brushes.White;

        public Brush TickAccentForeground { get; set; } = Brushes.Orange;
        /// <summary>
        /// Set by whichever branding branch matches a marker file; stays empty for the default
        /// branding and for branches that don't assign it.
        /// </summary>
        public string LogoFileName = "";
        #endregion

        #region dispatcherTimer
        /// <summary>
        /// Its ticks run dispatcherTimer_Tick on the UI thread.
        /// </summary>
        private readonly DispatcherTimer dispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// Keeps the download-progress polling loop alive; the loop stops at its first check after
        /// this becomes false.
        /// </summary>
        private bool downloadingTimer = true;

        //Gets the location of the exe file
        public string AssemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        private readonly Dictionary<string, Point3D> _startPoints = new Dictionary<string, Point3D>();
        private readonly Dictionary<string, Point3D> _endPoints = new Dictionary<string, Point3D>();
        public double MovementsSpeed = 0.05;
        public bool Visibilityupdate = true;
        private bool movetoPost = false;
        public int? CurrVersion = null;
        public double? CurrSection = null;
        private List<Point3D> points = new List<Point3D>();
        private int esckeydowntimes = 0;
        private int f3keydowntimes = 0;
        private bool mousePressed = false;
        private bool cntrlPressed = false;
        private bool isAltDown = false;
        private double gridWith = 1;
        private readonly List<Point3D> _pointsCaptured = new List<Point3D>();
        private double j = 0;
        private double patientPhotoHeight = 200;
        #endregion

        #region Constructor
        /// <summary>
        /// Order matters here. InitializeComponent must run before any named element is touched,
        /// and the case id must be final before MainViewModel is built and the temp path is formed.
        /// The view model must also exist before patient images, revisions and its events are used.
        /// </summary>
        public MainWindow() {
            _logger.Log("starting Viewer", TorviLio.LoggingLevel.Info);

            // SoftwareUpdate runs on its own thread, started before the UI is built, so it
            // proceeds alongside the rest of the constructor.
            Thread T = new Thread(SoftwareUpdate);
            T.Start();
            // Expert starts true. Some branding branches set it false, and the !Expert block
            // further down then hides the advanced tools.
            Expert = true;
            MoveToPostDate = DateTime.Now;

            this.dispatcherTimer.Tick += dispatcherTimer_Tick;
            // A zero interval leaves no delay between ticks, so the tick handler runs again each
            // time the dispatcher gets to it.
            this.dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 0);

            _logger.Log("Configuring Language", TorviLio.LoggingLevel.Info);
            // Set language dictionary
            SetLanguageDictionary();
            _logger.Log("Starting Dispatcher Timer", TorviLio.LoggingLevel.Info);
            // Start timer
            this.dispatcherTimer.Start();

            try {
                _logger.Log("Initializr Components", TorviLio.LoggingLevel.Info);
                // Creates the XAML-named elements; every control access below depends on this
                // having run first.
                this.InitializeComponent();

                // FindResource throws if a key is missing, which falls into the outer catch and
                // ends the process.
                RevisionNotesWn.NoteTitle = this.FindResource("RevisionNotes").ToString();
                LabNotesWn.NoteTitle = this.FindResource("LaboratoryNotes").ToString();
                DoctorNotesWn.NoteTitle = this.FindResource("DoctorNotes").ToString();
                _logger.Log("Load Attachements", TorviLio.LoggingLevel.Info);
                LoadAttachments();

                // The override applies process-wide to DependencyObject and every derived type.
                // Int32.MaxValue milliseconds is about 24.8 days, so tooltips effectively stay
                // open while hovered. WPF accepts one metadata override per type, so a second call
                // in the same process throws.
                ToolTipService.ShowDurationProperty.OverrideMetadata(
                    typeof(DependencyObject), new FrameworkPropertyMetadata(Int32.MaxValue));

                // Copies the grid size only when both dimensions are already nonzero; otherwise
                // the panel keeps its XAML size.
                if (mainGrid.ActualWidth != 0 && mainGrid.ActualHeight != 0) {
                    mainPanel.Width = mainGrid.ActualWidth;
                    mainPanel.Height = mainGrid.ActualHeight;
                }

                // Hidden, used throughout this constructor rather than Collapsed, keeps the
                // control's layout space reserved.
                AdminPanel.Visibility = Visibility.Hidden;
                AdminPanel2.Visibility = Visibility.Hidden;
                AdminPanel3.Visibility = Visibility.Hidden;

                control.OcclusogramImage.Visibility = Visibility.Hidden;
                ReviseSetupControl.CoupleBn.Visibility = Visibility.Hidden;
                SelectedToothTb.Visibility = Visibility.Hidden;
                SelectedToothTextTb.Visibility = Visibility.Hidden;
                SelectedToothSpeedTb.Visibility = Visibility.Hidden;
                SelectedToothLastAlignerSpeedTb.Visibility = Visibility.Hidden;
                IPRPanel.Visibility = Visibility.Hidden;
                control.ShowCbctBone.Visibility = Visibility.Hidden;
                control.ShowCbctRoot.Visibility = Visibility.Hidden;


                ViewPort1.ZoomExtentsGesture = null;
                ReviseSetupControl.Viewport = ViewPort1.Viewport;

                // Controls start disabled.
                EnableControls(false);

                // Check for command line arguments
                _logger.Log("Reading Command Line Arguments", TorviLio.LoggingLevel.Info);
                // Index 0 of GetCommandLineArgs is the executable path. A length above 1 therefore
                // means real arguments are present, and Skip(1) drops the path.
                if (Environment.GetCommandLineArgs().Length > 1) {
                    _logger.Log($"There are {Environment.GetCommandLineArgs().Length} command line arguments", TorviLio.LoggingLevel.Info);
                    // Each argument is checked for every key separately, so one query-string style
                    // argument such as "x?CaseID=1308&UserID=ab" can set several values. Each
                    // value runs from its key to the next "&".
                    foreach (string arg in Environment.GetCommandLineArgs().Skip(1)) {
                        _logger.Log(arg, TorviLio.LoggingLevel.Info);
                        // Checks if the argument contains the caseid
                        _logger.Log("Checking for CaseId", TorviLio.LoggingLevel.Info);
                        // Unlike the other keys, this match is case-sensitive and the value is not
                        // URL-unescaped. A non-numeric value makes int.Parse throw into the outer
                        // catch.
                        if (arg.Contains("CaseID=")) {
                            // IndexOf finds the first "CaseID=", and adding its 7 characters drops
                            // everything up to and including the key. For example,
                            // "x?CaseID=1308&UserID=ab" becomes "1308&UserID=ab", and the cut at
                            // "&" leaves "1308".
                            string t = arg.Remove(0, arg.IndexOf("CaseID=") + 7);
                            if (t.Contains("&"))
                                t = t.Remove(t.IndexOf("&"));
                            // Integer division truncates: "1308" gives 2, and "1000" gives 1
                            // because 1000/654 is about 1.53.
                            caseid = int.Parse(t) / 654;
                            _logger.Log($"CaseId: {caseid}", TorviLio.LoggingLevel.Info);
                        }
                        // Checks if the argument contains the userid
                        _logger.Log("Checking for UserId", TorviLio.LoggingLevel.Info);
                        // Presence is tested on the lower-cased text and the position is found
                        // case-insensitively, so "userid=", "UserID=" and "USERID=" all match.
                        // Adding 7 skips the key itself.
                        if (arg.ToLower().Contains("userid=")) {
                            string u = arg.Remove(0, arg.IndexOf("UserID=", StringComparison.OrdinalIgnoreCase) + 7);
                            // Percent-escapes are decoded before the value is cut at the first
                            // "&".
                            u = Uri.UnescapeDataString(u);
                            if (u.Contains("&"))
                                u = u.Remove(u.IndexOf("&"));
                            userid = u;
                            // Crash-report identity in the form "user-case", such as "ab-2". If
                            // the CaseID key has not been seen yet, the case part is still -1; the
                            // identity is rebuilt after the cache check.
                            App._client.UserInfo = new Mindscape.Raygun4Net.Messages.RaygunIdentifierMessage($"{userid}" + "-" + $"{caseid}");
                            UserName = userid;
                            _logger.Log($"UserName: {UserName}", TorviLio.LoggingLevel.Info);
                        }

                        _logger.Log("Checking for approvallevel", TorviLio.LoggingLevel.Info);
                        // Adding 14 skips "ApprovalLevel=". A value such as "3" sets the level to
                        // 3, and a non-integer throws into the outer catch.
                        if (arg.ToLower().Contains("approvallevel=")) {
                            string a = arg.Remove(0, arg.IndexOf("ApprovalLevel=", StringComparison.OrdinalIgnoreCase) + 14);
                            a = Uri.UnescapeDataString(a);
                            if (a.Contains("&"))
                                a = a.Remove(a.IndexOf("&"));
                            approvalLevel = int.Parse(a);
                        }

                        _logger.Log("Checking for patient name", TorviLio.LoggingLevel.Info);
                        // Adding 12 skips "PatientName=". The value is decoded and trimmed, so
                        // "A%20B " becomes "A B".
                        if (arg.ToLower().Contains("patientname=")) {
                            string n = arg.Remove(0, arg.IndexOf("PatientName=", StringComparison.OrdinalIgnoreCase) + 12);
                            n = Uri.UnescapeDataString(n);
                            if (n.Contains("&"))
                                n = n.Remove(n.IndexOf("&"));
                            PatientName = n.Trim();
                            _logger.Log($"Patient name: {PatientName}", TorviLio.LoggingLevel.Info);
                        }
                        _logger.Log("Checking for spcialty role", TorviLio.LoggingLevel.Info);
                        // Adding 9 skips "UserType="; the decoded, trimmed value becomes
                        // SpecialtyRole.
                        if (arg.ToLower().Contains("usertype=")) {
                            string n = arg.Remove(0, arg.IndexOf("UserType=", StringComparison.OrdinalIgnoreCase) + 9);
                            n = Uri.UnescapeDataString(n);
                            if (n.Contains("&"))
                                n = n.Remove(n.IndexOf("&"));
                            SpecialtyRole = n.Trim();
                        }
                        _logger.Log("Checking for export video", TorviLio.LoggingLevel.Info);
                        // Only the presence of the word matters; no value is read. Whether
                        // VideoExporter is set decides near the end which of the export button or
                        // the notes and image panels is shown.
                        if (arg.ToLower().Contains("exportvideo")) {
                            VideoExporter = new VideoExporter(this);
                        }

                    }
                    _logger.Log("Just finished processing Command Line Args", TorviLio.LoggingLevel.Info);
                }
                // Without a UserID argument, the crash reporter and UserName fall back to
                // "unknown". A Cache folder found later can still change userid.
                if (userid == "") {
                    App._client.UserInfo = new Mindscape.Raygun4Net.Messages.RaygunIdentifierMessage("unknown");
                    UserName = "unknown";
                }

                ReviseSetupControl.Visibility = Visibility.Hidden;
                SelectedToothViewsGrid.Visibility = Visibility.Hidden;
                StatusPanel.Visibility = Visibility.Hidden;
                VersionSlider.Visibility = Visibility.Hidden;
                SetupRevisionLabel.Visibility = Visibility.Hidden;
                SelectedVersionTB.Visibility = Visibility.Hidden;
                control.ShowBaseCb.Visibility = Visibility.Hidden;
                control.ShowBracketsCb.Visibility = Visibility.Hidden;
                SectionPanel.Visibility = Visibility.Hidden;
                ApprovePanel.Visibility = Visibility.Hidden;
                control.CbShowGrid.Visibility = Visibility.Hidden;
                control.CbObOj.Visibility = Visibility.Hidden;
                control.CbCrossView.Visibility = Visibility.Hidden;

                LabNotesWn.Visibility = Visibility.Hidden;
                RevisionNotesWn.Visibility = Visibility.Hidden;
                SaveToothAxisBn.Visibility = Visibility.Hidden;
                BoltonPanel.Visibility = Visibility.Hidden;
                SetupRevisionPanel.Visibility = Visibility.Hidden;

                PenetrateLessBn.Visibility = Visibility.Visible;
                PenetrateMoreBn.Visibility = Visibility.Visible;
                ScaleXBn.Visibility = Visibility.Visible;
                ScaleYBn.Visibility = Visibility.Visible;
                ScaleZBn.Visibility = Visibility.Visible;

                // Hides every view-specific control group until a view is chosen.
                ControlsVisibility.ShowFrontViewControls(Visibility.Hidden);
                ControlsVisibility.ShowSideViewControls(Visibility.Hidden);
                ControlsVisibility.ShowOcclusalViewControls(Visibility.Hidden);

                // ### Hide camera expander (hidepanel)
                this.Dispatcher.Invoke(new Action(() => {
                    // The constructor already runs on the UI thread, so Invoke runs this action
                    // synchronously. The half-second sleep therefore delays the rest of startup
                    // before the camera panel is hidden.
                    Thread.Sleep(500);
                    CamerasPanel.Visibility = Visibility.Hidden;
                    // Auto makes the row size follow its content.
                    CamerasPanelGrid.Height = new GridLength(1, GridUnitType.Auto);
                }));

                // The Cache folder is looked up beside the executable.
                string cachePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Cache");
                // A Cache folder overrides any case id from the arguments. The first file name in
                // it, without its extension, is parsed as the case id, so "Cache\2.zip" gives 2. A
                // non-numeric name throws into the outer catch.
                if (Directory.Exists(cachePath)) {
                    var di = System.IO.Directory.GetFiles(cachePath);
                    if (di.Length != 0) {
                        caseid = int.Parse(di.Select(p => System.IO.Path.GetFileNameWithoutExtension(p)).First());
                    }
                    // Set whenever the folder exists, even when it holds no files and the case id
                    // is left unchanged.
                    userid = "cacheUser";
                }
                _logger.Log("Check for Test File", TorviLio.LoggingLevel.Info);
                //Checks if there is a file called Test inside the app directory
                if (File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Test")) && caseid == -1) {
                    // Only reached when a Test marker exists and neither the arguments nor the
                    // cache supplied a case id.
                    caseid = 2060589;
                }

                _logger.Log("Load Cache", TorviLio.LoggingLevel.Info);
                // Runs after the case id has its final value.
                LoadCached();
                // Rebuilt so the identity uses the final user and case, for example "cacheUser-2"
                // when the cache supplied both.
                App._client.UserInfo = new Mindscape.Raygun4Net.Messages.RaygunIdentifierMessage($"{userid}" + "-" + $"{caseid}");

                // Storage connection string from application settings; it is passed to the view
                // model together with the case id.
                string connectionString = Properties.Settings.Default.GalronexLabStorageConnectionString;
                // The view model is built even when caseid is still -1; the exit for a missing
                // case happens only further down.
                this.MainViewModel = new MainViewModel(connectionString, caseid, this) { mainWindow = this };

                PatientImagesStackPanelGeneral.Visibility = Visibility.Hidden;
                
                // Needs MainViewModel, so it must stay after the assignment above.
                this.MainViewModel.LoadPatientImages();

                // A "Basic" marker hides the movement-constraint, bracket, wire-alignment,
                // arch-editing and axis tools. Later branches may hide some of the same controls
                // again.
                if (System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Basic")))
                {
                    ApprovePanel1.SetupMovementsExpander.Visibility = Visibility.Hidden;
                    ReviseSetupControl.MovementsConstraintsSp.Visibility = Visibility.Hidden;
                    ReviseSetupControl.ReapplyBracketBn.Visibility = Visibility.Hidden;
                    ReviseSetupControl.AlignBracketAndToothToWireBn.Visibility = Visibility.Hidden;
                    ReviseSetupControl.AlignBracketToWireBn.Visibility = Visibility.Hidden;
                    ReviseSetupControl.MoveToothOnSurfaceCb.Visibility = Visibility.Hidden;
                    ReviseSetupControl.WireBracketTorquePanel.Visibility = Visibility.Hidden;
                    ReviseSetupControl.WireBracketMesialDistalPanel.Visibility = Visibility.Hidden;
                    ReviseSetupControl.MoveToothWithBracketCb.Visibility = Visibility.Hidden;
                    ReviseSetupControl.ReapplyToothBn.Visibility = Visibility.Hidden;
                    ModifyArchForm.Visibility=Visibility.Hidden;
                    ShowAxisBn.Visibility = Visibility.Hidden;
                }

            // These revision tools are hidden whatever marker files exist.
            ReviseSetupControl.ImportGalronexJigBn.Visibility = Visibility.Hidden;
            EditSectionsBn.Visibility = Visibility.Hidden;
            ReviseSetupControl.LoadBracketFromCatalogBn.Visibility = Visibility.Hidden;
            ReviseSetupControl.SaveBracketToCatalogBn.Visibility = Visibility.Hidden;
            ReviseSetupControl.CloneLastAlignerBn.Visibility = Visibility.Hidden;

            ReviseSetupControl.UndoStripBn.Visibility = Visibility.Hidden;
            ReviseSetupControl.AddStripperBn.Visibility = Visibility.Hidden;
            ReviseSetupControl.StripBn.Visibility = Visibility.Hidden;

            // The "Aligner" marker turns on aligner mode and unchecks the wire display.
            if (System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Aligner")))
                {
                    Aligner = true;
                    control.ShowWireCb.IsChecked = false;
                }
            // Called whether or not the marker exists, so it applies the controls for the current
            // Aligner value.
            ShowHideAlignerControls();

                // Sets the Test flag whenever the marker exists, separately from whether the
                // marker supplied the case id above.
                if (System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Test")))
                {
                    Test = true;

                }

                _logger.Log("Check for Company's Personalization", TorviLio.LoggingLevel.Info);
                // Cleared here and set again only by the default branding branch. Any recognised
                // branding marker therefore leaves it false, and the axis buttons are hidden
                // further down.
                Galronex = false;
                // Australia is set only here, when its marker exists.
                if (System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Australia.log")))
                    Australia = true;
                // The Revision marker reveals the version slider, labels and revision panel that
                // were hidden earlier.
                if (System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Revision.log"))) {
                    SetupRevisionLabel.Visibility = Visibility.Visible;
                    SelectedVersionTB.Visibility = Visibility.Visible;
                    VersionSlider.Visibility = Visibility.Visible;
                    SetupRevisionPanel.Visibility = Visibility.Visible;
                }
                //Bribevel.log
                if (System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Bribevel.log"))) {
                    // Branding markers are checked in a fixed order, and only the first one found
                    // is applied; if none exists, the final else applies the default branding.
                    // Reordering these branches changes which branding wins when several markers
                    // are present.
                    LogoImage.Source = new BitmapImage(new Uri("Images/Bribevel Logo.png", UriKind.Relative));
                    LogoImage.Stretch = Stretch.UniformToFill;
                    Title = "Bribevel Virtual Setup Interface";
                    LogoFileName = "Bribevel.Log";
                    ForegroundColor((Color)ColorConverter.ConvertFromString("White"));
                    // This branding turns off expert mode, so the !Expert block hides the advanced
                    // tools.
                    Expert = false;
                } else if (System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "DO.log"))) {
                    LogoImage.Source = new BitmapImage(new Uri("Images/Digital Ortho Logo.png", UriKind.Relative));
                    LogoImage.Stretch = Stretch.UniformToFill;
                    Title = "Digital Ortho Virtual Setup Interface";
                    LogoFileName = "DO.Log";
                    // Sets Expert explicitly, though it is already true from the start of the
                    // constructor.
                    Expert = true;
                } else if (System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "TALNONO.log"))) {
                    LogoImage.Source = new BitmapImage(new Uri("Images/TALNONO-logo-small.png", UriKind.Relative));
                    LogoImage.Stretch = Stretch.Uniform;
                    LogoFileName = "TALNONO.Log";
                    // A LinearGradientBrush at angle 90 runs from the first colour at the top to
                    // the second at the bottom. The same pair colours the status bar, window grid,
                    // approve panel and controls panel.
                    StatusBar1.Background = new LinearGradientBrush(Color.FromRgb(246, 122, 32), Color.FromRgb(235, 96, 37), 90);
                    winGrid.Background = new LinearGradientBrush(Color.FromRgb(246, 122, 32), Color.FromRgb(235, 96, 37), 90);
                    ApprovePanel.Background = new LinearGradientBrush(Color.FromRgb(246, 122, 32), Color.FromRgb(235, 96, 37), 90);
                    controlsPanel.Background = new LinearGradientBrush(Color.FromRgb(246, 122, 32), Color.FromRgb(235, 96, 37), 90);

                    Title = "TALNONO Virtual Setup Interface";
                } else if (System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "TelneMex.log"))) {
                    LogoImage.Source = new BitmapImage(new Uri("Images/telnemexlogo.jpg", UriKind.Relative));
                    LogoImage.Stretch = Stretch.Uniform;
                    LogoImage.Width = 245;
                    LogoFileName = "TelneMex.Log";
                    // The same four backgrounds are recoloured with this branding's gradient pair,
                    // and the viewport captions are turned white.
                    StatusBar1.Background = new LinearGradientBrush(Color.FromRgb(162, 211, 122), Color.FromRgb(62, 120, 60), 90);
                    winGrid.Background = new LinearGradientBrush(Color.FromRgb(162, 211, 122), Color.FromRgb(62, 120, 60), 90);
                    ApprovePanel.Background = new LinearGradientBrush(Color.FromRgb(162, 211, 122), Color.FromRgb(62, 120, 60), 90);
                    controlsPanel.Background = new LinearGradientBrush(Color.FromRgb(162, 211, 122), Color.FromRgb(62, 120, 60), 90);
                    
                    LeftVpText.Foreground = new SolidColorBrush(Colors.White);
                    RightVpText.Foreground = new SolidColorBrush(Colors.White);

                    Title = "TelneMex Virtual Setup Interface";
                    TestSP.Visibility = Visibility.Hidden;
                    
                } else if (System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "TalvatiaGP.log"))) {
                    LogoImage.Source = new BitmapImage(new Uri("Images/TalvatiaLogo.png", UriKind.Relative));
                    Title = "Talvatia Virtual Setup Interface";
                    LogoFileName = "TalvatiaGP.Log";
                    ForegroundColor((Color)ColorConverter.ConvertFromString("White"));
                    // This branding hides the movement expander and several advanced revision
                    // tools but leaves Expert true.
                    ApprovePanel1.SetupMovementsExpander.Visibility = Visibility.Hidden;
                    ReviseSetupControl.AttachmentsGalleryExpander.Visibility=Visibility.Hidden;
                    ReviseSetupControl.WireBracketMesialDistalGrid.Visibility=Visibility.Hidden;
                    ReviseSetupControl.WireBracketTorqueGrid.Visibility=Visibility.Hidden;
                    ReviseSetupControl.AlignBracketToWireBn.Visibility=Visibility.Hidden;
                    ReviseSetupControl.AlignBracketAndToothToWireBn.Visibility=Visibility.Hidden;
                    ReviseSetupControl.ReapplyToothBn.Visibility=Visibility.Hidden;
                    ReviseSetupControl.ExtractToothSP.Visibility=Visibility.Hidden;
                    ReviseSetupControl.AdvancedOptionsExpander.Visibility=Visibility.Hidden;
                    ReviseSetupControl.MovementsConstraintsSp.Visibility=Visibility.Hidden;

                } else if (System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "TalvatiaOrtho.log"))) {
                    LogoImage.Source = new BitmapImage(new Uri("Images/TalvatiaLogo.png", UriKind.Relative));
                    Title = "Talvatia Virtual Setup Interface";
                    ForegroundColor((Color)ColorConverter.ConvertFromString("White"));
                    LogoFileName = "TalvatiaOrtho.Log";
                    // This branding hides the reset-all and move-plane options plus the attachment
                    // gallery, advanced options and movement constraints.
                    ApprovePanel1.ResetAllToothTransformationsBn.Visibility = Visibility.Hidden;
                    ApprovePanel1.MovePlaneWithTeethCb.Visibility = Visibility.Hidden;
                    ReviseSetupControl.AttachmentsGalleryExpander.Visibility = Visibility.Hidden;
                    ReviseSetupControl.AdvancedOptionsExpander.Visibility=Visibility.Hidden;
                    ReviseSetupControl.MovementsConstraintsSp.Visibility=Visibility.Hidden;

                } else if (System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "TalvatiaLab.log")) || Assembly.GetExecutingAssembly().FullName.ToLower().Contains("lab")) {
                    // Reached through its marker file or, without it, when the assembly's full
                    // name contains "lab" in any letter case.
                    LogoImage.Source = new BitmapImage(new Uri("Images/TalvatiaLogo.png", UriKind.Relative));
                    Title = "Talvatia Virtual Setup Interface";
                    ForegroundColor((Color)ColorConverter.ConvertFromString("White"));
                    LogoFileName = "TalvatiaLab.Log";

                    //LaboratoryMode
                    LabVersion = true;
                    // Lab mode turns Expert off and hides the left panel, the report and
                    // comparison buttons, and several display options.
                    Expert = false;
                    LeftPanel.Visibility = Visibility.Hidden;

                    ReportButton.Visibility = Visibility.Hidden;
                    SideBySideBn.Visibility = Visibility.Hidden;
                    FiveViewsButton.Visibility = Visibility.Hidden;
                    control.ShowSuperImposeCb.Visibility = Visibility.Hidden;
                    control.ShowWireCb.Visibility = Visibility.Hidden;
                    control.CbCrossView.Visibility = Visibility.Hidden;
                    control.ToothSymmetryModeCb.Visibility = Visibility.Hidden;
                    control.CbShowGrid.Visibility = Visibility.Hidden;
                    control.OcclussogramCb.Visibility = Visibility.Hidden;

                } else if (System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "BrilaRen.log"))) {
                    Title = "BrilaRen Virtual Setup Interface";
                    // The icon is loaded from an application resource stream; a missing resource
                    // throws into the outer catch.
                    Icon = BitmapFrame.Create(Application.GetResourceStream(new Uri("favicon_DraneRen 3D.ico", UriKind.RelativeOrAbsolute)).Stream);
                    SendVideoBtn.Visibility = Visibility.Visible;

                    LogoFileName = "BrilaRen.Log";

                    toolBar.Background = new SolidColorBrush(Colors.White);
                    // Both gradient stops are the same colour, so these backgrounds render as a
                    // flat fill.
                    StatusBar1.Background = new LinearGradientBrush(Color.FromRgb(245, 217, 228), Color.FromRgb(245, 217, 228), 90);
                    winGrid.Background = new LinearGradientBrush(Color.FromRgb(245, 217, 228), Color.FromRgb(245, 217, 228), 90);
                    ApprovePanel.Background = new LinearGradientBrush(Color.FromRgb(245, 217, 228), Color.FromRgb(245, 217, 228), 90);
                    controlsPanel.Background = new LinearGradientBrush(Color.FromRgb(245, 217, 228), Color.FromRgb(245, 217, 228), 90);


                    TopMenuDeleteImage.Source = new BitmapImage(new Uri("Images/BrilaRen/Top Menu Icons-06.png", UriKind.Relative));
                    TopMenuInfoImage.Source = new BitmapImage(new Uri("Images/BrilaRen/Top Menu Icons-03.png", UriKind.Relative));
                    // NaN means Auto, so the image height follows its content rather than the XAML
                    // value.
                    TopMenuInfoImage.Height = double.NaN;
                    TopMenuAddImage.Source = new BitmapImage(new Uri("Images/BrilaRen/Top Menu Icons-12.png", UriKind.Relative));
                    TopMenuSaveImage.Source = new BitmapImage(new Uri("Images/BrilaRen/Top Menu Icons-04.png", UriKind.Relative));
                    TopMenuSaveImage.Height = double.NaN;

                    TopMenuExportImage.Source = new BitmapImage(new Uri("Images/BrilaRen/Top Menu Icons-07.png", UriKind.Relative));
                    TopMenuModifyArchImage.Source = new BitmapImage(new Uri("Images/BrilaRen/Top Menu Icons-02.png", UriKind.Relative));
                    TopMenuModifyArchImage.Height = double.NaN;

                    TopMenuShowAxisImage.Source = new BitmapImage(new Uri("Images/BrilaRen/Top Menu Icons-08.png", UriKind.Relative));
                    TopMenuShowAxisImage.Height = double.NaN;

                    TopMenuGalleryImage.Source = new BitmapImage(new Uri("Images/BrilaRen/Top Menu Icons-11.png", UriKind.Relative));
                    TopMenuGalleryImage.Height = double.NaN;

                    TopMenuReportImage.Source = new BitmapImage(new Uri("Images/BrilaRen/Top Menu Icons-01.png", UriKind.Relative));
                    TopMenuReportImage.Height = double.NaN;

                    TopMenuFrontImage.Source = new BitmapImage(new Uri("Images/BrilaRen/Top Menu Icons-10.png", UriKind.Relative));
                    TopMenuFrontImage.Height = double.NaN;

                    ReviseSetupControl.ToothMovementsUpDownImage.Source = new BitmapImage(new Uri("Images/BrilaRen/Tooth Movements-01.png", UriKind.Relative));
                    ReviseSetupControl.ToothMovementsLeftRightImage.Source = new BitmapImage(new Uri("Images/BrilaRen/Tooth Movements-06.png", UriKind.Relative));
                    ReviseSetupControl.ToothMovementsFrontBackImage.Source = new BitmapImage(new Uri("Images/BrilaRen/Tooth Movements-04.png", UriKind.Relative));
                    ReviseSetupControl.ToothMovementsRotateImage.Source = new BitmapImage(new Uri("Images/BrilaRen/Tooth Movements-05.png", UriKind.Relative));
                    ReviseSetupControl.ToothMovementsTiltImage.Source = new BitmapImage(new Uri("Images/BrilaRen/Tooth Movements-02.png", UriKind.Relative));
                    ReviseSetupControl.ToothMovementsTorqueImage.Source = new BitmapImage(new Uri("Images/BrilaRen/Tooth Movements-03.png", UriKind.Relative));

                    ReviseSetupControl.AttachmentsGalleryExpander.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EC008C"));
                    ReviseSetupControl.AttachmentsGalleryExpander.FontSize = 14;
                    ReviseSetupControl.ToothMovementsExpander.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EC008C"));
                    ReviseSetupControl.ToothMovementsExpander.FontSize = 14;
                    ReviseSetupControl.AdvancedOptionsExpander.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EC008C"));
                    ReviseSetupControl.AdvancedOptionsExpander.FontSize = 14;
                    ApprovePanel1.SetupMovementsExpander.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EC008C"));
                    ApprovePanel1.SetupMovementsExpander.FontSize = 14;
                    SelectedToothViewsTb.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EC008C"));
                    SelectedToothViewsTb.FontSize = 14;

                    ReviseSetupControl.ScaleXTb.Foreground = Brushes.Black;
                    ReviseSetupControl.ScaleYTb.Foreground = Brushes.Black;
                    ReviseSetupControl.ScaleZTb.Foreground = Brushes.Black;
                    ReviseSetupControl.ResetAlignerTb.Foreground = Brushes.Black;
                    ReviseSetupControl.ResetAlignerTb.FontSize = 14;
                    ReviseSetupControl.ResetAlignerTb.Text = "Reset Movement";
                    ReviseSetupControl.OverrideAfterAlignersCb.Foreground = Brushes.Black;
                    ReviseSetupControl.OverrideAfterAlignersCb.FontSize = 14;
                    ReviseSetupControl.SameAsNextTb.Foreground = Brushes.Black;
                    ReviseSetupControl.SameAsNextTb.FontSize = 14;
                    ReviseSetupControl.EditToothSpeedTb.Foreground = Brushes.Black;
                    ReviseSetupControl.EditToothSpeedTb.FontSize = 14;
                    ReviseSetupControl.ExtractToothBn.Foreground = Brushes.Black;
                    ReviseSetupControl.ExtractToothBn.FontSize = 14;
                    ReviseSetupControl.ReapplyToothTb.Foreground = Brushes.Black;
                    ReviseSetupControl.ReapplyToothTb.FontSize = 14;
                    ReviseSetupControl.UndoTransformationTb.Foreground = Brushes.Black;
                    ReviseSetupControl.UndoTransformationTb.FontSize = 14;
                    ReviseSetupControl.ResetTransformationTb.Foreground = Brushes.Black;
                    ReviseSetupControl.ResetTransformationTb.FontSize = 14;
                    ReviseSetupControl.AddStrippingToolTb.Foreground = Brushes.Black;
                    ReviseSetupControl.AddStrippingToolTb.FontSize = 14;
                    ReviseSetupControl.StripTb.Foreground = Brushes.Black;
                    ReviseSetupControl.StripTb.FontSize = 14;
                    ReviseSetupControl.UndoStripTb.Foreground = Brushes.Black;
                    ReviseSetupControl.UndoStripTb.FontSize = 14;
                    ReviseSetupControl.SetAttachmentOnTb.Foreground = Brushes.Black;
                    ReviseSetupControl.SetAttachmentOnTb.FontSize = 14;
                    SelectedToothTextTb.Foreground = Brushes.Black;
                    SelectedToothSpeedTb.Foreground = Brushes.Black;
                    SelectedToothTranslationSpeedTb.Foreground = Brushes.Black;
                    SelectedToothRotationSpeedTb.Foreground = Brushes.Black;
                    SelectedToothRotationTb.Foreground = Brushes.Black;
                    SelectedToothAngulationTb.Foreground = Brushes.Black;
                    SelectedToothTorqqueTb.Foreground = Brushes.Black;
                    SelectedToothLastAlignerSpeedTb.Foreground = Brushes.Black;
                    UpperMaxSpeedTb.Foreground = Brushes.Black;
                    LowerMaxSpeedTb.Foreground = Brushes.Black;
                    
                    // Alpha 0 makes these borders fully transparent.
                    SelectedToothNumbersBorder.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
                    IprAtSectionBorder.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
                    // ### Color strings
                    StatusTb.Foreground = Brushes.Black;

                    // FindResource throws if the key is missing; the "as Style" cast yields null
                    // only when the resource exists but is not a Style.
                    PlayButton.Style = this.FindResource("BrilaRenButtonsStyle") as Style;
                    PlayButton.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EC008C"));
                    PlayImage.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EC008C"));

                    AfterSectionBn.Style = this.FindResource("BrilaRenButtonsStyle") as Style;
                    AfterSectionBn.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EC008C"));
                    AfterSectionImage.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EC008C"));

                    PostBn.Style = this.FindResource("BrilaRenButtonsStyle") as Style;
                    PostBn.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EC008C"));
                    PostImage.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EC008C"));

                    PreBn.Style = this.FindResource("BrilaRenButtonsStyle") as Style;
                    PreBn.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EC008C"));
                    PreImage.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EC008C"));

                    BeforeSectionBn.Style = this.FindResource("BrilaRenButtonsStyle") as Style;
                    BeforeSectionBn.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EC008C"));
                    BeforeSectionImage.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EC008C"));

                    SectionsTb.Foreground = Brushes.Black;
                    SectionsTb.Text = "Caps: ";

                    // Replaces the default white and orange tick brushes declared as properties.
                    TickNormalForeground = Brushes.Black;
                    TickAccentForeground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EC008C"));
                    LeftVpText.Foreground = Brushes.Black;
                    IPRSectionsAtTb.Foreground = Brushes.Black;
                    IPRText.Foreground = Brushes.Black;

                    ForegroundColor((Color)ColorConverter.ConvertFromString("Black"));

                    SelectedToothViewsTb.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EC008C"));
                    SelectedToothViewsTb.FontSize = 14;
                    RotationBn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EC008C"));
                    RotationBn.FontSize = 14;
                    RotationBn.Background = Brushes.White;
                    AngulationBn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EC008C"));
                    AngulationBn.FontSize = 14;
                    AngulationBn.Background = Brushes.White;
                    TorqueBn.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EC008C"));
                    TorqueBn.FontSize = 14;
                    TorqueBn.Background = Brushes.White;

                    control.ViewUpperCb.Style = this.FindResource("CheckBoxColorBlack") as Style;
                    control.ViewLowerCb.Style = this.FindResource("CheckBoxColorBlack") as Style;
                    control.ShowBaseCb.Style = this.FindResource("CheckBoxColorBlack") as Style;
                    control.ShowBracketsCb.Style = this.FindResource("CheckBoxColorBlack") as Style;
                    control.ShowWireCb.Style = this.FindResource("CheckBoxColorBlack") as Style;
                    control.AutoAlignerGeneration.Style = this.FindResource("CheckBoxColorBlack") as Style;
                    control.BoltonAnalisysCb.Style = this.FindResource("CheckBoxColorBlack") as Style;
                    control.OcclussogramCb.Style = this.FindResource("CheckBoxColorBlack") as Style;
                    control.CbShowGrid.Style = this.FindResource("CheckBoxColorBlack") as Style;
                    control.CbCrossView.Style = this.FindResource("CheckBoxColorBlack") as Style;
                    control.CbObOj.Style = this.FindResource("CheckBoxColorBlack") as Style;
                    control.ShowSuperImposeCb.Style = this.FindResource("CheckBoxColorBlack") as Style;
                    control.ToothSymmetryModeCb.Style = this.FindResource("CheckBoxColorBlack") as Style;
                    control.ShowIPRCb.Style = this.FindResource("CheckBoxColorBlack") as Style;
                    control.ShowPenetrationCb.Style = this.FindResource("CheckBoxColorBlack") as Style;


                    View3DControl1.LestViewBn.Source = new BitmapImage(new Uri("Images/BrilaRen/Setup-01.png", UriKind.Relative));
                    // Each view button is moved up by subtracting 10 or 5 from its top margin. The
                    // right view button also moves 43 to the left, and some buttons have their
                    // render transform reset to identity.
                    View3DControl1.LestViewBn.Margin = new Thickness(View3DControl1.LestViewBn.Margin.Left, View3DControl1.LestViewBn.Margin.Top - 10, View3DControl1.LestViewBn.Margin.Right, View3DControl1.LestViewBn.Margin.Bottom);
                    View3DControl1.RightViewBn.RenderTransform = Transform.Identity;
                    View3DControl1.RightViewBn.Source = new BitmapImage(new Uri("Images/BrilaRen/Setup-03.png", UriKind.Relative));
                    View3DControl1.RightViewBn.Margin = new Thickness(View3DControl1.RightViewBn.Margin.Left - 43, View3DControl1.RightViewBn.Margin.Top - 10, View3DControl1.RightViewBn.Margin.Right, View3DControl1.RightViewBn.Margin.Bottom);
                    View3DControl1.BackViewBn.Source = new BitmapImage(new Uri("Images/BrilaRen/Setup-02.png", UriKind.Relative));
                    View3DControl1.BackViewBn.Margin = new Thickness(View3DControl1.BackViewBn.Margin.Left, View3DControl1.BackViewBn.Margin.Top - 5, View3DControl1.BackViewBn.Margin.Right, View3DControl1.BackViewBn.Margin.Bottom);
                    View3DControl1.FrontViewImageBn.Source = new BitmapImage(new Uri("Images/BrilaRen/Setup-05.png", UriKind.Relative));
                    View3DControl1.FrontViewImageBn.Margin = new Thickness(View3DControl1.FrontViewImageBn.Margin.Left, View3DControl1.FrontViewImageBn.Margin.Top - 10, View3DControl1.FrontViewImageBn.Margin.Right, View3DControl1.FrontViewImageBn.Margin.Bottom);
                    View3DControl1.LowerRightViewBn.RenderTransform = Transform.Identity;
                    View3DControl1.LowerRightViewBn.Source = new BitmapImage(new Uri("Images/BrilaRen/Setup-06.png", UriKind.Relative));
                    View3DControl1.LowerLeftViewBn.RenderTransform = Transform.Identity;
                    View3DControl1.LowerLeftViewBn.Source = new BitmapImage(new Uri("Images/BrilaRen/Setup-04.png", UriKind.Relative));
                    View3DControl1.CenterImage.Source = new BitmapImage(new Uri("Images/BrilaRen/Setup-10.png", UriKind.Relative));
                    LogoImage.Source = new BitmapImage(new Uri("Images/BrilaRen/Logo-01.png", UriKind.Relative));
                    View3DControl1.UpperViewImage.Source = new BitmapImage(new Uri("Images/BrilaRen/Setup-09.png", UriKind.Relative));
                    View3DControl1.FrontViewBnImage1.Source = new BitmapImage(new Uri("Images/BrilaRen/Setup-08.png", UriKind.Relative));
                    View3DControl1.LowerViewImage.Source = new BitmapImage(new Uri("Images/BrilaRen/Setup-07.png", UriKind.Relative));

                    SelectedToothTb.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EC008C"));

                } else if (System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "3dNormefen.log"))) {
                    LogoImage.Source = new BitmapImage(new Uri("Images/3dnormefen.png", UriKind.Relative));
                    Title = "PridaLin Virtual Setup Interface";
                } else if (System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "dalrara.log"))) {
                    LogoImage.Source = new BitmapImage(new Uri("Images/DALRARA-Logo.jpg", UriKind.Relative));
                    Title = "DALRARA Virtual Setup Interface";
                    LogoFileName = "dalrara.Log";
                } else if (System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "CustomUI.inf"))) {
                    // The file text is decrypted with StringCipher, then deserialized from JSON
                    // into a CustomUIModel that UpdateUI applies. A failed decryption or malformed
                    // JSON throws into the outer catch.
                    using (StreamReader sr = new StreamReader(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "CustomUI.inf"))) {
                        string encrypted = sr.ReadToEnd();
                        string decrypted = StringCipher.Decrypt(encrypted, "SERVICE_KEY_PLACEHOLDER");

                        var customUI = JsonConvert.DeserializeObject<CustomUIModel>(decrypted);

                        UpdateUI(customUI);
                    }
                } else {
                    // Default branding when no marker file matched; it is the only branch that
                    // sets Galronex to true.
                    LogoImage.Source = new BitmapImage(new Uri("Images/galronex200x65.png", UriKind.Relative));
                    LogoImage.Stretch = Stretch.Uniform;
                    Title = "GalronexLab 3D Virtual Setup Interface";
                    Galronex = true;
                    ForegroundColor((Color)ColorConverter.ConvertFromString("White"));
                }

                // The export button stays visible only when an EXPORTPOST marker exists.
                if (!System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "EXPORTPOST.log"))) {
                    ExportPostTxBn.Visibility = Visibility.Hidden;
                }

                // Three lines, each a byte from 0 to 255, set the background of all four
                // viewports; lines "30", "60" and "90" give Color.FromRgb(30, 60, 90). A missing
                // line or a value outside 0 to 255 makes byte.Parse throw into the outer catch.
                if (System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "RGB.log"))) {
                    using (StreamReader sr = new StreamReader(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "RGB.log"))) {
                        byte R = byte.Parse(sr.ReadLine());
                        byte G = byte.Parse(sr.ReadLine());
                        byte B = byte.Parse(sr.ReadLine());
                        ViewPort1.Background = new SolidColorBrush(Color.FromRgb(R, G, B));
                        FrontViewViewPort.Background = new SolidColorBrush(Color.FromRgb(R, G, B));
                        SideViewViewPort.Background = new SolidColorBrush(Color.FromRgb(R, G, B));
                        OclussalViewViewPort.Background = new SolidColorBrush(Color.FromRgb(R, G, B));
                    }
                }

                // Applies only when a branding branch set Expert to false. It calls BasicMode on
                // the main viewport and hides the axis, notes-saving, rotation, angulation,
                // torque, movement and arch tools.
                if (!Expert) {

                    ViewPort1.BasicMode();
                    ShowAxisBn.Visibility = Visibility.Hidden;
                    SaveNotes.Visibility = Visibility.Hidden;
                    SaveToothAxisBn.Visibility = Visibility.Hidden;
                    RotationBn.Visibility = Visibility.Hidden;
                    AngulationBn.Visibility = Visibility.Hidden;
                    TorqueBn.Visibility = Visibility.Hidden;

                    ApprovePanel1.SetupMovementsExpander.Visibility = Visibility.Hidden;
                    ReviseSetupControl.MovementsConstraintsSp.Visibility = Visibility.Hidden;
                    ModifyArchForm.Visibility = Visibility.Hidden;
                }

                // Axis tools stay visible only with the default branding.
                if (!Galronex) {
                    ShowAxisBn.Visibility = Visibility.Hidden;
                    SaveToothAxisBn.Visibility = Visibility.Hidden;
                }

                // Clean the temp folder
                string path = Path.GetTempPath() + "\\" + "AViewer" + "\\" + caseid + "\\";
                // Deletes the .arcz files already present in %TEMP%\AViewer\<caseid>\. If any file
                // cannot be deleted, the error is shown and the process ends with code 1.
                if (Directory.Exists(path)) {
                    Directory.GetFiles(path, "*.arcz").ToList().ForEach(p => {
                        try {
                            File.Delete(p);
                        } catch (Exception ex) {
                            MessageBox.Show($"{ex.Message}" + "\n" + $"{ex.InnerException}");
                            Environment.Exit(1);
                        }
                    });
                }

                // Routes view changes from the 3D view control to View3DControl1_ViewChanged.
                View3DControl1.ViewChanged += View3DControl1_ViewChanged;

                // Setting up the camera positions and perspective
                OrthographicCamera CameraView = new OrthographicCamera {
                    LookDirection = new Vector3D(0, 0, -190),
                    Position = new Point3D(0, 0, -30),
                    UpDirection = new Vector3D(0, 1, 0),
                    Width = 165
                };

                // Orthographic camera looking down -Z with Y up and 165 units wide, matching
                // CameraWidth. The next line resets the look direction to the unit vector (0,0,-1)
                // through Helix Toolkit's CameraHelper.
                ViewPort1.Camera = CameraView;
                HelixToolkit.Wpf.CameraHelper.ChangeDirection(ViewPort1.Camera, new Vector3D(0, 0, -1), new Vector3D(0, 1, 0));

                // Validate Case
                if (caseid == -1) {
                    // Exit code 0 ends the process without any message when no source supplied a
                    // case id.
                    Environment.Exit(0);
                }

                tWindow = new TeethMeassuresWindow();
                tWindow.Top = 85;
                // Centred horizontally on the primary screen, 85 units from the top. A 1920-wide
                // screen and a 400-wide window give Left = 960 − 200 = 760.
                tWindow.Left = SystemParameters.PrimaryScreenWidth / 2 - tWindow.Width / 2;

                // For example, the title gains " - Case ID: 2 - Patient: A B".
                this.Title += " - Case ID: " + caseid;
                if (!string.IsNullOrEmpty(PatientName)) {
                    this.Title += " - Patient: " + PatientName;
                }

                // Web-service client for approvals, notes and work orders. Every call below is
                // synchronous and runs on the UI thread during construction.
                var client = new TemplateService.TemplateServiceClient();

                ApprovePanel1.mainWin = this;
                // Turned into a list, whose first entry becomes rx.
                _canBeApprovecd = client.CanBeApproved(caseid, "SERVICE_KEY_PLACEHOLDER").ToList();
                rx = _canBeApprovecd.FirstOrDefault() ?? new TemplateService.TemplateServiceRXList();
                string companyNotes = client.GetCaseCompanyNotes(caseid, "SERVICE_KEY_PLACEHOLDER");
                // Company notes open the lab notes window expanded; with none, the window stays
                // hidden.
                if (!string.IsNullOrEmpty(companyNotes)) {
                    LabNotesWn.Notes = companyNotes;
                    LabNotesWn.Minimized = false;
                    LabNotesWn.Visibility = Visibility.Visible;
                }
                else {
                    LabNotesWn.Visibility = Visibility.Hidden;
                }
                string doctorNotes = client.GetCaseDoctorNotes(caseid, "SERVICE_KEY_PLACEHOLDER");
                
                // Doctor notes fill both Notes and notes and expand the window only when present;
                // the case id is passed to the window either way.
                if (!string.IsNullOrEmpty(doctorNotes)) {
                    DoctorNotesWn.Notes = doctorNotes;
                    DoctorNotesWn.notes = doctorNotes;
                    DoctorNotesWn.Minimized = false;
                }
                DoctorNotesWn.CaseID = caseid;

                // The service call runs once, here. Where is deferred, so the foreach and Any
                // below each re-filter the same returned collection without calling the service
                // again.
                var workOrders = client.GetCaseWorkOrders(caseid, "SERVICE_KEY_PLACEHOLDER").Where(p => p.Comments.Contains("Revise: Setup"));
                foreach (var workOrder in workOrders) {
                    // Each matching work order adds a line with who completed it and when,
                    // followed by the comment text before "Revise: Setup". For example, "Close gap
                    // Revise: Setup" contributes "Close gap ".
                    RevisionNotesWn.Notes += "Doctor: " + workOrder.CompletedByUser + "\tDate: " + workOrder.CompletionDate + "\n" + workOrder.Comments.Remove(workOrder.Comments.IndexOf("Revise: Setup")) + "\n";
                }
                // The revision notes window appears, minimized, only when at least one matching
                // work order exists.
                if (workOrders.Any()) {
                    RevisionNotesWn.Visibility = Visibility.Visible;
                    RevisionNotesWn.Minimized = true;
                }

                // Loads the revisions for the version slider now that the view model exists.
                this.MainViewModel.LoadRevisions();

                // Handlers run in subscription order: first
                // MainViewModel_ApplicationStatusChanged, then MainWindow_OnLoaded with null event
                // args.
                this.MainViewModel.ApplicationStatusChanged += MainViewModel_ApplicationStatusChanged;
                this.MainViewModel.ApplicationStatusChanged += (s, ea) => MainWindow_OnLoaded(s, null);
                // Routes blob-download completions from the cloud helper to
                // cloudHelper_CloudBlockBlobDownloaded.
                this.MainViewModel.cloudHelper.CloudBlockBlobDownloaded += cloudHelper_CloudBlockBlobDownloaded;

                // The bar starts hidden; the polling loop below shows it once downloaded files
                // appear.
                LoadingProgressBar.Visibility = Visibility.Hidden;
                // Background loop that runs once a second. It lists files matching "*.*z" in the
                // case temp folder and strips two extensions to get each model name, so
                // "Upper.stl.arcz" gives "Upper". That name is matched case-insensitively against
                // FileList.Models. An exception in any pass, such as a missing folder or no
                // matching model, is ignored, and the loop tries again after the sleep.
                TaskEx.Run(() => {
                    string path3 = Path.GetTempPath() + "\\" + "AViewer" + "\\" + caseid + "\\";
                    while (true) {
                        if (!downloadingTimer)
                            break;
                        try {
                            var files = Directory.GetFiles(path3, "*.*z");
                            if (files.Any()) {
                                if (files.Any()) {
                                    double total = 0;
                                    double current = 0;
                                    foreach (var file in files) {
                                        var fi = new FileInfo(file);
                                        string modelName = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(fi.Name));
                                        var model = this.MainViewModel.FileList.Models.First(p => string.Equals(p.Name, modelName, StringComparison.CurrentCultureIgnoreCase));
                                        total += model.Blob.Properties.Length;
                                        current += fi.Length;
                                        // Invoke blocks this worker until the UI thread applies
                                        // the update. The bar shows running totals after each
                                        // file: two local files of 40 and 100 bytes against blobs
                                        // of 100 each give Maximum 200 and Value 140.
                                        this.Dispatcher.Invoke(new Action(() =>
                                        {
                                            LoadingProgressBar.Visibility = Visibility.Visible;
                                            LoadingProgressBar.Maximum = total;
                                            LoadingProgressBar.Value = current;
                                        }));
                                    }
                                }
                            }
                            else {
                                // With no matching files the bar is hidden again.
                                try {
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        LoadingProgressBar.Visibility = Visibility.Hidden;
                                    }));
                                }
                                catch (Exception) {
                                    throw;
                                }

                            }
                        }
                        catch (Exception) {

                        }

                        Thread.Sleep(1000);
                    }
                });
                try {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // Sets the data context on the UI thread so XAML bindings resolve against
                        // the view model.
                        DataContext = this.MainViewModel;
                    }));
                } catch (Exception) {
                    throw;
                }

                SaveButton.Visibility = Visibility.Hidden;
                PrintButton.Visibility = Visibility.Hidden;
                Sep1.Visibility = Visibility.Hidden;
                // Setting the mouse gesture of the mainwindow viewport to Left Button
                MouseGesture leftButtonGesture = new MouseGesture {
                    MouseAction = MouseAction.LeftClick
                };
                // Left-button drag rotates only the main viewport; the three fixed views have
                // their rotate gesture removed.
                ViewPort1.RotateGesture = leftButtonGesture;
                FrontViewViewPort.RotateGesture = null;
                SideViewViewPort.RotateGesture = null;
                OclussalViewViewPort.RotateGesture = null;

                control.MainWindow = this;
                // Overjet measurement tied to the main viewport, storing its data in the case temp
                // folder path computed above.
                this.OverJet = new SectioningMeasures(ViewPort1) { Name = "OverJet", DataPath = path };

                // Shows the upper and lower models in the single-tooth view as well.
                CustomViewPortToothView.ViewPort1.Children.Add(new ModelVisual3D() { Content = UpperModel });
                CustomViewPortToothView.ViewPort1.Children.Add(new ModelVisual3D() { Content = LowerModel });

                ReviseSetupControl.MainWindow = this;


                ApprovePanel1.MainWindow = this;

                // Second camera for the tooth view: the same direction, placed at z = 60 and 179
                // units wide.
                OrthographicCamera CameraView2 = new OrthographicCamera {
                    LookDirection = new Vector3D(0, 0, -190),
                    Position = new Point3D(0, 0, 60),
                    UpDirection = new Vector3D(0, 1, 0),
                    Width = 179
                };

                CustomViewPortToothView.ViewPort1.Camera = CameraView2;

                // Passes the final case id to the view model again after all setup steps.
                this.MainViewModel.CaseID = caseid;
                // VideoExporter is non-null only when an argument contained "exportvideo".
                if (VideoExporter != null) {
                    VideoExportbn.Visibility = Visibility.Visible;
                    SendVideoBtn.Visibility = Visibility.Hidden;
                    NotesPanel.Visibility = Visibility.Hidden;
                    PatientImagesStackPanelGeneral.Visibility = Visibility.Hidden;

                }
                else {
                    VideoExportbn.Visibility = Visibility.Hidden;
                }

            } catch (Exception ex) {
                // Logs the exception, shows the inner exception's message when there is one and
                // otherwise the outer one, and sends the exception to the crash reporter.
                _logger.LogException("MainWindow => MainWindow()", ex);
                try {
                    MessageBox.Show(ex.InnerException != null ? ex.InnerException.Message : ex.Message);
                    App._client.Send(ex);
                } catch (Exception) {
                    // If showing or reporting fails, the original exception is logged again under
                    // a separate tag.
                    _logger.LogException("MainWindow => MainWindow()=>internal try", ex);
                }
                // After any setup failure the process ends with code 1.
                Environment.Exit(1);
            }
        }
        #endregion
    }
}
