/*
 * Reads the current state of the device's six contact inputs and shows each one as High or Low. A
 * read runs once after the window is first rendered and again on each refresh click. The reply
 * byte is split into bits 0 to 5, which become InputTrigger1 to InputTrigger6. If the read fails,
 * the dialog reports the error, sets GetInputTriggersStateFailed and closes with DialogResult
 * false.
 */
using FS20MST2.Model;
using System;
using System.Windows;
using System.Windows.Controls;

namespace FS20MST2.Dialog
{
    /// <summary>
    /// Interaction logic for ShowInputTriggersStateDialog.xaml
    /// </summary>
    public partial class ShowInputTriggersStateDialog : Window
    {
        /// <summary>
        /// All six trigger properties default to Low until a read succeeds; the bindings on this
        /// window refresh whenever one of them is set.
        /// </summary>
        public static readonly DependencyProperty InputTrigger1Property = DependencyProperty.Register
        (
            "InputTrigger1",
            typeof(Makro.ContactStateEnum),
            typeof(ShowInputTriggersStateDialog),
            new UIPropertyMetadata(Makro.ContactStateEnum.Low)
        );
        public static readonly DependencyProperty InputTrigger2Property = DependencyProperty.Register
        (
            "InputTrigger2",
            typeof(Makro.ContactStateEnum),
            typeof(ShowInputTriggersStateDialog),
            new UIPropertyMetadata(Makro.ContactStateEnum.Low)
        );
        public static readonly DependencyProperty InputTrigger3Property = DependencyProperty.Register
        (
            "InputTrigger3",
            typeof(Makro.ContactStateEnum),
            typeof(ShowInputTriggersStateDialog),
            new UIPropertyMetadata(Makro.ContactStateEnum.Low)
        );
        public static readonly DependencyProperty InputTrigger4Property = DependencyProperty.Register
        (
            "InputTrigger4",
            typeof(Makro.ContactStateEnum),
            typeof(ShowInputTriggersStateDialog),
            new UIPropertyMetadata(Makro.ContactStateEnum.Low)
        );
        public static readonly DependencyProperty InputTrigger6Property = DependencyProperty.Register
        (
            "InputTrigger6",
            typeof(Makro.ContactStateEnum),
            typeof(ShowInputTriggersStateDialog),
            new UIPropertyMetadata(Makro.ContactStateEnum.Low)
        );
        public static readonly DependencyProperty InputTrigger5Property = DependencyProperty.Register
        (
            "InputTrigger5",
            typeof(Makro.ContactStateEnum),
            typeof(ShowInputTriggersStateDialog),
            new UIPropertyMetadata(Makro.ContactStateEnum.Low)
        );

        /// <summary>
        /// The dialog binds to its own properties, and the failure flag starts cleared.
        /// </summary>
        public ShowInputTriggersStateDialog()
        {
            InitializeComponent();
            this.DataContext = this;
            this.GetInputTriggersStateFailed = false;
        }

        /// <summary>
        /// Stays true after the dialog has closed, so the code that opened it can tell a failed
        /// read from a normal close.
        /// </summary>
        public bool GetInputTriggersStateFailed
        {
            get;
            set;
        }
        // ---------------------------------------------------------------------------
        // Code Behind
        // ---------------------------------------------------------------------------
        // Ermittelt, ob ein bestimmtes Bit in einem Byte gesetzt ist.
        // b.........: Das Byte
        // index.....: Der Index des gewünschten Bit aus dem Byte.
        // Wenn index < 0 oder index > 7 beträgt, ist 0 zurückzueben.
        private static bool GetBit(byte b, int index)
        {
            // Math.Pow gives the bit mask, e.g. index 3 gives 8; for b = 5 (binary 101), 5 & 8 =
            // 0, so the result is false.
            byte val = (byte)Math.Pow(2, index);
            return (b & val) != 0;
        }
        private void RefreshInputTriggersState_Click(object sender, RoutedEventArgs e)
        {
            this.RefreshInputTriggersState();
        }

        /// <summary>
        /// ContentRendered fires after the window is first drawn, so the first read happens while
        /// the dialog is visible and can still set DialogResult.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            this.RefreshInputTriggersState();
        }
        private void RefreshInputTriggersState()
        {
            // A device that is missing or not connected skips straight to the error path below.
            var device = MainWindow.GetDevice(0);
            if (device != null && device.IsConnected)
            {
                try
                {
                    // The reply is only accepted if it has at least two bytes and echoes the
                    // request byte first.
                    byte[] response = device.CommunicateToDevice(new byte[] { 107 }, 50, 10); // Kontakteingänge abrufen
                    if (response != null && response.Length >= 2 && response[0] == 107)
                    {
                        // Example: inputBits 5 (binary 000101) sets triggers 1 and 3 to High and
                        // the others to Low.
                        byte inputBits = response[1];
                        this.InputTrigger1 = GetBit(inputBits, 0) ? Makro.ContactStateEnum.High : Makro.ContactStateEnum.Low; // für FS20MST2 ist Bit=1 --> High
                        this.InputTrigger2 = GetBit(inputBits, 1) ? Makro.ContactStateEnum.High : Makro.ContactStateEnum.Low; // für FS20MST2 ist Bit=1 --> High
                        this.InputTrigger3 = GetBit(inputBits, 2) ? Makro.ContactStateEnum.High : Makro.ContactStateEnum.Low; // für FS20MST2 ist Bit=1 --> High
                        this.InputTrigger4 = GetBit(inputBits, 3) ? Makro.ContactStateEnum.High : Makro.ContactStateEnum.Low; // für FS20MST2 ist Bit=1 --> High
                        this.InputTrigger5 = GetBit(inputBits, 4) ? Makro.ContactStateEnum.High : Makro.ContactStateEnum.Low; // für FS20MST2 ist Bit=1 --> High
                        this.InputTrigger6 = GetBit(inputBits, 5) ? Makro.ContactStateEnum.High : Makro.ContactStateEnum.Low; // für FS20MST2 ist Bit=1 --> High
                        // The return still runs the finally block, so the device is disconnected
                        // after a successful read as well.
                        return;
                    }
                }
                catch
                {
                    // OK
                }
                finally
                {
                    // Runs after every attempt, whether it succeeded, threw or got an unusable
                    // reply.
                    device.Disconnect();
                }
            }
            // Any exception, an unusable reply or a missing connection all end here.
            MessageBox.Show("Der aktuelle Status der Kontakteingänge konnte nicht abgerufen werden.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            this.GetInputTriggersStateFailed = true;
            // WPF only accepts DialogResult on a window shown with ShowDialog; setting it also
            // closes the dialog.
            this.DialogResult = false;
            this.Close();
        }
        // ---------------------------------------------------------------------------
        // Public properties
        // ---------------------------------------------------------------------------
        public Makro.ContactStateEnum InputTrigger1
        {
            get { return (Makro.ContactStateEnum)GetValue(InputTrigger1Property); }
            set { SetValue(InputTrigger1Property, value); }
        }
        public Makro.ContactStateEnum InputTrigger2
        {
            get { return (Makro.ContactStateEnum)GetValue(InputTrigger2Property); }
            set { SetValue(InputTrigger2Property, value); }
        }
        public Makro.ContactStateEnum InputTrigger3
        {
            get { return (Makro.ContactStateEnum)GetValue(InputTrigger3Property); }
            set { SetValue(InputTrigger3Property, value); }
        }
        public Makro.ContactStateEnum InputTrigger4
        {
            get { return (Makro.ContactStateEnum)GetValue(InputTrigger4Property); }
            set { SetValue(InputTrigger4Property, value); }
        }
        public Makro.ContactStateEnum InputTrigger5
        {
            get { return (Makro.ContactStateEnum)GetValue(InputTrigger5Property); }
            set { SetValue(InputTrigger5Property, value); }
        }
        public Makro.ContactStateEnum InputTrigger6
        {
            get { return (Makro.ContactStateEnum)GetValue(InputTrigger6Property); }
            set { SetValue(InputTrigger6Property, value); }
        }
    }
}
