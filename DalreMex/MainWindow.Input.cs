/*
 * Handles mouse and keyboard input for the main 3D window. Releasing the sliders switches the
 * shown setup revision or section, the cross-view slider places a reference line over the model,
 * and Control-held viewport mouse events drive the OverJet measurement points. The viewport
 * handlers share the mousePressed and cntrlPressed flags: a press must set mousePressed before
 * MouseMove drags points, and KeyUp clears cntrlPressed so KeyDown can highlight again. Window key
 * handlers map function keys to tooth and view commands, adjust MovementsSpeed, and count some key
 * presses toward exiting or cloud removal. Releasing Control+Alt+Shift+F10 turns on admin mode and
 * reveals extra controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using HelixToolkit.Wpf;
using System.IO.Compression;
using Mindscape.Raygun4Net;
using System.ServiceModel.Description;
using Newtonsoft.Json;
using DalreMex.Modeling;
using DalreMex.Modifications;
using DigitalRune.Mathematics;
using Image = System.Drawing.Image;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Color = System.Windows.Media.Color;
using ComboBox = System.Windows.Controls.ComboBox;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;
using Vector = System.Windows.Vector;
using Vector3D = System.Windows.Media.Media3D.Vector3D;
using Timer = System.Timers.Timer;

using System.Threading;
using System.Timers;
using System.Media;

using Mouse = System.Windows.Input.Mouse;
using System.Drawing;

namespace DalreMex
{
	/// <summary>
	/// MainWindow
	/// </summary>
	public partial class MainWindow : Window
	{
        /// <summary>
        /// Applies slider positions on release. The version slider is handled first, then the
        /// section slider, then revision notes are reloaded. Unchecking ToggleButton raises
        /// ToggleButton_Unchecked if it was checked.
        /// </summary>
        public void SectionsSlider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{

            Debug.WriteLine("Section Slider MouseUp");
            ToggleButton.IsChecked = false;

				if (CurrVersion != VersionSlider.Value)
				{
					// Warns only when moving to a lower revision while the current one is the last
					// saved setup. Example: CurrVersion 4, slider 3 and LastSetupName "Setup 4".
					// Answering No snaps the slider back and returns, which skips the section move
					// and note reload too.
					if (CurrVersion != null && VersionSlider.Value < CurrVersion && ("Setup " + CurrVersion.Value.ToString(CultureInfo.InvariantCulture)) == MainViewModel.LastSetupName)
					{
						MessageBoxResult result = MessageBox.Show("If you change revisions your setup changes will be lost. Continue?", "Caution",
							MessageBoxButton.YesNo);
						if (result == MessageBoxResult.No)
						{
							VersionSlider.Value = CurrVersion.Value;
							return;
						}
					}

					// With cloud revisions the view model reloads on its own, and this early
					// return also skips the section move and the note handling below.
					if (CloudRevisions)
					{
						CurrVersion = (int)VersionSlider.Value;
						
						MainViewModel.RevisionChanged();
						return;
					}
					else
					{
						CurrVersion = (int) VersionSlider.Value;

						if (MainViewModel != null)
						{
							MainViewModel.MoveTo(null, (int) VersionSlider.Value);

							// Matches the tooth setup whose key's second space-separated token
							// parses to the current version, so "Setup 3" matches 3. First throws
							// if there is no tooth visual, and the [1] index throws on a key
							// without a space.
							var selectedSetup =
								MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>().First().ToothApiData.SetupList.
									FirstOrDefault(p => double.Parse(p.Key.Split(' ')[1]) == CurrVersion);

							foreach (WireData wireData in MainViewModel.WireData)
							{
								// Any wire whose name contains "Upper" counts as upper arch; every
								// other wire counts as lower.
								TheModel.Arches arch = (wireData.Name.Contains("Upper") ? TheModel.Arches.Upper : TheModel.Arches.Lower);

								if (wireData.SetupList != null)
								{
									var currSetup =
										wireData.SetupList.FirstOrDefault(
											p => p.Key == "Setup " + CurrVersion);
									// The arch's wires are removed whenever the wire has a setup
									// list and reloaded only if a "Setup N" entry exists. An arch
									// with no matching entry is left without a wire.
									MainViewModel.RemoveWires(arch);
									if (currSetup.Key != null)
									{
										MainViewModel.LoadWire(wireData, currSetup.Key);
									}
								}
							}



							foreach (var item in MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>())
							{
								item.LoadRevision(selectedSetup.Key);
							}

							foreach (var item in MainViewModel.AllVisuals.OfType<BaseGalronexVisual3D>())
							{
								// Resets each base visual's last refreshed gum section to -1
								// before RefreshGum runs for the new revision.
								item.LastGumSectionRefreshed = -1;
							}

							MainViewModel.RefreshGum(Aligner);



							// MoveTo is called a second time, after wires, tooth revisions and gum
							// have been reloaded for the new version.
							MainViewModel.MoveTo(null, (int) VersionSlider.Value);

							// Shows the setup name, user and save date from the first tooth axis
							// record's entry keyed "Setup N".
							SelectedVersionTB.Text = string.Format("Setup: {0}\nUser: {1}\nDate: {2}", "Setup " + CurrVersion,
								MainViewModel.TootAxisData.First().SetupList["Setup " + CurrVersion].UserName,
								MainViewModel.TootAxisData.First().SetupList["Setup " + CurrVersion].SavedDate);
						}
					}
				}

				// The section move runs after any version change, and only when the section slider
				// differs from CurrSection.
				if (CurrSection != SectionsSlider.Value)
				{
					if (MainViewModel != null)
					{
						MainViewModel.MoveTo((int) SectionsSlider.Value);
					}
				}

			// For every release that gets this far, notes are hidden and reloaded and each
			// revision's manipulator is taken off the viewport.
			if (Revisions.Instance._mainWindow != null)
			{
				Revisions.Instance.HideAllNotes();
				Revisions.Instance.LoadNotes();
				foreach (IRevision revision in Revisions.Instance.Where(result => result.Manipulator != null))
				{
					ViewPort1.Children.Remove(revision.Manipulator);
				}
				Revisions.Instance.MovingVisual = false;
			}
		}

		#region cross View

		private void SliderCrossView_MouseUp(object sender, MouseButtonEventArgs e)
		{
		}

		private void SliderCrossView_MouseDown(object sender, MouseButtonEventArgs e)
		{
		}

		private void SliderCrossView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Projects two points on the Z axis that are 5 units apart. They land on the same
			// screen point only when the camera looks straight along Z. Any other view hides the
			// line.
			var p2 = Viewport3DHelper.Point3DtoPoint2D(ViewPort1.Viewport, new Point3D(0, 0, 0));
			var p3 = Viewport3DHelper.Point3DtoPoint2D(ViewPort1.Viewport, new Point3D(0, 0, 5));

			if (p2 != p3)
			{
				RefLine.Visibility = Visibility.Hidden;

			}
			else
			{
				RefLine.Visibility = Visibility.Visible;
			}


			// The line spans the model's Y extent, centred on zero. Its X is the slider value
			// minus half the maximum, so Maximum 60 and Value 45 give X 15.
			var rect = Visual3DHelper.FindBounds(MainViewModel.Model, new Transform3DGroup());

			var height = rect.SizeY;

			double verticalTop = 0 - height / 2;
			double verticalBottom = height / 2;
			double horizontal = SliderCrossView.Value - SliderCrossView.Maximum / 2;

			var upperPoint = Viewport3DHelper.Point3DtoPoint2D(ViewPort1.Viewport, new Point3D(horizontal, verticalTop, 0));
			var lowerPoint = Viewport3DHelper.Point3DtoPoint2D(ViewPort1.Viewport, new Point3D(horizontal, verticalBottom, 0));

			// If setting the line ends fails, the line is hidden and the exception goes no
			// further.
			try
			{
				RefLine.X1 = upperPoint.X;
				RefLine.X2 = lowerPoint.X;
				RefLine.Y1 = upperPoint.Y;
				RefLine.Y2 = lowerPoint.Y;
			}
			catch (Exception ex)
			{
				RefLine.Visibility = Visibility.Hidden;

			}
		}

		/// <summary>
		/// Same projection as the PreviewMouseDown handler, but this one only hides the line in a
		/// non-axial view and never shows it again.
		/// </summary>
		private void SliderCrossView_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			var p2 = Viewport3DHelper.Point3DtoPoint2D(ViewPort1.Viewport, new Point3D(0, 0, 0));
			var p3 = Viewport3DHelper.Point3DtoPoint2D(ViewPort1.Viewport, new Point3D(0, 0, 5));

			if (p2 != p3)
			{
				RefLine.Visibility = Visibility.Hidden;
			}

			var rect = Visual3DHelper.FindBounds(MainViewModel.Model, new Transform3DGroup());

			var height = rect.SizeY;

			double verticalTop = 0 - height / 2;
			double verticalBottom = height / 2;
			double horizontal = SliderCrossView.Value - SliderCrossView.Maximum / 2;

			var upperPoint = Viewport3DHelper.Point3DtoPoint2D(ViewPort1.Viewport, new Point3D(horizontal, verticalTop, 0));
			var lowerPoint = Viewport3DHelper.Point3DtoPoint2D(ViewPort1.Viewport, new Point3D(horizontal, verticalBottom, 0));

			try
			{
				RefLine.X1 = upperPoint.X;
				RefLine.X2 = lowerPoint.X;
				RefLine.Y1 = upperPoint.Y;
				RefLine.Y2 = lowerPoint.Y;
			}
			catch (Exception ex)
			{
				RefLine.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Refits the cross-view slider only when the model is ready, the slider is visible and the
		/// camera looks along Z. It switches to the front view first, then sizes the slider to the
		/// model's projected X extent.
		/// </summary>
		private void ViewPort1_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (_modelReady && SliderCrossView.Visibility == Visibility.Visible)
			{
				var p2 = Viewport3DHelper.Point3DtoPoint2D(ViewPort1.Viewport, new Point3D(0, 0, 0));
				var p3 = Viewport3DHelper.Point3DtoPoint2D(ViewPort1.Viewport, new Point3D(0, 0, 5));
				if (p2 == p3)
				{
					FrontViewBN_Click(null, null);

					var rect = Visual3DHelper.FindBounds(MainViewModel.Model, new Transform3DGroup());
					var width = rect.SizeX;
					// Maximum equals the model width, so subtracting half the width maps a slider
					// value onto model X. The value starts centred.
					SliderCrossView.Maximum = width;

					double horizontalLeft = 0 - width / 2;
					double horizontalRight = width / 2;

					var l = Viewport3DHelper.Point3DtoPoint2D(ViewPort1.Viewport, new Point3D(horizontalLeft, 0, 0));
					var r = Viewport3DHelper.Point3DtoPoint2D(ViewPort1.Viewport, new Point3D(horizontalRight, 0, 0));

					SliderCrossView.Width = r.X - l.X;
					// The slider's left edge follows the projected left edge of the model; the top
					// margin is fixed at 42.
					SliderCrossView.Margin = new Thickness(l.X, 42, 0, 0);

					SliderCrossView.Minimum = 0;
					SliderCrossView.Value = width / 2;
				}
			}
		}
		#endregion cross View
		
		/// <summary>
		/// Names starting with "U" go to the upper viewport and all others to the lower one.
		/// Matching uses Contains, so removing "U1" also removes visuals named "U11". Measurements
		/// are recomputed afterwards.
		/// </summary>
		public void RemoveToothMeassure(string _ToothName)
		{
			if (_ToothName.StartsWith("U"))
			{
				RemoveTooth(CustomUpperVP.ViewPort1, _ToothName);
				var remove = CustomUpperVP.Teeth.FirstOrDefault(p => p.Name.Contains(_ToothName));
				if (remove != null) CustomUpperVP.Teeth.Remove(remove);
			}
			else
			{
				RemoveTooth(CustomLowerVP.ViewPort1, _ToothName);
				var remove = CustomLowerVP.Teeth.FirstOrDefault(p => p.Name.Contains(_ToothName));
				if (remove != null) CustomLowerVP.Teeth.Remove(remove);
			}
			UpdateMeasureData();
		}

		private void RemoveTooth(HelixViewport3D _viewPort, string _name)
		{
			// Matches are collected first and removed in a second pass, because removing from
			// Children while enumerating it would break the enumeration.
			var toRemove = new List<Visual3D>();
			foreach (var item in _viewPort.Children)
			{
				var name = AttachedProperties.GetName(item);
				if (name != null && name.Contains(_name))
					toRemove.Add(item);
			}
			foreach (var item in toRemove)
			{
				_viewPort.Children.Remove(item);
			}
		}
		
		private void ViewPort1_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// ch1 takes the nearest visual only the first time one is found; later presses leave
			// it unchanged.
			var ss = ViewPort1.FindNearestVisual(e.GetPosition(ViewPort1));
			if (ss != null && ch1 == null)
			{
				ch1 = ss;
			}

			// mousePressed gates point dragging in ViewPort1_MouseMove and is cleared on mouse up.
			mousePressed = true;
			if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
			{
				if (CrossView && ShowObOjMeasure)
				{
					// In cross view with the measure shown, a Control press hit-tests a point. The
					// matching release places it with isHitTest false and sets Point2.
					OverJet.UpdatePoint(e.GetPosition(ViewPort1), isHitTest: true);
				}
				
			}
		}

		private void ViewPort1_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
			{
				if (CrossView && ShowObOjMeasure)
				{
					OverJet.UpdatePoint(e.GetPosition(ViewPort1), isHitTest: false);
					OverJet.Point2 = true;
				}
				
			}else if (OverJet != null)
			{
				// Releasing without Control clears any measurement selection.
				OverJet.UnSelect();
			}

			mousePressed = false;
		}

		private void ViewPort1_MouseMove(object sender, MouseEventArgs e)
		{
			if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
			{
				if (CrossView && ShowObOjMeasure && mousePressed)
				{
					OverJet.UpdatePoint(e.GetPosition(ViewPort1), isHitTest: true);
					// The OB and OJ readouts refresh on every drag step from the measurement's
					// computed values.
					ByteMeasures.OB.Text = OverJet.OverByteMeassure.ToString();
					ByteMeasures.OJ.Text = OverJet.OverJetMeassure.ToString();
				}
				if (!mousePressed)
				{
					// While Control is held with no button down, the point under the cursor is
					// only highlighted.
					OverJet.HighLightPoint(e.GetPosition(ViewPort1));
				}

			}else if (OverJet != null)
			{
				OverJet.UnSelect();
			}
		}
		
		private void ViewPort1_KeyUp(object sender, KeyEventArgs e)
		{
			// Any key release clears the selection and resets cntrlPressed. Exceptions are
			// swallowed, including the one from calling UnSelect when OverJet is null.
			try
			{
				OverJet.UnSelect();
				cntrlPressed = false;
			}
			catch (Exception ex)
			{

			}
		}

		/// <summary>
		/// Animates the camera over 800 ms, setting CameraWidth to 25 first. Position: the bounds'
		/// minimum X, Y 1.05, and Z at the far bound minus 10, so Z -20 with size 40 gives Z 10.
		/// The look direction is the absolute value of that X along the X axis, with Y up.
		/// </summary>
		public void PlaceCamera()
		{
			CameraWidth = 25;

			double torqueX;

			var bounds = Visual3DHelper.FindBounds(MainViewModel.Model, new Transform3DGroup());
			torqueX = bounds.X;

			double rz = bounds.Z;
			var sz = bounds.SizeZ;
			CameraHelper.AnimateTo(ViewPort1.Camera, new Point3D(torqueX, 1.05, rz + sz - 10), //CamPosXyz
				new Vector3D(Math.Abs(torqueX), 00, 0), //CamLookXyz
															new Vector3D(0, 1, 0),
															.8 * 1000, CameraWidth);
		}

		private void ViewPort1_KeyDown(object sender, KeyEventArgs e)
		{
			// cntrlPressed makes the highlight run once per Control press instead of on every key
			// repeat; ViewPort1_KeyUp clears it.
			if (!cntrlPressed && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
			{
				if (CrossView && ShowObOjMeasure)
				{
					var m = Mouse.GetPosition(ViewPort1.Viewport);
					OverJet.HighLightPoint(m);
					cntrlPressed = true;
				}
				
			}

			if (e.Key == Key.I)
			{
				control.ShowSuperImposeCb.IsChecked = !control.ShowSuperImposeCb.IsChecked.Value;
			}
		}


		private void MainAppWindow_MouseMove(object sender, MouseEventArgs e)
		{
		}

		private void MainAppWindow_KeyDown(object sender, KeyEventArgs e)
		{
			// F7 and F6 run the after-section and before-section button handlers.
			if (e.Key == Key.F7)
			{
				AfterSectionBn_OnClick(sender, e);
			}
			if (e.Key == Key.F6)
			{
				BeforeSectionBn_OnClick(sender, e);
			}

			// Left Alt with any arrow key moves the selected tooth. Right sits in the outer or,
			// which gives the same result as grouping all four arrows.
			if (Keyboard.IsKeyDown(Key.LeftAlt) && ((Keyboard.IsKeyDown(Key.Down) || Keyboard.IsKeyDown(Key.Up) || Keyboard.IsKeyDown(Key.Left))|| Keyboard.IsKeyDown(Key.Right)))
			{
				if (ViewPort1.SelectedTooth != null)
				{
					ViewPort1.SelectedTooth.TransformToothByKeyboard();
				}
			}
			// F1 to F5 test the current key state, not e.Key, so each fires on any key-down while
			// that key is held, and only when a tooth is selected.
			if (Keyboard.IsKeyDown(Key.F1))
			{
				if (ViewPort1.SelectedTooth != null)
				{
					RotationViewBn_Click(sender, e);
				}
			}
			if (Keyboard.IsKeyDown(Key.F2))
			{
				if (ViewPort1.SelectedTooth != null)
				{
					AngulationViewBn_Click(sender, e);
				}
			}
			if (Keyboard.IsKeyDown(Key.F3))
			{
				if (ViewPort1.SelectedTooth != null)
				{
					TorqueViewBn_Click(sender, e);
				}
			}
			if (Keyboard.IsKeyDown(Key.F4))
			{
				if (ViewPort1.SelectedTooth != null)
				{
					ViewPort1.SelectedTooth.SelectLeftTooth();
				}
			}
			if (Keyboard.IsKeyDown(Key.F5))
			{
				if (ViewPort1.SelectedTooth != null)
				{
					ViewPort1.SelectedTooth.SelectRightTooth();
				}
			}

			// Numpad plus and minus change MovementsSpeed by 0.01 with no bound, so 0.05 becomes
			// 0.06. The new speed appears in the status bar with two decimals.
			if (e.Key == Key.Add)
			{
				MovementsSpeed += 0.01;
				MainViewModel.DownloadingStatus = "Speed: " + MovementsSpeed.ToString("0.00");
				MainViewModel.OnApplicationStatusChanged();
			}
			if (e.Key == Key.Subtract)
			{
				MovementsSpeed -= 0.01;
				MainViewModel.DownloadingStatus = "Speed: " + MovementsSpeed.ToString("0.00");
				MainViewModel.OnApplicationStatusChanged();
			}

			if (e.Key == Key.F11)
			{
				// esckeydowntimes counts F11 presses, not Escape. Three of them while the status
				// reads Ready delete the temporary files and exit with code 1.
				esckeydowntimes++;
			}
			// In tooth numbering mode, Escape steps back to the previous tooth id and shows it in
			// the status bar.
			if (e.Key == Key.Escape && ViewPort1.ToothNumberingMode.IsChecked)
			{
				MainViewModel.CurrentToothIdPrevious();
				MainViewModel.DownloadingStatus = MainViewModel.CurrentToothID;
				MainViewModel.OnApplicationStatusChanged();
			}
			// f3keydowntimes is raised by Control+Shift+F12 releases in MainAppWindow_KeyUp. At
			// five or more while Ready, the case's cloud models are removed and esckeydowntimes is
			// set to 5, so the exit check just below fires too.
			if (StatusTb.Text == FindResource("Ready").ToString() && f3keydowntimes >= 5)
			{
				esckeydowntimes = 5;
				MainViewModel.cloudHelper.RemoveAllModelsFromCloud(caseid.ToString(), "viewer");
			}
			if (StatusTb.Text == FindResource("Ready").ToString() && esckeydowntimes >= 3)
			{
				MainViewModel.DeleteAllTemp();
				Environment.Exit(1);
			}
		}

		private void MainAppWindow_KeyUp(object sender, KeyEventArgs e)
		{
			// Counts Control+Shift+F12 releases for the check in MainAppWindow_KeyDown.
			if (e.Key == Key.F12 & (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
			{
				f3keydowntimes++;
			}

			// With Alt held, WPF reports F10 as a system key, so e.SystemKey is tested. The admin
			// setup inside runs only the first time, but the control reveals below repeat on every
			// press.
			if (e.SystemKey == Key.F10 & (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt && (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
			{
				if (!Admin)
				{
					Admin = true;
					if (Aligner)
					{
						// Ticks is replaced with an empty collection and refilled through
						// AddSection from the first tooth visual's aligner keys. If it is still
						// empty, section 0 is added with the false flag.
						SectionsSlider.Ticks = new DoubleCollection();
						SectionsSlider.TickPlacement = System.Windows.Controls.Primitives.TickPlacement.Both;
						foreach (var item in MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>().First().Aligners)
						{
							if (!SectionsSlider.Ticks.Contains(item.Key))
							{
								MainViewModel.AddSection(item.Key);
							}

						}
						if (SectionsSlider.Ticks.Count == 0)
						{
							MainViewModel.AddSection(0,false);
						}
						foreach (var item in MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>())
						{
							// On every tooth visual that has aligner 0, that aligner is marked as
							// setup.
							if (item.Aligners.ContainsKey(0))
								item.Aligners[0].IsSetup = true;
						}
					}

					
					ShowAttachments = true;
					MainViewModel.UpdateAlignerStatus(true);
				}
				ApprovePanel1.SetupMovementsExpander.Visibility = Visibility.Visible;
                ReviseSetupControl.WireBracketMesialDistalGrid.Visibility = Visibility.Visible;
				ReviseSetupControl.WireBracketTorqueGrid.Visibility = Visibility.Visible;
				ReviseSetupControl.AlignBracketToWireBn.Visibility = Visibility.Visible;
                ReviseSetupControl.AlignBracketAndToothToWireBn.Visibility = Visibility.Visible;
				
				ReviseSetupControl.ExtractToothBn.Visibility = Visibility.Visible;
				ReviseSetupControl.ExtractToothSP.Visibility = Visibility.Visible;
				ReviseSetupControl.SameAsNextBn.Visibility = Visibility.Visible;
				ReviseSetupControl.OverrideAfterAlignersCb.Visibility = Visibility.Visible;
				ApprovePanel1.ResetAllToothTransformationsBn.Visibility = Visibility.Visible;
				ApprovePanel1.MovePlaneWithTeethCb.Visibility = Visibility.Visible;
                ReviseSetupControl.AttachmentsGalleryExpander.Visibility = Visibility.Visible;
                ReviseSetupControl.AdvancedOptionsExpander.Visibility = Visibility.Visible;
				ReviseSetupControl.MovementsConstraintsSp.Visibility = Visibility.Visible;
				AdminPanel.Visibility = Visibility.Visible;
				AdminPanel2.Visibility = Visibility.Visible;
				AdminPanel3.Visibility = Visibility.Visible;
				ApprovePanel.Visibility = Visibility.Visible;
				// The size handlers are called directly with null arguments so layout, including
				// the cross-view slider, is recomputed after the panels appear.
				MainAppWindow_SizeChanged(sender, null);
				mainCanvas_SizeChanged(sender, null);
				ViewPort1_SizeChanged(sender, null);
				ViewPort1.GalronexContextMenu.GetMenuItem("Show Jigs").Visibility = Visibility.Visible;
				ViewPort1.GalronexContextMenu.GetMenuItem("Tooth Numbering Mode").Visibility = Visibility.Visible;
				SaveToothAxisBn.Visibility = Visibility.Visible;
                ReviseSetupControl.ReapplyBracketBn.Visibility = Visibility.Visible;
                ReviseSetupControl.AlignBracketAndToothToWireBn.Visibility = Visibility.Visible;
                ReviseSetupControl.AlignBracketToWireBn.Visibility = Visibility.Visible;
                ReviseSetupControl.WireBracketTorquePanel.Visibility = Visibility.Visible;
                ReviseSetupControl.WireBracketMesialDistalPanel.Visibility = Visibility.Visible;
                ReviseSetupControl.ImportGalronexJigBn.Visibility = Visibility.Visible;
                ReviseSetupControl.SaveBracketToCatalogBn.Visibility = Visibility.Visible;
                ReviseSetupControl.LoadBracketFromCatalogBn.Visibility = Visibility.Visible;
                ReviseSetupControl.UndoStripBn.Visibility = Visibility.Visible;
                ReviseSetupControl.AddStripperBn.Visibility = Visibility.Visible;
                ReviseSetupControl.StripBn.Visibility = Visibility.Visible;
                ModifyArchForm.Visibility = Visibility.Visible;
                ShowAxisBn.Visibility = Visibility.Visible;
                ReviseSetupControl.ExtractToothPanel.Visibility = Visibility.Visible;
				SetupRevisionPanel.Visibility = Visibility.Visible;
				// Moves to the highest section tick; Enumerable.Max throws if Ticks is empty.
				MainViewModel.MoveTo((int) SectionsSlider.Ticks.Max());
                ShowHideAlignerControls();
             }
		}

        public void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// Copies the grid size into gridWith and control.GridWith and reruns the
			// camera-changed handler.
			gridWith = control.SlGridSize.Value;
			
			if (ViewPort1 != null) ViewPort1_CameraChanged(sender, e);
			if (control != null) control.GridWith = control.SlGridSize.Value;
		}
		

		private void MainAppWindow_StateChanged(object sender, EventArgs e)
		{
		}
		

		private void MainAppWindow_Closing(object sender, CancelEventArgs e)
		{
			// Closing ends the whole process with exit code 0.
			Environment.Exit(0);
		}

		private void Button_Click_6(object sender, RoutedEventArgs e)
		{
			// Toggles the approve panel between visible and collapsed.
			ApprovePanel.Visibility = ApprovePanel.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
		}

		private void MainAppWindow_LocationChanged(object sender, EventArgs e)
		{
		}


		private void ToggleButton_Checked(object sender, RoutedEventArgs e)
		{
			// Checking applies the identity transform to the selected revisions.
			Revisions.Instance.ApplyIdentityToSelected();
		}

		private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
		{
			// Unchecking restores the selected revisions' transforms;
			// SectionsSlider_PreviewMouseUp also triggers this when it clears the toggle.
			Revisions.Instance.RestoreTransformToSelected();
		}

	}
}
