/*
 * A user control whose buttons and checkbox forward to the main window and its view model. Approve
 * and revise pass straight to the window's own handlers, and the two alignment buttons call
 * AlignAllTeethToWire with different first flags. The reset and reapply buttons loop over every
 * tooth visual. Nothing is computed here; all state lives in the main window's view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using DalreMex.Modeling;
using System.Linq;

namespace DalreMex
{
    /// <summary>
    /// Interaction logic for AproveControl.xaml
    /// </summary>
    public partial class AproveControl : UserControl
    {
        /// <summary>
        /// Read by the approve, revise and reset handlers and set apart from MainWindow, so the
        /// host must assign both before those buttons are used.
        /// </summary>
        public MainWindow mainWin { get; set; }
        #region Constructors and Destructor

        public AproveControl()
        {
            InitializeComponent();
        }
        #endregion
        #region Event Handlers

        #region Button Event Handlers

        private void ApproveBn_Click(object sender, RoutedEventArgs e)
        {
            mainWin.FinalApproveBTN_Click(sender, e);
        }

        private void ReviseBn_Click(object sender, RoutedEventArgs e)
        {
            mainWin.RequestRevisionBTN_Click(sender, e);
        }

        #endregion
        #endregion

        public MainWindow MainWindow { get; set; }

        /// <summary>
        /// Stops the gum timer and takes each base that is currently in the scene out of it. It
        /// then runs post simulation, reapply and pre simulation on every tooth in that order, puts
        /// those bases back and restarts the timer; bases that were not in the scene stay out.
        /// </summary>
        private void ReapplyAllToSurfaceBn_OnClick(object sender, RoutedEventArgs e)
        {
            MainWindow.MainViewModel.GumTimer.Stop();
            var arches = new System.Collections.Generic.List<Visual3D>();
            foreach (BaseGalronexVisual3D arch in  MainWindow.MainViewModel.Bases.Where(item => MainWindow.MainViewModel.Model.Children.Contains(item)))
            {
                arches.Add( arch  );
                MainWindow.MainViewModel.Model.Children.Remove( arch );
            }
            foreach (ToothGalronexVisual3D visualModel in MainWindow.MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>())
            {
                visualModel.SimulatePost();
                visualModel.ReapplyTooth();
                visualModel.SimulatePre();
            }
            foreach ( Visual3D visual3D in arches )
            {
                MainWindow.MainViewModel.Model.Children.Add( visual3D );
            }
            MainWindow.MainViewModel.GumTimer.Start();
        }

        private void AlignToArchWirePlaneBn_OnClick(object sender, RoutedEventArgs e)
        {
            MainWindow.MainViewModel.AlignAllTeethToWire( false, false );
        }

        private void AlignAllBracketsToArchWireBn_OnClick(object sender, RoutedEventArgs e)
        {
            MainWindow.MainViewModel.AlignAllTeethToWire( true, false );
        }


        /// <summary>
        /// Mirrors the checkbox state onto the viewport context menu item looked up by this text;
        /// the unchecked handler below does the reverse.
        /// </summary>
        private void MovePlaneWithTeethCb_Checked( object sender, RoutedEventArgs e )
        {
            MainWindow.ViewPort1.GalronexContextMenu.GetMenuItem( "Move Plane With Teeth" ).IsChecked = true;
        }

        private void MovePlaneWithTeethCb_Unchecked( object sender, RoutedEventArgs e )
        {
            MainWindow.ViewPort1.GalronexContextMenu.GetMenuItem( "Move Plane With Teeth" ).IsChecked = false;
        }

        /// <summary>
        /// Resets each tooth visual and calls the view model's Update after every single tooth
        /// rather than once at the end.
        /// </summary>
        private void ResetAllToothTransformationsBn_Click(object sender, RoutedEventArgs e)
        {
            foreach (ToothGalronexVisual3D visualModel in mainWin.MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>())
            {
                visualModel.ResetTransformations();
                MainWindow.MainViewModel.Update();
            }
        }
    }
}
