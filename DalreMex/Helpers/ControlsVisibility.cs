/*
 * Static helpers that show or hide groups of tooth and bracket buttons on the application's main
 * window for the front, side and occlusal views. Each method reads the `Expert` and `Aligner`
 * flags (and, for two views, `ModelStatus.Section`) from `Application.Current.MainWindow`, which
 * must be a `MainWindow` or the cast throws. Buttons are only ever set, never toggled: callers
 * pass `Visibility.Visible` (the default) to show a group and `Collapsed` or `Hidden` to hide it.
 * Buttons outside the matching mode keep whatever visibility they had before.
 */
using System.Windows;
using System.Windows.Controls;

namespace DalreMex.Helpers
{
    public static class ControlsVisibility
    {
        public static void ShowFrontViewControls(Visibility visibility = Visibility.Visible)
        {
            if (((MainWindow)Application.Current.MainWindow).Aligner && ((MainWindow)Application.Current.MainWindow).MainViewModel.ModelStatus.Section != 0)
            {
            }
            // All front-view buttons change only in expert mode; outside it, calling this method
            // leaves every button as it was.
            if (((MainWindow)Application.Current.MainWindow).Expert)
            {
                ((MainWindow)Application.Current.MainWindow).ToothUpBn.Visibility = visibility;
                ((MainWindow)Application.Current.MainWindow).ToothDownBn.Visibility = visibility;
                ((MainWindow)Application.Current.MainWindow).ToothRightBn.Visibility = visibility;
                ((MainWindow)Application.Current.MainWindow).ToothRotateRightBn.Visibility = visibility;
                ((MainWindow)Application.Current.MainWindow).ToothLeftBn.Visibility = visibility;
                ((MainWindow)Application.Current.MainWindow).ToothRotateLeftBn.Visibility = visibility;
                ((MainWindow)Application.Current.MainWindow).ReapplyBracketBn.Visibility = visibility;
                ((MainWindow)Application.Current.MainWindow).DeleteBracketBn.Visibility = visibility;
                // Penetration and scaling buttons change only when both `Expert` and `Aligner` are
                // set, because this check sits inside the expert branch.
                if (((MainWindow)Application.Current.MainWindow).Aligner)
                {
                    ((MainWindow)Application.Current.MainWindow).PenetrateLessBn.Visibility = visibility;
                    ((MainWindow)Application.Current.MainWindow).PenetrateMoreBn.Visibility = visibility;
                    ((MainWindow)Application.Current.MainWindow).ScaleXBn.Visibility = visibility;
                    ((MainWindow)Application.Current.MainWindow).ScaleYBn.Visibility = visibility;
                    ((MainWindow)Application.Current.MainWindow).ScaleZBn.Visibility = visibility;
                }
            }
        }

        public static void ShowSideViewControls(Visibility visibility = Visibility.Visible)
        {
            // Because of the `else if`, an aligner model with a non-zero section leaves the
            // side-view buttons untouched, even in expert mode.
            if (((MainWindow)Application.Current.MainWindow).Aligner && ((MainWindow)Application.Current.MainWindow).MainViewModel.ModelStatus.Section != 0)
            {
            }
            else if (((MainWindow)Application.Current.MainWindow).Expert)
            {
                ((MainWindow)Application.Current.MainWindow).ToothUpSideViewBn.Visibility = visibility;
                ((MainWindow)Application.Current.MainWindow).ToothDownSideViewBn.Visibility = visibility;
            }
        }

        public static void ShowOcclusalViewControls(Visibility visibility = Visibility.Visible)
        {
            // Occlusal buttons change only in expert mode without an aligner; with an aligner they
            // keep their previous visibility.
            if (((MainWindow)Application.Current.MainWindow).Expert && !((MainWindow)Application.Current.MainWindow).Aligner)
            {
                ((MainWindow)Application.Current.MainWindow).ToothLeftOcclusalBn.Visibility = visibility;
                ((MainWindow)Application.Current.MainWindow).ToothRightOcclusalViewBn.Visibility = visibility;
            }
        }
    }
}
