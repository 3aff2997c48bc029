/*
 * Represents an arch wire in the 3D viewport as paired left and right manipulator points on an
 * editable plane, and draws a tube through them. Points come from a user click, from ArchWireData
 * or from a cloud revision; each path builds the pairs, then CreatePlane, then RefreshWire, then
 * sets the wire transform. Moving the plane's CombinedManipulator re-derives the wire and point
 * transforms and redraws the tube. Three viewport toggles decide whether the plane manipulator,
 * the point manipulators and the tube are shown. The plane transform and point centers are saved
 * to and restored from cloud revisions through CloudWireRevision.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Xaml;
using DalreMex.Extensions;
using DalreMex.Modeling;
using HelixToolkit.Wpf;
using Newtonsoft.Json;
using Mindscape.Raygun4Net;

namespace DalreMex.Modeling
{
	public sealed class WireGalronexVisual3D : GalronexVisual3D, ICloudSaveable
	{
		public override void Show()
		{
			base.Show();

			ShowHideElements();
		}

		/// <summary>
		/// Each of the three elements is shown only when its toggle is checked and ShouldBeOnScreen
		/// is true, and is hidden otherwise, so calling this again after any state change is
		/// harmless.
		/// </summary>
		public void ShowHideElements()
		{
			if (GalronexViewPort.WirePlaneEditMode.IsChecked && ShouldBeOnScreen)
				GalronexViewPort.AddIfNotExist(Manipulator);
			else
				GalronexViewPort.RemoveIfExist(Manipulator);

			if (GalronexViewPort.ArchWireEditMode.IsChecked && ShouldBeOnScreen)
				AddManipulators();
			else
				RemoveManipulators();

			// Show/Hide Wire:
			if (GalronexViewPort.ShowWire.IsChecked && ShouldBeOnScreen)
				GalronexViewPort.AddIfNotExist(Tube);
			else
				GalronexViewPort.RemoveIfExist(Tube);
		}

		private void AddManipulators()
		{
			foreach (WireManipulatorVisual3D manipulator in Manipulators)
				manipulator.Paint();
		}

		private void RemoveManipulators()
		{
			foreach (WireManipulatorVisual3D manipulator in Manipulators)
				manipulator.Hide();
		}

		public WirePlaneGalronexVisual3D Plane { get; set; }

		public CombinedManipulator Manipulator { get; set; }

		/// <summary>
		/// The four toggle handlers subscribed here are removed in Dispose, so any handler added
		/// here needs a matching removal there.
		/// </summary>
		public WireGalronexVisual3D(int index, TheModel parentTheModel, GalronexViewPort galronexViewPort, Model3D content,
			TheModel.Arches arch) : base(index, parentTheModel, galronexViewPort, content)
		{
			LeftManipulators = new List<WireManipulatorVisual3D>();
			RightManipulators = new List<WireManipulatorVisual3D>();
			Manipulators = new List<WireManipulatorVisual3D>();
			Arch = arch;
			GalronexViewPort.WirePlaneEditMode.Checked += WirePlaneEditMode_Checked;
			GalronexViewPort.WirePlaneEditMode.Unchecked += WirePlaneEditMode_Unchecked;
			GalronexViewPort.ShowWire.Checked += ShowWireOnChecked;
			GalronexViewPort.ShowWire.Unchecked += ShowWire_Unchecked;
			Paint();
		}

		private void ShowWire_Unchecked(object sender, RoutedEventArgs e)
		{
			GalronexViewPort.RemoveIfExist(Tube);
		}

		private void ShowWireOnChecked(object sender, RoutedEventArgs routedEventArgs)
		{
			Show();
		}

		/// <summary>
		/// Turning off plane editing also turns off arch wire editing, so point manipulators are
		/// not left editable while the plane is locked.
		/// </summary>
		private void WirePlaneEditMode_Unchecked(object sender, RoutedEventArgs e)
		{
			if (GalronexViewPort.ArchWireEditMode.IsChecked)
				GalronexViewPort.ArchWireEditMode.IsChecked = false;
			GalronexViewPort.RemoveIfExist(Manipulator);
		}

		private void WirePlaneEditMode_Checked(object sender, RoutedEventArgs e)
		{
			GalronexViewPort.AddIfNotExist(Manipulator);
		}

		public void LoadStl(string path)
		{
			var reader = new StLReader();
			var model = reader.Read(path);

			// Only the first child model of the STL result becomes the content.
			Content = model.Children[0];
		}

		public List<WireManipulatorVisual3D> LeftManipulators { get; set; }
		public List<WireManipulatorVisual3D> RightManipulators { get; set; }

		/// <summary>
		/// Left and right points are paired by index, each pair starts at the saved plane
		/// transform, and only the left one's Transformed event triggers a redraw. Points are added
		/// before CreatePlane so the plane is sized to them, and CreatePlane runs before
		/// RefreshWire because the curve drawer is built on Plane.
		/// </summary>
		public void LoadManipulatorsFromArchWireData(ArchWireData data)
		{
			var leftPoints = data.LeftManipulators.ToList();
			var rightPoints = data.RightManipulators.ToList();
			for (int i = 0; i < leftPoints.Count; i++)
			{
				var left = new WireManipulatorVisual3D(leftPoints[i], ManipulatorType.Left, this);
				var right = new WireManipulatorVisual3D(rightPoints[i], ManipulatorType.Right, this);
				left.PartnerManipulator = right;
				left.Transform = new MatrixTransform3D(data.PlaneTransform);
				right.PartnerManipulator = left;
				right.Transform = new MatrixTransform3D(data.PlaneTransform);
				LeftManipulators.Add(left);
				RightManipulators.Add(right);
				Manipulators.Add(left);
				Manipulators.Add(right);
				left.Transformed += ChildManipulator_Transformed;
			}

			OriginalTransform3D2 = new MatrixTransform3D(data.PlaneTransform);
			CreatePlane($"{Arch}Plane", Arch == TheModel.Arches.Maxillary ? Colors.Orange : Colors.Blue,
				Arch == TheModel.Arches.Maxillary ? Colors.Green : Colors.Pink);
			RefreshWire();
			Transform = new MatrixTransform3D(data.PlaneTransform);
		}

		public MatrixTransform3D OriginalTransform3D2 { get; set; }

		public Point3D GetPointInWireByIndex(int index)
		{
			// Maps the tube path point at the given index through this wire's transform, giving
			// its position in scene space.
			return Transform.Transform(Drawer.Tube.Path[index]);
		}

		/// <summary>
		/// Sizes a thin box from the bounds of the existing manipulators, or from the teeth of the
		/// same arch when there are none. The box gets a CombinedManipulator with no Y rotation,
		/// pivoting on the plane center, and the new plane visual is registered with the main view
		/// model.
		/// </summary>
		public void CreatePlane(string name, Color manipulatorZColor, Color manipulatorYColor)
		{
			if (OriginalTransform3D2 == null)
				OriginalTransform3D2 = (MatrixTransform3D) Transform3D.Identity;
			var builder = new MeshBuilder();

			var group = new Model3DGroup();
			if (Manipulators.Count == 0)
			{
				var toothVisuals = MainViewModel.AllVisuals.OfType<ToothGalronexVisual3D>().Where(p => p.ParentTheModel.Arch == this.Arch);
				foreach (var tooth in toothVisuals)
				{
					group.Children.Add(tooth.Content.ToGeometryModel3D());
				}
			}
			else
				foreach (var wireManipulator in Manipulators)
				{
					group.Children.Add(wireManipulator.Content.ToGeometryModel3D());
				}

			// The box is padded by 20 on each side in X and Z and sits at mid-height in Y: bounds
			// starting at X 0 with width 60 give a box from X -20 with width 100.
			var site = new Point3D(group.Bounds.Location.X - 20, group.Bounds.Location.Y + group.Bounds.SizeY / 2,
				group.Bounds.Location.Z - 20);
			var size = new Size3D(group.Bounds.SizeX + 40, 0.05, group.Bounds.SizeZ + 40);
			var color =
				new SolidColorBrush(Color.FromArgb(50, 250, 192, 203)) {Opacity = 0.3};
			var material = MaterialHelper.CreateMaterial(color, 0);
			builder.AddBox(new Rect3D(site, size));
			var modelVisual3D =
				builder.ToModelVisual3D(material);
			modelVisual3D.GetGeometryModel3D().BackMaterial = material;
			var theModelBuilder = new TheModelBuilder(name, Arch, TheModel.ModelTypes.WirePlane);
			var plane = new WirePlaneGalronexVisual3D(0, theModelBuilder.TheModel, GalronexViewPort,
				modelVisual3D.VisualToModel3DGroup())
			{
				Content = modelVisual3D.Content,
				Location = site,
				Size = size
				,
				Transform = OriginalTransform3D2
				,
				Material = material
			};
			var manipulator = new CombinedManipulator()
			{
				TargetTransform = plane.Transform,
				Diameter = 50,
				InnerDiameter = 48
			};
			manipulator.translateXManipulator.Length = 30;
			manipulator.translateYManipulator.Length = 30;
			manipulator.translateZManipulator.Length = 40;
			manipulator.translateXManipulator.Diameter = 1;
			manipulator.translateYManipulator.Diameter = 1;
			manipulator.translateZManipulator.Diameter = 1;
			manipulator.translateZManipulator.Color = manipulatorZColor;
			manipulator.translateYManipulator.Color = manipulatorYColor;
			manipulator.rotateXManipulator.Material = MaterialHelper.CreateMaterial(new SolidColorBrush(manipulatorYColor), 0);
			manipulator.CanRotateY = false;
			manipulator.CanRotateZ = true;
			manipulator.Position = plane.OriginalCenter;
			manipulator.Bind(plane);
			manipulator.Pivot = plane.OriginalCenter;
			GalronexViewPort.MainWindow.MainViewModel.Model.Children.Add(manipulator);
			SetManipulator(manipulator);
			MainViewModel.AddGalronexVisual(theModelBuilder.AddVisualGetFinalTheModel(plane));
			Plane = plane;
		}

		public TheModel.Arches Arch { get; set; }

		/// <summary>
		/// A click on the selected wire adds a new left point and a right point mirrored across
		/// Center.X. For example, Center.X 10 and a click at X 4 give the mirror at X 16, since (10
		/// - 4) + 10 = 16.
		/// </summary>
		public override void GalronexViewPort_VisualSelected(object sender, VisualSelectedEventArgs e)
		{
			base.GalronexViewPort_VisualSelected(sender, e);
			if (IsSelected && e.Point.HasValue)
			{
				var oppPoint = e.Point.Value;
				oppPoint.X = Center.X - e.Point.Value.X;
				oppPoint.X = oppPoint.X + Center.X;
				var c1 = new WireManipulatorVisual3D(e.Point.Value, ManipulatorType.Left, this);
				var c2 = new WireManipulatorVisual3D(oppPoint, ManipulatorType.Right, this);
				c1.PartnerManipulator = c2;
				c2.PartnerManipulator = c1;
				Manipulators.Add(c1);
				LeftManipulators.Add(c1);
				Manipulators.Add(c2);
				RightManipulators.Add(c2);
				c1.Transformed += ChildManipulator_Transformed;
				RefreshWire();
			}
		}

		private void ChildManipulator_Transformed(object sender, EventArgs e)
		{
			RefreshWire();
		}

		/// <summary>
		/// Fewer than three left points leaves the current tube unchanged. Otherwise each point's X
		/// and Z form a 2D path: left points in order, then right points in reverse. Left L1, L2,
		/// L3 and right R1, R2, R3 give L1, L2, L3, R3, R2, R1, so the path runs along one side and
		/// back along the other.
		/// </summary>
		public void RefreshWire()
		{
			if (LeftManipulators.Count < 3)
				return;

			// A new drawer and tube are made on every refresh, and the old tube is removed from
			// the viewport first so only one copy is shown.
			Drawer = new CurveDrawer(GalronexViewPort, Plane, MainWindow);
			var list = new List<System.Windows.Point>();
			list.AddRange(LeftManipulators.Select(p => new System.Windows.Point(p.OriginalTransformCenter.X, p.OriginalTransformCenter.Z)));

			var rightCenter = RightManipulators.Select(p => new System.Windows.Point(p.OriginalTransformCenter.X, p.OriginalTransformCenter.Z)).ToList();
			var rightList = new List<System.Windows.Point>();
			for (var i = rightCenter.Count - 1; i >= 0; i--)
			{
				rightList.Add(rightCenter[i]);
			}
			list.AddRange(rightList);
			
			GalronexViewPort.RemoveIfExist(Tube);
			Tube = Drawer.Draw(list);
			Tube.Wire = this;
		}

		public ArchWireVisual3D Tube { get; set; }

		public CurveDrawer Drawer { get; set; }

		/// <summary>
		/// Each plane move rebuilds the wire transform from its original transform plus the
		/// plane's, moves every point manipulator the same way from its own original, moves
		/// brackets fixed to the wire when MovePlaneWithTooths is set, and then redraws the tube.
		/// Clones keep each combination separate from the plane's live transform.
		/// </summary>
		public void SetManipulator(CombinedManipulator manipulator)
		{
			Manipulator = manipulator;
			manipulator.Transform3DTransformed += (s, ea) =>
			{
				Transform = OriginalTransform3D.CombineTransform(Plane.Transform.Clone());
				foreach (WireManipulatorVisual3D c in Manipulators)
				{
					c.Transform = Plane.Transform.Clone().CombineTransform(c.OriginalTransform3D.Clone());
				}
				if (GalronexViewPort.MovePlaneWithTooths)
				{
					foreach (var it in ArchBrackets)
					{
						if (it.FixedToWire)
							it.TransformBracketToPlane();
					}
				}
				RefreshWire();
			};
		}

		public void PaintManipulators()
		{
			foreach (var manipulator in Manipulators)
			{
				manipulator.Paint();
			}
		}

		public List<WireManipulatorVisual3D> Manipulators { get; set; }

		/// <summary>
		/// The wire's own transform is the final one, with nothing else combined into it.
		/// </summary>
		public override Transform3D FinalTransform3D
		{
			get { return Transform; }
		}

		public override void Dispose()
		{
			base.Dispose();
			GalronexViewPort.WirePlaneEditMode.Checked -= WirePlaneEditMode_Checked;
			GalronexViewPort.WirePlaneEditMode.Unchecked -= WirePlaneEditMode_Unchecked;
			GalronexViewPort.ShowWire.Checked -= ShowWireOnChecked;
			GalronexViewPort.ShowWire.Unchecked -= ShowWire_Unchecked;

			GalronexViewPort.RemoveIfExist(Tube);
		}

		public CloudItemRevision GetCloudRevision()
		{
			// The object ID is "Wire" followed by the arch, and the revision keeps the plane
			// matrix and the untransformed centers of the left and right points.
			var revision = new CloudItemRevision
			{
				ObjectID = "Wire" + this.ParentTheModel.Arch,
				Revision = new CloudWireRevision
				{
					PlaneTransform3D = Plane.Transform.Value,
					LeftManipulators = LeftManipulators.Select(p => p.OriginalTransformCenter),
					RightManipulators = RightManipulators.Select(p => p.OriginalTransformCenter),
				}
			};
			return revision;
		}

		/// <summary>
		/// Accepts either a typed CloudWireRevision or an object whose text is its JSON. Only the
		/// plane transform is applied here; the points are rebuilt in LoadManipulatorsFromCloud.
		/// </summary>
		public void LoadCloudRevision(dynamic revision)
		{
			try
			{
				CloudWireRevision cloudWireRevision;
				if (revision is CloudWireRevision)
				{
					cloudWireRevision = revision;
				}
				else
				{
					cloudWireRevision =
						JsonConvert.DeserializeObject<CloudWireRevision>(revision.ToString());
				}
				if (cloudWireRevision != null)
				{
					Plane.Transform = new MatrixTransform3D(cloudWireRevision.PlaneTransform3D);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		public void RemoveCloudRevision()
		{
			// Clearing a revision puts the plane back to the identity transform.
			Plane.Transform = Transform3D.Identity;
		}

		public override bool ShouldBeOnScreen
		{
			get { return base.ShouldBeOnScreen; }
		}

		/// <summary>
		/// Follows the same order as LoadManipulatorsFromArchWireData, using the matrix and point
		/// lists from the revision. The revision may be a typed object or JSON text, as in
		/// LoadCloudRevision.
		/// </summary>
		public void LoadManipulatorsFromCloud(dynamic revision)
		{
			CloudWireRevision cloudWireRevision;
			if (revision is CloudWireRevision)
			{
				cloudWireRevision = revision;
			}
			else
			{
				cloudWireRevision =
					JsonConvert.DeserializeObject<CloudWireRevision>(revision.ToString());
			}
			var leftPoints = cloudWireRevision.LeftManipulators.ToList();
			var rightPoints = cloudWireRevision.RightManipulators.ToList();
			for (int i = 0; i < leftPoints.Count; i++)
			{
				var left = new WireManipulatorVisual3D(leftPoints[i], ManipulatorType.Left, this);
				var right = new WireManipulatorVisual3D(rightPoints[i], ManipulatorType.Right, this);
				left.PartnerManipulator = right;
				left.Transform = new MatrixTransform3D(cloudWireRevision.PlaneTransform3D);
				right.PartnerManipulator = left;
				right.Transform = new MatrixTransform3D(cloudWireRevision.PlaneTransform3D);
				LeftManipulators.Add(left);
				RightManipulators.Add(right);
				Manipulators.Add(left);
				Manipulators.Add(right);
				left.Transformed += ChildManipulator_Transformed;
			}

			OriginalTransform3D2 = new MatrixTransform3D(cloudWireRevision.PlaneTransform3D);
			CreatePlane($"{Arch}Plane", Arch == TheModel.Arches.Maxillary ? Colors.Orange : Colors.Blue,
				Arch == TheModel.Arches.Maxillary ? Colors.Green : Colors.Pink);
			RefreshWire();
			Transform = new MatrixTransform3D(cloudWireRevision.PlaneTransform3D);
		}
	}

	/// <summary>
	/// The data shape saved for a wire in a cloud revision and read back with Json.NET: the plane
	/// matrix plus the left and right point centers, matched by index.
	/// </summary>
	public class CloudWireRevision
	{
		public Matrix3D PlaneTransform3D { get; set; }
		public IEnumerable<Point3D> LeftManipulators { get; set; }
		public IEnumerable<Point3D> RightManipulators { get; set; }
	}
}
