/*
 * Plain holder for one cubic segment: two end points, two controls.
 */
namespace Bezier
{
    class BezierPath
    {
        public BezierPoint StartPoint;
        public BezierPoint EndPoint;
        public BezierPoint ControlPoint1;
        public BezierPoint ControlPoint2;
    }
}
