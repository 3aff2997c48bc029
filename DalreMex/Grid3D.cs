/*
 * Draws a 2D grid on a Canvas laid over a HelixViewport3D, so its spacing follows the 3D view's
 * scale. Show projects the origin and a point GridWitdh away into screen space and uses their
 * pixel distance as the step. It draws horizontal lines and saves the step in _step1. ShowVertical
 * reuses that saved step, so Show must run first. Each method removes its earlier lines by name
 * through Hide before drawing.
 */
using HelixToolkit.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;

namespace DalreMex
{
	class Grid3D
	{
		public HelixViewport3D Vp { set; get; }
		public Size Limits { set; get; }
		public double GridWitdh { set; get; }

        public bool ShowGrid { set; get; }

		private double _rightMargin;
		public double RightMargin
		{
			get { return _rightMargin; }
			// The stored margin is 5 more than the value set: setting 20 keeps 25.
			set { _rightMargin = value + 5; }
		}

		private int _step1;
		public int Show(Canvas myCanvas)
		{
			Hide(myCanvas, "lineH");

			// Draw Horizontal or y lines.
			var camera = (OrthographicCamera)Vp.Camera;

			Point _CameraPos = Viewport3DHelper.Point3DtoPoint2D(Vp.Viewport, camera.Position);
			// Need the orgin position.
			Point _Center_Point = Viewport3DHelper.Point3DtoPoint2D(Vp.Viewport, new Point3D(0, 0, 0));
			Point _Other_Point = Viewport3DHelper.Point3DtoPoint2D(Vp.Viewport, new Point3D(0, GridWitdh, 0));
			int TestStep = (int)Math.Abs(_Center_Point.Y - _Other_Point.Y);
			// When the Y axis spans fewer than minStep pixels vertically on screen, the Z axis is
			// measured instead.
			if (TestStep < minStep)
			{
				_Center_Point = Viewport3DHelper.Point3DtoPoint2D(Vp.Viewport, new Point3D(0, 0, 0));
				_Other_Point = Viewport3DHelper.Point3DtoPoint2D(Vp.Viewport, new Point3D(0, 0, GridWitdh));
				TestStep = (int)Math.Abs(_Center_Point.Y - _Other_Point.Y);
			}
			_step1 = TestStep;

			// A step of exactly minStep (8) still counts as too fine: no lines are drawn and
			// ShowGrid becomes false.
			if (TestStep > minStep)
			{
				ShowGrid = true;
				double ylocation = _CameraPos.Y / TestStep;
				int start = 0;
				// The first line sits at the camera's Y remainder modulo the step. For example,
				// camera Y 250 with step 40 gives 250 − 6·40 = 10, so lines fall at 10, 50, 90…; a
				// camera Y of zero or less starts at 0.
				if (_CameraPos.Y > 0)
					start = ((int)(_CameraPos.Y - (Math.Truncate(ylocation) * TestStep)));

				for (var i = start; i < Limits.Height; i += TestStep)
				{
					if (i > Limits.Height)
					{
						break;
					}

					// The lineH prefix lets Hide find these lines. Hide matches by substring, so
					// it also removes DrawCenter's lineH_X_Axis and lineH_Y_Axis.
					Line myLine = new Line
					{
						Name = "lineH" + Math.Abs(i),
						Stroke = System.Windows.Media.Brushes.LightSteelBlue,
						X1 = 0,
						X2 = Limits.Width - RightMargin,
						Y1 = i,
						Y2 = i,
						StrokeThickness = 1
					};

					myCanvas.Children.Add(myLine);
				}
			}
			else
			{
                ShowGrid = false;
			}

			return (TestStep);
		}

		public int ShowVertical(Canvas myCanvas)
		{
			Hide(myCanvas, "lineV");

			// Draw Vertical or x lines.
			var camera = (OrthographicCamera)Vp.Camera;

			Point _CameraPos = Viewport3DHelper.Point3DtoPoint2D(Vp.Viewport, camera.Position);
			int TestStep = _step1;

			if (TestStep > minStep)
			{
				double xlocation = _CameraPos.X / TestStep;
				int start = 0;
				if (_CameraPos.X > 0)
					start = ((int)(_CameraPos.X - (Math.Truncate(xlocation) * TestStep)));

				// Vertical lines stop before the right margin, where the horizontal lines end.
				for (var i = start; i < Limits.Width - RightMargin; i += TestStep)
				{
					if (i > Limits.Width)
					{
						break;
					}

					Line myLine = new Line
					{
						Name = "lineV" + Math.Abs(i),
						Stroke = System.Windows.Media.Brushes.LightSteelBlue,
						X1 = i,
						X2 = i,
						Y1 = 0,
						Y2 = Limits.Height,
						StrokeThickness = 1
					};
					myCanvas.Children.Add(myLine);
				}
			}
			return (TestStep);
		}

		/// <summary>
		/// Removes every Line child whose Name contains the given text. Matches are gathered first
		/// because Children cannot change while it is being enumerated.
		/// </summary>
		public static void Hide(Canvas myCanvas, string name)
		{
			//Remove any old grid lines in the view's canvas.
			var itemsToRemove = new List<Line>();
			foreach (var child in myCanvas.Children)
			{
				if (child is Line)
				{
					Line myLine = (Line)child;
					if (myLine.Name.Contains(name))
					{
						itemsToRemove.Add(myLine);
					}
				}
			}
			foreach (var child in itemsToRemove)
			{
				myCanvas.Children.Remove(child);
			}
		}

		int minStep = 8;

		/// <summary>
		/// Draws a red cross at the canvas centre with arms step pixels long each way. Both names
		/// contain Axis, so the opening Hide replaces an earlier cross.
		/// </summary>
		private void DrawCenter(Canvas myCanvas, double step)
		{
			Hide(myCanvas, "Axis");
			// Need the orgin position.
			Point _Center_Point = Viewport3DHelper.Point3DtoPoint2D(Vp.Viewport, new Point3D(0, 0, 0));
			Point pp = new Point(myCanvas.ActualWidth / 2, myCanvas.ActualHeight / 2);

			Line myLine1 = new Line
			{
				Name = "lineH_X_Axis",
				Stroke = System.Windows.Media.Brushes.Red,
				X1 = pp.X - step,
				Y1 = pp.Y,
				X2 = pp.X + step,
				Y2 = pp.Y,
				StrokeThickness = 1
			};

			Line myLine2 = new Line
			{
				Name = "lineH_Y_Axis",
				Stroke = System.Windows.Media.Brushes.Red,
				X1 = pp.X,
				Y1 = pp.Y - step,
				X2 = pp.X,
				Y2 = pp.Y + step,
				StrokeThickness = 1
			};

			myCanvas.Children.Add(myLine1);
			myCanvas.Children.Add(myLine2);
		}

	}
}
