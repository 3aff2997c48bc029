using System;
using System.Collections.Generic;
using System.Windows;
using DalreMex.Modeling;

namespace DalreMex
{
    public static class AlignerPanelManager
    {
        /// <summary>
        /// Takes the given teeth out of the aligner panel's teeth list (and its selection) before their aligners are saved again.
        /// </summary>
        public static void CleanToothTrees(IEnumerable<ToothGalronexVisual3D> teeth)
        {
            var mainWindow = (MainWindow)Application.Current.MainWindow;
            // The edit runs on the window's dispatcher, so callers on other threads can use this.
            // Invoke blocks until the removal is done.
            mainWindow.Dispatcher.Invoke(new Action(() =>
            {
                var list = mainWindow.AlignerPanel.AlignerTeeth;
                // The selection is cleared before the removals, so no removed tooth stays
                // selected.
                list.SelectedIndex = -1;
                foreach (var tooth in teeth)
                {
                    list.Items.Remove(tooth);
                }
            }));
        }
    }
}
