using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using FS20MST2.Communication;
using FS20MST2.Model;
using FS20MST2.Utils;

namespace FS20MST2.Dialog
{
    /// <summary>
    /// Interaktionslogik für TransferDialog.xaml
    /// </summary>
    public partial class TransferDialog : Window
    {
        public enum TransferMode
        {
            ReadMakros,
            WriteMakros
        }

        /// <summary>
        /// Länge eines Stücks des Blocks aus Makroname und Kommentaren.
        /// </summary>
        private const int StringPieceLength = 32;

        private BackgroundWorker transferWorker;

        public TransferDialog(ObservableCollection<Makro> makroList)
        {
            InitializeComponent();
            this.MakroList = makroList;

            this.transferWorker = new BackgroundWorker();
            this.transferWorker.WorkerReportsProgress = true;
            this.transferWorker.DoWork += (sender, e) =>
                {
                    // den MST suchen und für die Übertragung verwenden
                    SiUSBXpDevice mst = MainWindow.GetDevice(0);
                    if (mst == null || !mst.IsConnected)
                    {
                        throw new InvalidOperationException("Es wurde kein angeschlossenes Gerät gefunden.");
                    }
                    try
                    {
                        if (this.Mode == TransferMode.WriteMakros)
                        {
                            // The active Makros come from Window_Loaded and are numbered 0 to n-1.
                            this.WriteMakros(mst, (List<Makro>)e.Argument);
                        }
                        else
                        {
                            e.Result = this.ReadMakros(mst);
                        }
                    }
                    finally
                    {
                        mst.Disconnect();
                    }
                };
            this.transferWorker.ProgressChanged += (sender, e) => this.transferProgress.Value = e.ProgressPercentage;
            this.transferWorker.RunWorkerCompleted += (sender, e) =>
                {
                    // An InvalidOperationException carries a user-facing message. Any other error,
                    // such as the IOException for a bad reply, means the exchange failed.
                    if (e.Error != null)
                    {
                        if (e.Error is InvalidOperationException)
                        {
                            MessageUtils.ShowError(e.Error);
                        }
                        else
                        {
                            MessageUtils.ShowError("Bei der Übertragung der Makros ist ein Fehler aufgetreten.\r\nBitte überprüfen Sie die Verbindung zum Gerät.");
                        }
                        this.DialogResult = false;
                        return;
                    }
                    if (this.Mode == TransferMode.ReadMakros)
                    {
                        this.MakroList = (ObservableCollection<Makro>)e.Result;
                    }
                    else
                    {
                        MessageUtils.ShowInfo("Die Makros wurden erfolgreich in das Gerät übertragen.");
                    }
                    // Setting DialogResult closes the dialog.
                    this.DialogResult = true;
                };
        }

        public TransferMode Mode { get; set; }

        /// <summary>
        /// The list handed in; after a successful read, a new collection with the Makros read.
        /// </summary>
        public ObservableCollection<Makro> MakroList { get; private set; }

        /// <summary>
        /// Schreibt die Makros in das Gerät. Frames: 0x43, n; je Makro i 0x4D, i und seine
        /// Konfiguration (MST2 13 Bytes, MST1 11 Bytes); je Aktion j 0x41, i, j und 5 Bytes; nur
        /// beim MST2 je Makro 0x4E, i, k und das k-te 32-Byte-Stück von Name und Kommentaren.
        /// </summary>
        private void WriteMakros(SiUSBXpDevice mst, List<Makro> makros)
        {
            bool isMst2 = mst.PID == MainWindow.PIDMst2;
            Exchange(mst, new byte[] { 0x43, (byte)makros.Count });
            for (int i = 0; i < makros.Count; i++)
            {
                Makro makro = makros[i];
                byte[] config = isMst2 ? makro.GetMST2MakroBytes() : makro.GetMST1MakroBytes();
                Exchange(mst, new byte[] { 0x4D, (byte)i }.Concat(config).ToArray());

                for (int j = 0; j < makro.FS20Actions.Count; j++)
                {
                    Exchange(mst, new byte[] { 0x41, (byte)i, (byte)j }.Concat(ActionToBytes(makro.FS20Actions[j], isMst2)).ToArray());
                }

                if (isMst2)
                {
                    // Ein leerer Name ohne Kommentare ergibt noch das Längenbyte, also ein Stück.
                    List<byte> strings = makro.GetMakroStringBytes();
                    for (int k = 0; k * StringPieceLength < strings.Count; k++)
                    {
                        int start = k * StringPieceLength;
                        List<byte> piece = strings.GetRange(start, Math.Min(StringPieceLength, strings.Count - start));
                        Exchange(mst, new byte[] { 0x4E, (byte)i, (byte)k }.Concat(piece).ToArray());
                    }
                }
                this.transferWorker.ReportProgress(100 * (i + 1) / makros.Count);
            }
        }

        /// <summary>
        /// Liest die Makros aus einem MST2. Frames: 0x63 gibt 0x63, n; 0x6D, i gibt 0x6D und 13
        /// Bytes Konfiguration; 0x61, i, j gibt 0x61 und 5 Bytes der Aktion j; 0x6E, i, k gibt 0x6E
        /// und das Stück k von Name und Kommentaren.
        /// </summary>
        private ObservableCollection<Makro> ReadMakros(SiUSBXpDevice mst)
        {
            // The model has no parser for the MST1 layout.
            if (mst.PID != MainWindow.PIDMst2)
            {
                throw new InvalidOperationException("Das Lesen der Makros ist nur beim FS20 MST2 möglich.");
            }
            ObservableCollection<Makro> makros = new ObservableCollection<Makro>();
            int makroCount = Exchange(mst, new byte[] { 0x63 })[1];
            for (int i = 0; i < makroCount; i++)
            {
                byte[] config = Exchange(mst, new byte[] { 0x6D, (byte)i });
                // MakroFromBytes creates one placeholder action per count, replaced below.
                Makro makro = Makro.MakroFromBytes(config.Skip(1).Take(Makro.ConfigDataLength).ToArray());

                for (int j = 0; j < makro.FS20Actions.Count; j++)
                {
                    byte[] action = Exchange(mst, new byte[] { 0x61, (byte)i, (byte)j });
                    makro.FS20Actions[j] = BytesToAction(action.Skip(1).Take(Makro.FS20CommandDataLength).ToArray());
                }

                // The block is whole once it holds its length bytes, one for the name and one per
                // comment, and all the strings they announce.
                List<byte> strings = new List<byte>();
                int headerLength = makro.FS20Actions.Count + 1;
                for (byte k = 0; strings.Count < headerLength || strings.Count < headerLength + strings.Take(headerLength).Sum(b => b); k++)
                {
                    byte[] piece = Exchange(mst, new byte[] { 0x6E, (byte)i, k });
                    if (piece.Length < 2)
                    {
                        // Ein leeres Stück macht den Block nie vollständig.
                        throw new IOException();
                    }
                    strings.AddRange(piece.Skip(1));
                }
                makro.SetStrings(strings);

                makros.Add(makro);
                this.transferWorker.ReportProgress(100 * (i + 1) / makroCount);
            }
            return makros;
        }

        /// <summary>
        /// Die 5 Bytes einer Aktion: MST2 ExtCommandToBytes, MST1 CommandToBytesWithoutAddonBit
        /// und Time. Eine Pause geht mit PauseOpcode als Befehl und PauseLength (High, Low) in den
        /// Hauscode-Bytes; ein Befehl mit Zeit und UseReceivedTime bekommt das Zeitbyte 0xFF.
        /// </summary>
        private static byte[] ActionToBytes(FS20Command action, bool isMst2)
        {
            byte[] bytes = isMst2
                ? action.ExtCommandToBytes()
                : action.CommandToBytesWithoutAddonBit().Concat(new byte[] { action.Time }).ToArray();
            if (action.UsePause)
            {
                bytes[0] = (byte)(action.PauseLength >> 8);
                bytes[1] = (byte)(action.PauseLength & 0xFF);
                bytes[3] = FS20Command.PauseOpcode;
            }
            if (action.Command >= 32 && action.UseReceivedTime)
            {
                bytes[4] = 0xFF;
            }
            return bytes;
        }

        /// <summary>
        /// Umkehrung von ActionToBytes für die 5 Bytes einer gelesenen Aktion.
        /// </summary>
        private static FS20Command BytesToAction(byte[] bytes)
        {
            FS20Command action = FS20Command.BytesToFS20Command(bytes);
            if (action.Command == FS20Command.PauseOpcode)
            {
                action.UsePause = true;
                action.PauseLength = bytes[0] * 0x100 + bytes[1];
            }
            // No timer code reaches 0xFF, so it can only mean the received time. A pause keeps the
            // time byte of the action it was made from.
            else if (action.Command >= 32 && action.Time == 0xFF)
            {
                action.UseReceivedTime = true;
            }
            return action;
        }

        /// <summary>
        /// Sendet einen Frame. Die Antwort muss mit dem Befehlsbyte des Frames oder mit 0x06
        /// beginnen, sonst wird die Übertragung mit einer IOException abgebrochen.
        /// </summary>
        private static byte[] Exchange(SiUSBXpDevice mst, byte[] frame)
        {
            byte[] reply = mst.CommunicateToDevice(frame, 0, 250);
            if (reply == null || (reply[0] != frame[0] && reply[0] != 0x06))
            {
                throw new IOException();
            }
            return reply;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the active Makros are written; the list is taken here on the UI thread.
            this.transferWorker.RunWorkerAsync(this.MakroList.Where(makro => makro.Active).ToList());
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Die Übertragung wird nicht unterbrochen; das Ergebnis schließt den Dialog.
            e.Cancel = this.transferWorker.IsBusy;
        }
    }
}
