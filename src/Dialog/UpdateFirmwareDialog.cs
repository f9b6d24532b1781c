/*
 * Writes a firmware file to the device's bootloader over a SiUSBXpDevice that the caller has
 * already opened, while a progress bar shows how far it has got. Window_Loaded reads the length
 * header from the file and starts the BackgroundWorker with that length. The worker opens the file
 * again and sends the firmware in 32-byte lines, then runs a second pass of fixed requests over
 * the same addresses, reporting progress to the UI thread. The completion handler shows success or
 * failure and closes the window. The caller disconnects the device after ShowDialog returns.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using FS20MST2.Communication;
using FS20MST2.Utils;
using System.Linq;

namespace FS20MST2.Dialog
{
    /// <summary>
    /// Interaktionslogik für UpdateFirmwareDialog.xaml
    /// </summary>
    public partial class UpdateFirmwareDialog : Window
    {
        /// <summary>
        /// The caller hands this device over with its bootloader already started. This dialog only
        /// talks to it and never disconnects it.
        /// </summary>
        private SiUSBXpDevice mst;
        private FileInfo firmwareBinFile;
        private BackgroundWorker firmwareWriter;

        public UpdateFirmwareDialog(SiUSBXpDevice mst, FileInfo firmwareBinFile)
        {
            InitializeComponent();
            this.mst = mst;
            this.firmwareBinFile = firmwareBinFile;

            // Progress reporting must be on before DoWork calls ReportProgress, because the worker
            // throws otherwise.
            this.firmwareWriter = new BackgroundWorker();
            this.firmwareWriter.WorkerReportsProgress = true;
            this.firmwareWriter.DoWork += (sender, e) =>
                {
                    // The argument is the length that Window_Loaded decoded from the header.
                    int firmwareLength = Convert.ToInt32(e.Argument);
                    FileStream fileStream =  this.firmwareBinFile.OpenRead();
                    try
                    {
                        // The firmware follows the 4-byte length header that Window_Loaded read.
                        fileStream.Seek(4, SeekOrigin.Begin);
                        BinaryReader reader = new BinaryReader(fileStream);
                        // Firmware bytes from the file
                        byte[] line = null;
                        // Progress is counted in whole percent and reported only when it grows.
                        // With a length of 6400, the line at address 64 is the first to report 1.
                        for (int lineAddress = 0, percentProgress = 0; lineAddress < firmwareLength; lineAddress += 32)
                        {
                            int progress = 100 * lineAddress / firmwareLength;
                            if (progress > percentProgress)
                            {
                                this.firmwareWriter.ReportProgress(progress);
                                percentProgress = progress;
                            }

                            // Each request is 37 bytes: the 0xB1 code, then the line address and
                            // the total length, each as two bytes with the low byte first, then 32
                            // firmware bytes.
                            line = new byte[] { 0xB1,
											(byte)(lineAddress & 0xFF), (byte)(lineAddress >> 8),
											(byte)(firmwareLength & 0xFF), (byte)(firmwareLength >> 8)};
                            // Resize keeps the five header bytes and adds 32 zero bytes, which
                            // Read fills from offset 5.
                            Array.Resize(ref line, 5 + 32);
                            // A read of 0 bytes means the file ended before firmwareLength bytes
                            // were sent, and the first pass stops.
                            int bytesRead = reader.Read(line, 5, 32);
                            if (bytesRead == 0)
                            {
                                break;
                            }
                            // If the number of bytes read is less than 32, fill the line
                            for (int i = 5 + bytesRead; i < 5 + 32; i++)
                            {
                                line[i] = 0xFF;
                            }
                            // Sending a line to the bootloader
                            line = this.mst.CommunicateToDevice(line, 0, 250);
                            // The reply replaces line. A missing reply, or one that does not start
                            // with 0xB1, stops the first pass, and the second pass still runs.
                            if (line == null || line[0] != 0xB1)
                            {
                                break;
                            }
                        }
                        // The bar is set to 100 after the first pass, and the second pass starts
                        // again from 0 percent.
                        this.firmwareWriter.ReportProgress(100);

                        for (int lineAddress = 0, percentProgress = 0; lineAddress < firmwareLength; lineAddress += 32)
                        {
                            int progress = 100 * lineAddress / firmwareLength;
                            if (progress > percentProgress)
                            {
                                this.firmwareWriter.ReportProgress(progress);
                                percentProgress = progress;
                            }
                            // Every request in the second pass uses the 0xB2 code and the same
                            // address and length header. The 32 bytes after the header are the
                            // same for every line.
                            line = new byte[] { 0xB2,
											(byte)(lineAddress & 0xFF), (byte)(lineAddress >> 8),
											(byte)(firmwareLength & 0xFF), (byte)(firmwareLength >> 8),
                                            0x1, 0xFF, 0xFE, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 
                                            0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF};
                            // Sending a line to the bootloader
                            line = this.mst.CommunicateToDevice(line, 0, 2000);
                            // This pass ends on a missing reply, on a first byte other than 0xB1,
                            // or on a nonzero byte 7, which includes the 0x80 tested below. It
                            // also ends after the line whose address plus 32 reaches the length.
                            if (line == null || line[0] != 0xb1 || line[7] != 0)
                            {
                                break;
                            }
                            // if the last line is sent, break
                            if ((lineAddress + 32) >= firmwareLength)
                            {
                                break;
                            }
                        }

                        this.firmwareWriter.ReportProgress(100);

                        // The last reply kept in line decides the result: its first byte must be
                        // 0xB1 and byte 7 must be 0x80. A length of 0 runs neither loop, leaves
                        // line null and gives false.
                        if (line != null && line[0] == 0xb1 && line[7] == 0x80)
                        {
                            e.Result = true;
                        }
                        else
                        {
                            e.Result = false;
                        }
                    }
                    finally
                    {
                        // Closing here also covers an exception from the device call, which the
                        // worker hands to RunWorkerCompleted as e.Error.
                        fileStream.Close();
                    }
                };
            // ProgressChanged runs on the UI thread, so the handler can set the progress bar
            // directly.
            this.firmwareWriter.ProgressChanged += (sender, e) => this.writeProgress.Value = e.ProgressPercentage;
            this.firmwareWriter.RunWorkerCompleted += (sender, e) =>
                {
                    // e.Result is read only when there is no error, because reading Result after a
                    // failed run throws.
                    if (e.Error != null)
                    {
                        MessageUtils.ShowError(e.Error);
                    }
                    else if ((bool)e.Result)
                    {
                        MessageUtils.ShowInfo("Das Firmware-Update wurde erfolgreich durchgeführt!");
                    }
                    else
                    {
                        MessageUtils.ShowError("Das Firmware-Update konnte nicht erfolgreich durchgeführt werden.");
                    }
                    // The window closes itself in every case, which returns control to the
                    // caller's ShowDialog.
                    this.Close();
                };
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            FileStream fileStream = this.firmwareBinFile.OpenRead();
            try
            {
                BinaryReader reader = new BinaryReader(fileStream);
                // The first four bytes is the length of the firmware
                byte[] lengthBytes = reader.ReadBytes(4);
                int firmwareLength = 0;
                // The header holds two 16-bit words, low word first, each with its high byte
                // first. Example: bytes 0x12, 0x34, 0x00, 0x01 give 0x1234 + 0x10000 = 0x11234. A
                // file shorter than four bytes makes ReadBytes return fewer bytes, and the
                // indexing then throws.
                firmwareLength += lengthBytes[0] * 0x100;
                firmwareLength += lengthBytes[1];
                firmwareLength += lengthBytes[2] * 0x1000000;
                firmwareLength += lengthBytes[3] * 0x10000;

                // This stream is closed in the finally below; the worker opens the file again on
                // its own. Both open it read-only and shared, so the two may overlap.
                this.firmwareWriter.RunWorkerAsync(firmwareLength);
            }
            finally
            {
                fileStream.Close();
            }
        }
    }
}
