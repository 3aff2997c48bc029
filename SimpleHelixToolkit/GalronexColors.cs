using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace SimpleHelixToolkit
{
    public static class GalronexColors
    {
        /// <summary>
        /// The arch wire colours: the wire brushes the viewer recolours (#C8A666, #FFB88A, #D9CC82) and the drawn wire's
        /// diffuse and emissive colours. The viewer takes the entry five places on as the same wire, so each stands twice.
        /// </summary>
        public static IEnumerable<Color> ArchwireColors()
        {
            var colors = new[]
            {
                Color.FromRgb(0xC8, 0xA6, 0x66), Color.FromRgb(0xFF, 0xB8, 0x8A), Color.FromRgb(0xD9, 0xCC, 0x82),
                Color.FromRgb(230, 230, 230), Color.FromRgb(200, 200, 200)
            };
            // The five colours are yielded twice, ten in all, so entries i and i + 5 are the same
            // colour.
            return colors.Concat(colors);
        }
    }
}
