// Stand-in for HelixToolkit.Wpf (not served by any registry here): maps its XAML namespace.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf", "HelixToolkit.Wpf")]
[assembly: XmlnsPrefix("http://helix-toolkit.org/wpf", "h")]
