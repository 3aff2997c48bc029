/*
 * A note panel with a title, a text box, a collapse toggle and an optional save button that sends
 * the text to TemplateService. The MinimizeBN icon holds the state: ChevronCircleUp means expanded
 * and ChevronCircleDown means collapsed. Minimized, the toggle click and a title click all work
 * through that icon. The notes field keeps the last saved text, which TextTB_TextChanged compares
 * against. A 25 ms timer fades the control in while the mouse is over it and out after it leaves.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using HelixToolkit.Wpf;
using System.Windows.Threading;
using TemplateService = LanbeZa.TemplateService;

namespace DalreMex
{
	/// <summary>
	/// Interaction logic for NotesWindow.xaml
	/// </summary>
	public partial class NotesWindow : UserControl
    {
        #region variables 

        private bool mousein = false;
        /// <summary>
        /// Setting Notes does not update this baseline, so text loaded through Notes counts as
        /// changed unless this field holds the same text.
        /// </summary>
        public string notes = "";

        #endregion
        
        public NotesWindow()
		{
			InitializeComponent();

            DispatcherTimer dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 25);
            dispatcherTimer.Start();
		}


        public string Notes{
			get{return TextTB.Text;}
			set{TextTB.Text = value;}
		}

		private string _noteTitle {get;set;}
		public string NoteTitle
		{
			get{return _noteTitle;}
			set
			{
				_noteTitle = value;
				TitleTB.Text = value;
			}
		}  
		
		public bool Minimized{
			get{return (MinimizeBN.Icon == FontAwesome.WPF.FontAwesomeIcon.ChevronCircleDown)?true:false;}
            set
            {
                // The setter sets the opposite icon and then runs the click handler, which flips
                // it. For true: the icon becomes Up, the click collapses and sets Down, so the
                // getter reads true.
                if (value)
                {
                    MinimizeBN.Icon = FontAwesome.WPF.FontAwesomeIcon.ChevronCircleUp;
                }
                else
                {
                    MinimizeBN.Icon = FontAwesome.WPF.FontAwesomeIcon.ChevronCircleDown;
                }
                MinimizeBN_Click(null,null);
            }
		}

        private bool _canSave{get;set;}
        public bool CanSave
        {
            get
            {
                return _canSave;
            }
            set
            {
                _canSave = value;
                // In save mode the text box leaves room below for the save button and becomes
                // editable; otherwise it is read-only.
                if (value)
                {
                    SaveBN.Visibility = Visibility.Visible;
                    TextTB.Margin = new Thickness(2, 29, 2, 29);
                    TextRN.Margin = new Thickness(0, 27, 0, -2);
                    TextTB.IsReadOnly = false;

                }
                else
                {
                    SaveBN.Visibility = Visibility.Collapsed;
                    TextTB.Margin = new Thickness(2, 29, 2, 1);
                    TextTB.IsReadOnly = true;
                }
            }
        }


        private System.Windows.Media.Brush _noteBackground { get; set; }
        public System.Windows.Media.Brush NoteBackground
        {
            get
            {
                return _noteBackground;
            }
            set
            {
                _noteBackground = value; 
                TitleRn.Fill = value;
                TextRN.Fill = value;
            }
        }

        /// <summary>
        /// Collapsing hides the text and the save button; expanding shows the save button again
        /// only when CanSave is true.
        /// </summary>
        void MinimizeBN_Click(object sender, RoutedEventArgs e)
        {
            if (MinimizeBN.Icon == FontAwesome.WPF.FontAwesomeIcon.ChevronCircleUp)
            {
                TextRN.Visibility = Visibility.Collapsed;
                TextTB.Visibility = Visibility.Collapsed;
                SaveBN.Visibility = Visibility.Collapsed;
                MinimizeBN.Icon = FontAwesome.WPF.FontAwesomeIcon.ChevronCircleDown;
            }
            else
            {
                TextRN.Visibility = Visibility.Visible;
                TextTB.Visibility = Visibility.Visible;
                if (CanSave)
                {
                    SaveBN.Visibility = Visibility.Visible;
                }
                MinimizeBN.Icon = FontAwesome.WPF.FontAwesomeIcon.ChevronCircleUp;
            }
            
        }


        public int CaseID {get;set;}
        internal void SaveBN_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled during the call. On true, the saved text becomes the
            // baseline, so the button stays off until the next edit. On false, it is re-enabled so
            // the user can retry.
            SaveBN.IsEnabled = false;
            TemplateService.TemplateServiceClient proxy = new TemplateService.TemplateServiceClient();
            if (proxy.SaveCaseDoctorNotes(CaseID, TextTB.Text, "PASSWORD_PLACEHOLDER"))
            {
                notes = TextTB.Text;
            }
            else
            {
                SaveBN.IsEnabled = true;
            }
        }

        private void TextTB_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Saving is enabled when the text differs from a non-null baseline, or when there is
            // no baseline and the text is not empty. With the initial empty baseline, typing
            // enables it and clearing the text disables it again.
            if (((TextTB.Text != notes) & (notes != null)) || ((notes == null)& (TextTB.Text != "")))
            {
                SaveBN.IsEnabled = true;
            }
            else
            {
                SaveBN.IsEnabled = false;
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            mousein = true;
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            mousein = false;
        }

        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // The control fades in steps of 0.1 per tick, so a full change takes about seven
            // ticks. Dimming stops once opacity is not above 0.35, which from 1 ends near 0.3.
            if (mousein && Opacity < 1)
            {
                Opacity += 0.1;
            }
            else if (!mousein && Opacity > 0.35)
            {
                Opacity -= 0.1;
            }
        }

        private void TitleTB_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MinimizeBN_Click(null, null);
        }
	}


}
