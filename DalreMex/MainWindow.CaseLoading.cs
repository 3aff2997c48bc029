/*
 * Drives the main window's case workflows. It loads the arch model for the selected media version
 * from a local MD5-checked cache, a cloud download or an OBJ download, and unpacks a cached case
 * zip. It also builds the attachment gallery and switches the aligner controls. Gallery and report
 * modes share tWindow and the same view buttons: entering a mode disables them, and tWindow's
 * Closed handler turns them back on. Tooth measurement start and end points are kept in text files
 * under the temp AViewer case folder. SaveData writes them in the format LoadDictionaries parses
 * for the report.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Printing;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using DalreMex;
using DalreMex.Aligners;
using DalreMex.CustomUIs;
using DalreMex.Modeling;
using DalreMex.WCFService;
using TorviLio;
using DigitalRune.Geometry;
using HelixToolkit.Wpf;
using Microsoft.Win32;
using DigitalRune;
using Ionic.Zip;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Vector3D = System.Windows.Media.Media3D.Vector3D;
using System.Net;
using Windows = System.Windows;
using System.Runtime.CompilerServices;
using System.Windows.Media.Media3D;

namespace DalreMex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Runs video export, then always does cleanup, even when frame creation throws: it deletes
        /// viewer.lock in %TEMP%\AViewer and the file named by LogoFileName. It shuts the
        /// application down when VideoExporter.CloseWhenFinished is set.
        /// </summary>
        private void GenerateVideo()
        {
            _logger.Log("Starting Video Generation", LoggingLevel.Info);
            try
            {
                // The flag is flipped rather than set, so each call toggles recording. The
                // recording icon follows the new value.
                exportVideo = !exportVideo;
                var start = DateTime.Now;
                SetRecordingIcon(exportVideo);
                VideoExporter.CreateFrames();
                var end = DateTime.Now;
                _logger.Log("Creating Video took: " + (end - start).ToString("g"), LoggingLevel.Info);
            }
            catch (Exception ex)
            {
                _logger.LogException("Video Generation", ex);
            }

            _logger.Log("Removing lock file.", LoggingLevel.Info);
            //Delete Lock
            var tmplf = Path.Combine(Path.GetTempPath(), "AViewer");
            // The AViewer temp folder is created if missing, so the lock-file lookup below never
            // fails on a missing directory. A missing lock file is only logged as a warning.
            if (!Directory.Exists(tmplf)) Directory.CreateDirectory(tmplf);

            var lockFile = Path.Combine(tmplf, "viewer.lock");
            if (File.Exists(lockFile))
            {
                File.Delete(lockFile);
                _logger.Log("Lock file removed.", LoggingLevel.Info);
            }
            else
            {
                _logger.Log(String.Format("Could NOT find lock file: {0}",lockFile),LoggingLevel.Warn);
            }

            // The file named by LogoFileName is deleted only when the name is non-blank. A missing
            // file is logged as a warning, not treated as an error.
            if (!String.IsNullOrWhiteSpace(LogoFileName))
            {
                _logger.Log(String.Format("Removing configuration file {0}.",LogoFileName),LoggingLevel.Info);
                if (File.Exists(LogoFileName))
                {
                    File.Delete(LogoFileName);
                    _logger.Log(String.Format("Configuration file {0} removed.", LogoFileName), LoggingLevel.Info);
                }
                else
                {
                    _logger.Log(String.Format("Could NOT find configuration file: {0}", LogoFileName), LoggingLevel.Warn);
                }

            }
            //Close application
            if (VideoExporter.CloseWhenFinished)
            {
                _logger.Log("Video Generaion Finished. Closing Application.", LoggingLevel.Info);
                Application.Current.Shutdown();
            }
        }

        private void UpdateUI(CustomUIModel customUi)
        {
            // The logo path is a relative URI, resolved against the application's base.
            LogoImage.Source = new BitmapImage(new Uri(customUi.TitleBarLogo, UriKind.Relative));
            Title = customUi.Title;
        }

        /// <summary>
        /// Unpacks Cache\&lt;caseid&gt;.zip next to the assembly into
        /// %TEMP%\AViewer\&lt;caseid&gt;\, adding only files not already there. It does nothing
        /// when the Cache folder is missing. When the zip exists, it also collapses the approve
        /// panel, and hides SaveNotes unless cansave.log sits beside the assembly.
        /// </summary>
        public void LoadCached()
        {
            string cachepath = Path.Combine(this.AssemblyLocation, "Cache");
            if (!Directory.Exists(cachepath)) return;
            string zipPath = Path.Combine(cachepath,String.Concat(caseid, ".zip"));
            // The path ends with a backslash, so Path.GetDirectoryName below returns the case
            // folder itself. For example, "...\AViewer\42\" gives "...\AViewer\42".
            var localpath = string.Concat(Path.GetTempPath(), "\\AViewer\\", caseid, "\\");
            if (!Directory.Exists(localpath))
            {
                Directory.CreateDirectory(localpath);
            }
            if (File.Exists(zipPath))
            {
                ApprovePanel1.Visibility = Visibility.Collapsed;
                if (!File.Exists(Path.Combine(AssemblyLocation, "cansave.log")))
                {
                    SaveNotes.Visibility = Visibility.Collapsed;
                }
        
                try
                {
                    using (ZipFile zip = ZipFile.Read(zipPath))
                    {
                        foreach (ZipEntry e in zip)
                        {
                            var dirname = Path.GetDirectoryName(localpath);
                            // An entry is skipped when a file with its bare file name already
                            // exists, so existing files are never overwritten.
                            if (!File.Exists(Path.Combine(dirname, Path.GetFileName(e.FileName))))
                            {
                                // Each entry is extracted into a fresh GUID-named temp folder and
                                // then moved in under its bare file name. This flattens the zip's
                                // folders: "sub\a.stl" lands as a.stl.
                                var unZippedPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                                Directory.CreateDirectory(unZippedPath);
                                e.Extract(unZippedPath, ExtractExistingFileAction.OverwriteSilently);
                                File.Move(Path.Combine(unZippedPath, e.FileName), Path.Combine(Path.GetDirectoryName(localpath), Path.GetFileName(e.FileName)));
                                Directory.Delete(unZippedPath);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure shows the message and stops processing the remaining entries.
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Builds a grid of 40x40 buttons from Library\a*.png images, five per row. Each image
        /// needs a same-named .stl file. It does nothing when the Library folder is missing.
        /// </summary>
        private void LoadAttachments()
        {
            if (!Directory.Exists(Path.Combine(AssemblyLocation, "Library")))
                return;
            var col = 0;
            var maxcols = 0;
            var countattach = 0;

            var images = Directory.GetFiles(Path.Combine(AssemblyLocation, "Library"), "a*.png");
            foreach (var filePath in images)
            {
                // countattach is the current row index. maxcols stays 0, so a 40-pixel row
                // definition is added for each image handled once the first row is full.
                if (countattach > maxcols)
                {
                    ReviseSetupControl.AttachmentGalleryGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Pixel) });
                }

                Button btn = new Button
                {
                    Height = 40,
                    Width = 40,
                };

                BitmapImage imgsource = new BitmapImage(new Uri(filePath, UriKind.Absolute));
                var img = new Image() { Source = imgsource, Stretch = System.Windows.Media.Stretch.Fill };
                btn.Content = img;
                btn.Background = new SolidColorBrush(Colors.Transparent);
                btn.BorderBrush = new SolidColorBrush(Colors.Transparent);

                // An image without a matching .stl is skipped before its button is added and
                // before col advances, so it leaves no gap in the grid.
                String stlFile = filePath.Replace(".png", ".stl");
                if (!File.Exists(stlFile))
                {
                    continue;
                }
              
                btn.Click += (s, ea) =>
                {
                    // A click acts only when a tooth is selected. It creates an
                    // AttachmentPositioner for that tooth with the image's .stl path.
                    if (ViewPort1.SelectedVisual is ToothGalronexVisual3D)
                    {
                        var attatch = new AttachmentPositioner(stlFile, ViewPort1, ViewPort1.SelectedTooth);
                    }
                };  
 
                ReviseSetupControl.AttachmentGalleryGrid.Children.Add(btn);
                Grid.SetColumn(btn, col);
                Grid.SetRow(btn, countattach);

                // Columns run 0 to 4. For example, the sixth kept image wraps to column 0 of row
                // 1.
                col += 1;
                if (col > 4)
                {
                    col = 0;
                    countattach += 1;
                }
            }
        }

        /// <summary>
        /// Gives each listed label and checkbox a new SolidColorBrush of the same colour.
        /// </summary>
        private void ForegroundColor(Color color)
        {
            RotationBn.Foreground = new SolidColorBrush(color);
            AngulationBn.Foreground = new SolidColorBrush(color);
            TorqueBn.Foreground = new SolidColorBrush(color);
            control.TbTransp.Foreground = new SolidColorBrush(color);
            control.TbUpper.Foreground = new SolidColorBrush(color);
            control.TbLower.Foreground = new SolidColorBrush(color);
            control.ShowBaseCb.Foreground = new SolidColorBrush(color);
            control.ShowBracketsCb.Foreground = new SolidColorBrush(color);
            control.ShowWireCb.Foreground = new SolidColorBrush(color);
            control.AutoAlignerGeneration.Foreground = new SolidColorBrush(color);
            control.BoltonAnalisysCb.Foreground = new SolidColorBrush(color);
            control.OcclussogramCb.Foreground = new SolidColorBrush(color);
            control.L1Neg.Foreground = new SolidColorBrush(color);
            control.L5Neg.Foreground = new SolidColorBrush(color);
            control.L0.Foreground = new SolidColorBrush(color);
            control.L5Pos.Foreground = new SolidColorBrush(color);
            control.L1Pos.Foreground = new SolidColorBrush(color);
            control.CbShowGrid.Foreground = new SolidColorBrush(color);
            control.LabelGridSize.Foreground = new SolidColorBrush(color);
            control.CbCrossView.Foreground = new SolidColorBrush(color);
            control.CbObOj.Foreground = new SolidColorBrush(color);
            control.ShowSuperImposeCb.Foreground = new SolidColorBrush(color);
            control.ToothSymmetryModeCb.Foreground = new SolidColorBrush(color);
            control.ShowPenetrationCb.Foreground = new SolidColorBrush(color);
            control.ShowIPRCb.Foreground = new SolidColorBrush(color);
            SetupRevisionLabel.Foreground = new SolidColorBrush(color);
            SelectedVersionTB.Foreground = new SolidColorBrush(color);
        }

        /// <summary>
        /// With ShowAlignerControls false, this hides section editing and aligner controls, shows
        /// the side-by-side button and unchecks penetration display. With it true, it does the
        /// reverse and also collapses the bracket and wire movement controls. The false branch does
        /// not touch those bracket and wire controls, so they keep their current visibility.
        /// </summary>
        public void ShowHideAlignerControls()
        {
            if (!ShowAlignerControls)
            {
                AddSectionBn.Visibility = Visibility.Collapsed;
                DeleteSectionBn.Visibility = Visibility.Collapsed;
                SetupSeparator.Visibility = Visibility.Collapsed;
                BeforeSectionBn.Visibility = Visibility.Collapsed;
                AfterSectionBn.Visibility = Visibility.Collapsed;
                SectionsTb.Visibility = Visibility.Collapsed;
                ReviseSetupControl.OverrideAfterAlignersCb.Visibility = Visibility.Collapsed;
                ReviseSetupControl.SameAsPreviousBn.Visibility = Visibility.Collapsed;
                AlignerStatusPanel.Visibility = Visibility.Collapsed;
                SectionsSlider.TickPlacement = Windows.Controls.Primitives.TickPlacement.BottomRight;
                SideBySideBn.Visibility = Visibility.Visible;
                ReviseSetupControl.SetAlignerSpeed.Visibility = Visibility.Collapsed;
                control.ShowIPRCb.Visibility = Visibility.Collapsed;
                control.ShowPenetrationCb.IsChecked = false;
            }
            else
            {
                control.ShowIPRCb.Visibility = Visibility.Visible;
                control.ShowPenetrationCb.IsChecked = true;
                ReviseSetupControl.SetAlignerSpeed.Visibility = Visibility.Visible;
                SideBySideBn.Visibility = Visibility.Collapsed;
                AddSectionBn.Visibility = Visibility.Visible;
                DeleteSectionBn.Visibility = Visibility.Visible;
                SetupSeparator.Visibility = Visibility.Visible;
                BeforeSectionBn.Visibility = Visibility.Visible;
                AfterSectionBn.Visibility = Visibility.Visible;
                SectionsTb.Visibility = Visibility.Visible;
                ReviseSetupControl.SameAsPreviousBn.Visibility = Visibility.Visible;
                AlignerStatusPanel.Visibility = Visibility.Visible;
                SectionsSlider.TickPlacement = Windows.Controls.Primitives.TickPlacement.Both;
                ReviseSetupControl.BracketsMovementsExpander.Visibility = Visibility.Collapsed;
                ReviseSetupControl.MovementsOnWirExpander.Visibility = Visibility.Collapsed;
                ReviseSetupControl.MoveToothWithBracketCb.Visibility = Visibility.Collapsed;
                ReviseSetupControl.MoveToothOnSurfaceCb.Visibility = Visibility.Collapsed;
                ReviseSetupControl.ReapplyToothBn.Visibility = Visibility.Collapsed;
                ApprovePanel1.SetupMovementsExpander.Visibility = Visibility.Collapsed;
                ReviseSetupControl.MovementsConstraintsSp.Visibility = Visibility.Collapsed;
                ReviseSetupControl.LoadBracketFromCatalogBn.Visibility = Visibility.Collapsed;
                ReviseSetupControl.SaveBracketToCatalogBn.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The three buttons forward to the matching view handlers with the same arguments.
        /// </summary>
        private void RotationBn_Click(object sender, RoutedEventArgs e)
        {
            RotationViewBn_Click(sender, e);
        }

        private void AngulationBn_Click(object sender, RoutedEventArgs e)
        {
            AngulationViewBn_Click(sender, e);
        }

        private void TorqueBn_Click(object sender, RoutedEventArgs e)
        {
            TorqueViewBn_Click(sender, e);
        }

        public bool Admin { get; set; }

        public Brush DefaultButtonColors { get; set; }

        /// <summary>
        /// Handles an application status change by showing the loading animation and then loading
        /// the arch model for MediaVersion on a worker task. STL models come from an MD5-checked
        /// cache or a cloud download that then fills the cache. Other formats go through the OBJ
        /// download path. Without a MediaVersion or media sender, only child 2 of the viewport is
        /// hidden.
        /// </summary>
        private async void MainViewModel_ApplicationStatusChanged(object sender, EventArgs e)
        {
            BitmapImage animation = new BitmapImage(new Uri("Assets/loading.gif", UriKind.Relative));

            AnimatedImage.Source = animation;
            StatusBar1.Visibility = Visibility.Visible;

            if (MediaVersion == null)
            {
                ((MeshElement3D)ViewPort1.Children[2]).Visible = false;
            }
            else
            {
                ((MeshElement3D)ViewPort1.Children[2]).Visible = true;
            }

            if (MediaVersion == null) return;
            if (_mediaSender == null) return;
            _logger.Log(String.Format("The version data is {0}", MediaVersion.Code), LoggingLevel.Info);


            //Check if the file is already cached
            String currentDirectory = Path.GetTempPath();
            var caseDir = Path.Combine(currentDirectory, "AViewer");
            if (!Directory.Exists(caseDir)) Directory.CreateDirectory(caseDir);
            caseDir = Path.Combine(caseDir, caseid.ToString());
            if (!Directory.Exists(caseDir)) Directory.CreateDirectory(caseDir);
            // Cache names differ in format. For sender code "A" and version code "U", the hash
            // file is "A_U.md5" and the model is "AU.stl".
            String cachedFileMd5 = Path.Combine(caseDir, _mediaSender.Code + "_" + MediaVersion.Code + ".md5");
            String cachedFilePath = Path.Combine(caseDir, _mediaSender.Code + MediaVersion.Code + ".stl");


            var media = _mediaSender.MediaSenders;

            // The first media with an .stl, .obj, .3ds or .ply extension is used. At least one
            // such media must exist, since its members are read straight from FirstOrDefault.
            string mdl = media.Where(p => p.Extension.Equals(".stl") || p.Extension.Equals(".obj") || p.Extension.Equals(".3ds") || p.Extension.Equals(".ply")).FirstOrDefault().MSV.LocalFileName;

            var mediaid = media.Where(p => p.Extension.Equals(".stl") || p.Extension.Equals(".obj") || p.Extension.Equals(".3ds") || p.Extension.Equals(".ply")).FirstOrDefault().M_Id;


            await Task.Factory.StartNew(() =>
            {

                //Check if the files hasn't been downloaded.
                TheModel.Arches arch = MediaVersion.Code.Equals("U") ? TheModel.Arches.Upper : TheModel.Arches.Lower;

                // The info file is named from the version's MT_Id, M_Id and Id and stored in
                // LogPath. It is written only the first time, so the model type recorded then
                // decides the load path on every later load of this version.
                var infofile = "!mdlinfo:t=" + MediaVersion.MT_Id + ",mt=" + MediaVersion.M_Id + ",v=" + MediaVersion.Id + ".log";

                FileInfo fi = new FileInfo(Path.Combine(LogPath, infofile));
                // A null file name or one ending in "stl" (case-insensitive) counts as STL. Every
                // other extension, including .3ds and .ply, is recorded as "obj".
                bool isstl = mdl == null ? true : (mdl.ToLower().EndsWith("stl") ? true : false);
                if (!fi.Exists)
                {
                    using (StreamWriter sw = new StreamWriter(Path.Combine(LogPath, infofile)))
                    {
                        sw.WriteLine("Model Name: " + mdl);
                        sw.WriteLine("Model Type: " + (isstl == true ? "stl" : "obj"));
                    }
                }
                IEnumerable<string> info = File.ReadAllLines(Path.Combine(LogPath, infofile));
                // The "Model Type:" line is split on ':' and trimmed. For example, "Model Type:
                // stl" gives "stl".
                isstl = info.FirstOrDefault(p => p.StartsWith("Model Type:")).Split(':')[1].Trim().Equals("stl") ? true : false;

                if (isstl)
                {
                    // A cached hash file decides the cache path. If it matches the server's MD5,
                    // the cache is used. If it differs, both cache files are deleted, the status
                    // record is refetched and the STL is loaded again through LoadStlFile. With no
                    // hash file, the STL is downloaded and the cache is written afterwards.
                    if (File.Exists(cachedFileMd5))
                    {
                        string md5 = null;
                        using (StreamReader sr = new StreamReader(cachedFileMd5))
                        {
                            md5 = sr.ReadToEnd().Replace("\r\n", "");
                        }
                        if (md5 == MediaVersion.MSV.MD5)
                        {
                            // If the hash matches but the STL copy is missing, LoadStlFile runs on
                            // the UI thread with the cache path. Otherwise the cached STL is
                            // parsed directly.
                            if (!File.Exists(cachedFilePath))
                            {
                                base.Dispatcher.Invoke(() => this.MainViewModel.LoadStlFile(_mediaSender, cachedFilePath));
                            }
                            else
                            {
                                this.MainViewModel.AddGalronexVisual(StlHelper.Load(cachedFilePath, arch));
                            }
                        }
                        else
                        {
                            File.Delete(cachedFilePath);
                            File.Delete(cachedFileMd5);
                            // GetResult blocks this worker until the fresh status arrives.
                            // Replacing MSV means the reload sees the current MD5 and file name.
                            MediaSenderStatusModel msm =  System.Threading.Tasks.Task.Factory.StartNew<MediaSenderStatusModel>(delegate()
                            {
                                client = DalreMexService.GetClient();
                                return client.GetMediaSenderStatusByMSId(MediaVersion.Id);
                            }).GetAwaiter().GetResult();
                            MediaVersion.MSV = msm;
                            base.Dispatcher.Invoke(() => this.MainViewModel.LoadStlFile(_mediaSender, cachedFilePath));
                        }
                    }
                    else
                    {
                        client = DalreMexService.GetClient();
                        var token = client.GetToken();

                        // The status record is fetched only when the version has no local file
                        // name. The download always uses MSV.LocalFileName.
                        if (string.IsNullOrWhiteSpace(MediaVersion.LocalFileName))
                        {
                            MediaSenderStatusModel msm = client.GetMediaSenderStatusByMSId(MediaVersion.Id);
                            MediaVersion.MSV = msm;
                        }
                        // Dispatcher.Invoke with a returning delegate runs the download and the
                        // STL parse on the UI thread and hands their results back to this worker.
                        var stlFile = base.Dispatcher.Invoke(() => this.cloudHelper.Download(MediaVersion.MSV.LocalFileName, token));
                        TheModel model3D = base.Dispatcher.Invoke(() => StlHelper.Load(stlFile, arch));
                        model3D.MDL_Filename = MediaVersion.MSV.LocalFileName;
                        base.Dispatcher.Invoke(delegate()
                        {
                            this.MainViewModel.AddGalronexVisual(model3D);
                        });
                       
                        // The STL copy and its hash are written so that a later load takes the MD5
                        // cache path. The hash is written last.
                        if (!File.Exists(cachedFileMd5))
                        {
                            File.Copy(stlFile, cachedFilePath, true);

                            using (StreamWriter sw = new StreamWriter(cachedFileMd5))
                            {
                                sw.Write(MediaVersion.MSV.MD5);
                            }
                        }
                    }
                }
                else if(!isstl)
                {

                    // The OBJ cache name doubles the version code, so code "U" looks for "UU.obj"
                    // in the case folder.
                    if (File.Exists(Path.Combine(caseDir, MediaVersion.Code + MediaVersion.Code + ".obj")))
                    {
                        this.MainViewModel.AddGalronexVisual(GalronexObjHelper.Load(Path.Combine(caseDir, MediaVersion.Code + MediaVersion.Code + ".obj"), arch));
                    }
                    else
                    {
                        client = DalreMexService.GetClient();
                        var token = client.GetToken();

                        Dictionary<string, string> header = new Dictionary<string, string>();
                        header.Add("MDLID", mediaid.ToString());
                        header.Add("MSVID", MediaVersion.Id.ToString());

                        // The download request names the model and version through MDLID and MSVID
                        // headers. The call returns a file name that is resolved against LogPath.
                        var fileName = client.DownloadObjFile(token, header);

                        // If the returned file is not in LogPath, LoadObjFile runs on the UI
                        // thread with the sender record fetched for this version. Otherwise the
                        // OBJ there is parsed and added directly.
                        if (!File.Exists(Path.Combine(LogPath, fileName)))
                        {
                            MediasSenders msender = client.GetMediaSenderById(MediaVersion.Id.ToString(), mediaid);
                            base.Dispatcher.Invoke(() => this.MainViewModel.LoadObjFile(msender, Path.Combine(LogPath, fileName)));
                        }
                        else
                        {
                            this.Model = GalronexObjHelper.Load(Path.Combine(LogPath, fileName), arch);
                            this.MainViewModel.AddGalronexVisual(this.Model);
                        }
                    }
                }
            });
        }


        public bool CloudRevisions { get; set; }

        /// <summary>
        /// Folder the downloaded models and their info files go to.
        /// </summary>
        public string LogPath { get; set; } = Path.Combine(Path.GetTempPath(), "AViewer");

        /// <summary>
        /// Used by LoadGumPoints. Unlike the status-change loader, that method does not fetch a
        /// token of its own.
        /// </summary>
        private string token;

        public MediaSenderVersionModel MediaVersion { get; set; }

        private MediasSenders _mediaSender;

        private DalreMexServiceClient client;

        public TheModel Model { get; set; }

        /// <summary>
        /// Delegates to the view model's CloudHelper, so both classes share one instance.
        /// </summary>
        private CloudHelper cloudHelper => MainViewModel.cloudHelper;
        /// <summary>
        /// Follows the OBJ path of the status-change loader, but with async service calls and the
        /// version's own M_Id. It does nothing when no version is selected or
        /// "&lt;code&gt;&lt;code&gt;.obj" already exists in the case folder. It relies on client
        /// and token already being assigned.
        /// </summary>
        public async Task LoadGumPoints()
        {
            if (MediaVersion == null) return;
            var arch = (this.MediaVersion.Code.Equals("U") ? TheModel.Arches.Upper : TheModel.Arches.Lower);
            var currentDirectory = Path.GetTempPath();
            var caseDir = Path.Combine(currentDirectory, "AViewer");
            if (!Directory.Exists(caseDir)) Directory.CreateDirectory(caseDir);
            caseDir = Path.Combine(caseDir, caseid.ToString());
            if (!Directory.Exists(caseDir)) Directory.CreateDirectory(caseDir);

            if (!File.Exists(Path.Combine(caseDir, MediaVersion.Code + MediaVersion.Code + ".obj")))
            {

                Dictionary<string, string> header = new Dictionary<string, string>();
                header.Add("MDLID", MediaVersion.M_Id.ToString());
                header.Add("MSVID", MediaVersion.Id.ToString());

                var fileName = (await client.DownloadObjFileAsync(token, header)).Message;

                if (!File.Exists(Path.Combine(LogPath, fileName)))
                {
                    MediasSenders msender = await client.GetMediaSenderByIdAsync(MediaVersion.Id.ToString(), MediaVersion.M_Id);
                    base.Dispatcher.Invoke(() => this.MainViewModel.LoadObjFile(msender, Path.Combine(LogPath, fileName)));
                }
                else
                {
                    this.Model = GalronexObjHelper.Load(Path.Combine(LogPath, fileName), arch);
                    this.MainViewModel.AddGalronexVisual(this.Model);
                }
            }
        }


        public bool Galronex { get; set; }
        public bool Expert { get; set; }

        private async void fiveViewsButton_Click(object sender, RoutedEventArgs e)
        {
            // View buttons are disabled while the gallery window is open, and re-enabled by the
            // Closed handler below.
            EnableControls(false);
            await Task.Factory.StartNew(() =>
            {
                Dispatcher.Invoke((Action)(() =>
                {
                    _logger.Log("Starting Gallery View", LoggingLevel.Info);
                    Open5ViewsWindow();
                    // On close, this restores controls and removes the setup and select-teeth tabs
                    // (for admins) and the reports tab, then turns measuring off.
                    tWindow.Closed += (s, ea) =>
                    {
                        EnableControls();
                        ShowControls();
                        busy.IsBusy = false;
                        Draggable.Visibility = Visibility.Visible;
                        if (Admin)
                        {
                            tWindow.tabControlAdmin.Items.Remove(SetUpTab);
                            tWindow.tabControlAdmin.Items.Remove(SelectTeethTab);
                        }
                        tWindow.tabControlAdmin.Items.Remove(ReportsTab);
                        ShowMeasures = false;
                        CustomUpperVP.OperatingWithProcedures = false;
                        CustomUpperVP.Measuring = false;
                        EnableControlsCommonToBothModes();
                    };
                }));
            });
        }


        /// <summary>
        /// Shows or collapses the main panels together. Regardless of show, it hides tWindow and
        /// collapses the save, print and separator items. The version controls follow show only
        /// with more than one version tick, and the cross-view slider only while cross view is
        /// checked. Showing also resets the split column to 177 pixels.
        /// </summary>
        public void ShowControls(Boolean show = true)
        {
           
            var visib = show ? Visibility.Visible : Visibility.Collapsed;
            StatusDock.Visibility = visib;
            View3DControl1.Visibility = visib;
            NotesPanel.Visibility = visib;
            if (VersionSlider.Ticks.Count > 1)
            {
                SelectedVersionTB.Visibility = visib;
                VersionSlider.Visibility = visib;
            }
            controlsBorder.Visibility = visib;
            tWindow.Hide();
            SaveButton.Visibility = Visibility.Collapsed;
            PrintButton.Visibility = Visibility.Collapsed;
            Sep1.Visibility = Visibility.Collapsed;
            control.CbShowGrid.Visibility = visib;
            control.CbMoveTeeth.IsEnabled = visib == Visibility.Visible;
            if (control.CbCrossView.IsChecked == true)
            {
                SliderCrossView.Visibility = visib;
            }

            if (show)
            {
                // Set the split location
                mainGrid.ColumnDefinitions[1].Width = new GridLength(177);
            }

        }


        public void UpdateMeasureData()
        {
            // Rounds each Bolton value to two decimals. Each difference is the measured arch-curve
            // length minus the required space; for example, 98.347 minus 95.1 displays 3.25.
            var bolton = new BoltonAnalysis(Teeth);
            tWindow.reportsBox.TBCaseRatioTotal.Text = Math.Round(bolton.GetOverallRatio(), 2).ToString();
            tWindow.reportsBox.TBCaseRatioAnterior.Text = Math.Round(bolton.GetAnteriorToothRatio(), 2).ToString();
            tWindow.reportsBox.TBMaxillaTotal.Text = Math.Round(bolton.GetMaxillaryFullArch(), 2).ToString();
            tWindow.reportsBox.TBMandibleTotal.Text = Math.Round(bolton.GetMandibullarFullArch(), 2).ToString();
            tWindow.reportsBox.TBDiscrepancyTotal.Text = Math.Round(bolton.GetTotalDiscrepancy(), 2).ToString();
            tWindow.reportsBox.TBDiscrepancyAnterior.Text = Math.Round(bolton.GetAnteriorDiscrepancy(), 2).ToString();
            tWindow.reportsBox.TBMaxillaAnterior.Text = Math.Round(bolton.GetAnteriorMaxillary(), 2).ToString();
            tWindow.reportsBox.TBMandibleAnterior.Text = Math.Round(bolton.GetAnteriorMandibular(), 2).ToString();
            tWindow.reportsBox.TBMaxillaLenght.Text = Math.Round(CustomUpperVP.CurveLenght, 2).ToString();
            tWindow.reportsBox.TBMandibleLenght.Text = Math.Round(CustomLowerVP.CurveLenght, 2).ToString();
            tWindow.reportsBox.TBMaxillaRequired.Text = Math.Round(bolton.GetMaxillar5_2_5(), 2).ToString();
            tWindow.reportsBox.TBMandibleRequired.Text = Math.Round(bolton.GetMandible5_2_5(), 2).ToString();
            tWindow.reportsBox.TBMaxillaDifference.Text = Math.Round(CustomUpperVP.CurveLenght - bolton.GetMaxillar5_2_5(), 2).ToString();
            tWindow.reportsBox.TBMandibleDifference.Text = Math.Round(CustomLowerVP.CurveLenght - bolton.GetMandible5_2_5(), 2).ToString();
        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            FixedDocument doc = CreateFixedDocument();
            PrintDialog Printdialog = new PrintDialog();
            Printdialog.PageRangeSelection = PageRangeSelection.AllPages;
            Printdialog.UserPageRangeEnabled = true;

            bool? print = Printdialog.ShowDialog();
            if (print != true) return;
            // Landscape orientation is set only after the user confirms the dialog. The job holds
            // the single page from CreateFixedDocument.
            Printdialog.PrintTicket.PageOrientation = PageOrientation.Landscape;
            Printdialog.PrintDocument(doc.DocumentPaginator, "Gallery View print job");
        }
        
        private FixedDocument CreateFixedDocument()
        {
            FixedDocument fixedDoc = new FixedDocument();
            // 816 by 1056 device-independent units at 96 per inch is an 8.5 by 11 inch page. The
            // fixed page itself is laid out as 1056 by 816, landscape.
            fixedDoc.DocumentPaginator.PageSize = new Size(816.0, 1056.0);
            PageContent pageContent = new PageContent();
            FixedPage firstPage = CreateOneFixedPage();
            ((IAddChild)pageContent).AddChild(firstPage);
            fixedDoc.Pages.Add(pageContent);
            return fixedDoc;
        }

        private FixedPage CreateOneFixedPage()
        {
            FixedPage fixedPage = new FixedPage() { Background = Brushes.White, Width = 1056, Height = 816 };

            Image image = new Image() { Source = CreateResizedImage() };
            // Centres the snapshot on the page. The image is 1008 wide, so left is (1056 - 1008) /
            // 2 = 24.
            double left = (fixedPage.Width - image.Source.Width) / 2;
            FixedPage.SetLeft(image, left);
            double top = (fixedPage.Height - image.Source.Height) / 2;
            FixedPage.SetTop(image, top);
            fixedPage.Children.Add(image);

            Size sizeOFPage = new Size(1056, 816);

            // Measure and Arrange at the page size give the page its layout before it is printed.
            fixedPage.Measure(sizeOFPage);
            fixedPage.Arrange(new Rect(new Point(), sizeOFPage));
            fixedPage.UpdateLayout();

            return fixedPage;
        }

        private RenderTargetBitmap CreateResizedImage()
        {
            var width = Galronex5ViewsGrid.ActualWidth;
            var height = Galronex5ViewsGrid.ActualHeight;
            // Scales the gallery grid to 1008 units wide while keeping its aspect ratio. For
            // example, a 1260 by 630 grid gives factor 0.8 and a 1008 by 504 image, which the page
            // then centres with top (816 - 504) / 2 = 156.
            var factor = 1008 / width;
            var imageHeigth = height * factor;
            var imageWidth = width * factor;

            Size size = new Size(imageWidth, imageHeigth);

            RenderTargetBitmap resizedImage = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96.0, 96.0, PixelFormats.Pbgra32);
            DrawingVisual drawVisual = new DrawingVisual();

            using (DrawingContext drawingContext = drawVisual.RenderOpen())
            {
                // The grid is drawn through a VisualBrush into a rectangle of the scaled size, so
                // the bitmap shows the grid scaled rather than cropped.
                drawingContext.DrawRectangle(new VisualBrush(Galronex5ViewsGrid), null, new Rect(new Point(), size));
                drawingContext.Close();
            }
            resizedImage.Render(drawVisual);
            return resizedImage;
        }

        private void EnableControlsCommonToBothModes()
        {
            EnableControls();
        }

        /// <summary>
        /// Turns the five view buttons and the gallery and report buttons on or off together.
        /// </summary>
        private void EnableControls(Boolean enable = true)
        {
            RightViewBN.IsEnabled = enable;
            LeftViewBN.IsEnabled = enable;
            FrontViewBN.IsEnabled = enable;
            UpperViewBN.IsEnabled = enable;
            LowerViewBN.IsEnabled = enable;
            FiveViewsButton.IsEnabled = enable;
            ReportButton.IsEnabled = enable;
        }

        /// <summary>
        /// Enters report mode: disables the view buttons, shows tWindow with measures, and hides
        /// the main controls. Closing tWindow restores the controls, hides the arch toggles and
        /// clears every tab. Saved points load only while there are no start points and no teeth
        /// yet.
        /// </summary>
        private async void reportButton_Click(object sender, RoutedEventArgs e)
        {
            EnableControls(false);
            await Task.Factory.StartNew(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    _logger.Log("Starting Report Mode", LoggingLevel.Info);
                    Show3ButtonClick(ReportButton, new RoutedEventArgs());
                    ShowMeasures = true;
                    ShowControls(false);
                    tWindow.ShowActivateTopmost();
                    tWindow.Closed += (s, ea) =>
                    {
                        EnableControls();
                        ShowControls();
                        UpperArchBn.Visibility = Visibility.Collapsed;
                        LowerArchBn.Visibility = Visibility.Collapsed;
                        ShowUpperArchTb.Visibility = Visibility.Collapsed;
                        ShowLowerArchTb.Visibility = Visibility.Collapsed;
                        ShowMeasures = false;
                        SaveButton.Visibility = Visibility.Collapsed;
                        PrintButton.Visibility = Visibility.Collapsed;
                        tWindow.tabControlAdmin.Items.Clear();
                        CustomUpperVP.OperatingWithProcedures = false;
                        CustomUpperVP.Measuring = false;
                    };
                    if (_startPoints.Count == 0 && Teeth.Count == 0)
                        LoadData();
                });
            });
        }

        /// <summary>
        /// Turns the saved points into ToothWidth entries. Names starting with "U" go to the upper
        /// view and all others to the lower view. End points apply only to a tooth of the same name
        /// already created from the start points. Measuring is then switched on in both views.
        /// </summary>
        private void LoadData()
        {
            LoadDictionaries();

            foreach (var item in _startPoints)
            {
                var toothW = new ToothWidth(item.Key, item.Value);
                if (item.Key.StartsWith("U"))
                {
                    CustomUpperVP.Teeth.Add(toothW);
                }
                else
                {
                    CustomLowerVP.Teeth.Add(toothW);
                }
            }

            foreach (var item in _endPoints)
            {
                if (item.Key.StartsWith("U"))
                {
                    var tmptooth = CustomUpperVP.Teeth.FirstOrDefault(p => p.Name.Equals(item.Key));
                    if (tmptooth != null)
                    {
                        tmptooth.SetEndPoint(CustomUpperVP.ViewPort1, item.Value);
                    }
                }
                else
                {
                    var tmptooth = CustomLowerVP.Teeth.FirstOrDefault(p => p.Name.Equals(item.Key));
                    if (tmptooth != null)
                    {
                        tmptooth.SetEndPoint(CustomLowerVP.ViewPort1, item.Value);
                    }
                }
            }
            foreach (var tooth in Teeth)
            {
                tWindow.reportsBox.setButtonsImage(tooth.Name);
            }
            ShowMeasures = true;
            CustomUpperVP.Measuring = true;
            CustomLowerVP.Measuring = true;
        }

        /// <summary>
        /// Parses lines such as "[U11 1.5,2,3.25]". Splitting on the space gives "[U11" and
        /// "1.5,2,3.25]", and trimming the brackets gives id U11 and point (1.5, 2, 3.25).
        /// </summary>
        private void LoadDictionaries()
        {
            String dir = String.Concat(Path.GetTempPath(),"\\AViewer\\",caseid, "\\");
            var line = String.Empty;

            // Numbers are read with the invariant culture to match SaveData. Only ids starting
            // with L or U are kept. Dictionary.Add throws on a duplicate id, including an id
            // already loaded by an earlier call.
            if (File.Exists(dir + "StartPointsData.txt"))
            {
                StreamReader sr = new StreamReader(dir + "StartPointsData.txt");

                while ((line = sr.ReadLine()) != null)
                {
                    string[] nombre = line.Split(' ');
                    string posTemp = nombre[1];
                    posTemp = posTemp.TrimEnd(']');
                    var pos = posTemp.Split(',');
                    var position = new Point3D(
                        double.Parse(pos[0], CultureInfo.InvariantCulture),
                        double.Parse(pos[1], CultureInfo.InvariantCulture),
                        double.Parse(pos[2], CultureInfo.InvariantCulture)
                        );
                    string idTemp = nombre[0];
                    idTemp = idTemp.TrimStart('[');
                    if (idTemp.StartsWith("L") || idTemp.StartsWith("U"))
                    {
                        _startPoints.Add(idTemp, position);
                    }
                }
                sr.Close();
            }

            if (File.Exists(dir + "EndPointsData.txt"))
            {
                StreamReader sr1 = new StreamReader(dir + "EndPointsData.txt");
                while ((line = sr1.ReadLine()) != null)
                {
                    string[] nombre = line.Split(' ');
                    string posTemp = nombre[1];
                    posTemp = posTemp.TrimEnd(']');
                    var pos = posTemp.Split(',');
                    var position = new Point3D(
                        double.Parse(pos[0], CultureInfo.InvariantCulture),
                        double.Parse(pos[1], CultureInfo.InvariantCulture),
                        double.Parse(pos[2], CultureInfo.InvariantCulture)
                        );
                    string idTemp = nombre[0];
                    idTemp = idTemp.TrimStart('[');
                    if (idTemp.StartsWith("L") || idTemp.StartsWith("U"))
                    {
                        _endPoints.Add(idTemp, position);
                    }
                }
                sr1.Close();
            }
        }

        /// <summary>
        /// Writes every tooth's start and end point in the bracketed format LoadDictionaries reads
        /// back, replacing both files. The case folder must already exist, since File.WriteAllLines
        /// does not create directories.
        /// </summary>
        public void SaveData()
        {
            var teeth = Teeth;
            String dir = String.Concat(Path.GetTempPath(), "\\AViewer\\", caseid, "\\");

            List<string> startpoints = new List<string>();
            List<string> endpoints = new List<string>();

            foreach (var tooth in teeth)
            {
                startpoints.Add(String.Format(CultureInfo.InvariantCulture, "[{0} {1},{2},{3}]", tooth.Name, tooth.StartPoint.X, tooth.StartPoint.Y, tooth.StartPoint.Z));
                endpoints.Add(String.Format(CultureInfo.InvariantCulture, "[{0} {1},{2},{3}]", tooth.Name, tooth.EndPoint.X, tooth.EndPoint.Y, tooth.EndPoint.Z));
            }
            File.WriteAllLines(dir + "StartPointsData.txt", startpoints);
            File.WriteAllLines(dir + "EndPointsData.txt", endpoints);
        }

        private void GalronexWindow_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            // Saves a snapshot of the gallery grid as a PNG. FileMode.Create overwrites an
            // existing file.
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = "GalleryView";
            dialog.DefaultExt = ".png";
            dialog.Filter = "Images (.png)|*.png";

            bool? result = dialog.ShowDialog();

            if (result != true) return;
            string filename = dialog.FileName;
            var fileStream = new FileStream(filename, FileMode.Create);
            PrintView.SaveAsPng(PrintView.GetImage(Galronex5ViewsGrid),fileStream);
            fileStream.Close();
        }

        /// <summary>
        /// Runs after each cloud model download. The first time the view model has a model, it adds
        /// that model to the viewport's cutting-plane group. Once non-middle visible models exist
        /// for both upper and lower arches, it zooms to fit over 800 ms and sets _centered, after
        /// which later calls return at once.
        /// </summary>
        void cloudHelper_CloudBlockBlobDownloaded(TheModel blob)
        {
            if (_centered) return;
            var children = MainViewModel.FilterVisibleModels();

            if (!visualAdded && MainViewModel.Model != null)
            {
                visualAdded = true;
                var cutPlanes = ViewPort1.Children.First(p => p.GetType() == typeof(CuttingPlaneGroup)) as CuttingPlaneGroup;
                if (cutPlanes != null) cutPlanes.Children.Add(MainViewModel.Model);
            }

            // Middle-type models are left out, so they cannot satisfy the upper and lower arch
            // checks.
            children = children.Where(p => p.ModelType != (TheModel.ModelTypes.Middle));

            if (!children.Any(p => p.Arch == TheModel.Arches.Upper)) return;
            if (!children.Any(p => p.Arch == TheModel.Arches.Lower)) return;
            _centered = true;
            ViewPort1.Camera.ZoomExtents(ViewPort1.Viewport, 800);
        }


        public DateTime MoveToPostDate {get; set;}
        public bool Aligner { get; set; } 
    }
}
