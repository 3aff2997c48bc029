// Stand-in for HelixToolkit.Wpf's CameraRotationMode (not served by any registry here): how a drag turns the camera.
namespace HelixToolkit.Wpf
{
    public enum CameraRotationMode
    {
        Turntable,
        Trackball
    }
}
