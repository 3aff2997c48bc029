/*
 * Runs a WPF tooth chart in which each tooth is a Button paired with an Image whose name is "I"
 * plus the button's name. Each tooth image is cut from one of three full-chart PNG sheets. The
 * field allTeeth holds the sheet loaded by the latest SelectImageSource call, and getButtomImage
 * crops from it, so the sheet must be chosen before every crop. Mouse and click handlers track
 * per-tooth selection in buttonPressed, re-crop the tooth's image, and pass the chosen tooth to
 * the main window. Tab focus handlers switch the main window's curve and measure overlays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Data;
using System.Drawing.Imaging;
using System.Windows.Media;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using Size = System.Drawing.Size;

namespace DalreMex
{
    /// <summary>
    /// Interaction logic for ReportsBox.xaml
    /// </summary>
    public partial class ReportsBox : UserControl
    {
        /// <summary>
        /// Picks which full-chart sheet SelectImageSource loads: plain, glowing or
        /// glowing-selected.
        /// </summary>
        private enum ButtonState : int
        {
            Normal,
            Hover,
            Select
        };

        /// <summary>
        /// Current source sheet; each SelectImageSource call replaces it, and getButtomImage reads
        /// whichever sheet was loaded last.
        /// </summary>
        private Image allTeeth;
        /// <summary>
        /// Top-left pixel corner of each tooth in the sheet, keyed by image name; "IUR0", "IUL7",
        /// "ILR0" and "ILL7" have no control and serve only as the far edge of the outermost tooth
        /// of each half.
        /// </summary>
        private Dictionary<string,Point> ICoords;
        /// <summary>
        /// Selection flag per button name (no "I" prefix); an absent key is treated as not selected
        /// and is added by the mouse handlers.
        /// </summary>
        private Dictionary<string,bool> buttonPressed =  new Dictionary<string,bool>();
        /// <summary>
        /// Tooth images keyed by their "I"-prefixed name, so a handler can reach a button's image
        /// as "I" + button.Name.
        /// </summary>
        private Dictionary<string, FrameworkElement> controls = new Dictionary<string, FrameworkElement>();
        /// <summary>
        /// Bottom pixel row of the upper-arch crop; the crop height of an upper tooth is this minus
        /// its corner Y.
        /// </summary>
        private const int UpperButomY=185;
        private const int LowerButomY=360;
        /// <summary>
        /// Main window that receives the chosen tooth and overlay switches; it must be set before
        /// the mouse and click handlers run, because they read it without a null check.
        /// </summary>
        public MainWindow mainWindow
        {
            get;set;
        }



        /// <summary>
        /// Loads the plain sheet before any crop, because getButtomImage reads allTeeth and would
        /// fail while it is still null.
        /// </summary>
        public ReportsBox()
        {
            this.InitializeComponent();
            this.SelectImageSource(ButtonState.Normal);
            // Right-half entries use the neighbour one lower and left-half entries the neighbour
            // one higher to find their width, hence the extra 0 and 7 entries.
            ICoords = new Dictionary<string, Point> { 
            {IUR6.Name, new Point(152,53)}, {IUR5.Name, new Point(216,53)}, {IUR4.Name, new Point(262,53)}, {IUR3.Name, new Point(306,53)}, {IUR2.Name, new Point(355,53)}, {IUR1.Name, new Point(399,53)},{ "IUR0",new Point(450,53)}, 
            {IUL6.Name, new Point(684,53)}, {IUL5.Name, new Point(639,53)}, {IUL4.Name, new Point(594,53)}, {IUL3.Name, new Point(544,53)}, {IUL2.Name, new Point(500,53)}, { IUL1.Name, new Point(450, 53)},{"IUL7",new Point(746,53)}, 
            {ILR6.Name, new Point(150,220)}, {ILR5.Name, new Point(219,220)}, {ILR4.Name, new Point(267,220)}, { ILR3.Name, new Point(316,220)}, { ILR2.Name, new Point(361,220)}, { ILR1.Name, new Point(402,220)},{"ILR0",new Point(444,220)}, 
            {ILL6.Name, new Point(682,220)}, {ILL5.Name, new Point(632,220)}, {ILL4.Name, new Point(586,220)}, {ILL3.Name, new Point(538,220)}, { ILL2.Name, new Point(498,220)}, { ILL1.Name, new Point(456,220)},{"ILL7",new Point(747,220)}};
            #region asignar imagenes
            // Each tooth is cropped from the plain sheet, stretched to fill its control and
            // registered in controls; only numbers 1 to 6 get controls, because 0 and 7 are edge
            // markers.
            IUR1.Source = getButtomImage(IUR1.Name);
            IUR1.Stretch = System.Windows.Media.Stretch.Fill;
            controls.Add(IUR1.Name, IUR1);
            IUR2.Source = getButtomImage(IUR2.Name);
            IUR2.Stretch = System.Windows.Media.Stretch.Fill;
            controls.Add(IUR2.Name, IUR2);
            IUR3.Source = getButtomImage(IUR3.Name);
            IUR3.Stretch = System.Windows.Media.Stretch.Fill;
            controls.Add(IUR3.Name, IUR3);
            IUR4.Source = getButtomImage(IUR4.Name);
            IUR4.Stretch = System.Windows.Media.Stretch.Fill;
            controls.Add(IUR4.Name, IUR4);
            IUR5.Source = getButtomImage(IUR5.Name);
            IUR5.Stretch = System.Windows.Media.Stretch.Fill;
            controls.Add(IUR5.Name, IUR5);
            IUR6.Source = getButtomImage(IUR6.Name);
            IUR6.Stretch = System.Windows.Media.Stretch.Fill;
            controls.Add(IUR6.Name, IUR6);
            IUL1.Source = getButtomImage(IUL1.Name);
            IUL1.Stretch = System.Windows.Media.Stretch.Fill;
            controls.Add(IUL1.Name, IUL1);
            IUL2.Source = getButtomImage(IUL2.Name);
            IUL2.Stretch = System.Windows.Media.Stretch.Fill;
            controls.Add(IUL2.Name, IUL2);
            IUL3.Source = getButtomImage(IUL3.Name);
            IUL3.Stretch = System.Windows.Media.Stretch.Fill;
            controls.Add(IUL3.Name, IUL3);
            IUL4.Source = getButtomImage(IUL4.Name);
            IUL4.Stretch = System.Windows.Media.Stretch.Fill;
            controls.Add(IUL4.Name, IUL4);
            IUL5.Source = getButtomImage(IUL5.Name);
            IUL5.Stretch = System.Windows.Media.Stretch.Fill;
            controls.Add(IUL5.Name, IUL5);
            IUL6.Source = getButtomImage(IUL6.Name);
            IUL6.Stretch = System.Windows.Media.Stretch.Fill;
            controls.Add(IUL6.Name, IUL6);
            ILR1.Source = getButtomImage(ILR1.Name);
            ILR1.Stretch = System.Windows.Media.Stretch.Fill;
            controls.Add(ILR1.Name, ILR1);
            ILR2.Source = getButtomImage(ILR2.Name);
            ILR2.Stretch = System.Windows.Media.Stretch.Fill;
            controls.Add(ILR2.Name, ILR2);
            ILR3.Source = getButtomImage(ILR3.Name);
            ILR3.Stretch = System.Windows.Media.Stretch.Fill;
            controls.Add(ILR3.Name, ILR3);
            ILR4.Source = getButtomImage(ILR4.Name);
            ILR4.Stretch = System.Windows.Media.Stretch.Fill;
            controls.Add(ILR4.Name, ILR4);
            ILR5.Source = getButtomImage(ILR5.Name);
            ILR5.Stretch = System.Windows.Media.Stretch.Fill;
            controls.Add(ILR5.Name, ILR5);
            ILR6.Source = getButtomImage(ILR6.Name);
            ILR6.Stretch = System.Windows.Media.Stretch.Fill;
            controls.Add(ILR6.Name, ILR6);
            ILL1.Source = getButtomImage(ILL1.Name);
            ILL1.Stretch = System.Windows.Media.Stretch.Fill;
            controls.Add(ILL1.Name, ILL1);
            ILL2.Source = getButtomImage(ILL2.Name);
            ILL2.Stretch = System.Windows.Media.Stretch.Fill;
            controls.Add(ILL2.Name, ILL2);
            ILL3.Source = getButtomImage(ILL3.Name);
            ILL3.Stretch = System.Windows.Media.Stretch.Fill;
            controls.Add(ILL3.Name, ILL3);
            ILL4.Source = getButtomImage(ILL4.Name);
            ILL4.Stretch = System.Windows.Media.Stretch.Fill;
            controls.Add(ILL4.Name, ILL4);
            ILL5.Source = getButtomImage(ILL5.Name);
            ILL5.Stretch = System.Windows.Media.Stretch.Fill;
            controls.Add(ILL5.Name, ILL5);
            ILL6.Source = getButtomImage(ILL6.Name);
            ILL6.Stretch = System.Windows.Media.Stretch.Fill;
            controls.Add(ILL6.Name, ILL6);


            #endregion
        }

        /// <summary>
        /// Space tab shows the curves, hides the measures and asks the main window to refresh its
        /// measure data.
        /// </summary>
        private void Space_GotFocus(object sender, RoutedEventArgs e)
        {
            if (mainWindow != null)
            {
                mainWindow.ShowCurves = true;
                mainWindow.ShowMeasures = false;
                mainWindow.UpdateMeasureData();
            }
        }
        
        /// <summary>
        /// Tooth-width tab shows measures and hides curves, without refreshing the data.
        /// </summary>
        private void TeethWidth_GotFocus(object sender, RoutedEventArgs e)
        {            
            if (mainWindow != null)
            {
                mainWindow.ShowCurves = false;
                mainWindow.ShowMeasures = true;
            }
        }

        

        /// <summary>
        /// Method that handles the button Click
        /// </summary>
        /// <param name="sender">The button that Fire the event</param>
        /// <param name="e">The args</param>
        private void UR1_Click(object sender, RoutedEventArgs e)
        {
            // Button names are expected as "UR1", "IL3" and similar, so that "I" + Name finds both
            // an ICoords entry and a control.
            Button button = (Button)sender;
            Image imButon;
            if (buttonPressed.ContainsKey(button.Name))
            {
                // Unselected tooth: select it and make it the main window's current tooth.
                if (buttonPressed[button.Name] == false)
                {

                    SelectImageSource(ButtonState.Select);
                    buttonPressed[button.Name] = true;
                    this.mainWindow.ToothName = button.Name;
                }
                else
                {
                    // Selected tooth with Shift held: asks before removing; only Yes deselects and
                    // removes the measure, while No or Cancel just keep it as the current tooth.
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                    {
                        MessageBoxResult result = MessageBox.Show(string.Format("Do you want to remove meassure of tooth {0}?", button.Name), "Remove Measure", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                        if (result == MessageBoxResult.Yes)
                        {
                            SelectImageSource(ButtonState.Normal);
                            buttonPressed[button.Name] = false;
                            this.mainWindow.RemoveToothMeassure(button.Name);
                        }
                        else
                        {
                            this.mainWindow.ToothName = button.Name;
                        }
                    }
                    else
                    {
                        this.mainWindow.ToothName = button.Name;
                    }
                }
            }
            else
            {
                // Tooth never hovered before: marked selected, but ToothName is not set on this
                // path.
                SelectImageSource(ButtonState.Select);
                buttonPressed.Add(button.Name, true);
            }

            // Re-crops from whichever sheet the branch above loaded, so the image matches the new
            // state.
            imButon = (Image)controls["I" + button.Name];
            imButon.Source = getButtomImage("I" + button.Name);
        }




        /// <summary>
        /// Method that handles the enter Mouse Event
        /// </summary>
        /// <param name="sender">The button that fire the event</param>
        /// <param name="e">The Args</param>
        private void UR1_MouseEnter(object sender, MouseEventArgs e)
        {
            Button button = (Button)sender;
            button.ToolTip = button.Name;
            // Looks up a recorded measure by exact name; when one exists, the plain tooltip set
            // above is replaced by a three-line panel with the measure and the Shift hint.
            if (this.mainWindow.Teeth.Count > 0)
            {
                ToothWidth tooth = this.mainWindow.Teeth.Where(p => p.Name.Equals(button.Name)).FirstOrDefault();
                if (tooth != null)
                {
                    button.ToolTip = "Tooth: " + button.Name + "\nMeasure: " + tooth.ToothSize + "\nHold Shift to remove it";
                    StackPanel panel = new StackPanel();
                    panel.Children.Add(new TextBlock() { Text = "Tooth: " + button.Name });
                    panel.Children.Add(new TextBlock() { Text = "Measure: " + tooth.ToothSize });
                    panel.Children.Add(new TextBlock() { Text = "Hold Shift to Remove This Measurement", FontWeight = FontWeights.Bold });
                    button.ToolTip = panel;
                }
            }
            Image imButon;
            // Selected teeth keep the selected look on hover; all others glow.
            if (buttonPressed.ContainsKey(button.Name))
            {
                if (buttonPressed[button.Name] == false)
                {
                    SelectImageSource(ButtonState.Hover);

                }
                else
                {
                    SelectImageSource(ButtonState.Select);
                }
            }
            else
            {
                SelectImageSource(ButtonState.Hover);
                // First contact with a tooth records it as not selected, so later clicks take the
                // "pressed or not" path.
                buttonPressed.Add(button.Name, false);
            }
            imButon = (Image)controls["I" + button.Name];
            imButon.Source = getButtomImage("I" + button.Name);

        }

        /// <summary>
        /// Method that handles the Mouse Leave Event
        /// </summary>
        /// <param name="sender">The button that fire the event</param>
        /// <param name="e">The args</param>
        private void UR1_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the look for the tooth's current selection flag when the pointer leaves it.
            Button button = (Button)sender;

            Image imButon;
            if (buttonPressed.ContainsKey(button.Name))
            {
                if (buttonPressed[button.Name] == true)
                {
                    SelectImageSource(ButtonState.Select);
                }
                else
                {
                    SelectImageSource(ButtonState.Normal);
                }
            }
            else
            {
                SelectImageSource(ButtonState.Normal);
                buttonPressed.Add(button.Name, false);
            }
            imButon = (Image)controls["I" + button.Name];
            imButon.Source = getButtomImage("I" + button.Name);
        }

        /// <summary>
        /// Method that select the image of the buttons
        /// </summary>
        /// <param name="state">The state of the buttons</param>
        private void SelectImageSource(ButtonState state)
        {
            // Each call decodes a new BitmapImage from the application resources and replaces
            // allTeeth.
            if (state == ButtonState.Normal)
            {
                allTeeth = new Image() { Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/teeth.png")) };
            }
            else if (state == ButtonState.Hover)
            {
                allTeeth = new Image() { Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/teeth-glow.png")) };
            }
            else
            {
                allTeeth = new Image() { Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/teeth-glow-selected1.png")) };
            }
        }


        private BitmapImage getButtomImage(string imageIndex)
        {
            // Expects a three-letter prefix followed by an integer, e.g. "IUR3" gives prefix "IUR"
            // and number 3; other formats make int.Parse throw.
            int indexNum = int.Parse(imageIndex.Substring(3));
            string indexText = imageIndex.Substring(0, 3);
            string otherString = "";
            // Right-half teeth take their width from the neighbour one lower, e.g. IUR3 uses IUR2:
            // 355 - 306 = 49 pixels; left-half teeth use the neighbour one higher, e.g. IUL3 uses
            // IUL4: 594 - 544 = 50.
            if (indexText.Equals("IUR") || indexText.Equals("ILR"))
            {
                otherString = indexText + (indexNum - 1);
            }
            else
            {
                otherString = indexText + (indexNum + 1);
            }

            BitmapImage bitmapImage = (BitmapImage)allTeeth.Source;
            int width = (int)(ICoords[otherString].X - ICoords[imageIndex].X);
            int height = 0;
            // Corners above UpperButomY belong to the upper arch: Y 53 gives 185 - 53 = 132; lower
            // corners at Y 220 give 360 - 220 = 140.
            if (ICoords[imageIndex].Y < UpperButomY)
                height = (int)(UpperButomY - ICoords[imageIndex].Y);
            else
                height = (int)(LowerButomY - ICoords[imageIndex].Y);

            Size imageSize = new Size(width, height);
            // Crops that rectangle, anchored at the tooth's corner, from the current sheet.
            BitmapImage resultImage = ClipRectangularPortion(bitmapImage, ICoords[imageIndex], imageSize);


            return resultImage;

        }

        /// <summary>
        /// Crops a rectangle from a WPF bitmap by round-tripping through GDI+ and returns a new
        /// BitmapImage of exactly imageSize.
        /// </summary>
        private BitmapImage ClipRectangularPortion(BitmapImage bitmapImage, Point corner, Size imageSize)
        {
            Bitmap cloneBitmap = new Bitmap(imageSize.Width, imageSize.Height);
            Rectangle cloneRect = new Rectangle(new System.Drawing.Point((int)corner.X, (int)corner.Y), imageSize);
            // The rectangle must lie inside the sheet for Clone to succeed.
            using (Bitmap originalBitmap = ToBitmap(bitmapImage))
            {
                using (Bitmap clonedBitmap = originalBitmap.Clone(cloneRect, originalBitmap.PixelFormat))
                {
                    using (TextureBrush tb = new TextureBrush(clonedBitmap))
                    {
                        using (Graphics g = Graphics.FromImage(cloneBitmap))
                        {
                            // Paints the cloned region through a texture brush into a fresh bitmap
                            // of the requested size, starting at its origin.
                            g.FillRectangle(tb, 0, 0, imageSize.Width, imageSize.Height);
                        }
                    }
                }
            }

            return ToBitmapImage(cloneBitmap); ;
        }



        /// <summary>
        /// Converts a GDI+ bitmap to a WPF BitmapImage by saving it as PNG into memory.
        /// </summary>
        private BitmapImage ToBitmapImage(Bitmap bitmap)
        {
            BitmapImage bitmapImage = new BitmapImage();

            using (MemoryStream memoryStream = new MemoryStream())
            {
                bitmap.Save(memoryStream, ImageFormat.Png);

                // Save leaves the stream at its end, so it is rewound before WPF reads it.
                memoryStream.Position = 0;

                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memoryStream;
                // OnLoad decodes fully during EndInit, so the image stays usable after the stream
                // is disposed at the end of the using block.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
            }

            return bitmapImage;
        }

        /// <summary>
        /// Converts a WPF bitmap to a GDI+ Bitmap by encoding it as BMP into memory.
        /// </summary>
        private Bitmap ToBitmap(BitmapImage bitmapImage)
        {

            using (MemoryStream outStream = new MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);
                // A Bitmap built from a stream needs that stream for its lifetime, so it is copied
                // into a stream-independent Bitmap before the using block closes the stream.
                Bitmap bitmap = new Bitmap(outStream);

                return new System.Drawing.Bitmap(bitmap);
            }
        }


        /// <summary>
        /// Shows the two arch lengths as text supplied by the caller.
        /// </summary>
        public void UpdateTBMeasures(string maxila, string mandible)
        {
            TBMaxillaLenght.Text = maxila;
            TBMandibleLenght.Text = mandible;
        }

        /// <summary>
        /// This tab, along with the arch, OB and measurements tabs, hides both overlays.
        /// </summary>
        private void TabItem_GotFocus(object sender, RoutedEventArgs e)
        {
            if (mainWindow != null)
            {
                mainWindow.ShowCurves = false;
                mainWindow.ShowMeasures = false;
            }
        }

        /// <summary>
        /// Bolton tab shows measures and refreshes the measure data like the Space tab, but keeps
        /// curves hidden.
        /// </summary>
        private void Bolton_GotFocus(object sender, RoutedEventArgs e)
        {
            if (mainWindow != null)
            {
                mainWindow.ShowCurves = false;
                mainWindow.ShowMeasures = true;
                mainWindow.UpdateMeasureData();
            }
        }

        private void Arch_GotFocus(object sender, RoutedEventArgs e)
        {
            if (mainWindow != null)
            {
                mainWindow.ShowCurves = false;
                mainWindow.ShowMeasures = false;
            }
        }

        private void OBItem_GotFocus(object sender, RoutedEventArgs e)
        {
            if (mainWindow != null)
            {
                mainWindow.ShowCurves = false;
                mainWindow.ShowMeasures = false;
            }
        }

        private void Measurements_GotFocus(object sender, RoutedEventArgs e)
        {
            if (mainWindow != null)
            {
                mainWindow.ShowCurves = false;
                mainWindow.ShowMeasures = false;
            }
        }


        /// <summary>
        /// Activate Glow over the selected object buttom
        /// </summary>
        /// <param name="Name">The name of the tooth</param>
        public void setButtonsImage(string Name)
        {
            // Marks a tooth selected from outside the chart; it leaves allTeeth on the selected
            // sheet.
            SelectImageSource(ButtonState.Select);
            if (controls.Count > 0)
            {
                // Substring match on the image name, e.g. "UR1" matches "IUR1"; when nothing
                // matches, the default pair has a null Key and nothing changes.
                KeyValuePair<string, FrameworkElement> el = controls.Where(p => p.Key.Contains(Name)).FirstOrDefault();
                string elementName = el.Key != null ? el.Key.Substring(1) : null;
                // Already selected teeth are left alone; otherwise the image is re-cropped from
                // the selected sheet and the flag is set under the name without the "I" prefix.
                if (el.Key != null && (!buttonPressed.ContainsKey(elementName) || !buttonPressed[elementName]))
                {
                    
                    Image image=(Image)el.Value;
                    image.Source = getButtomImage(el.Key);
                    buttonPressed[elementName] = true;
                }
            }
        }
    }
}
