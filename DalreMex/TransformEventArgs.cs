/*
 * Turns a screen-relative Direction into a world-space transform request. GetTranslateAxis
 * unprojects two viewport points and normalizes their difference, giving an axis that follows the
 * current camera. GetRotateAxis maps the direction to a rotation axis and sets RotationAngle. The
 * constructor picks one of the two by TransformType and scales the result by the main window's
 * MovementsSpeed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using static DalreMex.TheModel;


namespace DalreMex
{
    public class TransformEventArgs : System.EventArgs
    {
        public Vector3D TranslateVector3D { get; set; }

        public Viewport3D Viewport { get; set; }
        public TransformType TransformType { get; set; }
        public double RotationAngle { get; set; }
        public Direction Direction { get; set; }

        public TransformationOption TransformationOption { get; set; }

        public bool Manual { get; set; }

        public TransformEventArgs(Direction dir, TransformType type, Viewport3D viewport, TransformationOption transformationOption, ModelTypes modelType = ModelTypes.Bracket)
        {
            // Must be set before the axis helpers run, since both of them unproject through this
            // viewport.
            Viewport = viewport;
            // Assumes the application's main window is a MainWindow; otherwise the cast throws.
            var movementRatio = ((MainWindow)System.Windows.Application.Current.MainWindow).MovementsSpeed;
            var referDirection = type == TransformType.Translate ? GetTranslateAxis(dir) : GetRotateAxis(dir);
            // For translations the vector's length equals the speed, e.g. speed 0.5 with Up gives
            // a step 0.5 long; for Left and Right rotations the LookDirection length is multiplied
            // in as well.
            referDirection = referDirection * movementRatio;
            TranslateVector3D = referDirection;
            TransformType = type;
            Direction = dir;
            TransformationOption = transformationOption;
            ModelType = modelType;
        }

        public ModelTypes ModelType { get; set; }

        /// <summary>
        /// Also sets RotationAngle to plus or minus MovementsSpeed, so RotationAngle stays 0 when
        /// the constructor takes the translate path.
        /// </summary>
        public Vector3D GetRotateAxis(Direction dir)
        {
            var movementRatio = ((MainWindow)System.Windows.Application.Current.MainWindow).MovementsSpeed;
            Direction newDirecation = dir;
            // Each diagonal rotates about the other diagonal, and Up and Down rotate about the
            // screen Right axis; e.g. with speed 2, Up yields angle -2 and Down +2 about Right.
            switch (dir)
            {
                case Direction.UpLeft:
                    newDirecation = Direction.UpRight;
                    RotationAngle = -1 * movementRatio;
                    break;
                case Direction.DownRight:
                    newDirecation = Direction.UpRight;
                    RotationAngle = +1 * movementRatio;
                    break;
                case Direction.UpRight:
                    newDirecation = Direction.UpLeft;
                    RotationAngle = +1 * movementRatio;
                    break;
                case Direction.DownLeft:
                    newDirecation = Direction.UpLeft;
                    RotationAngle = -1 * movementRatio;
                    break;
                case Direction.Up:
                    newDirecation = Direction.Right;
                    RotationAngle = -1 * movementRatio;
                    break;
                case Direction.Down:
                    newDirecation = Direction.Right;
                    RotationAngle = +1 * movementRatio;
                    break;
                case Direction.Right:
                    RotationAngle = +1 * movementRatio;
                    break;
                case Direction.Left:
                    RotationAngle = -1 * movementRatio;
                    break;
            }
            var direction = GetTranslateAxis(newDirecation);
            // Left and Right rotate about the camera's LookDirection, which is not normalized
            // here; a camera that is not a ProjectionCamera makes the as-cast null, and the access
            // throws.
            if (dir == Direction.Left || dir == Direction.Right)
            {
                direction = (Viewport.Camera as ProjectionCamera).LookDirection;
            }
            return direction;
        }


        public Vector3D GetTranslateAxis(Direction dir)

        {
            // All four points start at the origin, so a Direction outside the eight cases leaves a
            // zero difference, and Normalize then yields NaN components.
            Point3D nearPoint = new Point3D();
            Point3D nearPoint1 = new Point3D();

            Point3D farPoint = new Point3D();
            Point3D farPoint1 = new Point3D();

            // Each case unprojects two nearby screen positions; screen y grows downward, so Up
            // runs from (0,1) to (0,0).
            switch (dir)
            {
                case Direction.Up:
                    Viewport3DHelper.Point2DtoPoint3D(Viewport, new Point(0, 1), out nearPoint, out nearPoint1);
                    Viewport3DHelper.Point2DtoPoint3D(Viewport, new Point(0, 0), out farPoint, out farPoint1);
                    break;
                case Direction.Down:
                    Viewport3DHelper.Point2DtoPoint3D(Viewport, new Point(0, 0), out nearPoint, out nearPoint1);
                    Viewport3DHelper.Point2DtoPoint3D(Viewport, new Point(0, 1), out farPoint, out farPoint1);
                    break;
                case Direction.Left:
                    Viewport3DHelper.Point2DtoPoint3D(Viewport, new Point(1, 0), out nearPoint, out nearPoint1);
                    Viewport3DHelper.Point2DtoPoint3D(Viewport, new Point(0, 0), out farPoint, out farPoint1);
                    break;
                case Direction.Right:
                    Viewport3DHelper.Point2DtoPoint3D(Viewport, new Point(0, 0), out nearPoint, out nearPoint1);
                    Viewport3DHelper.Point2DtoPoint3D(Viewport, new Point(1, 0), out farPoint, out farPoint1);
                    break;
                case Direction.UpLeft:
                    Viewport3DHelper.Point2DtoPoint3D(Viewport, new Point(1, 1), out nearPoint, out nearPoint1);
                    Viewport3DHelper.Point2DtoPoint3D(Viewport, new Point(0, 0), out farPoint, out farPoint1);
                    break;
                case Direction.DownRight:
                    Viewport3DHelper.Point2DtoPoint3D(Viewport, new Point(0, 0), out nearPoint, out nearPoint1);
                    Viewport3DHelper.Point2DtoPoint3D(Viewport, new Point(1, 1), out farPoint, out farPoint1);
                    break;
                case Direction.DownLeft:
                    Viewport3DHelper.Point2DtoPoint3D(Viewport, new Point(1, -1), out nearPoint, out nearPoint1);
                    Viewport3DHelper.Point2DtoPoint3D(Viewport, new Point(0, 0), out farPoint, out farPoint1);
                    break;
                case Direction.UpRight:
                    Viewport3DHelper.Point2DtoPoint3D(Viewport, new Point(0, 0), out nearPoint, out nearPoint1);
                    Viewport3DHelper.Point2DtoPoint3D(Viewport, new Point(1, -1), out farPoint, out farPoint1);
                    break;
            }

            // The difference of the two unprojected near points becomes a unit world-space
            // direction that follows the on-screen movement for the current camera.
            var result = farPoint - nearPoint;
            result.Normalize();
            return result;
        }
    }

}
