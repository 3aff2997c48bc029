using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace DalreMex
{
    /// <summary>
    /// The tooth-width measures of the two measure views (MainWindow.CustomUpperVP and CustomLowerVP), one measure
    /// group each, saved with every stage of the export beside MainViewModel.MeasureVisual.
    /// </summary>
    public static class MeasureViewModel
    {
        public static List<MainViewModel.MeasureGroup> Models { get; } = new List<MainViewModel.MeasureGroup>
        {
            new MainViewModel.MeasureGroup(),
            new MainViewModel.MeasureGroup()
        };

        /// <summary>
        /// Saves the measures drawn in each measure view: all starts the lists again, otherwise the new ones are added.
        /// </summary>
        public static void SaveMeasureSegments(bool all = true)
        {
            // Runs synchronously on the UI thread, because the viewports are WPF elements; the
            // export can call this from another thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var viewPorts = MeasureViewPorts();
                for (var i = 0; i < Models.Count; i++)
                {
                    // When all is false, the existing segments stay, and the Except below skips
                    // those already saved, so repeated saves add no duplicates.
                    if (all)
                        Models[i].Segments.Clear();
                    // A missing view still has its list cleared when all is true; it just adds
                    // nothing.
                    if (viewPorts[i] == null)
                        continue;
                    // DefaultLights is a ModelVisual3D too, so it is filtered out to keep only the
                    // drawn measures.
                    var segments = viewPorts[i].ViewPort1.Children.OfType<ModelVisual3D>().Where(p => !(p is DefaultLights));
                    Models[i].Segments.AddRange(segments.Except(Models[i].Segments).ToList());
                }
            }));
        }

        /// <summary>
        /// Shows the stage being exported on the open measure windows.
        /// </summary>
        public static void Report(string valueString)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                foreach (var viewPort in MeasureViewPorts().Where(p => p != null && p.Tmeasures != null))
                {
                    viewPort.Tmeasures.Title = valueString;
                }
            }));
        }

        private static CustomViewPort[] MeasureViewPorts()
        {
            var window = (MainWindow)Application.Current.MainWindow;
            // Index 0 is the upper view and index 1 the lower; this order must match Models.
            return new[] { window.CustomUpperVP, window.CustomLowerVP };
        }
    }
}
