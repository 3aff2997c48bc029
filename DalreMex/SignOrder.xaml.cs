using DalreMex.CompanyService;
using System;
using System.IO;
using Path = System.IO.Path;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Shapes;

namespace DalreMex
{
    public partial class SignOrder : Window
    {
        public SignOrder()
        {
            InitializeComponent();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            var client = new DalreMex.CompanyService.CompanyServiceClient();

            var appDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (File.Exists(Path.Combine(appDir, "Bribevel.log")) || File.Exists(Path.Combine(appDir, "DO.log")) || File.Exists(Path.Combine(appDir, "TALNONO.log")) ||
                client.ValudateCredentialsPassword(this.UserTB.Text, this.PasswordTB.Password, "<API_SECRET>"))
            {
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                MessageBox.Show("Username or Password are wrong, Please try again!");
                this.PasswordTB.Password = "";
            }
        }

        private void PasswordTB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                OKButton_Click(sender, e);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (File.Exists(Path.Combine((Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), "Bribevel.log")) ||
                File.Exists(Path.Combine((Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), "DO.log")) || File.Exists(Path.Combine((Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), "TALNONO.log")) ||
                File.Exists(Path.Combine((Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), "BrilaRen.log")) || File.Exists(Path.Combine((Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), "TalvatiaGP.log")) ||
                File.Exists(Path.Combine((Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), "TalvatiaGP.log")) ||
                File.Exists(Path.Combine((Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), "TalvatiaLab.log")))
            {

                OKButton.Content = "Accept";
                Title = "Accept the Terms and Conditions";

            }
            else
            {
                HLUrl.Visibility = System.Windows.Visibility.Collapsed;

                Terms.Visibility = System.Windows.Visibility.Collapsed;
                AcceptTermsLB.Visibility = System.Windows.Visibility.Collapsed;
                TermsLB.Visibility = System.Windows.Visibility.Collapsed;

                this.UserTB.Visibility = System.Windows.Visibility.Visible;
                this.UsernameLB.Visibility = System.Windows.Visibility.Visible;
                this.PasswordLB.Visibility = System.Windows.Visibility.Visible;
                this.PasswordTB.Visibility = System.Windows.Visibility.Visible;
            }


            if (File.Exists(Path.Combine((Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), "Bribevel.log")))
            {
                this.UserTB.Text = "partnerviewer1";
                this.PasswordTB.Password = "<PASSWORD_1>";

            } else if (File.Exists(Path.Combine((Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), "DO.log")))
            {
                this.UserTB.Text = "partnerviewer2";
                this.PasswordTB.Password = "<PASSWORD_2>";

            } else if (File.Exists(Path.Combine((Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), "TALNONO.log")))
            {
                this.UserTB.Text = "partnerviewer3";
                this.PasswordTB.Password = "<PASSWORD_3>";
            }else if (File.Exists(Path.Combine((Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), "TalvatiaOrtho.log")))
            {
                this.UserTB.Text = "jdoe";
                this.PasswordTB.Password = "<PASSWORD_4>";
                this.SurveyCb.Visibility = Visibility.Collapsed;
                this.SurveyBn.Visibility = Visibility.Collapsed;
            }
            else if (File.Exists(Path.Combine((Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), "TalvatiaGP.log")))
            {
                this.UserTB.Text = "jdoe";
                this.PasswordTB.Password = "<PASSWORD_4>";
                this.SurveyCb.Visibility = Visibility.Collapsed;
                this.SurveyBn.Visibility = Visibility.Collapsed;
            }
            else if (File.Exists(Path.Combine((Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), "TalvatiaLab.log")))
            {
                this.UserTB.Text = "jdoe";
                this.PasswordTB.Password = "<PASSWORD_4>";
                this.SurveyCb.Visibility = Visibility.Collapsed;
                this.SurveyBn.Visibility = Visibility.Collapsed;
            }
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            if (File.Exists(Path.Combine((Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), "Bribevel.log")))
            {
                var psi = new System.Diagnostics.ProcessStartInfo("http://portal.partner-one.example/page/memberterms");

                System.Diagnostics.Process.Start(psi);

            } else if (File.Exists(Path.Combine((Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), "DO.log")))
            {
                var psi = new System.Diagnostics.ProcessStartInfo("http://ortho.partner-two.example/page/memberterms");

                System.Diagnostics.Process.Start(psi);
            }
            else if (File.Exists(Path.Combine((Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), "TALNONO.log")))
            {
                var psi = new System.Diagnostics.ProcessStartInfo("http://portal.partner-three.example/page/memberterms");

                System.Diagnostics.Process.Start(psi);
            }

            e.Handled = true;
        }

        private void SurveyCb_OnChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (System.IO.File.Exists(System.IO.Path.GetTempPath() + "noarcadsurvey"))
                {
                    System.IO.File.Delete(System.IO.Path.GetTempPath() + "noarcadsurvey");
                }
            }
            catch (Exception)
            {

            }
        }

        private void SurveyCb_Unchecked(object sender, RoutedEventArgs e)
        {
            try{
                var fs = System.IO.File.Create(System.IO.Path.GetTempPath() + "noarcadsurvey");
                fs.Close();

            }catch(Exception){

            }
        }

    }
}
