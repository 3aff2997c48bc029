// Stand-in for FontAwesome.WPF (not served by any registry here): an Image showing one of the icons used.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.fontawesome.io/icons/", "FontAwesome.WPF")]

namespace FontAwesome.WPF
{
    /// <summary>
    /// This stub has only six icons besides None, drawn from hand-made paths. FontAwesome.WPF lists
    /// its whole icon set and draws each icon from the font's glyph.
    /// </summary>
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
        // The icons drawn on a 16 x 16 grid; F0 (even-odd) cuts the chevron out of the circle.
        private static readonly Dictionary<FontAwesomeIcon, string> Shapes = new Dictionary<FontAwesomeIcon, string>
        {
            { FontAwesomeIcon.AngleDown, "M 2,6 L 4,4 L 8,8 L 12,4 L 14,6 L 8,12 Z" },
            { FontAwesomeIcon.AngleUp, "M 2,10 L 8,4 L 14,10 L 12,12 L 8,8 L 4,12 Z" },
            { FontAwesomeIcon.ChevronCircleDown, "F0 M 0,8 A 8,8 0 1 1 16,8 A 8,8 0 1 1 0,8 Z M 3,6.5 L 4.5,5 L 8,8.5 L 11.5,5 L 13,6.5 L 8,11.5 Z" },
            { FontAwesomeIcon.ChevronCircleUp, "F0 M 0,8 A 8,8 0 1 1 16,8 A 8,8 0 1 1 0,8 Z M 3,9.5 L 8,4.5 L 13,9.5 L 11.5,11 L 8,7.5 L 4.5,11 Z" },
            { FontAwesomeIcon.Pause, "M 2,1 H 6.5 V 15 H 2 Z M 9.5,1 H 14 V 15 H 9.5 Z" },
            { FontAwesomeIcon.Play, "M 3,1 L 15,8 L 3,15 Z" }
        };

        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(FontAwesomeIcon),
            typeof(ImageAwesome), new PropertyMetadata(FontAwesomeIcon.None, Redraw));

        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush),
            typeof(ImageAwesome), new PropertyMetadata(Brushes.Black, Redraw));

        public FontAwesomeIcon Icon
        {
            get { return (FontAwesomeIcon)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        private static void Redraw(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var image = (ImageAwesome)d;
            image.Source = Shapes.TryGetValue(image.Icon, out var shape)
                ? new DrawingImage(new GeometryDrawing(image.Foreground, null, Geometry.Parse(shape)))
                : null;
        }
    }
}
