/*
 * Shows an about window whose bound texts hold the program version, a firmware version read from
 * device 0 and a device time. The constructor makes the window its own data context, fills the
 * program version, then calls ShowFirmwareVersion. That method fetches the device from MainWindow
 * and reads its firmware number through GetFirmwareVersion. It formats the number with
 * FormatFirmwareVersion and disconnects the device before reading the time. Both static helpers
 * are public and use no dialog state.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Input;
using System.IO.Ports;
using FS20MST2.Communication;

namespace FS20MST2.Dialog
{
    /// <summary>
    /// Interaktionslogik für AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : Window
    {
        /// <summary>
        /// Firmware values below this, read from a device whose PID is MainWindow.PIDMst2, trigger
        /// the download hint; 200 displays as "2.00".
        /// </summary>
        public const int FirmwareVersionNewFeatures2013 = 200;

        /// <summary>
        /// Initialisiert eine neue Instanz der AboutDialog-Klasse.
        /// </summary>
        public AboutDialog()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this window, so the dependency properties below
            // feed the displayed texts.
            this.DataContext = this;

            VersionString = "Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            ShowFirmwareVersion();

        }

        public static int GetFirmwareVersion(SiUSBXpDevice device)
        {
            byte[] commandVersion = new byte[1];
            // The request byte depends on the product ID; for any other PID it stays 0, the array
            // default.
            if (device.PID == MainWindow.PIDMst2) 
                commandVersion[0] = 0x66;
            else if(device.PID == MainWindow.PIDMst1)
                commandVersion[0] = 0x46;

            commandVersion = device.CommunicateToDevice(commandVersion, 250, 15);
            // A null reply, or one whose first byte is neither request code, throws; otherwise
            // bytes 1 and 2 form a big-endian value, e.g. 0x00, 0xC8 gives 200.
            if (commandVersion != null && (commandVersion[0] == 0x66 || commandVersion[0] == 0x46))
                return commandVersion[1] * 0x100 + commandVersion[2];

            throw new InvalidOperationException("firmware version could not be read");
        }

        public static string FormatFirmwareVersion(int firmwareVersion)
        {
            // The last two decimal digits become the fraction, padded to two places: 205 gives
            // "2.05", 1234 gives "12.34".
            return string.Format("{0}.{1}",firmwareVersion / 100, (firmwareVersion % 100).ToString("D2"));
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());

        }

        private void ShowFirmwareVersion()
        {
            SiUSBXpDevice device = MainWindow.GetDevice(0);
            // Without a device neither the firmware text nor the device time is set, so both keep
            // their empty defaults.
            if (device == null)
                return;

            try
            {
                string firmwareVersion = string.Empty;
                if (device == null || !device.IsConnected)
                    firmwareVersion = "-";
                else
                {
                    try
                    {
                        int versionDevice = GetFirmwareVersion(device);
                        // The download hint is shown only for the MST2 when its version
                        // is below 200.
                        if (versionDevice < FirmwareVersionNewFeatures2013 && device.PID == MainWindow.PIDMst2)
                            MessageBox.Show("Es ist eine neue Firmware-Version im MIROTOR-Webshop auf der Produktseite zum FS20 MST2 kostenfrei erhältlich.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        
                        firmwareVersion = FormatFirmwareVersion(versionDevice);
                    }
                    catch (Exception)
                    {
                        // Any read failure, including the exception from GetFirmwareVersion, shows
                        // "-" instead of ending the dialog.
                        firmwareVersion = "-";
                    }
                }
                FirmwareVersionString = string.Format("Firmwareversion: {0}", firmwareVersion);
            }
            finally
            {
                // Runs even if formatting or the message box throws, so every path past the null
                // check disconnects the device.
                device.Disconnect();
            }

            DeviceTime = MainWindow.GetDeviceTime();
        }

        #region Properties

        public static readonly DependencyProperty VersionStringProperty =
            DependencyProperty.Register("VersionString", typeof(string), typeof(AboutDialog),
            new UIPropertyMetadata(string.Empty));
        public string VersionString
        {
            get { return (string)GetValue(VersionStringProperty); }
            set { SetValue(VersionStringProperty, value); }
        }

        public static readonly DependencyProperty FirmwareVersionStringProperty =
            DependencyProperty.Register("FirmwareVersionString", typeof(string), typeof(AboutDialog),
            new UIPropertyMetadata(string.Empty));
        public string FirmwareVersionString
        {
            get { return (string)GetValue(FirmwareVersionStringProperty); }
            set { SetValue(FirmwareVersionStringProperty, value); }
        }

        public static readonly DependencyProperty DeviceTimeProperty =
            DependencyProperty.Register("DeviceTime", typeof(string), typeof(AboutDialog),
            new UIPropertyMetadata(string.Empty));
        public string DeviceTime
        {
            get { return (string)GetValue(DeviceTimeProperty); }
            set { SetValue(DeviceTimeProperty, value); }
        }
        #endregion

        private void Ellipse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
