/*
 * Lets the user keep a list of Makro objects, with the selected Makro, a default house code and a
 * save path held in dependency properties that the window binds to itself. Lists are read from XML
 * or from an older binary .dat layout, saved as XML, and read from or written to the device
 * through TransferDialog. GetDevice opens a SiUSBXpDevice for time sync, time query, factory reset
 * and firmware update, and leaves disconnecting to the caller. A ManageActions window edits the
 * selected Makro's actions and reports changes through MakroChanged. makroListChanged tracks
 * unsaved edits, which CheckMakroListChanged offers to save.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using Microsoft.Win32;
using System.Xml.Serialization;
using FS20MST2.Utils;
using FS20MST2.Model;
using FS20MST2.Dialog;
using FS20MST2.Communication;
using FS20MST2.ListViewUtils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.IO.Ports;

namespace FS20MST2
{
    public partial class MainWindow : Window
    {
        #region Felddefinition

        /// <summary>
        /// OnMakroChanged sets this from CurrentMakro on every change: true when a Makro is
        /// current, false when it is null.
        /// </summary>
        public static readonly DependencyProperty IsMakroSelectedProperty =
            DependencyProperty.Register("IsMakroSelected", typeof(bool), typeof(MainWindow),
                new UIPropertyMetadata(false));

        /// <summary>
        /// The collection bound to the macro list view. New, Open and both file loaders replace it
        /// as a whole, while MenuItem_Read clears and refills the existing instance.
        /// </summary>
        public static readonly DependencyProperty MakroListProperty =
            DependencyProperty.Register("MakroList", typeof(ObservableCollection<Makro>), typeof(MainWindow),
                new UIPropertyMetadata(null));

        /// <summary>
        /// Each change runs OnMakroChanged, which updates IsMakroSelected and moves the IsSelected
        /// flag from the old Makro to the new one.
        /// </summary>
        public static readonly DependencyProperty CurrentMakroProperty =
            DependencyProperty.Register("CurrentMakro", typeof(Makro), typeof(MainWindow),
                new UIPropertyMetadata(null, OnMakroChanged));

        public static readonly DependencyProperty DefaultHouseCodeProperty =
            DependencyProperty.Register("DefaultHouseCode", typeof(string), typeof(MainWindow),
                new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty DefaultSavePathProperty =
            DependencyProperty.Register("DefaultSavePath", typeof(string), typeof(MainWindow),
                new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty CurrentFS20CommandProperty =
            DependencyProperty.Register("CurrentFS20Command", typeof(FS20Command), typeof(MainWindow),
                new UIPropertyMetadata(null));

        /// <summary>
        /// Path of the current XML macro file. Empty means there is none, which sends Save to Save
        /// As. It is stored in the config as LastConfigFile and opened again at start-up.
        /// </summary>
        private string filename;

        /// <summary>
        /// Unsaved-changes flag. Edits, reads from the device and .dat imports set it. New, a clean
        /// XML load and a successful save clear it. CheckMakroListChanged asks the user only while
        /// it is set.
        /// </summary>
        private bool makroListChanged;

        /// <summary>
        /// The actions window for the selected Makro. The field is reused because that window hides
        /// instead of closing.
        /// </summary>
        private ManageActions manageActionsWindow;

        /// <summary>
        /// Delete and move set this, so the next SelectionChanged of the list view resets it
        /// instead of reloading the actions window.
        /// </summary>
        private bool makroListIsEdited;

        private ListViewDragDropManager<Makro> makroListViewDragDropManager;

        /// <summary>
        /// Passed as the first id to every SiUSBXpDevice constructor here. device.PID is compared
        /// with PIDMst2 and PIDMst1 to choose between the MST2 and MST1 byte layouts.
        /// </summary>
        public const ushort VID = 0x18EF;

        public const ushort PIDMst1 = 0xE00D;

        public const ushort PIDMst2 = 0xE01E;

        #endregion

        #region Eigenschaften

        public bool IsMakroSelected
        {
            get { return (bool) GetValue(IsMakroSelectedProperty); }
            set { SetValue(IsMakroSelectedProperty, value); }
        }

        public ObservableCollection<Makro> MakroList
        {
            get { return (ObservableCollection<Makro>) GetValue(MakroListProperty); }
            set { SetValue(MakroListProperty, value); }
        }

        public Makro CurrentMakro
        {
            get { return (Makro) GetValue(CurrentMakroProperty); }
            set { SetValue(CurrentMakroProperty, value); }
        }

        public string DefaultHouseCode
        {
            get { return (string) GetValue(DefaultHouseCodeProperty); }
            // Every assignment in code also rewrites the config file, including the ones
            // LoadConfigXML makes while loading. Bindings that write the dependency property
            // directly go through SetValue and skip this save.
            set
            {
                SetValue(DefaultHouseCodeProperty, value);
                SaveConfigXML();
            }
        }

        public string DefaultSavePath
        {
            get { return (string) GetValue(DefaultSavePathProperty); }
            set
            {
                SetValue(DefaultSavePathProperty, value);
                SaveConfigXML();
            }
        }

        public FS20Command CurrentFS20Command
        {
            get { return (FS20Command) GetValue(CurrentFS20CommandProperty); }
            set { SetValue(CurrentFS20CommandProperty, value); }
        }

        #endregion

        #region Grundeinstellungen

        /// <summary>
        /// DataContext is the window itself, so the XAML binds to these properties. When the config
        /// loads, the macro file it names is opened. Otherwise a random house code is set, and
        /// through the setter that also writes a first config file.
        /// </summary>
        public MainWindow()
        {
            this.InitializeComponent();
            this.DataContext = this;
            MakroList = new ObservableCollection<Makro>();
            filename = String.Empty;
            if (LoadConfigXML())
            {
                OpenMakroListXml();
            }
            else
            {
                DefaultHouseCode = FS20Command.GetRandomHouseCode();
            }
        }

        /// <summary>
        /// Returns a connected device or null. With pid 0 it tries an MST2 first and an MST1
        /// second, and each candidate that did not connect is disconnected before the next try. A
        /// returned device stays open, and the caller must call Disconnect.
        /// </summary>
        public static SiUSBXpDevice GetDevice(ushort pid)
        {
            if (pid == 0)
            {
                /* Zuerst wird nach einem MST2 gesucht, wenn keines gefunden wird, dann nach einem MST1 suchen.
                   Wenn auch kein MST1 gefunden wird, ist das Suchergebnis null, d.h. Device == null */
                SiUSBXpDevice device = new SiUSBXpDevice(VID, PIDMst2, 8, 0, 0, 115200);
                if (!device.IsConnected)
                {
                    device.Disconnect();
                    device = new SiUSBXpDevice(VID, PIDMst1, 8, 0, 0, 115200);
                    if (!device.IsConnected)
                    {
                        device.Disconnect();
                    }
                    else
                    {
                        return device;
                    }
                }
                else
                {
                    return device;
                }
            }
            else
            {
                SiUSBXpDevice device = new SiUSBXpDevice(VID, pid, 8, 0, 0, 115200);
                if (!device.IsConnected)
                {
                    device.Disconnect();
                }
                else
                {
                    return device;
                }
            }
            return null;
        }

        public static string GetDeviceTime()
        {
            // Sends the one-byte 0x74 request and accepts a reply that starts with 0x74 or 0x06.
            // Each byte is printed as two hex digits, so a BCD byte 0x25 shows as 25. No device,
            // no reply or any exception gives an empty string. A found device is disconnected in
            // the finally.
            SiUSBXpDevice device = GetDevice(0);
            string time = String.Empty;
            if (device != null && device.IsConnected)
            {
                try
                {
                    byte[] TimeData = new byte[1];
                    TimeData[0] = 0x74;
                    TimeData = device.CommunicateToDevice(TimeData, 0, 20);
                    if (TimeData != null)
                    {
                        if (TimeData[0] == 0x74 || TimeData[0] == 0x06)
                        {
                            // The MST2 reply has an extra byte 4 between date and time, matching
                            // the weekday byte that SyncTime sends, so its time starts at byte 5.
                            // The MST1 time starts at byte 4.
                            if (device.PID == PIDMst2)
                            {
                                time += "Datum: ";
                                time += TimeData[1].ToString("X2") + ".";
                                time += TimeData[2].ToString("X2") + ".";
                                time += TimeData[3].ToString("X2") + " Zeit: ";
                                time += TimeData[5].ToString("X2") + ":";
                                time += TimeData[6].ToString("X2") + ":";
                                time += TimeData[7].ToString("X2");
                            }
                            else if (device.PID == PIDMst1)
                            {
                                time += "Datum: ";
                                time += TimeData[1].ToString("X2") + ".";
                                time += TimeData[2].ToString("X2") + ".";
                                time += TimeData[3].ToString("X2") + " Zeit: ";
                                time += TimeData[4].ToString("X2") + ":";
                                time += TimeData[5].ToString("X2") + ":";
                                time += TimeData[6].ToString("X2");
                            }
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    device.Disconnect();
                }
            }
            return time;
        }

        /// <summary>
        /// The explicit Shutdown ends the application even though the ManageActions window cancels
        /// its own closing and may still exist, hidden.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Application.Current.Shutdown();
        }

        private static void OnMakroChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // Makro Selected Property ändern
            if (((MainWindow) d).CurrentMakro == null)
                ((MainWindow) d).IsMakroSelected = false;
            else
                ((MainWindow) d).IsMakroSelected = true;

            // gewähltes Element im NewValue setzen
            // Anzeige Combobox gehört zu gewähltem Element
            if (e.NewValue != null)
            {
                ((Makro) e.NewValue).IsSelected = true;
            }

            // gewähltes Element im OldValue zurücksetzen
            if (e.OldValue != null)
            {
                ((Makro) e.OldValue).IsSelected = false;
            }
        }

        /// <summary>
        /// konvertiert einen ganzzahligen Wert in einen BCD-Wert
        /// </summary>
        /// <param name="value">Wert, der konvertiert werden soll</param>
        /// <returns>BCD-Wert</returns>
        private static byte IntToBcd(int value)
        {
            // Valid for 0 to 99: the tens go to the high nibble and the units to the low nibble.
            // Example: 59 gives 9 + 5 * 16 = 0x59.
            byte result = (byte) (value%10);
            result += (byte) ((value - value%10)/10*16);
            return result;
        }

        private bool LoadConfigXML()
        {
            // Returns true only when the config file exists and deserializes. The outer catch
            // covers a file that cannot be opened, and the inner catch a file that cannot be
            // parsed. On success it sets filename, then sets the house code and save path through
            // the setters, which save the config.
            bool isLoaded = false;
            Config config = new Config();
            XmlSerializer serializer = new XmlSerializer(typeof (Config));

            try
            {
                TextReader reader = new StreamReader(Config.ConfigFileName);
                try
                {
                    config = (Config) serializer.Deserialize(reader);
                    this.filename = config.LastConfigFile;
                    this.DefaultHouseCode = config.DefaultHouseCode;
                    this.DefaultSavePath = config.DefaultSavePath;
                    isLoaded = true;
                }
                catch
                {
                    isLoaded = false;
                }
                finally
                {
                    reader.Close();
                }
            }
            catch
            {
                isLoaded = false;
            }
            return isLoaded;
        }

        private bool SaveConfigXML()
        {
            // Writes the current house code, save path and filename to the config file, creating
            // its folder first. A failure returns false with no message, and the callers in this
            // file ignore the result.
            bool isSaved = false;
            Config config = new Config();
            XmlSerializer serializer = new XmlSerializer(typeof (Config));

            try
            {
                if (!Directory.Exists(Config.ConfigFilePath))
                {
                    Directory.CreateDirectory(Config.ConfigFilePath);
                }
                TextWriter writer = new StreamWriter(Config.ConfigFileName);
                config.DefaultHouseCode = this.DefaultHouseCode;
                config.DefaultSavePath = this.DefaultSavePath;
                config.LastConfigFile = this.filename;
                try
                {
                    serializer.Serialize(writer, config);
                    isSaved = true;
                }
                catch
                {
                    isSaved = false;
                }
                finally
                {
                    writer.Close();
                }
            }
            catch
            {
                isSaved = false;
            }
            return isSaved;
        }

        /// <summary>
        /// führt die Synchronisation der im MST geführtem Uhrzeit mit der aktuellen Uhrzeit des PCs versucht
        /// </summary>
        /// <param name="showSuccess">gibt an, ob die Synchronisation des Geräts angezeigt werden soll</param>
        private void SyncTime(bool showSuccess)
        {
            SiUSBXpDevice mst = GetDevice(0);
            bool syncOk = false;
            DateTime now = DateTime.Now;
            if (mst != null && mst.IsConnected)
            {
                try
                {
                    // The MST2 request is 8 bytes, with the .NET weekday number in byte 4 (Sunday
                    // is 0). The MST1 request is 7 bytes without it. All other fields are BCD,
                    // with the year taken modulo 100. For 14:07:35 the time bytes are 0x14, 0x07
                    // and 0x35.
                    byte[] data = new byte[8];

                    if (mst.PID == PIDMst2)
                    {
                        data[0] = 0x54;
                        data[1] = IntToBcd(now.Day);
                        data[2] = IntToBcd(now.Month);
                        data[3] = IntToBcd(now.Year%100);
                        data[4] = (byte)now.DayOfWeek;
                        data[5] = IntToBcd(now.Hour);
                        data[6] = IntToBcd(now.Minute);
                        data[7] = IntToBcd(now.Second);
                    }
                    else if (mst.PID == PIDMst1)
                    {
                        data = new byte[7];
                        data[0] = 0x54;
                        data[1] = IntToBcd(now.Day);
                        data[2] = IntToBcd(now.Month);
                        data[3] = IntToBcd(now.Year%100);
                        data[4] = IntToBcd(now.Hour);
                        data[5] = IntToBcd(now.Minute);
                        data[6] = IntToBcd(now.Second);
                    }
                    // The sync counts as done only when the reply starts with 0x54 or 0x06. An
                    // exception is swallowed and leaves syncOk false.
                    data = mst.CommunicateToDevice(data, 100, 10);
                    if (data != null)
                    {
                        if (data[0] == 0x54 || data[0] == 0x06)
                        {
                            syncOk = true;
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    mst.Disconnect();
                }
                // Without a found device the method returns silently. The error box appears only
                // when a device was found but the exchange failed. For the success text,
                // GetDeviceTime opens the device again.
                if (!syncOk)
                {
                    MessageUtils.ShowError(
                        "Bei der Zeitsynchronisierung ist ein Fehler aufgetreten.\r\nBitte überprüfen Sie die Verbindung zum Gerät.");
                }
                else
                {
                    if (showSuccess)
                    {
                        MessageUtils.ShowInfo(String.Format("Zeitsynchronisierung erfolgreich.\r\n{0}", GetDeviceTime()));
                    }
                }
            }
        }
        #endregion

        #region MenuItem_Click

        private void MenuItem_New(object sender, RoutedEventArgs e)
        {
            // CheckMakroListChanged offers no cancel, so the list is always discarded after it
            // returns.
            this.CheckMakroListChanged();
            CloseFs20AktionsManagementWindow();
            this.CurrentMakro = null;
            this.MakroList = new ObservableCollection<Makro>();
            this.makroListChanged = false;
            this.filename = String.Empty;
        }

        private void MenuItem_Open(object sender, RoutedEventArgs e)
        {
            this.CheckMakroListChanged();
            CloseFs20AktionsManagementWindow();
            OpenFileDialog dlg = new OpenFileDialog();
            // Window-übergreifenden Pfad verwenden, Default: Eigene Dateien (XP) bzw. Dokumente (Vista/7)
            if (Directory.Exists(DefaultSavePath))
            {
                dlg.InitialDirectory = DefaultSavePath;
            }
            else
            {
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            dlg.Filter = "XML-Datei|*.xml|Makro-Datei|*.dat";
            if (dlg.ShowDialog() == true)
            {
                // Dateierweiterung herausfinden
                char[] seperator = new char[] {'.'};
                String[] strlist = dlg.FileName.Split(seperator);
                // The text after the last dot decides the format, whatever its case. A name
                // without a dot yields the whole name.
                string extension = strlist[strlist.Length - 1].ToLower();

                // Unterscheidung um alte oder neue Makrodatei zu öffnen
                if (extension == "xml")
                {
                    // Only the XML branch sets filename and the default save path. A .dat import
                    // clears filename, so the next Save asks for a new XML name. A file with any
                    // other extension, or with no dot, is ignored.
                    this.filename = dlg.FileName;
                    DefaultSavePath = Path.GetDirectoryName(this.filename);
                    OpenMakroListXml();
                }
                else if (extension == "dat")
                {
                    OpenMakroListDat(dlg.FileName);
                }
            }
        }

        private void MenuItem_Save(object sender, RoutedEventArgs e)
        {
            // Wenn der Dateiname nicht vorhanden ist oder zwar vorhanden ist aber nicht das XML-Format hat
            // => als...speichern
            string[] filenameParts = filename.Split(new char[] {'.'});
            // An empty filename splits into one empty part, which gives an empty extension and
            // goes to Save As.
            string extension = filenameParts[filenameParts.Length - 1].ToLower();
            if (filename == String.Empty || extension != "xml")
            {
                SaveCurrentMakroListAs();
            }
            else
            {
                SaveCurrentMakroList(filename);
            }
        }

        private void MenuItem_SaveAs(object sender, RoutedEventArgs e)
        {
            SaveCurrentMakroListAs();
        }

        private void MenuItem_Read(object sender, RoutedEventArgs e)
        {
            // Unsaved changes are offered for saving first, because a successful read overwrites
            // the list.
            CheckMakroListChanged();
            ShowMask();
            TransferDialog tDlg = new TransferDialog(MakroList);
            tDlg.Owner = this;
            tDlg.Mode = TransferDialog.TransferMode.ReadMakros;
            // On success the existing collection is cleared and refilled in place instead of being
            // replaced. The first Makro becomes current and the list counts as changed. Cancelling
            // keeps the list as it was.
            if (tDlg.ShowDialog() == true)
            {
                MakroList.Clear();
                foreach (var item in tDlg.MakroList)
                {
                    MakroList.Add(item);
                }
                if (MakroList.Count > 0)
                {
                    CurrentMakro = MakroList[0];
                }
                this.makroListChanged = true;
            }
            HideMask();
        }

        private void MenuItem_Transfer(object sender, RoutedEventArgs e)
        {
            // prüfen, ob mindestens 1 aktives Makro vorhanden ist
            bool activeMakroExists = false;
            // Writing needs at least one Makro with Active set. TransferDialog still receives the
            // whole list, active or not.
            foreach (var itemMakro in MakroList)
            {
                if (itemMakro.Active)
                {
                    activeMakroExists = true;
                }
            }
            if (!activeMakroExists)
            {
                MessageUtils.ShowError("Es ist kein aktives Makro zum Übertragen definiert.");
                return;
            }
            else
            {
                ShowMask();
                TransferDialog tDlg = new TransferDialog(MakroList);
                tDlg.Owner = this;
                tDlg.Mode = TransferDialog.TransferMode.WriteMakros;
                tDlg.ShowDialog();
                HideMask();
			}
        }

        private void MenuItem_Quit(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
        #endregion
        #region Button Click

        private void ButtonAbout_Click(object sender, EventArgs e)
        {
            AboutDialog aboutDlg = new AboutDialog();
            aboutDlg.Owner = this;
            ShowMask();
            aboutDlg.ShowDialog();
            HideMask();
        }

        private void ButtonGenHouseCode_Click(object sender, RoutedEventArgs e)
        {
            this.DefaultHouseCode = FS20Command.GetRandomHouseCode();
        }

        private void ButtonSyncTime_Click(object sender, RoutedEventArgs e)
        {
            this.SyncTime(true);
        }

        private void ShowInputTriggersState_Click(object sender, RoutedEventArgs e)
        {
            ShowMask();
            ShowInputTriggersStateDialog itsDialog = new ShowInputTriggersStateDialog();
            itsDialog.Owner = this;
            // GetInputTriggersStateFailed is read right after construction, and when it is set the
            // dialog is never shown. The mask is removed either way.
            if (!itsDialog.GetInputTriggersStateFailed)
            {
                itsDialog.ShowDialog();
            }
            HideMask();
        }

        private void ButtonDutyCycle_Click(object sender, RoutedEventArgs e)
        {
            DutyCycleInfoDialog dutyDialog = new DutyCycleInfoDialog();
            dutyDialog.Owner = this;
            dutyDialog.MakroList = MakroList;
            ShowMask();
            dutyDialog.ShowDialog();
            HideMask();
        }
        #endregion

        #region Dateifunktionen

        private void OpenMakroListXml()
        {
            // Loads the file named by filename into a new collection and always replaces MakroList
            // with it, selecting the first Makro. A file that cannot be opened gives an empty list
            // with no message. A file that cannot be parsed shows an error and also gives an empty
            // list. In both cases makroListChanged keeps its old value.
            ObservableCollection<Makro> makroList = new ObservableCollection<Makro>();
            XmlSerializer serializer = new XmlSerializer(typeof (ObservableCollection<Makro>));

            try
            {
                using (TextReader reader = new StreamReader(filename))
                {
                    try
                    {
                        makroList = (ObservableCollection<Makro>) serializer.Deserialize(reader);
                        // Entries beyond Makro.MaxMakros are cut from the end after a message, and
                        // the trimmed list counts as changed because it differs from the file.
                        if (makroList.Count > Makro.MaxMakros)
                        {
                            MessageUtils.ShowInfo(String.Format(
                                "In der XML-Datei sind mehr als die maximal erlaubten {0} Makros abgespeichert, die überschüssigen werden verworfen.",
                                Makro.MaxMakros));
                            while (makroList.Count > Makro.MaxMakros)
                            {
                                makroList.RemoveAt(makroList.Count - 1);
                            }
                            this.makroListChanged = true;
                        }
                        else
                        {
                            this.makroListChanged = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageUtils.ShowError(String.Format("Die Makroliste konnte nicht gelesen werden.\r\n{0}", ex.Message));
                    }
                }
            }
            catch
            {
            }
            this.MakroList = makroList;
            if (MakroList.Count >= 1)
            {
                CurrentMakro = MakroList[0];
            }
        }

        private void OpenMakroListDat(string filename)
        {
            // Imports the older binary layout. Integers are 4-byte BitConverter values, and
            // strings are a length byte followed by ASCII text. The file starts with the Makro
            // count and a second 4-byte value that is read and ignored. Each Makro then gives its
            // action count, name, trigger, start condition byte, an optional 2-byte time, the
            // input trigger byte and its actions. Whatever was read before an error stays in the
            // list, which then replaces MakroList, counts as changed and has no filename.
            ObservableCollection<Makro> makroList = new ObservableCollection<Makro>();
            int makroCount, aktionCount;
            try
            {
                FileStream stream = new FileStream(filename, FileMode.Open);
                try
                {
                    #region Daten aus Makroliste.dat (altes Format) einlesen

                    byte[] buffer = new byte[4];
                    stream.Read(buffer, 0, 4);
                    makroCount = BitConverter.ToInt32(buffer, 0);
                    buffer = new byte[4];
                    stream.Read(buffer, 0, 4);
                    // Anzahl der Makros in 4 Bytes in Variable makroCount lesen.

                    for (int i = 0; i < makroCount; i++)
                    {
                        // neues Makro erzeugen
                        Makro currentMakro = new Makro();
                        // The Makro joins the list before its fields are read, so a Makro cut
                        // short by an error is still kept, with whatever it had read so far.
                        makroList.Add(currentMakro);
                        buffer = new byte[4];
                        stream.Read(buffer, 0, 4);
                        aktionCount = BitConverter.ToInt32(buffer, 0);
                        // Anzahl der Aktionen in 4 Bytes in Variable actionCount lesen.

                        buffer = new byte[1];
                        stream.Read(buffer, 0, 1);
                        int length = buffer[0];
                        // Länge des Makronamens wird in 1 Byte in Variable length geholt
                        buffer = new byte[length];
                        stream.Read(buffer, 0, length);
                        currentMakro.Name = Encoding.ASCII.GetString(buffer);
                        // Der Makroname wird anhand der gerade geholten Länge aus der Datei gelesen und zugewiesen

                        buffer = new byte[2];
                        stream.Read(buffer, 0, 2);
                        currentMakro.FS20Trigger.HouseCode =
                            FS20Command.ByteToFS20String(buffer[1]) + FS20Command.ByteToFS20String(buffer[0]);
                        // 2 Bytes in buffer reinmachen, Bytes umdrehen, da normalerweise ein Integer-Wert umgedreht wird.....

                        buffer = new byte[1];
                        stream.Read(buffer, 0, 1);
                        currentMakro.FS20Trigger.Adress = FS20Command.ByteToFS20String(buffer[0]);
                        // 1 Byte lesen und FS20-Wert daraus machen

                        buffer = new byte[1];
                        stream.Read(buffer, 0, 1);
                        currentMakro.FS20Trigger.Command = FS20Command.ConvertOldCommandNumber(buffer[0]);
                        // 1 Byte lesen und umrechnen

                        buffer = new byte[1];
                        stream.Read(buffer, 0, 1);
                        ushort startCondition = buffer[0];
                        // 1 Byte lesen fuer Zeitsteuerung

                        if ((startCondition & 0x7F) != 0)
                        {
                            if ((startCondition & 0x01) == 0)
                                currentMakro.WeekdaysTime.Sunday = false;
                            if ((startCondition & 0x02) == 0)
                                currentMakro.WeekdaysTime.Monday = false;
                            if ((startCondition & 0x04) == 0)
                                currentMakro.WeekdaysTime.Tuesday = false;
                            if ((startCondition & 0x08) == 0)
                                currentMakro.WeekdaysTime.Wednesday = false;
                            if ((startCondition & 0x10) == 0)
                                currentMakro.WeekdaysTime.Thursday = false;
                            if ((startCondition & 0x20) == 0)
                                currentMakro.WeekdaysTime.Friday = false;
                            if ((startCondition & 0x40) == 0)
                                currentMakro.WeekdaysTime.Saturday = false;

                            buffer = new byte[2];
                            stream.Read(buffer, 0, 2);
                            currentMakro.StartTime = new DateTime(2010, 1, 1, buffer[1], buffer[0], 0);
                            currentMakro.StartTrigger = true;
                        }
                        else if ((startCondition & 0x80) != 0)
                        {
                            currentMakro.IntervallTrigger = true;

                            buffer = new byte[2];
                            stream.Read(buffer, 0, 2);
                            currentMakro.Intervall = new DateTime(2010, 1, 1, buffer[1], buffer[0], 0);
                        }

                        buffer = new byte[1];
                        stream.Read(buffer, 0, 1);
                        // This byte is read for every Makro, whatever the start condition.
                        currentMakro.InputTrigger = buffer[0];

                        // der Block des aktuellen Makros wird ausgelesen
                        for (int j = 0; j < aktionCount; j++)
                        {
                            currentMakro.FS20Actions.Add(new FS20Command());
                            buffer = new byte[2];
                            stream.Read(buffer, 0, 2);
                            currentMakro.FS20Actions[j].HouseCode =
                                FS20Command.ByteToFS20String(buffer[1]) + FS20Command.ByteToFS20String(buffer[0]);
                            // 2 Bytes in buffer reinmachen, Bytes umdrehen, da normalerweise ein Integer-Wert umgedreht wird.....

                            buffer = new byte[1];
                            stream.Read(buffer, 0, 1);
                            currentMakro.FS20Actions[j].Adress = FS20Command.ByteToFS20String(buffer[0]);
                            // 1 Byte lesen und FS20-Wert daraus machen

                            buffer = new byte[1];
                            stream.Read(buffer, 0, 1);
                            currentMakro.FS20Actions[j].Command = FS20Command.ConvertOldCommandNumber(buffer[0]);
                            // 1 Byte lesen und umrechnen

                            buffer = new byte[1];
                            stream.Read(buffer, 0, 1);
                            currentMakro.FS20Actions[j].Time = buffer[0];
                            //Delayzeit (Sekunden) 0-255 direkt aus dem Byte lesen
                            // Korrektur beim Befehl (-> 32xx bitcodiert im MST1-Makroformat)!
                            if ((currentMakro.FS20Actions[j].Time != 0 && currentMakro.FS20Actions[j].Time != 255) && (currentMakro.FS20Actions[j].Command < 32))
                            {
                                // Example: command 17 with a delay of 10 becomes 49. Delays of 0
                                // and 255 leave the command unchanged.
                                currentMakro.FS20Actions[j].Command += 32;
                            }

                            buffer = new byte[1];
                            stream.Read(buffer, 0, 1);
                            length = buffer[0];
                            // Länge des Kommentars wird in 1 Byte in Variable length geholt
                            buffer = new byte[length];
                            stream.Read(buffer, 0, length);
                            currentMakro.FS20Actions[j].Comment = Encoding.ASCII.GetString(buffer);
                        }
                    }

                    #endregion Read data from the Makroliste.dat (old format)
                }
                catch (Exception ex)
                {
                    MessageUtils.ShowError(String.Format("Die Makroliste konnte nicht gelesen werden.\r\n{0}", ex.Message));
                }
                finally
                {
                    stream.Close();
                }
            }
            catch (Exception ex)
            {
                MessageUtils.ShowError(String.Format("Die Makroliste konnte nicht gelesen werden.\r\n{0}", ex.Message));
            }
            this.makroListChanged = true;
            // With filename cleared, the next Save goes to Save As with an XML filter, so the .dat
            // file is not written back.
            this.filename = String.Empty;
            this.MakroList = makroList;
            if (MakroList.Count >= 1)
            {
                CurrentMakro = MakroList[0];
            }
        }

        private void SaveCurrentMakroListAs()
        {
            // The chosen path becomes filename and the default save path, which saves the config,
            // before the list is written. A failed write still leaves both changed. Cancelling the
            // dialog changes nothing.
            SaveFileDialog dlg = new SaveFileDialog();
            // Window-übergreifenden Pfad verwenden, Default: Eigene Dateien (XP) bzw. Dokumente (Vista/7)
            if (Directory.Exists(DefaultSavePath))
            {
                dlg.InitialDirectory = DefaultSavePath;
            }
            else
            {
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            dlg.Filter = "XML-Datei|*.xml";
            if (dlg.ShowDialog() == true)
            {
                this.filename = dlg.FileName;
                DefaultSavePath = Path.GetDirectoryName(this.filename);
                SaveCurrentMakroList(this.filename);
            }
        }

        /// <summary>
        /// makroListChanged is cleared only after Serialize succeeds. If the file cannot be opened
        /// for writing, an error is shown and the flag stays set.
        /// </summary>
        private void SaveCurrentMakroList(string filename)
        {
            XmlSerializer serializer = new XmlSerializer(typeof (ObservableCollection<Makro>));
            try
            {
                TextWriter writer = new StreamWriter(filename);
                try
                {
                    serializer.Serialize(writer, MakroList);
                    this.makroListChanged = false;
                }
                catch (Exception ex)
                {
                    MessageUtils.ShowError(String.Format("Die Makroliste konnte nicht gespeichert werden.\r\n{0}", ex.Message));
                }
                finally
                {
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                MessageUtils.ShowError(String.Format("Die Makroliste konnte nicht gespeichert werden.\r\n{0}", ex.Message));
            }
        }

        private void CheckMakroListChanged()
        {
            // Only Yes and No are offered, so callers always go on after it returns. Without a
            // filename, Yes goes through Save As, and cancelling that dialog leaves the list
            // unsaved with no further question.
            if (!this.makroListChanged)
            {
                return;
            }
            MessageBoxResult result = MessageBox.Show("Sollen die Änderungen in der Makroliste gespeichert werden?", "Warnung",
                MessageBoxButton.YesNo, MessageBoxImage.Warning);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    if (this.filename == String.Empty)
                    {
                        this.SaveCurrentMakroListAs();
                    }
                    else
                    {
                        this.SaveCurrentMakroList(filename);
                    }
                    break;
                case MessageBoxResult.No:
                    break;
            }
        }
        #endregion

        #region Window

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The device clock is synced at start-up without a success message. An error box still
            // appears if a device was found but the sync failed.
            this.SyncTime(false);
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
        }
        #endregion

        #region Makromaintenance

        private void AddMakro_Click(object sender, EventArgs e)
        {
            // The cap is Makro.MaxMakros Makros in the list.
            if (!IsMakroAddable())
            {
                MessageUtils.ShowError(String.Format("Es können maximal {0} Aktionen zu einem Makro angelegt werden.", Makro.MaxMakros));
                return;
            }
            ShowMask();
            MakroDialog makroDlg = new MakroDialog();
            makroDlg.Owner = this;
            // Only an accepted dialog adds the Makro, selects it, scrolls it into view, marks the
            // list changed and resizes the columns.
            if (makroDlg.ShowDialog() == true)
            {
                Makro newMakro = makroDlg.TempMakro;
                this.MakroList.Add(newMakro);
                this.CurrentMakro = newMakro;
                this.lvMakroOverview.ScrollIntoView(newMakro);
                this.makroListChanged = true;
                this.AutosizeColumns();
            }
            HideMask();
        }

        private void EditMakro_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentMakro == null)
            {
                MessageUtils.ShowError("Zum Editieren muss ein Makro ausgewählt sein.");
                return;
            }
            // The actions window is closed first, so it is not left showing the Makro that is
            // about to be replaced.
            CloseFs20AktionsManagementWindow();

            MakroDialog makroDlg = new MakroDialog();
            makroDlg.Owner = this;
            ShowMask();
            // The dialog edits a clone, so cancelling leaves the listed Makro untouched.
            makroDlg.TempMakro = CurrentMakro.Clone();
            if (makroDlg.ShowDialog() == true)
            {
                int currentMakroIndex = MakroList.IndexOf(CurrentMakro);
                // Inserting the new clone before removing the old Makro keeps the position. At
                // index 2 the new Makro goes in at 2, the old one moves to 3 and is then removed.
                MakroList.Insert(currentMakroIndex, makroDlg.TempMakro.Clone());
                MakroList.Remove(CurrentMakro);
                this.CurrentMakro = MakroList[currentMakroIndex];
                this.makroListChanged = true;
                this.AutosizeColumns();
            }
            HideMask();
        }

        private void DeleteMakro_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentMakro == null)
            {
                MessageUtils.ShowError("Zum Entfernen muss ein Makro ausgewählt sein.");
                return;
            }

            bool deleteMakro;
            if (!String.IsNullOrEmpty(this.CurrentMakro.Name))
            {
                deleteMakro =
                    MessageUtils.ShowQuestion(
                        String.Format("Wollen Sie wirklich das Makro \"{0}\" entfernen?", this.CurrentMakro.Name), "Entfernen eines Makros");
            }
            else
            {
                deleteMakro = MessageUtils.ShowQuestion("Wollen Sie das ausgewählte Makro wirklich entfernen?", "Entfernen eines Makros");
            }
            if (!deleteMakro)
            {
                return;
            }
            CloseFs20AktionsManagementWindow();

            // Set before the removal, so the selection change that follows does not reload the
            // actions window.
            makroListIsEdited = true;

            int makroIndex = this.MakroList.IndexOf(this.CurrentMakro);
            MakroList.RemoveAt(makroIndex);

            // The selection stays at the same index, or moves to the new last Makro when the last
            // one was deleted. With three Makros, deleting index 2 leaves two and selects index 1.
            if (MakroList.Count != 0)
            {
                if (makroIndex == MakroList.Count)
                {
                    this.CurrentMakro = MakroList[MakroList.Count - 1];
                }
                else
                {
                    this.CurrentMakro = MakroList[makroIndex];
                }
            }

            this.makroListChanged = true;
            RefreshCurrentMakros();
        }

        private void CopyMakro_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentMakro == null)
            {
                MessageUtils.ShowError("Zum Entfernen muss ein Makro ausgewählt sein.");
                return;
            }
            if (!IsMakroAddable())
            {
                MessageUtils.ShowError(String.Format("Es können maximal {0} Aktionen zu einem Makro angelegt werden.", Makro.MaxMakros));
                return;
            }

            // The clone is appended at the end, and CurrentMakro stays on the original.
            MakroList.Add(CurrentMakro.Clone());
            this.makroListChanged = true;
            RefreshCurrentMakros();
        }

        /// <summary>
        /// Verschieben eines Makros nach oben
        /// </summary>
        private void MoveMakroUp(object sender, RoutedEventArgs e)
        {
            if (CurrentMakro == null)
            {
                MessageUtils.ShowError("Zum Verschieben muss ein Makro ausgewählt sein.");
                return;
            }

            Makro makro = this.CurrentMakro;

            int index = this.MakroList.IndexOf(makro);
            if (index == 0)
            {
                MessageUtils.ShowError("Das Makro befindet sich bereits an erster Position.");
                return;
            }
            // Setting makroListIsEdited keeps the selection change caused by the remove and insert
            // from reloading the actions window.
            this.makroListIsEdited = true;

            // Example: a Makro at index 4 is removed, inserted again at 3, and becomes current
            // there.
            MakroList.RemoveAt(index);
            MakroList.Insert(index - 1, makro);

            this.CurrentMakro = MakroList[index - 1];
            RefreshCurrentMakros();
        }

        /// <summary>
        /// Verschieben des Makros nach unten
        /// </summary>
        private void MoveMakroDown(object sender, RoutedEventArgs e)
        {
            if (CurrentMakro == null)
            {
                MessageUtils.ShowError("Zum Verschieben muss ein Makro ausgewählt sein.");
                return;
            }

            Makro makro = this.CurrentMakro;
            int index = this.MakroList.IndexOf(makro);
            if (index == this.MakroList.Count - 1)
            {
                MessageUtils.ShowError("Das Makro befindet sich bereits an letzter Position.");
                return;
            }

            this.makroListIsEdited = true;

            // Example: a Makro at index 1 is removed, inserted again at 2, and becomes current
            // there.
            MakroList.RemoveAt(index);
            MakroList.Insert(index + 1, makro);

            this.CurrentMakro = MakroList[index + 1];
            RefreshCurrentMakros();
        }

        /// <summary>
        /// Makro in der listboxMakroEditor verschieben -> true = nach oben, false = nach unten
        /// </summary>
        /// <param name="isUp">Verschieben nach oben?</param>
        private void MoveMakro(bool isUp)
        {
            // Moves the current Makro one step with ObservableCollection.Move. It does nothing
            // when no Makro is selected, when there are fewer than two, or when the Makro is
            // already at that end. Unlike the button handlers, it leaves makroListIsEdited and
            // makroListChanged as they are.
            if (CurrentMakro == null)
            {
                // kein Makro ausgewählt
                return;
            }
            if (MakroList.Count <= 1)
            {
                // ein Makro in der Liste
                return;
            }
            int index = this.MakroList.IndexOf(CurrentMakro);
            if (isUp)
            {
                if ((index - 1) < 0)
                {
                    return;
                }
                MakroList.Move(index, index - 1);
            }
            else
            {
                if ((index + 1) > (MakroList.Count - 1))
                {
                    return;
                }
                MakroList.Move(index, index + 1);
            }
            RefreshCurrentMakros();
        }

        private void RefreshCurrentMakros()
        {
            // Refreshing the default view makes the list view read the items again after changes
            // made in place.
            ICollectionView myView = CollectionViewSource.GetDefaultView(MakroList);
            myView.Refresh();
        }

        #endregion

        private bool IsMakroAddable()
        {
            return (this.MakroList.Count < Makro.MaxMakros);
        }

        private void ShowMask()
        {
            // The mask is shown while a modal dialog is open over this window, and callers hide it
            // again after ShowDialog returns.
            this.mask.Visibility = Visibility.Visible;
        }

        private void HideMask()
        {
            this.mask.Visibility = Visibility.Hidden;
        }

		private void ButtonManual1_Click(object sender, RoutedEventArgs e)
		{
			OpenManual(@"help\FS20MST1-Bedienungsanleitung.pdf");
		}

		private void ButtonManual2_Click(object sender, RoutedEventArgs e)
		{
			OpenManual(@"help\FS20MST2-Bedienungsanleitung.pdf");
		}

		private void OpenManual(String file)
		{
			try
			{
				// The path is relative, so it is resolved against the current directory of the
				// process. Any failure to start it is shown as an error.
				ProcessStartInfo procInfo = new ProcessStartInfo(file);
				Process.Start(procInfo);
			}
			catch (Exception ex)
			{
				MessageUtils.ShowError(ex);
			}
		}

        private void ButtonReset_Click(object sender, RoutedEventArgs e)
        {
            DoReset();
        }

        private void DoReset()
        {
            if (!MessageUtils.ShowQuestion("Beim Werksreset gehen alle im Gerät gespeicherten Daten verloren.\r\n" +
                    "Wollen sie wirklich fortfahren?", "Werksresett"))
            {
                return;
            }
            // The device work runs on a BackgroundWorker. Its completion handler runs on the UI
            // thread and shows the result.
            BackgroundWorker resetWorker = new BackgroundWorker();
            resetWorker.DoWork += (sender, e) =>
                {
                    // den MST suchen und für die weiteren Aktionen verwenden
                    SiUSBXpDevice mst = GetDevice(0);
                    // Failures are reported as exceptions. An InvalidOperationException carries a
                    // message for the user and is shown as it is. Any other exception, such as the
                    // IOException for a bad reply, gets a generic message in RunWorkerCompleted.
                    if (mst == null || !mst.IsConnected)
                    {
                        //keine passenden Geräte vorhanden
                        throw new InvalidOperationException(
                            "Der Werksresett konnte nicht durchgeführt, da kein passendes Gerät verfügbar ist.");
                    }
                    // mit dem gefundenen Gerät die Kommunikation versuchen
                    try
                    {
                        if (mst.PID != PIDMst2)
                        {
                            throw new InvalidOperationException(
                                "Der Werksresett kann nur für die FS20 MST2 durchgeführt werden.");
                        }
                        byte[] data = new byte[8];
                        data[0] = 0x58;
                        data = mst.CommunicateToDevice(data, 3000, 10);
                        // The reply must start with 0x58 or 0x06. Anything else, or no reply,
                        // counts as a failed reset.
                        if (data == null || (data[0] != 0x58 && data[0] != 0x06))
                        {
                            throw new IOException();
                        }
                    }
                    finally
                    {
                        // Once a connected device was found, Disconnect runs for every outcome,
                        // including the wrong-model case.
                        mst.Disconnect();
                    }
                };
            resetWorker.RunWorkerCompleted += (sender, e) =>
                {
                    if (e.Error != null)
                    {
                        if (e.Error is InvalidOperationException)
                        {
                            MessageUtils.ShowError(e.Error);
                        }
                        else
                        {
                            MessageUtils.ShowError("Der Werksresett konnte nicht durchgeführt werden.");
                        }
                    }
                    else
                    {
                        MessageUtils.ShowInfo("Der Werksresett wurde erfolgreich durchgeführt.");
                    }
                };
            resetWorker.RunWorkerAsync();
        }

        private void ButtonStartFirmwareUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The device opened here stays connected for the whole update. The finally below
            // disconnects it only after the update dialog has closed.
            SiUSBXpDevice mst = GetDevice(0);
            if (mst == null || !mst.IsConnected)
            {
                MessageUtils.ShowError("Es wurde kein angeschlossenes Gerät für das Firmware-Update gefunden.");
                return;
            }
            try
            {
                if (mst.PID != PIDMst2)
                {
                    MessageUtils.ShowError("Das Update der Firmware ist nur beim FS20 MST2 möglich.");
                    return;
                }
                if (!MessageUtils.ShowQuestion("Um das Firmware-Update durchzuführen, wird der Bootloader des Geräts gestartet. " +
                    "Wenn der Bootloader gestartet ist, können Sie nur über Trennung und Wiederherstellung der Spannungsversorgung " +
                    "oder durch ein Update der Firmware das Gerät wieder benutzen.\n" +
                    "Wollen Sie das Firmware-Update wirklich starten?", "Bestätigung"))
                {
                    return;
                }
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "Firmware-Dateien|*.enc";
                openFileDialog.Title = "Öffnen einer Firmware-Datei";
                openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                openFileDialog.Multiselect = false;
                if (openFileDialog.ShowDialog() != true)
                {
                    return;
                }
                FileInfo firmwareFile = new FileInfo(openFileDialog.FileName);
                if (!firmwareFile.Exists)
                {
                    MessageUtils.ShowError("Die angegebene Firmware-Datei existiert nicht.");
                    return;
                }
                // StartBootloader must succeed before the dialog is created, because
                // UpdateFirmwareDialog starts sending bootloader requests on this same device as
                // soon as it has loaded.
                if (!mst.StartBootloader())
                {
                    MessageUtils.ShowError("Der Bootloader des FS20 MST2 konnte nicht erfolgreich gestartet werden.");
                    return;
                }
                UpdateFirmwareDialog updateFirmwareDialog = new UpdateFirmwareDialog(mst, firmwareFile);
                ShowMask();
                updateFirmwareDialog.ShowDialog();
                HideMask();
            }
            finally
            {
                mst.Disconnect();
            }
        }

        private void ButtonGetTime_Click(object sender, RoutedEventArgs e)
        {
            // An empty string from GetDeviceTime, for no device or a failed read, still shows the
            // box, with no time in it.
            MessageUtils.ShowInfo(String.Format("Zeit:\r\n{0}", GetDeviceTime()));
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // This may save the list before the window closes, but it never cancels the closing.
            CheckMakroListChanged();
        }

        private void OpenFS20CommandManagement_Click(object sender, RoutedEventArgs e)
        {
            UpdateActionsManagementWindow();

            if (manageActionsWindow != null)
            {
                manageActionsWindow.Focus();
            }
        }

        private void LvMakroOverview_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Queued with BeginInvoke, so the update runs after the current input event has been
            // fully handled.
            Action updateFs20AktionenManagmentWindow = delegate() { this.UpdateActionsManagementWindow(); };
            this.Dispatcher.BeginInvoke(updateFs20AktionenManagmentWindow);
        }

        private void LvMakroOverview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While the actions window is open, each selection change shows the new CurrentMakro
            // there, unless makroListIsEdited is set. In that case the flag is reset and the
            // window is left as it was. The flag is also reset when the actions window is not
            // open.
            if (manageActionsWindow != null && manageActionsWindow.IsWindowOpen() && !this.makroListIsEdited)
            {
                this.UpdateActionsManagementWindow();
            }
            else
            {
                this.makroListIsEdited = false;
            }
        }

        private void UpdateActionsManagementWindow()
        {
            if (CurrentMakro == null)
            {
                MessageUtils.ShowError("Zum Öffnen der Aktionsverwaltung muss ein Makro ausgewählt sein.");
                return;
            }

            // A new ManageActions window is created when there is none or the old one is no longer
            // open, and it is subscribed to MakroChanged once, at creation. An open window is
            // switched to the current Makro with ShowMakro instead.
            if (manageActionsWindow == null || !manageActionsWindow.IsWindowOpen())
            {
                manageActionsWindow = new ManageActions(this, CurrentMakro);
                manageActionsWindow.MakroChanged += this.ManageActionsWindow_MakroChanged;
                manageActionsWindow.Show();
            }
            else
            {
                manageActionsWindow.ShowMakro(CurrentMakro);
            }

            if (manageActionsWindow != null)
            {
                manageActionsWindow.Focus();
            }
        }

        private void ManageActionsWindow_MakroChanged(object sender, EventArgs e)
        {
            // Any change reported by the actions window marks the macro list as unsaved.
            this.makroListChanged = true;
        }

        private void MakroListView_Loaded(object sender, RoutedEventArgs e)
        {
            ListView listView = ((ListView)sender);
            makroListViewDragDropManager = new ListViewDragDropManager<Makro>(listView)
                {
                    DragAdornerOpacity = 0.3
                };
        }

        private void AutosizeColumns()
        {
            GridView gridView = this.lvMakroOverview.View as GridView;
            if (gridView != null)
            {
                // Columns at automatic width (NaN) are pinned to their actual width and then set
                // back to NaN, which makes WPF measure them again for the new content. Columns
                // with a fixed width also end up automatic.
                foreach (var column in gridView.Columns)
                {
                    if (Double.IsNaN(column.Width))
                    {
                        column.Width = column.ActualWidth;
                    }
                    column.Width = Double.NaN;
                }
            }
        }

        private void CloseFs20AktionsManagementWindow()
        {
            if (!IsManageActionsWindowOpen())
                return;

            // Close goes through the actions window's Closing handler, which writes valid edits
            // back and hides the window instead of closing it.
            this.manageActionsWindow.Close();
        }

        private Boolean IsManageActionsWindowOpen()
        {
            if ((this.manageActionsWindow != null) && (this.manageActionsWindow.IsWindowOpen()))
                return true;
            return false;
        }
    }
}
