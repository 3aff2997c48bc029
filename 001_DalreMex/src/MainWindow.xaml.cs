using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using FontAwesome.WPF;
using HelixToolkit.Wpf;

namespace DalreMex
{
    public partial class MainWindow
    {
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
            MainAppWindow.Drop += MainAppWindow_Drop;

            winGrid = new Grid();
            toolBar = new ToolBar();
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
            MoreInfoPanel = new Grid();

            // Cameras panel: side view
            CamerasPanel = new Grid();
            SideViewGrid = new Grid();
            SideViewGrid.MouseEnter += SideViewGrid_MouseEnter;
            SideViewGrid.MouseLeave += SideViewGrid_MouseLeave;
            SideViewViewPort = new HelixViewport3D();
            ToothUpSideViewBn = new Button();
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
            ScaleYBn.Click += ScaleXBn_Click;
            ScaleZBn = new Button();
            ScaleZBn.Click += ScaleXBn_Click;

            // Cameras panel: occlusal view
            OcclusalViewGrid = new Grid();
            OcclusalViewGrid.MouseEnter += OcclusalViewGrid_MouseEnter;
            OcclusalViewGrid.MouseLeave += OcclusalViewGrid_MouseLeave;
            OclussalViewViewPort = new HelixViewport3D();
            ToothLeftOcclusalBn = new Button();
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
            SectionsSlider.PreviewMouseUp += SectionsSlider_PreviewMouseUp;
            SectionsSlider.PreviewMouseMove += SectionsSlider_PreviewMouseMove;

            // Controls
            controlsBorder = new Border();
            controlsPanel = new Grid();
            View3DControl1 = new View3DControl();
            SetupRevisionPanel = new StackPanel();
            SetupRevisionLabel = new TextBlock();
            VersionSlider = new Slider();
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
            DoctorNotesWn = new NotesWindow();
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
            PatientImageHover = new Grid();

            // Cross view
            SliderCrossView = new Slider();
            SliderCrossView.PreviewMouseUp += SliderCrossView_OnPreviewMouseUp;
            SliderCrossView.MouseUp += SliderCrossView_MouseUp;
            SliderCrossView.MouseDown += SliderCrossView_MouseDown;
            SliderCrossView.PreviewMouseDown += SliderCrossView_PreviewMouseDown;
            SliderCrossView.ValueChanged += SliderCrossView_ValueChanged;
            RefLine = new Line();

            // Five views
            Galronex5ViewsGrid = new Grid();
            UpperSp = new Grid();
            LowerSp = new Grid();
            FiveViewsLowerGrid = new Grid();
            LowerLeftSp = new Grid();
            LowerCernterSp = new Grid();
            LowerRightSp = new Grid();

            // Main view port area
            MainGrid = new Grid();
            mainGrid = new Grid();
            OBOJBorder = new Border();
            ByteMeasures = new OBOJMeasures();
            MainVPGrid = new Grid();
            mainCanvas = new Canvas();
            mainCanvas.SizeChanged += mainCanvas_SizeChanged;
            MainBorder = new Border();
            MainBorderSp = new StackPanel();
            SelectedDetailsTb = new TextBlock();
            CustomViewPortToothView = new CustomViewPort();
            Button6 = new Button();
            Button6.Click += Button_Click_6;
            mainPanel = new StackPanel();
            lowerPanel = new StackPanel();
            reportsBox = new ReportsBox();
        }
    }
}
