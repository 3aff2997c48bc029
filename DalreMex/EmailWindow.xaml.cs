/*
 * Asks for a client email and name. On confirmation it serializes the case number, contact details
 * and logo information into a QueueData JSON message, adds that message to an Azure storage queue
 * and closes. Validation stops at the first failing field and shows its label; editing that field
 * hides the label again.
 */
using System.Net.Mail;
using System.Windows;
using DalreMex.Properties;
using TorviLio;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Queue;
using Newtonsoft.Json;


namespace DalreMex
{
    /// <summary>
    /// Interaction logic for EmailWindow.xaml
    /// </summary>
    public partial class EmailWindow
    {
        public int CaseNumber { get; set; }
        public string LogoFilePath { get; set; }
        public string PatientName { get; set; }
        public string LogoFileName { get; set; }
        public EmailWindow()
        {
            InitializeComponent();
            NameTb.Text = PatientName;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Email is checked first, so only one error label appears per click.
            if (!IsValidEmailAddress(EmailTb.Text))
            {
                ErrorMsgLb.Visibility = Visibility.Visible;
                return;
            }
            if (string.IsNullOrEmpty(NameTb.Text))
            {
                NameErrorLb.Visibility = Visibility.Visible;
                return;
            }
            // Retrieve storage account from connection string
            var connectionString = Settings.Default.UseStorageEmulator ? Settings.Default.StorageConnectionString : Settings.Default.GalronexLabStorageConnectionString;

            // UseStorageEmulator selects StorageConnectionString, and otherwise the lab connection
            // string is used; Parse throws on a malformed string.
            var account = CloudStorageAccount.Parse(connectionString);
            var queueClient = account.CreateCloudQueueClient();
            var queueName = Settings.Default.QueueName;
            var queue = queueClient.GetQueueReference(queueName);

            // Creating the queue when it is absent lets AddMessage succeed on a fresh storage
            // account.
            queue.CreateIfNotExists();
            // A null LogoFilePath is sent as an empty string, while LogoFileName is sent as it is.
            var queueData = new QueueData()
            {
                CaseNumber = CaseNumber,
                ClientEmail = EmailTb.Text,
                ClientName = NameTb.Text,
                LogoFilePath = LogoFilePath ?? string.Empty,
                LogoFileName = LogoFileName

            };
            var message = JsonConvert.SerializeObject(queueData);
            var msg = new CloudQueueMessage(message);
            queue.AddMessage(msg);
            Close();
        }

        public static bool IsValidEmailAddress(string emailAddress)
        {
            var isValid = false;
            try
            {
                var mailAddress = new MailAddress(emailAddress);

                bool equals = mailAddress.Address == emailAddress;
                isValid = equals;
            }
            catch
            {
            }

            return isValid;
        }

        private void EmailTb_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            ErrorMsgLb.Visibility=Visibility.Hidden;
        }

        private void NameTb_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            NameErrorLb.Visibility = Visibility.Hidden;
        }
    }
}
