// Stand-in for HelixToolkit.Wpf's TouchMode (not served by any registry here).
namespace HelixToolkit.Wpf
{
    public enum TouchMode
    {
        Hover
    }
}
