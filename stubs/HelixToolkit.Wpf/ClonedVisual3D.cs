// Stand-in for HelixToolkit.Wpf's ClonedVisual3D (not served by any registry here): shows an independent copy of another visual.
using System.Windows;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class ClonedVisual3D : ModelVisual3D
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            "Source", typeof(Visual3D), typeof(ClonedVisual3D), new PropertyMetadata(null, (d, e) => ((ClonedVisual3D)d).OnSourceChanged()));

        public Visual3D Source
        {
            get { return (Visual3D)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        // Copies the source's content and child visuals again.
        protected virtual void OnSourceChanged()
        {
            Children.Clear();
            var source = Source as ModelVisual3D;
            Content = source?.Content?.Clone();
            if (source == null)
            {
                return;
            }

            foreach (var child in source.Children)
            {
                Children.Add(new ClonedVisual3D { Source = child, Transform = child.Transform?.Clone() });
            }
        }
    }
}
