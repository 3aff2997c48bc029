/*
 * Turns the panel's button clicks into edits of the tooth, bracket and aligner selected in
 * MainWindow.ViewPort1. Movement buttons carry their transform in the button Tag, and the panel
 * raises it as TransformClick together with Viewport and the model type. Reset, undo and reapply
 * are raised as plain events for the listeners. The other buttons call the selected visual or
 * MainViewModel directly. MainWindow must be set before any button that reads the selection is
 * clicked, and aligner edits end by splitting again and updating the view.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DalreMex.Aligners;
using DalreMex.Modeling;

namespace DalreMex
{
    /// <summary>
    /// Interaction logic for ReviseSetup.xaml: the tooth and bracket movement panel.
    /// The selected visuals listen to its events.
    /// </summary>
    public partial class ReviseSetup : UserControl
    {
        public ReviseSetup()
        {
            InitializeComponent();
        }

        public MainWindow MainWindow { get; set; }

        /// <summary>
        /// Sent with every TransformClick; it stays null if the host never sets it.
        /// </summary>
        public Viewport3D Viewport { get; set; }

        public event EventHandler<TransformEventArgs> TransformClick;
        public event EventHandler ResetTransformations;
        public event EventHandler UndoTransformationClick;
        public event EventHandler ReapplyBracket;
        public event EventHandler ReapplyTooth;

        private void ToothMovement_Click(object sender, RoutedEventArgs e)
        {
            // The Tag string picks the movement; this handler differs from BracketMovement_Click
            // only in the model type.
            OnTransformClick((string)((Button)sender).Tag, TheModel.ModelTypes.Tooth);
        }

        private void BracketMovement_Click(object sender, RoutedEventArgs e)
        {
            OnTransformClick((string)((Button)sender).Tag, TheModel.ModelTypes.Bracket);
        }

        // tag: "<TransformationOption> <Direction> <TransformType>"
        private void OnTransformClick(string tag, TheModel.ModelTypes modelType)
        {
            var parts = tag.Split(' ');
            // Enum.Parse throws if a Tag word is not a member name, and indexing throws if the Tag
            // has fewer than three words.
            var option = (TransformationOption)Enum.Parse(typeof(TransformationOption), parts[0]);
            var direction = (Direction)Enum.Parse(typeof(Direction), parts[1]);
            var type = (TransformType)Enum.Parse(typeof(TransformType), parts[2]);
            // With no listener attached, the click does nothing.
            TransformClick?.Invoke(this, new TransformEventArgs(direction, type, Viewport, option, modelType));
        }

        private void UndoTransformationBn_Click(object sender, RoutedEventArgs e)
        {
            // Raised without arguments; the listeners decide what is undone.
            UndoTransformationClick?.Invoke(this, EventArgs.Empty);
        }

        public void ButtonReset_OnClick(object sender, RoutedEventArgs e)
        {
            ResetTransformations?.Invoke(this, EventArgs.Empty);
        }

        private void ReapplyToothBn_Click(object sender, RoutedEventArgs e)
        {
            ReapplyTooth?.Invoke(this, EventArgs.Empty);
        }

        public void Reset_Copy_Click(object sender, RoutedEventArgs e)
        {
            ReapplyBracket?.Invoke(this, EventArgs.Empty);
        }

        public void RemoveBracketBn_OnClick(object sender, RoutedEventArgs e)
        {
            var bracket = MainWindow.ViewPort1.SelectedBracket;
            if (bracket == null) return;
            bracket.Remove();
            // The caption follows Removed as it stands after the call, and offers the opposite
            // action.
            RemoveBracketBn.Text = bracket.Removed ? "Undo Remove Bracket" : "Remove Bracket";
        }

        private void ExtractToothBn_Click(object sender, RoutedEventArgs e)
        {
            var tooth = MainWindow.ViewPort1.SelectedTooth;
            if (tooth == null) return;
            tooth.Extract();
            // The caption comes from the window's resources, keyed by Extracted after the call;
            // FindResource throws if the key is missing.
            ExtractToothBn.Text = MainWindow.FindResource(tooth.Extracted ? "UndoExtractTooth" : "ExtractTooth").ToString();
        }

        // The selected tooth's aligner at the current stage takes the previous stage's position.
        private void SameAsPreviousBn_Click(object sender, RoutedEventArgs e)
        {
            var tooth = MainWindow.ViewPort1.SelectedTooth;
            // Nothing happens without a selected tooth or without an aligner for the current
            // ModelStatus.Section.
            if (tooth == null || !tooth.Aligners.ContainsKey(MainWindow.MainViewModel.ModelStatus.Section)) return;
            tooth.Aligners[MainWindow.MainViewModel.ModelStatus.Section].CloneLastAligner();
            AlignerEdited();
        }

        // The selected tooth's aligner at the current stage takes the next stage's position.
        private void SameAsNextBn_Click(object sender, RoutedEventArgs e)
        {
            var tooth = MainWindow.ViewPort1.SelectedTooth;
            if (tooth == null || !tooth.Aligners.ContainsKey(MainWindow.MainViewModel.ModelStatus.Section)) return;
            var aligner = tooth.Aligners[MainWindow.MainViewModel.ModelStatus.Section];
            var next = tooth.Aligners[aligner].Next;
            // When there is no next entry, the aligner stays as it is and the view is not
            // refreshed.
            if (next == null) return;
            // A clone is assigned, so the two stages don't share one transformation object.
            aligner.Transformation = next.Value.Transformation.Clone();
            AlignerEdited();
        }

        // The view updates as after the other tooth edits: the aligners are split again, and Update moves every visual.
        private void AlignerEdited()
        {
            // The window's click handler is called directly with null arguments, so that handler
            // must not use sender or e.
            MainWindow.SplitBn_Click(null, null);
            MainWindow.MainViewModel.Update();
        }

        private void AlignBracketToWireBn_Click(object sender, RoutedEventArgs e)
        {
            // This handler differs from AlignBracketAndToothToWireBn_Click only by onlyBrackets:
            // true.
            MainWindow.ViewPort1.SelectedBracket?.AlignToWire(onlyBrackets: true);
        }

        private void AlignBracketAndToothToWireBn_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ViewPort1.SelectedBracket?.AlignToWire();
        }

        private void CoupleBn_Click(object sender, RoutedEventArgs e)
        {
            var selected = MainWindow.ViewPort1.SelectedVisuals.ToList();
            // Pairs the first selected tooth with the first selected bracket; when none of a kind
            // is selected, CoupleToothAndBracket receives null for it.
            MainWindow.MainViewModel.CoupleToothAndBracket(selected.OfType<ToothGalronexVisual3D>().FirstOrDefault(),
                selected.OfType<BracketGalronexVisual3D>().FirstOrDefault());
        }

        private void AddStripperBn_Click(object sender, RoutedEventArgs e)
        {
            var teeth = MainWindow.ViewPort1.SelectedVisuals.OfType<ToothGalronexVisual3D>().ToList();
            // Exactly two selected teeth are needed, and any other count is ignored; their order
            // in SelectedVisuals decides which one comes first.
            if (teeth.Count == 2)
            {
                MainWindow.MainViewModel.AddStripper(teeth[0], teeth[1], null);
            }
        }

        // Strips the teeth of every stripping tool placed (the mouse wheel sets its size), then shows the IPR.
        private void StripBn_Click(object sender, RoutedEventArgs e)
        {
            foreach (var stripper in MainWindow.MainViewModel.Strippers)
            {
                // Each stripper is applied with its own Size, and FinishStripping runs once after
                // all of them.
                MainWindow.MainViewModel.StripTeeth(stripper, stripper.Size, false);
            }
            MainWindow.MainViewModel.FinishStripping();
        }

        private void UndoStripBn_Click(object sender, RoutedEventArgs e)
        {
            // Acts only when SelectedVisual3 is a stripper indicator; after disposing it, Update
            // redraws the view without it.
            if (MainWindow.ViewPort1.SelectedVisual3 is StripperIndicatorVsiVisual stripperIndicator)
            {
                stripperIndicator.Dispose();
                MainWindow.MainViewModel.Update();
            }
        }

        private void DeleteAttachmentBn_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.ViewPort1.SelectedVisual3 is AttachmentVsiVisual attachment)
            {
                attachment.Dispose();
                // After disposal, the attachment's own tooth is selected again, through MyTooth.
                attachment.MyTooth.SelectVisual();
            }
        }

        private void ImportGalronexJigBn_Click(object sender, RoutedEventArgs e)
        {
            // With no selected bracket, the ?. skips the import.
            MainWindow.ViewPort1.SelectedBracket?.ImportGalronexJig();
        }
    }
}
