// Stand-in for HelixToolkit.Wpf's CameraHelper (not served by any registry here): sets and animates the camera.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public static class CameraHelper
    {
        // animationTime in milliseconds (0: at once); width: the orthographic width to end with.
        public static void AnimateTo(ProjectionCamera camera, Point3D newPosition, Vector3D newDirection, Vector3D newUpDirection, double animationTime, double width)
        {
            var orthographic = camera as OrthographicCamera;
            var fromPosition = camera.Position;
            var fromDirection = camera.LookDirection;
            var fromUp = camera.UpDirection;
            camera.Position = newPosition;
            camera.LookDirection = newDirection;
            camera.UpDirection = newUpDirection;
            double fromWidth = orthographic != null ? orthographic.Width : 0;
            if (orthographic != null && width > 0)
            {
                orthographic.Width = width;
            }

            if (animationTime <= 0)
            {
                return;
            }

            var duration = new Duration(TimeSpan.FromMilliseconds(animationTime));
            camera.BeginAnimation(ProjectionCamera.PositionProperty, Ease(new Point3DAnimation(fromPosition, newPosition, duration)));
            camera.BeginAnimation(ProjectionCamera.LookDirectionProperty, Ease(new Vector3DAnimation(fromDirection, newDirection, duration)));
            camera.BeginAnimation(ProjectionCamera.UpDirectionProperty, Ease(new Vector3DAnimation(fromUp, newUpDirection, duration)));
            if (orthographic != null && width > 0)
            {
                orthographic.BeginAnimation(OrthographicCamera.WidthProperty, Ease(new DoubleAnimation(fromWidth, width, duration)));
            }
        }

        public static void AnimateTo(ProjectionCamera camera, Point3D newPosition, Vector3D newDirection, Vector3D newUpDirection, double animationTime, double width, Viewport3D viewport)
        {
            AnimateTo(camera, newPosition, newDirection, newUpDirection, animationTime, width);
        }

        public static void ChangeDirection(ProjectionCamera camera, Vector3D newLookDir, Vector3D newUpDirection)
        {
            var orthographic = camera as OrthographicCamera;
            ChangeDirection(camera, newLookDir, newUpDirection, 0, orthographic != null ? orthographic.Width : 0, null, camera.Position + camera.LookDirection);
        }

        public static void ChangeDirection(ProjectionCamera camera, Vector3D newLookDir, Vector3D newUpDirection, double animationTime, double width, Viewport3D viewport)
        {
            ChangeDirection(camera, newLookDir, newUpDirection, animationTime, width, viewport, camera.Position + camera.LookDirection);
        }

        // Looks at target from the new direction, at the camera's present distance.
        public static void ChangeDirection(ProjectionCamera camera, Vector3D newLookDir, Vector3D newUpDirection, double animationTime, double width, Viewport3D viewport, Point3D target)
        {
            var direction = newLookDir;
            direction.Normalize();
            direction *= camera.LookDirection.Length;
            AnimateTo(camera, target - direction, direction, newUpDirection, animationTime, width);
        }

        public static void ZoomExtents(ProjectionCamera camera, Viewport3D viewport, Point3D center, double radius, double animationTime = 0)
        {
            var direction = camera.LookDirection;
            direction.Normalize();
            double aspect = viewport.ActualHeight > 0 ? viewport.ActualWidth / viewport.ActualHeight : 1;
            var orthographic = camera as OrthographicCamera;
            double distance, width = 0;
            if (orthographic != null)
            {
                width = 2 * radius * Math.Max(1, aspect);
                distance = 3 * radius;
            }
            else
            {
                // The perspective distance here is the radius divided by the sine of the smaller
                // half field of view, so the camera stands farther back than in HelixToolkit,
                // which divides the radius by that half-angle's tangent; with a 45° field of view
                // and a square viewport this gives about 2.61 radii against 2.41.
                double tan = Math.Tan(((PerspectiveCamera)camera).FieldOfView * Math.PI / 360);
                distance = radius / Math.Sin(Math.Atan(Math.Min(tan, tan / aspect)));
            }

            AnimateTo(camera, center - direction * distance, direction * distance, camera.UpDirection, animationTime, width);
        }

        public static void ZoomExtents(this ProjectionCamera camera, Viewport3D viewport, double animationTime)
        {
            var bounds = Visual3DHelper.FindBounds(viewport.Children);
            if (bounds.IsEmpty)
            {
                return;
            }

            var size = new Vector3D(bounds.SizeX, bounds.SizeY, bounds.SizeZ);
            ZoomExtents(camera, viewport, bounds.Location + size / 2, Math.Max(size.Length / 2, 1e-3), animationTime);
        }

        private static T Ease<T>(T animation) where T : AnimationTimeline
        {
            animation.AccelerationRatio = 0.3;
            animation.DecelerationRatio = 0.5;
            animation.FillBehavior = FillBehavior.Stop;
            return animation;
        }
    }
}
