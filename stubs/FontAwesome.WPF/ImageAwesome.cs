// Stand-in for FontAwesome.WPF (not served by any registry here): an Image showing one of the icons used.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.fontawesome.io/icons/", "FontAwesome.WPF")]

namespace FontAwesome.WPF
{
    public enum FontAwesomeIcon
    {
        None,
        AngleDown,
        AngleUp,
        ChevronCircleDown,
        ChevronCircleUp,
        Pause,
        Play
    }

    public class ImageAwesome : Image
    {
        public FontAwesomeIcon Icon { get; set; }
    }
}
