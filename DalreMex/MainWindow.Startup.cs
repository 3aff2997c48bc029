/*
 * Runs the main window's startup sequence, checks for program updates, and holds a few helpers
 * that marshal work onto the UI thread. On load, the status text decides whether the base upper
 * model is shown and whether the full case is restored. When every file is downloaded, model
 * loading runs on a background thread that hands the real work back to the dispatcher. Revisions
 * then come from a crash file or the cloud, and teeth meshes are added to the per-arch UpperModel
 * and LowerModel groups. The update check fetches a JSON requirements file and may start an
 * external updater.
 */
using DalreMex.Models;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using DalreMex.Aligners;
using DalreMex.Modifications;
using DalreMex.Modeling;
using HelixToolkit.Wpf;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace DalreMex
{
    public partial class MainWindow
    {
        #region Main Window Methods

        private void Waitforthreadstoinit()
        {
            // The fixed 500 ms pause runs on the calling background thread before anything is
            // queued to the UI thread.
            Thread.Sleep(500);
            Dispatcher.Invoke(new Action(() =>
            {
                // LoadAllModels must fill AllVisuals before the searches below, which pick the
                // first base visual of each arch.
                MainViewModel.LoadAllModels();
                var temp = MainViewModel.AllVisuals.OfType<BaseGalronexVisual3D>().FirstOrDefault(p => p.ParentTheModel.Arch == TheModel.Arches.Upper);
                if (temp != null)
                {
                    // A fresh group replaces any earlier UpperModel, so only this base mesh is in
                    // it until teeth are added during load.
                    UpperModel = new Model3DGroup();
                    UpperModel.Children.Add(temp.Content);
                }

                var temp2 = MainViewModel.AllVisuals.OfType<BaseGalronexVisual3D>().FirstOrDefault(p => p.ParentTheModel.Arch == TheModel.Arches.Lower);
                if (temp2 != null)
                {
                    LowerModel = new Model3DGroup();
                    LowerModel.Children.Add(temp2.Content);
                }

                // Controls are initialized only after both arch groups have been rebuilt.
                MainViewModel.InitializeControls();
            }));
        }

        /// <summary>
        /// Because the method is async void and catches everything, a network, parse or file error
        /// simply ends the check with no update.
        /// </summary>
        async void GetUpdatesAsync()
        {
            try
            {
                // The request path starts at the default, a "TestUpdate" marker file next to the
                // assembly switches it, and the first line of "updateURL.exe", if present,
                // overrides both.
                string url = @"/Software/vsirequirements.txt";
                if (File.Exists(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "TestUpdate")))
                    url = @"/Software/vsirequirementstest.txt";
                if (File.Exists(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "updateURL.exe")))
                {
                    using (var p = new StreamReader(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "updateURL.exe")))
                    {
                        url = p.ReadLine();
                    }
                }

                const string host = "updates.example";
                // The relative path is resolved against this base address, so the override line is
                // expected to be a path rather than a full address.
                var client = new HttpClient { BaseAddress = new Uri("http://" + host + "/") };

                using (HttpResponseMessage response = await client.GetAsync(url))
                {
                    // Any non-success status throws here and drops into the empty catch.
                    response.EnsureSuccessStatusCode();
                    using (HttpContent content = response.Content)
                    {
                        string json = await content.ReadAsStringAsync();
                        UpdateMinRequirements UpdateRequired;
                        UpdateRequired = Newtonsoft.Json.JsonConvert.DeserializeObject<UpdateMinRequirements>(json);
                        if (VERSION != UpdateRequired.CurrentVersion)
                        {
                            // Nothing happens when the local VERSION is newer than CurrentVersion,
                            // only when it is older.
                            if (VERSION < UpdateRequired.CurrentVersion)
                            {
                                if (File.Exists(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "VSIUpdater.exe")))
                                {
                                    
                                    // Every command-line argument after the executable is prefixed
                                    // with "&" and concatenated; arguments "a" and "b" give
                                    // "&a&b", so the updater receives something like
                                    // "Version=1.5&a&b".
                                    string commarg = Environment.GetCommandLineArgs().Skip(1).Aggregate("", (current, item) => current + ("&" + item));
                                    Process.Start(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "VSIUpdater.exe"), $"Version={VERSION.ToString(System.Globalization.CultureInfo.InvariantCulture)}{commarg}");
                                    // Below MinVersion, the running process is terminated right
                                    // after the updater starts; otherwise this instance keeps
                                    // running alongside it.
                                    if (VERSION < UpdateRequired.MinVersion)
                                    {
                                        var currentproc = Process.GetCurrentProcess();
                                        currentproc.Kill();
                                        currentproc = null;
                                    }

                                    commarg = null;

                                }
                            }
                        }

                        json = null;
                        UpdateRequired = null;
                    }
                }

                url = null;
                client = null;


            }
            catch (Exception)
            {
            }
        }

        private async void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var status = MainViewModel.DownloadingStatus;
                StatusTb.Text = status;
                // The base upper model is shown early only when neither arch group exists yet and
                // the status is either fully ready or the partial pre-treatment state.
                if (UpperModel == null && LowerModel == null && (status.Equals(FindResource("Ready").ToString()) || status.Contains("Pre Treatment Ready to Use. Downloading...")))
                {
                    UpperModel = MainViewModel.GetIndividualModel(TheModel.ModelTypes.Base, TheModel.Arches.Upper);
                    EnableControls(true);
                    control.CbShowGrid.Visibility = Visibility.Visible;
                    control.CbCrossView.Visibility = Visibility.Visible;
                    _modelReady = true;
                }

                if (status.Equals(FindResource("Ready").ToString()))
                {
                    ReviseSetupControl.IsEnabled = true;
                    if (MainViewModel.FileList.Models.All(p => p.Downloaded))
                    {
                        downloadingTimer = false;
                        LoadingProgressBar.Visibility = Visibility.Hidden;
                        MainViewModel.DownloadingStatus = FindResource("Loading3DFiles").ToString();
                        StatusTb.Text = MainViewModel.DownloadingStatus;
                        // Waitforthreadstoinit sleeps on a pool thread and then runs on the
                        // dispatcher, so awaiting it keeps the UI responsive during the pause.
                        await TaskEx.Run(Waitforthreadstoinit);
                    }

                    MainViewModel.DownloadingStatus = FindResource("Ready").ToString();
                    StatusTb.Text = MainViewModel.DownloadingStatus;

                    // Crash files are keyed by case id under the temp folder's AViewer\Crash
                    // directory.
                    var path = Path.Combine(Path.GetTempPath(), "AViewer", "Crash", caseid + ".rev");

                    // The prompt appears only when the file exists, because && skips the dialog
                    // otherwise.
                    if (File.Exists(path) && System.Windows.MessageBox.Show(this, "We found unsaved work on this case. Do you want to load it?", "Unsaved Work Found", MessageBoxButton.YesNo) is MessageBoxResult.Yes)
                    {
                        CloudRevisions = MainViewModel.LoadRevisionsFromCrash();
                    }
                    else
                    {
                        CloudRevisions = await MainViewModel.LoadRevisionsFromCloud();
                    }

                    // The crash file is deleted whichever source was chosen, including when the
                    // user declined to load it.
                    MainViewModel.DeleteCrashFile();

                    // Without cloud revisions, local brackets, wire points and transformations are
                    // loaded in this order, then any bracket still lacking points fetches them.
                    if (!CloudRevisions && MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>().Any())
                    {
                        MainViewModel.LoadBracketsFromLocalLibrary();
                        MainViewModel.LoadWirePoints(false);
                        ViewPort1.WirePlaneEditMode.IsChecked = false;
                        MainViewModel.LoadTransformations();
                        foreach (var bracket in MainViewModel.AllVisuals.OfType<BracketGalronexVisual3D>().Where(p=>p.BracketPoints==null))
                        {
                            bracket.DownloadBracketPoints();
                        }
                    }

                    if (!CloudRevisions)
                    {
                        MainViewModel.ShowBaseControls();
                        MainViewModel.ShowBracketControls();
                    }

                    if (MainViewModel.AllVisuals.OfType<BracketGalronexVisual3D>().Any() && MainViewModel.AllVisuals.OfType<WireGalronexVisual3D>().Any())
                    {
                        // Aligning teeth to the wire needs both at least one bracket and at least
                        // one wire.
                        MainViewModel.AlignAllTeethToWire();
                    }

                    if (MainViewModel.AllVisuals.OfType<BracketGalronexVisual3D>().Any() || MainViewModel.AllVisuals.OfType<WireGalronexVisual3D>().Any())
                    {
                        var teeth = MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>().Where(p => p.ParentTheModel.Arch == TheModel.Arches.Upper);
                        var teeth2 = MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>().Where(p => p.ParentTheModel.Arch == TheModel.Arches.Lower);
                        // The predicate ignores the tooth and only checks that the arch group
                        // exists, so all upper teeth are added or none are.
                        foreach (var item in teeth.Where(item => UpperModel != null))
                        {
                            UpperModel.Children.Add(item.Content);
                        }

                        foreach (var item in teeth2.Where(item => LowerModel != null))
                        {
                            LowerModel.Children.Add(item.Content);
                        }

                    }

                    if (MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>().Any() && Aligner)
                    {
                        // With aligner mode on and teeth present, the view jumps to the highest
                        // slider tick.
                        MainViewModel.MoveTo((int)SectionsSlider.Ticks.Max());
                    }

                    FrontView(ViewPort1);
                }

                if (VideoExporter != null && status.Equals(FindResource("Ready").ToString()))
                {
                    // Video export runs only once the case reached the ready state.
                    GenerateVideo();
                }

            }
            catch (Exception ex)
            {
                _logger.LogException("MainWindow => MainWindow_OnLoaded", ex);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Upper model
        /// </summary>
        private bool Tooth1(ToothGalronexVisual3D item)
        {
            // The result depends only on whether UpperModel exists, not on the tooth passed in.
            return UpperModel != null;
        }

        /// <summary>
        /// Lower model
        /// </summary>
        private bool Tooth2(ToothGalronexVisual3D item)
        {
            // As with Tooth1, the tooth argument does not affect the result.
            return LowerModel != null;
        }

        // ReSharper disable once UnusedMember.Local
        private void Restart()
        {
            Thread.Sleep(500);
            // Gum loading, the status change and the refresh are three separate dispatcher calls,
            // so the UI thread can render between them while this thread sleeps.
            Dispatcher.Invoke(new Action(() => MainViewModel.LoadGum()));
            Dispatcher.Invoke(new Action(
                () =>
                {
                    MainViewModel.DownloadingStatus = "Updating Gum";
                    StatusTb.Text = MainViewModel.DownloadingStatus;
                }));

            Thread.Sleep(500);
            Dispatcher.Invoke(new Action(() => MainViewModel.RefreshGum()));
        }

        #endregion

        #region Nested type: GalronexGeometry

        /// <summary>
        /// Its three collections match the types WPF's MeshGeometry3D uses for triangle indices,
        /// normals and positions.
        /// </summary>
        public class GalronexGeometry
        {
            public Int32Collection Triangles { get; set; } //0xXXXXXXXX

            public Vector3DCollection Normals { get; set; } //x.xxxx f

            public Point3DCollection Positions { get; set; } //+XXX.Xxx f Vertices
        }
        #endregion

        private void TriggerDownloadTimer()
        {
            // Invoke blocks the calling thread until the UI thread has run this empty delegate,
            // then the caller pauses 10 ms.
            Dispatcher.Invoke(new Action(() =>
            {
            }));
            Thread.Sleep(10);
        }


        private void ResetDownloadTimer()
        {
            // Identical to TriggerDownloadTimer: a synchronous empty dispatcher call followed by a
            // 10 ms sleep.
            Dispatcher.Invoke(new Action(() =>
            {
            }));
            Thread.Sleep(10);
        }
    }
}
