/*
 * Builds the main window's whole visual tree in code. CreateLayoutElements constructs every
 * element and subscribes its event handlers. InitializeComponent calls it first, then nests those
 * elements into grids, stack panels, the toolbar and the status bar, and sets captions, sizes,
 * visibility and default texts. The internal fields are the shared state through which the rest of
 * the partial class reaches each element. Small static helpers return the element they receive, so
 * panels can be built as nested calls, and the order of each Put call decides stacking: in one
 * grid cell a later child draws above an earlier one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using FontAwesome.WPF;
using HelixToolkit.Wpf;

namespace DalreMex
{
    public partial class MainWindow
    {
        /// <summary>
        /// Holds the window itself. CreateLayoutElements sets it to this, so subscribing through it
        /// attaches to this window's own events.
        /// </summary>
        internal MainWindow MainAppWindow;
        /// <summary>
        /// The grids of the layout, most of them nested inside one another by InitializeComponent.
        /// SideBySadeStackPanel is a Grid placed in column 1 of VewportGrids and collapsed at
        /// start.
        /// </summary>
        internal Grid winGrid, GalronexMainGrid, ApprovePanel, ViewportGrid, VewportGrids, Viewport1Grid,
                      SideBySadeStackPanel, MoreInfoPanel, CamerasPanel, SideViewGrid, FrontViewGrid,
                      OcclusalViewGrid, controlsPanel, SelectedToothViewsGrid, PatientImageHover, Galronex5ViewsGrid,
                      UpperSp, LowerSp, FiveViewsLowerGrid, LowerLeftSp, LowerCernterSp, LowerRightSp, MainGrid,
                      mainGrid, MainVPGrid;
        /// <summary>
        /// The top menu. InitializeComponent adds the logo, buttons and separators to its Items in
        /// one fixed list, and that list order is the order they appear in.
        /// </summary>
        internal ToolBar toolBar;
        /// <summary>
        /// Icons for the top menu buttons. InitializeComponent sets each to height 24 before
        /// WithIcon runs, so WithIcon keeps that height. TopMenuVideoExportImag goes in the
        /// collapsed Send Video button, and TopMenuVideoExportImage goes in Export Video.
        /// </summary>
        internal Image LogoImage, TopMenuFrontImage, TopMenuReportImage, TopMenuGalleryImage, TopMenuSaveImageImage,
                       TopMenuPrintImage, TopMenuShowAxisImage, TopMenuModifyArchImage, TopMenuSideBySideImage,
                       TopMenuExportImage, TopMenuSaveImage, TopMenuAddImage, TopMenuDeleteImage, TopMenuInfoImage,
                       TopMenuVideoExportImag, TopMenuVideoExportImage;
        /// <summary>
        /// Each button is subscribed to its Click handler in CreateLayoutElements. Several buttons
        /// share one handler, such as ToothUpSideViewBn and ToothUpBn, or ScaleXBn, ScaleYBn and
        /// ScaleZBn, so that handler runs for a click on any of them.
        /// </summary>
        internal Button RightViewBN, FrontViewBN, LeftViewBN, UpperViewBN, LowerViewBN, ReportButton, FiveViewsButton,
                        SaveButton, PrintButton, AngulationViewBn, TorqueViewBn, RotationViewBn, ShowAxisBn,
                        SaveToothAxisBn, ModifyArchForm, SideBySideBn, ExportPostTxBn, SaveNotes, UnextractTeethBn,
                        SelectArchWireFormBn, ImportBracketsfromRxBn, EditSectionsBn, AddSectionBn, DeleteSectionBn,
                        CaseInformationbn, SendVideoBtn, VideoExportbn, SplitBn, TestButton_Copy1, TestButton_Copy4,
                        TestButton_Copy5, TestButton_Copy8, TestButton_Copy9, RefreshGumSection, LoadNumberPlane,
                        ColorButton, TestButton3, RemoveSection, TestBracketColorButton, SaveBracketTorqueBn,
                        SetToothReferenceBn, ResetTorqueBn, ShowTorqueBn, ShowRxBn, TestButton, LoadWirePointsBn,
                        TestButton_Copy, CleanScreenBn, SaveAlb, TestButton_Copy7, SaveBracketPosition,
                        DownloadBracketPointsBn, ShowPrintModelBn, PonticBn, ExportBn, CutRootsButton,
                        SaveRootsButton, SaveNumberPlane, ApplyTorqueBn, ResetToothAxisBn, CutBasesBn,
                        RefreshCutBaseBn, TagBasesBn, ExportAlignersBn, StripReportBn, DisableIPRBn,
                        SetAttachemntOnBn, LoadPatientPhotoBn, ScalePhotoUpBn, ScalePhotoDownBn,
                        HidePhotoManipulatorBn, DeleteRevisionBn, ExpandJigsBn, TestBn, AttachmentEditorBn,
                        DownloadMarkerPointsBn, SurfaceAttachmentBtn, CreateSfxButton, Import3ShapeButton,
                        ConvertToAlignerBn, ConvertToIDbBn, RefreshTrimLine, ClearTrimLine, RemoveTagBooleanBn,
                        ShowContourBn, ExportScreenBn, TagToothBn, ShowBaseTest, OrientationModeBn, OrientCBCTBn,
                        ClearCBCTOrientationPointsBn, ClearToothOrientationPointsBn, BoneOriginalTransformationBn,
                        btnRefreshPosition, ToothUpSideViewBn, ToothDownSideViewBn, DeleteBracketBn, ToothUpBn,
                        PenetrateLessBn, ToothLeftBn, ToothRightBn, ToothDownBn, PenetrateMoreBn, ToothRotateLeftBn,
                        ToothRotateRightBn, ReapplyBracketBn, ScaleXBn, ScaleYBn, ScaleZBn, ToothLeftOcclusalBn,
                        ToothRightOcclusalViewBn, PreBn, BeforeSectionBn, PlayButton, AfterSectionBn, DSMBn, PostBn,
                        OpenCollapsePicturesBn, TorqueBn, RotationBn, AngulationBn, Button6;
        /// <summary>
        /// Separators between the top menu's groups, added to toolBar in the same list as the
        /// buttons.
        /// </summary>
        internal Separator Sep1, Sep2, Sep4, SetupSeparator, Sep6;
        /// <summary>
        /// A field named like its type. It is captioned Original and has both Checked and Unchecked
        /// subscribed, so turning it on and turning it off each reach a handler.
        /// </summary>
        internal ToggleButton ToggleButton;
        /// <summary>
        /// TestSP and the three admin panels sit side by side in one horizontal panel at z-index 10
        /// over the main screen. LeftPanel holds the changes, selected tooth views, aligner status,
        /// IPR and Bolton panels from top to bottom.
        /// </summary>
        internal StackPanel TestSP, AdminPanel, AdminPanel2, AdminPanel3, ChangesPanel, LeftPanel, AlignerStatusPanel,
                            IPRPanel, BoltonPanel, StatusPanel, SectionPanel, SetupRevisionPanel,
                            PatientImagesStackPanelGeneral, PatientImagesStackPanel, PatientImagesPanelPanel,
                            NotesPanel, MainBorderSp, mainPanel, lowerPanel;
        internal AproveControl ApprovePanel1;
        internal ReviseSetup ReviseSetupControl;
        /// <summary>
        /// The second row of ViewportGrid, kept as a field so its height can be changed later. It
        /// starts at Auto and holds CamerasPanel.
        /// </summary>
        internal RowDefinition CamerasPanelGrid;
        /// <summary>
        /// Collapsed at start and the first child of Viewport1Grid, so when shown it lies beneath
        /// ViewPort1 and every overlay.
        /// </summary>
        internal Ellipse ell1;
        /// <summary>
        /// The main 3D view. It receives DefaultLights, then cuttingGroup, then a hidden
        /// SphereVisual3D, in that order. It is focusable and takes focus on any mouse down, which
        /// lets its KeyDown and KeyUp handlers receive keys after a click.
        /// </summary>
        internal GalronexViewPort ViewPort1;
        /// <summary>
        /// Cutting plane group of ViewPort1. It gets one plane through the origin with normal (-1,
        /// 0, 0) and is left disabled, so nothing is cut until IsEnabled is set.
        /// </summary>
        internal CuttingPlaneGroup cuttingGroup;
        /// <summary>
        /// Only SelectedToothTextTb, IPRSectionsAtTb, SectionsTb, SetupRevisionLabel,
        /// SelectedToothViewsTb and StatusTb get text here; the others start empty.
        /// </summary>
        internal TextBlock LeftVpText, RightVpText, SelectedToothTextTb, SelectedToothTb, SelectedToothSpeedTb,
                           SelectedToothTranslationSpeedTb, SelectedToothRotationSpeedTb, SelectedToothRotationTb,
                           SelectedToothAngulationTb, SelectedToothTorqqueTb, SelectedToothLastAlignerSpeedTb,
                           UpperMaxSpeedTb, LowerMaxSpeedTb, UpperArchAlignersTb, LowerArchAlignersTb,
                           IPRSectionsAtTb, IPRText, StatusTb, SectionsTb, SetupRevisionLabel, SelectedVersionTB,
                           SelectedToothViewsTb, SelectedDetailsTb;
        /// <summary>
        /// Both canvases lie over ViewPort1 with hit testing off, so mouse input passes through
        /// them to the view port. mainCanvas holds RefLine.
        /// </summary>
        internal Canvas GuideLinesCanvas, mainCanvas;
        /// <summary>
        /// tbPosition, tbLookDirection and tbLookup start as "0,0,-30", "0,0,-190" and "0,1,0". The
        /// TB boxes form the Bolton table, where only the two ideal ratio boxes are prefilled, with
        /// 91.3 and 77.2.
        /// </summary>
        internal TextBox tbPosition, tbLookDirection, tbLookup, TBMaxillaTotal, TBMandibleTotal, TBDiscrepancyTotal,
                         TBCaseRatioTotal, TBIdealRatioTotal, TBMaxillaAnterior, TBMandibleAnterior,
                         TBDiscrepancyAnterior, TBCaseRatioAnterior, TBIdealRatioAnterior;
        /// <summary>
        /// Listed in TestSP after the refresh button and the three camera text boxes.
        /// </summary>
        internal Label currentPos, currentDir, currentLu, currentWidth;
        internal Border SelectedToothNumbersBorder, IprAtSectionBorder, controlsBorder, OBOJBorder, MainBorder;
        /// <summary>
        /// Side, front and occlusal views of the selected tooth. Each gets its own DefaultLights
        /// and an empty CuttingPlaneGroup. Each shares its grid cell with a WrapPanel of buttons
        /// added after it, so the buttons draw on top of the view.
        /// </summary>
        internal HelixViewport3D SideViewViewPort, FrontViewViewPort, OclussalViewViewPort;
        internal DockPanel StatusDock;
        internal StatusBar StatusBar1;
        /// <summary>
        /// Sized 200 by 14 and placed in the status bar after StatusTb.
        /// </summary>
        internal ProgressBar LoadingProgressBar;
        /// <summary>
        /// InitializeComponent sets Icon only for PlayImage and OpenCollapseIcon. WithIcon gives
        /// the five stage navigation icons height 16, because their height is still unset (NaN)
        /// when it runs.
        /// </summary>
        internal ImageAwesome PreImage, BeforeSectionImage, PlayImage, AfterSectionImage, PostImage, OpenCollapseIcon;
        /// <summary>
        /// SectionsSlider snaps to ticks and uses the template parsed in InitializeComponent.
        /// VersionSlider also snaps to ticks and shares SectionsSlider's PreviewMouseUp handler.
        /// SliderCrossView starts hidden at the top left of the main view.
        /// </summary>
        internal Slider SectionsSlider, VersionSlider, SliderCrossView;
        /// <summary>
        /// Row 0 of controlsPanel, above the setup revision panel.
        /// </summary>
        internal View3DControl View3DControl1;
        /// <summary>
        /// Sits in the star row of controlsPanel, so it takes whatever height the four auto rows
        /// leave.
        /// </summary>
        internal OptionsControl control;
        /// <summary>
        /// The three notes windows are stacked in NotesPanel, and only DoctorNotesWn is created
        /// with CanSave set to true.
        /// </summary>
        internal NotesWindow LabNotesWn, DoctorNotesWn, RevisionNotesWn;
        internal Line RefLine;
        /// <summary>
        /// Held by OBOJBorder, which is collapsed at start and aligned to the top right of the main
        /// view.
        /// </summary>
        internal OBOJMeasures ByteMeasures;
        /// <summary>
        /// Given a fixed height of 177 in row 3 of controlsPanel; this matches the 177-pixel
        /// controls column of mainGrid.
        /// </summary>
        internal CustomViewPort CustomViewPortToothView;
        /// <summary>
        /// Becomes the content of ReportsTab.
        /// </summary>
        internal ReportsBox reportsBox;

        // Elements the code uses that CreateLayoutElements() lacks; InitializeComponent() creates them.
        internal Image AnimatedImage;
        /// <summary>
        /// Canvas over the main view that holds NotesPanel 10 pixels from its right edge and 40
        /// from its top. Like the fields after it, it stays null until InitializeComponent reaches
        /// its assignment.
        /// </summary>
        internal Canvas Draggable;
        /// <summary>
        /// Created collapsed in the gallery's top button row, next to the collapsed ShowUpperArchTb
        /// and ShowLowerArchTb text blocks.
        /// </summary>
        internal Button UpperArchBn, LowerArchBn;
        internal TextBlock ShowUpperArchTb, ShowLowerArchTb;
        /// <summary>
        /// Collapsed status bar items that show a fixed "Saving..." or "Placing orders..." text
        /// once made visible.
        /// </summary>
        internal StackPanel OrderPanel, SavingPanel;
        internal TabItem SetUpTab, SelectTeethTab, ReportsTab;
        /// <summary>
        /// Collapsed at start. It and busy are the last children of Viewport1Grid, so they draw
        /// above every other overlay, with busy on top.
        /// </summary>
        internal AlignerTeethPanel AlignerPanel;
        internal BusyIndicator busy;

        /// <summary>
        /// Creates each element and subscribes window and control events, but sets no sizes and
        /// nests nothing except the four admin buttons it puts in AdminPanel. It must run before
        /// the layout code in InitializeComponent, which reads these fields. Running it twice would
        /// subscribe the window's events a second time.
        /// </summary>
        private void CreateLayoutElements()
        {
            // Window
            MainAppWindow = this;
            MainAppWindow.Loaded += GalronexWindow_Loaded;
            MainAppWindow.SizeChanged += MainAppWindow_SizeChanged;
            MainAppWindow.MouseMove += MainAppWindow_MouseMove;
            MainAppWindow.KeyDown += MainAppWindow_KeyDown;
            MainAppWindow.KeyUp += MainAppWindow_KeyUp;
            MainAppWindow.StateChanged += MainAppWindow_StateChanged;
            MainAppWindow.Closing += MainAppWindow_Closing;
            MainAppWindow.LocationChanged += MainAppWindow_LocationChanged;
            // Drop can fire only because InitializeComponent sets AllowDrop to true on the window.
            MainAppWindow.Drop += MainAppWindow_Drop;

            // Becomes the window's Content. Its background brush object is also assigned to
            // controlsPanel, so both share the same brush.
            winGrid = new Grid();
            toolBar = new ToolBar();
            // No Source is set here. InitializeComponent gives it height 40 and margins, and it is
            // the first toolBar item.
            LogoImage = new Image();

            // Top menu: views
            RightViewBN = new Button();
            RightViewBN.Click += RightViewBN_Click;
            FrontViewBN = new Button();
            FrontViewBN.Click += FrontViewBN_Click;
            TopMenuFrontImage = new Image();
            LeftViewBN = new Button();
            LeftViewBN.Click += LeftViewBN_Click;
            UpperViewBN = new Button();
            UpperViewBN.Click += UpperViewBN_Click;
            LowerViewBN = new Button();
            LowerViewBN.Click += LowerViewBN_Click;
            ReportButton = new Button();
            ReportButton.Click += reportButton_Click;
            TopMenuReportImage = new Image();
            FiveViewsButton = new Button();
            FiveViewsButton.Click += fiveViewsButton_Click;
            TopMenuGalleryImage = new Image();
            Sep1 = new Separator();

            // Top menu: save and print
            SaveButton = new Button();
            SaveButton.Click += Button_Click_5;
            TopMenuSaveImageImage = new Image();
            PrintButton = new Button();
            PrintButton.Click += PrintButton_Click;
            TopMenuPrintImage = new Image();
            Sep2 = new Separator();

            // Top menu: tooth axis
            ToggleButton = new System.Windows.Controls.Primitives.ToggleButton();
            ToggleButton.Checked += ToggleButton_Checked;
            ToggleButton.Unchecked += ToggleButton_Unchecked;
            AngulationViewBn = new Button();
            AngulationViewBn.Click += AngulationViewBn_Click;
            TorqueViewBn = new Button();
            TorqueViewBn.Click += TorqueViewBn_Click;
            RotationViewBn = new Button();
            RotationViewBn.Click += RotationViewBn_Click;
            ShowAxisBn = new Button();
            ShowAxisBn.Click += ShowToothAxisBn_Click;
            TopMenuShowAxisImage = new Image();
            SaveToothAxisBn = new Button();
            SaveToothAxisBn.Click += SaveToothAxisBn_Click;
            ModifyArchForm = new Button();
            ModifyArchForm.Click += ModifyArchForm_OnClick;
            TopMenuModifyArchImage = new Image();
            SideBySideBn = new Button();
            SideBySideBn.Click += SideBySideBn_Click;
            TopMenuSideBySideImage = new Image();
            Sep4 = new Separator();

            // Top menu: export and notes
            ExportPostTxBn = new Button();
            ExportPostTxBn.Click += ExportPostTxBn_OnClick;
            TopMenuExportImage = new Image();
            SaveNotes = new Button();
            SaveNotes.Click += SaveNotes_Click;
            TopMenuSaveImage = new Image();
            SetupSeparator = new Separator();

            // Top menu: setup
            UnextractTeethBn = new Button();
            UnextractTeethBn.Click += UnextractTeethBn_OnClick;
            SelectArchWireFormBn = new Button();
            // An inline lambda that calls LoadWirePoints with fromFiles set to true. No reference
            // to it is kept, so it can't be removed later with -=.
            SelectArchWireFormBn.Click += (s, e) => MainViewModel.LoadWirePoints(fromFiles: true);
            ImportBracketsfromRxBn = new Button();
            EditSectionsBn = new Button();
            EditSectionsBn.Click += SelectSectionsBn_OnClick;
            AddSectionBn = new Button();
            AddSectionBn.Click += AddSection_OnClick;
            TopMenuAddImage = new Image();
            DeleteSectionBn = new Button();
            DeleteSectionBn.Click += DeleteSectionBn_OnClick;
            TopMenuDeleteImage = new Image();
            Sep6 = new Separator();

            // Top menu: case information and video
            CaseInformationbn = new Button();
            CaseInformationbn.Click += CaseInformationbn_Click;
            TopMenuInfoImage = new Image();
            SendVideoBtn = new Button();
            SendVideoBtn.Click += SendVideoBtn_Click;
            TopMenuVideoExportImag = new Image();
            VideoExportbn = new Button();
            VideoExportbn.Click += VideGeneratorbn_Click;
            TopMenuVideoExportImage = new Image();
            SplitBn = new Button();
            SplitBn.Click += SplitBn_Click;

            // Test panel
            TestSP = new StackPanel();
            TestButton_Copy1 = new Button();
            TestButton_Copy1.Click += LoadUpperPlane;
            TestButton_Copy4 = new Button();
            TestButton_Copy4.Click += AlignToothToWire;
            TestButton_Copy5 = new Button();
            TestButton_Copy5.Click += AlignToothToWireBracketsOnly;
            TestButton_Copy8 = new Button();
            TestButton_Copy8.Click += LoadGum;
            TestButton_Copy9 = new Button();
            TestButton_Copy9.Click += RefreshGum;
            RefreshGumSection = new Button();
            RefreshGumSection.Click += RefreshGumSection_OnClick;
            LoadNumberPlane = new Button();
            LoadNumberPlane.Click += LoadNumberPlane_OnClick;
            ColorButton = new Button();
            ColorButton.Click += ColorButton_OnClick;
            TestButton3 = new Button();
            TestButton3.Click += TestButton3_OnClick;
            RemoveSection = new Button();
            RemoveSection.Click += RemoveSection_OnClick;
            TestBracketColorButton = new Button();
            TestBracketColorButton.Click += TestBracketColorButton_OnClick;

            // Admin panel
            AdminPanel = new StackPanel();
            // A local rather than a field, as are button9, button10 and button3 below, so after
            // the Put call AdminPanel is the only reference to them.
            var bracketEditorButton = new Button();
            bracketEditorButton.Click += BracketEditorClick;
            SaveBracketTorqueBn = new Button();
            SaveBracketTorqueBn.Click += SaveBracketTorqueBn_OnClick;
            SetToothReferenceBn = new Button();
            SetToothReferenceBn.Click += SetToothReferenceBn_OnClick;
            ResetTorqueBn = new Button();
            ResetTorqueBn.Click += ResetTorqueBn_Click;
            ShowTorqueBn = new Button();
            ShowTorqueBn.Click += ShowTorqueBn_Click;
            ShowRxBn = new Button();
            ShowRxBn.Click += ShowRxBn_Click;
            TestButton = new Button();
            TestButton.Click += LoadWireStl;
            LoadWirePointsBn = new Button();
            LoadWirePointsBn.Click += LoadWirePointsBn_OnClick;
            TestButton_Copy = new Button();
            TestButton_Copy.Click += SaveWirePoints;
            CleanScreenBn = new Button();
            CleanScreenBn.Click += CleanScreenBn_OnClick;
            SaveAlb = new Button();
            SaveAlb.Click += SaveAlb_OnClick;
            TestButton_Copy7 = new Button();
            TestButton_Copy7.Click += CalculateGum;
            SaveBracketPosition = new Button();
            SaveBracketPosition.Click += SaveBracketPosition_OnClick;
            DownloadBracketPointsBn = new Button();
            DownloadBracketPointsBn.Click += DownloadBracketPointsBn_OnClick;
            ShowPrintModelBn = new Button();
            ShowPrintModelBn.Click += ShowPrintModelBn_Click;
            PonticBn = new Button();
            PonticBn.Click += PonticBn_Click;
            var button9 = new Button();
            button9.Click += Button_Click_9;
            var button10 = new Button();
            button10.Click += Button_Click_10;
            var button3 = new Button();
            button3.Click += Button_Click_3;
            // Runs before InitializeComponent fills AdminPanel, so these four buttons come first
            // in the panel, above Save Bracket Torque.
            Put(AdminPanel, Caption(bracketEditorButton, "Bracket Editor"), Caption(button9, "Save Transformations"),
                Caption(button10, "Export Wire Transforms"), Caption(button3, "Button 3"));
            ExportBn = new Button();
            ExportBn.Click += ExportBn_Click;
            CutRootsButton = new Button();
            CutRootsButton.Click += CutRootsButton_Click;
            SaveRootsButton = new Button();
            SaveRootsButton.Click += SaveRootsButton_Click;
            SaveNumberPlane = new Button();
            SaveNumberPlane.Click += SaveNumberPlane_OnClick;
            ApplyTorqueBn = new Button();
            ApplyTorqueBn.Click += ApplyTorque;
            ResetToothAxisBn = new Button();
            ResetToothAxisBn.Click += ResetToothAxisBn_Click;

            // Second admin panel
            AdminPanel2 = new StackPanel();
            CutBasesBn = new Button();
            CutBasesBn.Click += CutBasesBn_Click;
            RefreshCutBaseBn = new Button();
            RefreshCutBaseBn.Click += RefreshCutBaseBn_Click;
            TagBasesBn = new Button();
            TagBasesBn.Click += TagBasesBn_Click;
            ExportAlignersBn = new Button();
            ExportAlignersBn.Click += ExportAlignersBn_Click;
            StripReportBn = new Button();
            StripReportBn.Click += StripReportBn_Click;
            DisableIPRBn = new Button();
            DisableIPRBn.Click += DisableIPRBn_Click;
            SetAttachemntOnBn = new Button();
            SetAttachemntOnBn.Click += SetAttachemntOnBn_Click;
            LoadPatientPhotoBn = new Button();
            LoadPatientPhotoBn.Click += LoadPatientPhotoBn_Click;
            ScalePhotoUpBn = new Button();
            ScalePhotoUpBn.Click += ScalePhotoUpBn_Click;
            ScalePhotoDownBn = new Button();
            ScalePhotoDownBn.Click += ScalePhotoDownBn_Click;
            HidePhotoManipulatorBn = new Button();
            HidePhotoManipulatorBn.Click += HidePhotoManipulatorBn_Click;
            DeleteRevisionBn = new Button();
            DeleteRevisionBn.Click += DeleteRevisionBn_OnClick;
            ExpandJigsBn = new Button();
            ExpandJigsBn.Click += ExpandJigsBn_OnClick;
            TestBn = new Button();
            TestBn.Click += TestBn_OnClick;

            // Third admin panel
            AdminPanel3 = new StackPanel();
            AttachmentEditorBn = new Button();
            AttachmentEditorBn.Click += AttachmentEditorBn_OnClick;
            DownloadMarkerPointsBn = new Button();
            DownloadMarkerPointsBn.Click += DownloadMarkerPointsBn_OnClick;
            SurfaceAttachmentBtn = new Button();
            SurfaceAttachmentBtn.Click += SurfaceAttachmentBtn_OnClick;
            CreateSfxButton = new Button();
            CreateSfxButton.Click += CreateSfxButton_OnClick;
            Import3ShapeButton = new Button();
            Import3ShapeButton.Click += Import3ShapeButton_OnClick;
            ConvertToAlignerBn = new Button();
            ConvertToAlignerBn.Click += ConvertToAlignerBn_OnClick;
            ConvertToIDbBn = new Button();
            ConvertToIDbBn.Click += ConvertToIDbBn_OnClick;
            RefreshTrimLine = new Button();
            RefreshTrimLine.Click += RefreshTrimLine_OnClick;
            ClearTrimLine = new Button();
            ClearTrimLine.Click += ClearTrimLine_OnClick;
            RemoveTagBooleanBn = new Button();
            RemoveTagBooleanBn.Click += RemoveTagBooleanBn_OnClick;
            ShowContourBn = new Button();
            ShowContourBn.Click += ShowContourBn_Click;
            ExportScreenBn = new Button();
            ExportScreenBn.Click += ExportScreenBn_Click;
            TagToothBn = new Button();
            TagToothBn.Click += TagToothBn_Click;
            ShowBaseTest = new Button();
            ShowBaseTest.Click += ShowBaseTest_Click;
            OrientationModeBn = new Button();
            OrientationModeBn.Click += OrientationModeBn_OnClick;
            OrientCBCTBn = new Button();
            OrientCBCTBn.Click += OrientCBCTBn_OnClick;
            ClearCBCTOrientationPointsBn = new Button();
            ClearCBCTOrientationPointsBn.Click += ClearCBCTOrientationPointsBn_OnClick;
            ClearToothOrientationPointsBn = new Button();
            ClearToothOrientationPointsBn.Click += ClearToothOrientationPointsBn_OnClick;
            BoneOriginalTransformationBn = new Button();
            BoneOriginalTransformationBn.Click += BoneOriginalTransformationBn_OnClick;

            // Main grid and side panels
            GalronexMainGrid = new Grid();
            ApprovePanel = new Grid();
            ChangesPanel = new StackPanel();
            LeftPanel = new StackPanel();
            ApprovePanel1 = new AproveControl();
            ReviseSetupControl = new ReviseSetup();

            // View ports
            ViewportGrid = new Grid();
            CamerasPanelGrid = new RowDefinition();
            // Has two star columns. Viewport1Grid spans both, and SideBySadeStackPanel, when made
            // visible, overlays the right half.
            VewportGrids = new Grid();
            Viewport1Grid = new Grid();
            ell1 = new Ellipse();
            ViewPort1 = new GalronexViewPort();
            cuttingGroup = new CuttingPlaneGroup();
            LeftVpText = new TextBlock();
            GuideLinesCanvas = new Canvas();

            // Camera position panel
            tbPosition = new TextBox();
            tbLookDirection = new TextBox();
            tbLookup = new TextBox();
            btnRefreshPosition = new Button();
            btnRefreshPosition.Click += btnRefreshPosition_Click;
            currentPos = new Label();
            currentDir = new Label();
            currentLu = new Label();
            currentWidth = new Label();
            SideBySadeStackPanel = new Grid();
            RightVpText = new TextBlock();

            // Aligner status panel
            AlignerStatusPanel = new StackPanel();
            SelectedToothNumbersBorder = new Border();
            SelectedToothTextTb = new TextBlock();
            SelectedToothTb = new TextBlock();
            SelectedToothSpeedTb = new TextBlock();
            SelectedToothTranslationSpeedTb = new TextBlock();
            SelectedToothRotationSpeedTb = new TextBlock();
            SelectedToothRotationTb = new TextBlock();
            SelectedToothAngulationTb = new TextBlock();
            SelectedToothTorqqueTb = new TextBlock();
            SelectedToothLastAlignerSpeedTb = new TextBlock();
            UpperMaxSpeedTb = new TextBlock();
            LowerMaxSpeedTb = new TextBlock();
            UpperArchAlignersTb = new TextBlock();
            LowerArchAlignersTb = new TextBlock();

            // IPR panel
            IPRPanel = new StackPanel();
            IprAtSectionBorder = new Border();
            IPRSectionsAtTb = new TextBlock();
            IPRText = new TextBlock();

            // Bolton panel
            BoltonPanel = new StackPanel();
            TBMaxillaTotal = new TextBox();
            TBMandibleTotal = new TextBox();
            TBDiscrepancyTotal = new TextBox();
            TBCaseRatioTotal = new TextBox();
            TBIdealRatioTotal = new TextBox();
            TBMaxillaAnterior = new TextBox();
            TBMandibleAnterior = new TextBox();
            TBDiscrepancyAnterior = new TextBox();
            TBCaseRatioAnterior = new TextBox();
            TBIdealRatioAnterior = new TextBox();
            // Six columns by three rows for the Bolton table. The header loop sends the first six
            // strings to row 0, columns 0 to 5, with an empty corner at column 0. "Total" (i = 6)
            // goes to row 1 and "Anterior" (i = 7) goes to row 2, both in column 0, because At
            // gets row i - 5.
            MoreInfoPanel = new Grid();

            // Cameras panel: side view
            CamerasPanel = new Grid();
            SideViewGrid = new Grid();
            SideViewGrid.MouseEnter += SideViewGrid_MouseEnter;
            SideViewGrid.MouseLeave += SideViewGrid_MouseLeave;
            SideViewViewPort = new HelixViewport3D();
            ToothUpSideViewBn = new Button();
            // Uses the same handler as ToothUpBn on the front view, and ToothDownSideViewBn below
            // shares ToothDownBn's handler. The side view's two buttons therefore repeat two of
            // the front view's moves.
            ToothUpSideViewBn.Click += ToothUpBn_Click;
            ToothDownSideViewBn = new Button();
            ToothDownSideViewBn.Click += ToothDownBn_Click;

            // Cameras panel: front view
            FrontViewGrid = new Grid();
            FrontViewGrid.MouseEnter += FrontViewGrid_MouseEnter;
            FrontViewGrid.MouseLeave += FrontViewGrid_MouseLeave;
            FrontViewViewPort = new HelixViewport3D();
            DeleteBracketBn = new Button();
            DeleteBracketBn.Click += DeleteBracketBn_Click;
            ToothUpBn = new Button();
            ToothUpBn.Click += ToothUpBn_Click;
            PenetrateLessBn = new Button();
            PenetrateLessBn.Click += PenetrateLessBn_OnClick;
            ToothLeftBn = new Button();
            ToothLeftBn.Click += ToothLeftBn_Click;
            ToothRightBn = new Button();
            ToothRightBn.Click += ToothRightBn_Click;
            ToothDownBn = new Button();
            ToothDownBn.Click += ToothDownBn_Click;
            PenetrateMoreBn = new Button();
            PenetrateMoreBn.Click += PenetrateMoreBn_OnClick;
            ToothRotateLeftBn = new Button();
            ToothRotateLeftBn.Click += ToothRotateLeftBn_Click;
            ToothRotateRightBn = new Button();
            ToothRotateRightBn.Click += ToothRotateRightBn_Click;
            ReapplyBracketBn = new Button();
            ReapplyBracketBn.Click += ReapplyBracketBn_Click;
            ScaleXBn = new Button();
            ScaleXBn.Click += ScaleXBn_Click;
            ScaleYBn = new Button();
            // ScaleYBn and ScaleZBn reuse ScaleXBn's handler. The three buttons differ only in
            // caption and in the Tag X, Y or Z that InitializeComponent sets.
            ScaleYBn.Click += ScaleXBn_Click;
            ScaleZBn = new Button();
            ScaleZBn.Click += ScaleXBn_Click;

            // Cameras panel: occlusal view
            OcclusalViewGrid = new Grid();
            OcclusalViewGrid.MouseEnter += OcclusalViewGrid_MouseEnter;
            OcclusalViewGrid.MouseLeave += OcclusalViewGrid_MouseLeave;
            OclussalViewViewPort = new HelixViewport3D();
            ToothLeftOcclusalBn = new Button();
            // The occlusal view's Left and Right buttons reuse the handlers of the front view's
            // ToothLeftBn and ToothRightBn.
            ToothLeftOcclusalBn.Click += ToothLeftBn_Click;
            ToothRightOcclusalViewBn = new Button();
            ToothRightOcclusalViewBn.Click += ToothRightBn_Click;

            // Status bar
            StatusDock = new DockPanel();
            StatusBar1 = new StatusBar();
            StatusTb = new TextBlock();
            LoadingProgressBar = new ProgressBar();

            // Stage navigation
            StatusPanel = new StackPanel();
            PreBn = new Button();
            PreBn.Click += PreTreatmentBn_Click;
            PreImage = new ImageAwesome();
            BeforeSectionBn = new Button();
            BeforeSectionBn.Click += BeforeSectionBn_OnClick;
            BeforeSectionImage = new ImageAwesome();
            PlayButton = new Button();
            PlayButton.Click += PlayBn_Click;
            PlayImage = new ImageAwesome();
            AfterSectionBn = new Button();
            AfterSectionBn.Click += AfterSectionBn_OnClick;
            AfterSectionImage = new ImageAwesome();
            DSMBn = new Button();
            DSMBn.Click += Button_Click_1;
            PostBn = new Button();
            PostBn.Click += PostBn_OnClick;
            PostImage = new ImageAwesome();

            // Sections
            SectionPanel = new StackPanel();
            SectionsTb = new TextBlock();
            SectionsSlider = new Slider();
            // Preview (tunnelling) events reach these handlers before the slider and its thumb
            // process the mouse. They still fire when the thumb marks the bubbling mouse event as
            // handled.
            SectionsSlider.PreviewMouseUp += SectionsSlider_PreviewMouseUp;
            SectionsSlider.PreviewMouseMove += SectionsSlider_PreviewMouseMove;

            // Controls
            controlsBorder = new Border();
            controlsPanel = new Grid();
            View3DControl1 = new View3DControl();
            SetupRevisionPanel = new StackPanel();
            SetupRevisionLabel = new TextBlock();
            VersionSlider = new Slider();
            // Besides ValueChanged, VersionSlider gets SectionsSlider's PreviewMouseUp handler
            // here and a MouseLeftButtonUp handler in InitializeComponent, so one release can
            // reach more than one of its handlers.
            VersionSlider.ValueChanged += VersionSlider_ValueChanged;
            VersionSlider.PreviewMouseUp += SectionsSlider_PreviewMouseUp;
            SelectedVersionTB = new TextBlock();
            control = new OptionsControl();

            // Patient images
            PatientImagesStackPanelGeneral = new StackPanel();
            PatientImagesStackPanel = new StackPanel();
            PatientImagesPanelPanel = new StackPanel();
            OpenCollapsePicturesBn = new Button();
            OpenCollapsePicturesBn.Click += OpenCollapsePicturesBn_Click;
            OpenCollapseIcon = new ImageAwesome();

            // Notes
            NotesPanel = new StackPanel();
            LabNotesWn = new NotesWindow();
            DoctorNotesWn = new NotesWindow { CanSave = true };
            RevisionNotesWn = new NotesWindow();

            // Selected tooth views
            SelectedToothViewsGrid = new Grid();
            SelectedToothViewsTb = new TextBlock();
            TorqueBn = new Button();
            TorqueBn.Click += TorqueBn_Click;
            RotationBn = new Button();
            RotationBn.Click += RotationBn_Click;
            AngulationBn = new Button();
            AngulationBn.Click += AngulationBn_Click;
            // Hit testing is off, so it never takes the mouse from the controls beneath it.
            PatientImageHover = new Grid();

            // Cross view
            SliderCrossView = new Slider();
            // Both the preview and the bubbling mouse up and down events are subscribed, so one
            // click on this slider can run a down handler and an up handler of each kind, preview
            // first.
            SliderCrossView.PreviewMouseUp += SliderCrossView_OnPreviewMouseUp;
            SliderCrossView.MouseUp += SliderCrossView_MouseUp;
            SliderCrossView.MouseDown += SliderCrossView_MouseDown;
            SliderCrossView.PreviewMouseDown += SliderCrossView_PreviewMouseDown;
            SliderCrossView.ValueChanged += SliderCrossView_ValueChanged;
            // Yellow, two pixels thick and hidden at start. It is the only child of mainCanvas.
            RefLine = new Line();

            // Five views
            Galronex5ViewsGrid = new Grid();
            UpperSp = new Grid();
            LowerSp = new Grid();
            // Placed at row 1 spanning both columns. Until that row is added, a WPF Grid puts it
            // in its last existing row, row 0, alongside UpperSp and LowerSp.
            FiveViewsLowerGrid = new Grid();
            LowerLeftSp = new Grid();
            LowerCernterSp = new Grid();
            LowerRightSp = new Grid();

            // Main view port area
            MainGrid = new Grid();
            // Two columns: the view ports at star width and controlsBorder at 177 pixels.
            // mainPanel, which holds lowerPanel, is hidden and shares column 0 with MainVPGrid.
            mainGrid = new Grid();
            OBOJBorder = new Border();
            ByteMeasures = new OBOJMeasures();
            // Two rows: ViewportGrid at star height, and below it a stack of SectionPanel over
            // StatusPanel.
            MainVPGrid = new Grid();
            mainCanvas = new Canvas();
            mainCanvas.SizeChanged += mainCanvas_SizeChanged;
            // Aligned to the bottom right of the main view and holding SelectedDetailsTb in
            // MainBorderSp.
            MainBorder = new Border();
            MainBorderSp = new StackPanel();
            SelectedDetailsTb = new TextBlock();
            CustomViewPortToothView = new CustomViewPort();
            // Captioned Approve, in the last row of controlsPanel.
            Button6 = new Button();
            Button6.Click += Button_Click_6;
            mainPanel = new StackPanel();
            lowerPanel = new StackPanel();
            reportsBox = new ReportsBox();
        }

        /// <summary>
        /// Builds the window: MainWindow has no .xaml, so this puts the elements CreateLayoutElements() creates
        /// into the window, in the structure the code behind relies on.
        /// </summary>
        public void InitializeComponent()
        {
            CreateLayoutElements();
            Width = 1280;
            Height = 800;
            WindowState = WindowState.Maximized;
            AllowDrop = true;
            Content = winGrid;

            // Window: top menu, main screen or gallery, status bar
            Rows(winGrid, GridLength.Auto, Star, GridLength.Auto);
            Put(winGrid, toolBar, At(GalronexMainGrid, 1), At(Galronex5ViewsGrid, 1), At(StatusDock, 2));
            // The default branding's option labels are white (ForegroundColor); the other brandings set these backgrounds themselves
            winGrid.Background = new SolidColorBrush(Color.FromRgb(45, 45, 48));
            controlsPanel.Background = winGrid.Background;

            // Top menu
            LogoImage.Height = 40;
            LogoImage.Margin = new Thickness(4, 0, 12, 0);
            foreach (var image in new[] { TopMenuFrontImage, TopMenuReportImage, TopMenuGalleryImage, TopMenuSaveImageImage,
                TopMenuPrintImage, TopMenuShowAxisImage, TopMenuModifyArchImage, TopMenuSideBySideImage, TopMenuExportImage,
                TopMenuSaveImage, TopMenuAddImage, TopMenuDeleteImage, TopMenuInfoImage, TopMenuVideoExportImag, TopMenuVideoExportImage })
                image.Height = 24;
            SendVideoBtn.Visibility = Visibility.Collapsed;
            foreach (var item in new object[]
            {
                LogoImage, Caption(RightViewBN, "Right"), WithIcon(FrontViewBN, TopMenuFrontImage, "Front"), Caption(LeftViewBN, "Left"),
                Caption(UpperViewBN, "Upper"), Caption(LowerViewBN, "Lower"), WithIcon(ReportButton, TopMenuReportImage, "Report"),
                WithIcon(FiveViewsButton, TopMenuGalleryImage, "Gallery"), Sep1,
                WithIcon(SaveButton, TopMenuSaveImageImage, "Save"), WithIcon(PrintButton, TopMenuPrintImage, "Print"), Sep2,
                Caption(ToggleButton, "Original"), Caption(AngulationViewBn, "Angulation"), Caption(TorqueViewBn, "Torque"),
                Caption(RotationViewBn, "Rotation"), WithIcon(ShowAxisBn, TopMenuShowAxisImage, "Show Axis"),
                Caption(SaveToothAxisBn, "Save Axis"), WithIcon(ModifyArchForm, TopMenuModifyArchImage, "Modify Arch Form"),
                WithIcon(SideBySideBn, TopMenuSideBySideImage, "Side by Side"), Sep4,
                WithIcon(ExportPostTxBn, TopMenuExportImage, "Export Post Tx"), WithIcon(SaveNotes, TopMenuSaveImage, "Save Notes"),
                SetupSeparator, Caption(UnextractTeethBn, "Unextract Teeth"), Caption(SelectArchWireFormBn, "Arch Wire Form"),
                Caption(ImportBracketsfromRxBn, "Brackets from Rx"), Caption(EditSectionsBn, "Sections"),
                WithIcon(AddSectionBn, TopMenuAddImage, "Add Section"), WithIcon(DeleteSectionBn, TopMenuDeleteImage, "Delete Section"), Sep6,
                WithIcon(CaseInformationbn, TopMenuInfoImage, "Case Information"), WithIcon(SendVideoBtn, TopMenuVideoExportImag, "Send Video"),
                WithIcon(VideoExportbn, TopMenuVideoExportImage, "Export Video"), Caption(SplitBn, "Split")
            })
                toolBar.Items.Add(item);

            // Test panel and the three admin panels (Ctrl+Alt+Shift+F10 shows the admin panels)
            tbPosition.Text = "0,0,-30";
            tbLookDirection.Text = "0,0,-190";
            tbLookup.Text = "0,1,0";
            Put(TestSP, Caption(TestButton_Copy1, "Load Upper Plane"), Caption(TestButton_Copy4, "Align Tooth To Wire"),
                Caption(TestButton_Copy5, "Align To Wire (Brackets)"), Caption(TestButton_Copy8, "Load Gum"), Caption(TestButton_Copy9, "Refresh Gum"),
                Caption(RefreshGumSection, "Refresh Gum Section"), Caption(LoadNumberPlane, "Load Number Plane"), Caption(ColorButton, "Color"),
                Caption(TestButton3, "Test 3"), Caption(RemoveSection, "Remove Section"), Caption(TestBracketColorButton, "Bracket Color"),
                tbPosition, tbLookDirection, tbLookup, Caption(btnRefreshPosition, "Refresh Position"), currentPos, currentDir, currentLu, currentWidth);
            Put(AdminPanel, Caption(SaveBracketTorqueBn, "Save Bracket Torque"), Caption(SetToothReferenceBn, "Set Tooth Reference"),
                Caption(ResetTorqueBn, "Reset Torque"), Caption(ShowTorqueBn, "Show Torque"), Caption(ShowRxBn, "Show Rx"), Caption(TestButton, "Load Wire STL"),
                Caption(LoadWirePointsBn, "Load Wire Points"), Caption(TestButton_Copy, "Save Wire Points"), Caption(CleanScreenBn, "Clean Screen"),
                Caption(SaveAlb, "Save ALB"), Caption(TestButton_Copy7, "Calculate Gum"), Caption(SaveBracketPosition, "Save Bracket Position"),
                Caption(DownloadBracketPointsBn, "Download Bracket Points"), Caption(ShowPrintModelBn, "Show Print Model"), Caption(PonticBn, "Pontic"),
                Caption(ExportBn, "Export"), Caption(CutRootsButton, "Cut Roots"), Caption(SaveRootsButton, "Save Roots"),
                Caption(SaveNumberPlane, "Save Number Plane"), Caption(ApplyTorqueBn, "Apply Torque"), Caption(ResetToothAxisBn, "Reset Tooth Axis"));
            Put(AdminPanel2, Caption(CutBasesBn, "Cut Base"), Caption(RefreshCutBaseBn, "Refresh Cut Base"), Caption(TagBasesBn, "Tag Bases"),
                Caption(ExportAlignersBn, "Export Aligners"), Caption(StripReportBn, "Strip Report"), Caption(DisableIPRBn, "Disable IPR"),
                Caption(SetAttachemntOnBn, "Set Attachment On"), Caption(LoadPatientPhotoBn, "Load Patient Photo"), Caption(ScalePhotoUpBn, "Scale Photo Up"),
                Caption(ScalePhotoDownBn, "Scale Photo Down"), Caption(HidePhotoManipulatorBn, "Hide Photo Manipulator"),
                Caption(DeleteRevisionBn, "Delete Revision"), Caption(ExpandJigsBn, "Expand Jigs"), Caption(TestBn, "Test"));
            Put(AdminPanel3, Caption(AttachmentEditorBn, "Attachment Editor"), Caption(DownloadMarkerPointsBn, "Download Marker Points"),
                Caption(SurfaceAttachmentBtn, "Surface Attachment"), Caption(CreateSfxButton, "Create SFX"), Caption(Import3ShapeButton, "Import 3Shape"),
                Caption(ConvertToAlignerBn, "Convert To Aligner"), Caption(ConvertToIDbBn, "Convert To IDb"), Caption(RefreshTrimLine, "Refresh Trim Line"),
                Caption(ClearTrimLine, "Clear Trim Line"), Caption(RemoveTagBooleanBn, "Remove Tag Boolean"), Caption(ShowContourBn, "Show Contour"),
                Caption(ExportScreenBn, "Export Screen"), Caption(TagToothBn, "Tag Tooth"), Caption(ShowBaseTest, "Show Base"),
                Caption(OrientationModeBn, "Orientation Mode"), Caption(OrientCBCTBn, "Orient CBCT"),
                Caption(ClearCBCTOrientationPointsBn, "Clear CBCT Points"), Caption(ClearToothOrientationPointsBn, "Clear Tooth Points"),
                Caption(BoneOriginalTransformationBn, "Bone Original Transformation"));
            var adminPanels = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top };
            Panel.SetZIndex(adminPanels, 10);
            Put(adminPanels, TestSP, AdminPanel, AdminPanel2, AdminPanel3);

            // Main screen: side panels, view ports and controls, approve panel
            Columns(GalronexMainGrid, GridLength.Auto, Star, GridLength.Auto);
            Put(GalronexMainGrid, LeftPanel, At(MainGrid, 0, 1), At(adminPanels, 0, 1), At(ApprovePanel, 0, 2));
            Put(MainGrid, mainGrid);
            LeftPanel.Width = 270;
            Put(LeftPanel, ChangesPanel, SelectedToothViewsGrid, AlignerStatusPanel, IPRPanel, BoltonPanel);
            Put(ChangesPanel, ReviseSetupControl);
            Put(ApprovePanel, ApprovePanel1);

            // Selected tooth views
            Columns(SelectedToothViewsGrid, Star, Star, Star);
            Rows(SelectedToothViewsGrid, GridLength.Auto, GridLength.Auto);
            SelectedToothViewsTb.Text = "Selected Tooth Views";
            Put(SelectedToothViewsGrid, At(SelectedToothViewsTb, 0, 0, 3), At(Caption(RotationBn, "Rotation"), 1),
                At(Caption(AngulationBn, "Angulation"), 1, 1), At(Caption(TorqueBn, "Torque"), 1, 2));

            // Aligner status, IPR and Bolton panels
            SelectedToothNumbersBorder.Child = new StackPanel { Children = { SelectedToothTextTb, SelectedToothTb } };
            SelectedToothTextTb.Text = "Selected Tooth:";
            Put(AlignerStatusPanel, SelectedToothNumbersBorder, SelectedToothSpeedTb, SelectedToothTranslationSpeedTb,
                SelectedToothRotationSpeedTb, SelectedToothRotationTb, SelectedToothAngulationTb, SelectedToothTorqqueTb,
                SelectedToothLastAlignerSpeedTb, UpperMaxSpeedTb, LowerMaxSpeedTb, UpperArchAlignersTb, LowerArchAlignersTb);
            IPRSectionsAtTb.Text = "IPR";
            IprAtSectionBorder.Child = IPRSectionsAtTb;
            Put(IPRPanel, IprAtSectionBorder, IPRText);
            Columns(MoreInfoPanel, GridLength.Auto, Star, Star, Star, Star, Star);
            Rows(MoreInfoPanel, GridLength.Auto, GridLength.Auto, GridLength.Auto);
            var boltonHeaders = new[] { "", "Maxilla", "Mandible", "Discrepancy", "Case Ratio", "Ideal Ratio", "Total", "Anterior" };
            for (int i = 0; i < boltonHeaders.Length; i++)
                Put(MoreInfoPanel, i < 6 ? At(new TextBlock { Text = boltonHeaders[i] }, 0, i) : At(new TextBlock { Text = boltonHeaders[i] }, i - 5));
            Put(MoreInfoPanel, At(TBMaxillaTotal, 1, 1), At(TBMandibleTotal, 1, 2), At(TBDiscrepancyTotal, 1, 3), At(TBCaseRatioTotal, 1, 4),
                At(TBIdealRatioTotal, 1, 5), At(TBMaxillaAnterior, 2, 1), At(TBMandibleAnterior, 2, 2), At(TBDiscrepancyAnterior, 2, 3),
                At(TBCaseRatioAnterior, 2, 4), At(TBIdealRatioAnterior, 2, 5));
            TBIdealRatioTotal.Text = "91.3";
            TBIdealRatioAnterior.Text = "77.2";
            Put(BoltonPanel, new TextBlock { Text = "Bolton Analysis" }, MoreInfoPanel);

            // mainGrid: view ports (column 0) and controls (column 1, the split ShowControls sets)
            Columns(mainGrid, Star, new GridLength(177));
            mainPanel.Visibility = Visibility.Hidden;
            lowerPanel.Visibility = Visibility.Hidden;
            Put(mainPanel, lowerPanel);
            Put(mainGrid, MainVPGrid, mainPanel, At(controlsBorder, 0, 1));
            Rows(MainVPGrid, Star, GridLength.Auto);
            Put(MainVPGrid, ViewportGrid, At(new StackPanel { Children = { SectionPanel, StatusPanel } }, 1));

            // ViewportGrid: main view port, and below it the three camera views of the selected tooth
            ViewportGrid.RowDefinitions.Add(new RowDefinition { Height = Star });
            CamerasPanelGrid.Height = GridLength.Auto;
            ViewportGrid.RowDefinitions.Add(CamerasPanelGrid);
            Put(ViewportGrid, VewportGrids, At(CamerasPanel, 1));
            Columns(VewportGrids, Star, Star);
            Grid.SetColumnSpan(Viewport1Grid, 2);
            SideBySadeStackPanel.Visibility = Visibility.Collapsed;
            RightVpText.HorizontalAlignment = HorizontalAlignment.Right;
            RightVpText.Margin = new Thickness(10);
            Put(SideBySadeStackPanel, RightVpText);
            Put(VewportGrids, Viewport1Grid, At(SideBySadeStackPanel, 0, 1));

            // ViewPort1: lights, the cutting plane group holding the models, the mesh element the status handler shows
            cuttingGroup.CuttingPlanes.Add(new Plane3D(new Point3D(0, 0, 0), new Vector3D(-1, 0, 0)));
            cuttingGroup.IsEnabled = false;
            ViewPort1.Children.Add(new DefaultLights());
            ViewPort1.Children.Add(cuttingGroup);
            ViewPort1.Children.Add(new SphereVisual3D { Visible = false });
            ViewPort1.MouseDown += ViewPort1_MouseDown;
            ViewPort1.MouseUp += ViewPort1_MouseUp;
            ViewPort1.MouseMove += ViewPort1_MouseMove;
            ViewPort1.MouseRightButtonUp += ViewPort1_MouseRightButtonUp;
            ViewPort1.KeyDown += ViewPort1_KeyDown;
            ViewPort1.KeyUp += ViewPort1_KeyUp;
            ViewPort1.SizeChanged += ViewPort1_SizeChanged;
            ViewPort1.CameraChanged += ViewPort1_CameraChanged;
            ViewPort1.Focusable = true;
            ViewPort1.MouseDown += (s, e) => ViewPort1.Focus();

            // Overlays on ViewPort1: guide lines, cross view slider and reference line, texts, measures, images, notes
            ell1.Visibility = Visibility.Collapsed;
            GuideLinesCanvas.IsHitTestVisible = false;
            mainCanvas.IsHitTestVisible = false;
            mainCanvas.HorizontalAlignment = HorizontalAlignment.Left;
            mainCanvas.VerticalAlignment = VerticalAlignment.Top;
            RefLine.Stroke = Brushes.Yellow;
            RefLine.StrokeThickness = 2;
            RefLine.Visibility = Visibility.Hidden;
            Put(mainCanvas, RefLine);
            SliderCrossView.HorizontalAlignment = HorizontalAlignment.Left;
            SliderCrossView.VerticalAlignment = VerticalAlignment.Top;
            SliderCrossView.Visibility = Visibility.Hidden;
            LeftVpText.Margin = new Thickness(10);
            LeftVpText.HorizontalAlignment = HorizontalAlignment.Left;
            LeftVpText.VerticalAlignment = VerticalAlignment.Top;
            OBOJBorder.Child = ByteMeasures;
            OBOJBorder.Visibility = Visibility.Collapsed;
            OBOJBorder.HorizontalAlignment = HorizontalAlignment.Right;
            OBOJBorder.VerticalAlignment = VerticalAlignment.Top;
            MainBorder.Child = MainBorderSp;
            MainBorder.HorizontalAlignment = HorizontalAlignment.Right;
            MainBorder.VerticalAlignment = VerticalAlignment.Bottom;
            Put(MainBorderSp, SelectedDetailsTb);
            PatientImageHover.IsHitTestVisible = false;
            OpenCollapseIcon.Icon = FontAwesomeIcon.AngleUp;
            OpenCollapseIcon.Width = 16;
            OpenCollapsePicturesBn.Content = OpenCollapseIcon;
            OpenCollapsePicturesBn.HorizontalAlignment = HorizontalAlignment.Left;
            PatientImagesPanelPanel.Orientation = Orientation.Horizontal;
            Put(PatientImagesStackPanel, PatientImagesPanelPanel);
            Put(PatientImagesStackPanelGeneral, OpenCollapsePicturesBn, PatientImagesStackPanel);
            PatientImagesStackPanelGeneral.HorizontalAlignment = HorizontalAlignment.Left;
            PatientImagesStackPanelGeneral.VerticalAlignment = VerticalAlignment.Bottom;
            Put(NotesPanel, LabNotesWn, DoctorNotesWn, RevisionNotesWn);
            NotesPanel.Width = 300;
            Draggable = new Canvas();
            Canvas.SetRight(NotesPanel, 10);
            Canvas.SetTop(NotesPanel, 40);
            Put(Draggable, NotesPanel);
            AnimatedImage = new Image { Width = 16, Height = 16 };
            AlignerPanel = new AlignerTeethPanel { Visibility = Visibility.Collapsed };
            busy = new BusyIndicator();
            Put(Viewport1Grid, ell1, ViewPort1, GuideLinesCanvas, mainCanvas, SliderCrossView, LeftVpText, OBOJBorder, MainBorder,
                PatientImagesStackPanelGeneral, PatientImageHover, Draggable, AlignerPanel, busy);

            // Camera views of the selected tooth: side, front and occlusal, each with its tooth movement buttons
            Columns(CamerasPanel, Star, Star, Star);
            Put(CamerasPanel, SideViewGrid, At(FrontViewGrid, 0, 1), At(OcclusalViewGrid, 0, 2));
            foreach (var viewPort in new[] { SideViewViewPort, FrontViewViewPort, OclussalViewViewPort })
            {
                viewPort.Children.Add(new DefaultLights());
                viewPort.Children.Add(new CuttingPlaneGroup());
            }
            ScaleXBn.Tag = "X";
            ScaleYBn.Tag = "Y";
            ScaleZBn.Tag = "Z";
            Put(SideViewGrid, SideViewViewPort, Buttons(VerticalAlignment.Top, Caption(ToothUpSideViewBn, "Up"), Caption(ToothDownSideViewBn, "Down")));
            Put(FrontViewGrid, FrontViewViewPort,
                Buttons(VerticalAlignment.Top, Caption(ToothUpBn, "Up"), Caption(ToothDownBn, "Down"), Caption(ToothLeftBn, "Left"),
                    Caption(ToothRightBn, "Right"), Caption(ToothRotateLeftBn, "Rotate Left"), Caption(ToothRotateRightBn, "Rotate Right")),
                Buttons(VerticalAlignment.Bottom, Caption(PenetrateLessBn, "Penetrate -"), Caption(PenetrateMoreBn, "Penetrate +"),
                    Caption(ScaleXBn, "Scale X"), Caption(ScaleYBn, "Scale Y"), Caption(ScaleZBn, "Scale Z"),
                    Caption(ReapplyBracketBn, "Reapply Bracket"), Caption(DeleteBracketBn, "Delete Bracket")));
            Put(OcclusalViewGrid, OclussalViewViewPort,
                Buttons(VerticalAlignment.Top, Caption(ToothLeftOcclusalBn, "Left"), Caption(ToothRightOcclusalViewBn, "Right")));

            // Stage navigation and sections, below the view ports
            StatusPanel.Orientation = Orientation.Horizontal;
            StatusPanel.HorizontalAlignment = HorizontalAlignment.Center;
            PlayImage.Icon = FontAwesomeIcon.Play;
            Put(StatusPanel, WithIcon(PreBn, PreImage, "Pre"), WithIcon(BeforeSectionBn, BeforeSectionImage, "Back"), WithIcon(PlayButton, PlayImage, "Play"),
                WithIcon(AfterSectionBn, AfterSectionImage, "Next"), Caption(DSMBn, "DSM"), WithIcon(PostBn, PostImage, "Post"));
            SectionsTb.Text = "Aligners: ";
            SectionsSlider.Width = 600;
            SectionsSlider.IsSnapToTickEnabled = true;
            SectionsSlider.TickPlacement = TickPlacement.BottomRight;
            // GalronexTickBar draws the aligner numbers of each arch (and fills UpperAligners/LowerAligners) only
            // inside the template of the slider named "SectionsSlider"
            SectionsSlider.Name = "SectionsSlider";
            SectionsSlider.Template = (ControlTemplate)System.Windows.Markup.XamlReader.Parse(
                "<ControlTemplate TargetType='Slider' xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' " +
                "xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' xmlns:m='clr-namespace:DalreMex.Modeling;assembly=DalreMex'>" +
                "<Grid><Grid.RowDefinitions><RowDefinition Height='20'/><RowDefinition Height='Auto'/><RowDefinition Height='20'/></Grid.RowDefinitions>" +
                "<m:GalronexTickBar Arch='Upper' Placement='Top' Grid.Row='0'/>" +
                "<Track x:Name='PART_Track' Grid.Row='1'><Track.DecreaseRepeatButton><RepeatButton Command='{x:Static Slider.DecreaseLarge}' Opacity='0'/></Track.DecreaseRepeatButton>" +
                "<Track.IncreaseRepeatButton><RepeatButton Command='{x:Static Slider.IncreaseLarge}' Opacity='0'/></Track.IncreaseRepeatButton>" +
                "<Track.Thumb><Thumb Width='11' Height='18'/></Track.Thumb></Track>" +
                "<m:GalronexTickBar Arch='Lower' Placement='Bottom' Grid.Row='2'/></Grid></ControlTemplate>");
            SectionPanel.Orientation = Orientation.Horizontal;
            SectionPanel.HorizontalAlignment = HorizontalAlignment.Center;
            Put(SectionPanel, SectionsTb, SectionsSlider);

            // Controls: view widget, setup revisions, options, tooth view, approve panel toggle
            controlsBorder.Child = controlsPanel;
            SetupRevisionLabel.Text = "Setup Revision";
            VersionSlider.IsSnapToTickEnabled = true;
            VersionSlider.TickPlacement = TickPlacement.BottomRight;
            VersionSlider.MouseLeftButtonUp += VersionSlider_MouseLeftButtonUp;
            Put(SetupRevisionPanel, SetupRevisionLabel, VersionSlider, SelectedVersionTB);
            CustomViewPortToothView.Height = 177;
            Rows(controlsPanel, GridLength.Auto, GridLength.Auto, Star, GridLength.Auto, GridLength.Auto);
            Put(controlsPanel, View3DControl1, At(SetupRevisionPanel, 1), At(control, 2), At(CustomViewPortToothView, 3),
                At(Caption(Button6, "Approve"), 4));

            // Gallery: upper and lower jaw in the first row; the second row, which Show5ButtonClick adds, holds three more views
            Galronex5ViewsGrid.Visibility = Visibility.Hidden;
            Columns(Galronex5ViewsGrid, Star, Star);
            Galronex5ViewsGrid.RowDefinitions.Add(new RowDefinition { Height = Star });
            Columns(FiveViewsLowerGrid, Star, Star, Star);
            Put(FiveViewsLowerGrid, LowerLeftSp, At(LowerCernterSp, 0, 1), At(LowerRightSp, 0, 2));
            UpperArchBn = new Button { Content = "Upper Arch", Visibility = Visibility.Collapsed };
            LowerArchBn = new Button { Content = "Lower Arch", Visibility = Visibility.Collapsed };
            ShowUpperArchTb = new TextBlock { Text = "Upper Arch", Visibility = Visibility.Collapsed };
            ShowLowerArchTb = new TextBlock { Text = "Lower Arch", Visibility = Visibility.Collapsed };
            Put(Galronex5ViewsGrid, UpperSp, At(LowerSp, 0, 1), At(FiveViewsLowerGrid, 1, 0, 2),
                Buttons(VerticalAlignment.Top, UpperArchBn, ShowUpperArchTb, LowerArchBn, ShowLowerArchTb));
            SetUpTab = new TabItem { Header = "Setup" };
            SelectTeethTab = new TabItem { Header = "Select Teeth" };
            ReportsTab = new TabItem { Header = "Reports", Content = reportsBox };

            // Status bar
            SavingPanel = new StackPanel { Visibility = Visibility.Collapsed, Children = { new TextBlock { Text = "Saving..." } } };
            OrderPanel = new StackPanel { Visibility = Visibility.Collapsed, Children = { new TextBlock { Text = "Placing orders..." } } };
            LoadingProgressBar.Width = 200;
            LoadingProgressBar.Height = 14;
            StatusTb.Text = "Loading...";
            foreach (var item in new UIElement[] { AnimatedImage, StatusTb, LoadingProgressBar, SavingPanel, OrderPanel })
                StatusBar1.Items.Add(item);
            Put(StatusDock, StatusBar1);
        }

        /// <summary>
        /// One shared star size. GridLength is a value type, so each row and column gets its own
        /// copy.
        /// </summary>
        private static readonly GridLength Star = new GridLength(1, GridUnitType.Star);

        /// <summary>
        /// Appends the children in argument order. In a StackPanel this sets the order they appear
        /// in; in a Grid cell it sets drawing order, with later children above earlier ones. WPF
        /// throws if a child already has a parent, so each element can be put only once.
        /// </summary>
        private static void Put(Panel panel, params UIElement[] children)
        {
            foreach (var child in children)
                panel.Children.Add(child);
        }

        /// <summary>
        /// Sets row, column and column span, then returns the element so it can be used inside a
        /// Put call. The span is always written, so At(x, 0, 1) resets an earlier span to 1.
        /// Viewport1Grid keeps its span of 2 only because it is put without At. Row span is never
        /// touched.
        /// </summary>
        private static T At<T>(T element, int row, int column = 0, int columnSpan = 1) where T : UIElement
        {
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            Grid.SetColumnSpan(element, columnSpan);
            return element;
        }

        /// <summary>
        /// Appends definitions after any existing ones, so calling it twice on one grid adds both
        /// sets. For example, Rows(winGrid, Auto, Star, Auto) gives rows 0, 1 and 2 for the
        /// toolbar, the main screen and the status bar.
        /// </summary>
        private static void Rows(Grid grid, params GridLength[] heights)
        {
            foreach (var height in heights)
                grid.RowDefinitions.Add(new RowDefinition { Height = height });
        }

        /// <summary>
        /// Works like Rows but for columns. Columns(mainGrid, Star, new GridLength(177)) gives
        /// column 0 all the width left after column 1's fixed 177 pixels.
        /// </summary>
        private static void Columns(Grid grid, params GridLength[] widths)
        {
            foreach (var width in widths)
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
        }

        /// <summary>
        /// Sets Content and returns the same control typed as T, so Caption(ToggleButton,
        /// "Original") still yields a ToggleButton.
        /// </summary>
        private static T Caption<T>(T control, object content) where T : ContentControl
        {
            control.Content = content;
            return control;
        }

        /// <summary>
        /// Keeps an icon height that was already set and gives an unset (NaN) height the value 16.
        /// The top menu images therefore keep 24, while the stage icons become 16. The icon becomes
        /// a child of the new StackPanel, so each icon can sit in only one button.
        /// </summary>
        private static Button WithIcon(Button button, FrameworkElement icon, string text)
        {
            icon.Height = double.IsNaN(icon.Height) ? 16 : icon.Height;
            button.Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children = { icon, new TextBlock { Text = text, Margin = new Thickness(4, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center } }
            };
            return button;
        }

        /// <summary>
        /// Wraps the buttons in a WrapPanel aligned to the given edge. When put into a view grid
        /// after the view port, it overlays the view's top or bottom and wraps when the cell is
        /// narrow.
        /// </summary>
        private static WrapPanel Buttons(VerticalAlignment alignment, params UIElement[] buttons)
        {
            var panel = new WrapPanel { VerticalAlignment = alignment };
            Put(panel, buttons);
            return panel;
        }
    }
}
