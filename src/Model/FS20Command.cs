/*
 * Models one command as an eight-digit house code, a four-digit address, a command byte and a time
 * byte, plus pause, comment and received-time options. Every setter raises PropertyChanged so
 * bound views refresh. Digit strings encode each byte as four digits 1 to 4, one per bit pair,
 * which FS20StringToByte and ByteToFS20String convert both ways. BytesToFS20Command builds an
 * instance from received bytes, while CommandToBytes, ExtCommandToBytes and
 * CommandToBytesWithoutAddonBit produce the four- or five-byte form. CommandToString and
 * StringToCommand map command bytes to resource texts and back.
 */
using System;
using System.ComponentModel;
using FS20MST2.Properties;
using System.Xml.Serialization;

namespace FS20MST2.Model
{
    /// <summary>
    /// FS20-Kommando
    /// </summary>
    public class FS20Command : INotifyPropertyChanged
    {
        /// <summary>
        /// Kept left-padded with '1' to eight characters by the HouseCode accessors; the
        /// constructor sets it before any read, since the getter dereferences it.
        /// </summary>
        private string houseCode;
        /// <summary>
        /// Same padding rule as houseCode, to four characters, through Adress.
        /// </summary>
        private string address;
        private byte command;
        /// <summary>
        /// Cached text of command; the Command and CommandString setters keep the two in step.
        /// </summary>
        private string commandString;
        private byte time;
        private string comment;
        private int pauseLength;


        #region Konstante Kommando Byte-Werte
        /// <summary>
        /// Byte values 0x01 to 0x10 are the sixteen OnStep levels, and 0x11 to 0x1F the remaining
        /// base commands.
        /// </summary>
        public const byte Off = 0x00;

        public const byte OnStep1 = 0x01;
        public const byte OnStep2 = 0x02;
        public const byte OnStep3 = 0x03;
        public const byte OnStep4 = 0x04;
        public const byte OnStep5 = 0x05;
        public const byte OnStep6 = 0x06;
        public const byte OnStep7 = 0x07;
        public const byte OnStep8 = 0x08;
        public const byte OnStep9 = 0x09;
        public const byte OnStep10 = 0x0A;
        public const byte OnStep11 = 0x0B;
        public const byte OnStep12 = 0x0C;
        public const byte OnStep13 = 0x0D;
        public const byte OnStep14 = 0x0E;
        public const byte OnStep15 = 0x0F;
        public const byte OnStep16 = 0x10;

        public const byte OnOld = 0x11;

        public const byte Toggle = 0x12;

        public const byte DimUp = 0x13;

        public const byte DimDown = 0x14;

        public const byte DimUpDown = 0x15;

        public const byte TimeSet = 0x16;

        public const byte SendStatus = 0x17;

        public const byte OffForTimeOld = 0x18;

        public const byte OnForTimeOff = 0x19;

        public const byte OnOldForTimeOff = 0x1A;

        public const byte Reset = 0x1B;

        public const byte SetDimUpTime = 0x1C;

        public const byte SetDimDownTime = 0x1D;

        public const byte OnForTimeOld = 0x1E;

        public const byte OnOldForTimeOld = 0x1F;

        /// <summary>
        /// Subtracted by CommandToBytes from command bytes above 0x40, e.g. 0x5C becomes 0x3C.
        /// </summary>
        public const byte AddonBit = 0x20;

        public const byte PauseOpcode = 0x42;

        // unbekanntes Kommando
        public const byte UnknownCommandOpcode = 0xFF;
        #endregion

        #region Properties

        /// <summary>
        /// Setting Command through its setter also fills commandString, and HouseCode, Adress and
        /// Comment get non-null values their getters and IsCommented depend on.
        /// </summary>
        public FS20Command()
        {
            HouseCode = "11111111";
            Adress = "1111";
            Command = Off;
            Comment = String.Empty;
            UsePause = false;
            PauseLength = 0;
        }

        /// <summary>
        /// Hauscode
        /// </summary>
        public string HouseCode
        {
            get
            {
                // Padding on read as well as on write returns full length even for short stored
                // values, e.g. "2341" reads as "11112341"; a leading '1' encodes bit pair 00, so
                // padding equals leading zero bits. Longer strings pass through unchanged.
                string padded = houseCode;
                for (int i = padded.Length; i < 8; i++)
                    padded = "1" + padded;

                houseCode = padded;
                return houseCode;
            }
            set
            {
                string padded = value;
                for (int i = padded.Length; i < 8; i++)
                    padded = "1" + padded;

                houseCode = padded;
                RaisePropertyChangedEvent("HouseCode");
            }
        }

        /// <summary>
        /// Adresse
        /// </summary>
        public string Adress
        {
            get
            {
                // Padded to four digits like HouseCode, e.g. "12" reads as "1112".
                string padded = address;
                for (int i = padded.Length; i < 4; i++)
                    padded = "1" + padded;

                address = padded;
                return address;
            }
            set
            {
                string padded = value;
                for (int i = padded.Length; i < 4; i++)
                    padded = "1" + padded;

                address = padded;
                RaisePropertyChangedEvent("Adress");
            }
        }

        /// <summary>
        /// Starts null; RaisePropertyChangedEvent checks for that before raising.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = null;

        /// <summary>
        /// Kommandocode
        /// </summary>
        public byte Command
        {
            get
            {
                return command;
            }
            set
            {
                // Recomputes the cached text and notifies both names, since CommandString is
                // derived from this byte.
                command = value;
                commandString = CommandToString(value);
                RaisePropertyChangedEvent("Command");
                RaisePropertyChangedEvent("CommandString");
            }
        }

        /// <summary>
        /// Kommando als String
        /// </summary>
        [XmlIgnore]
        public string CommandString
        {
            get
            {
                return commandString;
            }
            set
            {
                // The text is stored before the reverse lookup, and StringToCommand throws
                // InvalidOperationException for a text no byte maps to. This property is not
                // serialized, and on load the Command setter rebuilds it.
                commandString = value;
                command = StringToCommand(value);
                RaisePropertyChangedEvent("Command");
                RaisePropertyChangedEvent("CommandString");
            }
        }

        /// <summary>
        /// Zeitwert
        /// </summary>
        public byte Time
        {
            get
            {
                return time;
            }
            set
            {
                time = value;
                RaisePropertyChangedEvent("Time");
            }
        }
        /// <summary>
        /// kommentar
        /// </summary>
        public string Comment
        {
            get
            {
                return comment;
            }
            set
            {
                comment = value;
                RaisePropertyChangedEvent("Comment");
            }
        }

        private bool useReceivedTime;
        private bool usePause;

        /// <summary>
        /// UsePause;
        /// </summary>
        public bool UsePause
        {
            get { return usePause; }
            set { 
                usePause = value;
                RaisePropertyChangedEvent("UsePause");
            
            }
        }

        /// <summary>
        /// Pausenlänge
        /// </summary>
        public int PauseLength
        {
            get { return pauseLength; }
            set 
            { 
                pauseLength = value;
                RaisePropertyChangedEvent("PauseLength");
                // PauseLengthToString is derived from this value, so its change is announced as
                // well.
                RaisePropertyChangedEvent("PauseLengthToString");

            }
        }

        /// <summary>
        /// Pausenlänge lesbar
        /// </summary>
        public string PauseLengthToString
        {
            get {
                // PauseLength counts tenths of a second: 1234 gives 400 ms and 123 s, i.e. 3 s and
                // 2 min, shown as "2m, 3s, 400ms"; minutes are not wrapped into hours.
                int millisec = PauseLength % 10 * 100;
                int sek = PauseLength / 10;
                int sek2 = sek % 60;
                int min = sek / 60;
                return string.Format("{0}m, {1}s, {2}ms", min, sek2, millisec);  
            }
        }

        /// <summary>
        /// Time as string
        /// </summary>
        [XmlIgnore]
        public string TimeString
        {
            // Computed on each read, and the Time setter announces only "Time", so bindings to
            // this text get no change event.
            get { return TimeToString(); }
            
        }

        [XmlIgnore]
        public bool IsCommented
        {
            get
            {
                // Reads Comment.Length, so Comment must not be null; the constructor starts it
                // empty.
                return Comment.Length > 0;
            }
        }

        public bool UseReceivedTime
        {
            get
            {
                return useReceivedTime;
            }
            set
            {
                useReceivedTime = value;
                RaisePropertyChangedEvent("UseReceivedTime");
            }
        }
        #endregion

        /// <summary>
        /// erzeugt aus den von der Steckdose empfangenen bytes eine FS20Command-Instanz
        /// </summary>
        /// <param name="commandBytes">FS20-Kommando als byte-Array</param>
        /// <returns></returns>
        public static FS20Command BytesToFS20Command(byte[] commandBytes)
        {
            // The new instance starts from constructor defaults, so values not carried in the
            // bytes keep those defaults.
            FS20Command result = new FS20Command();

            // Needs at least four bytes: bytes 0 and 1 give the two house-code halves, byte 2 the
            // address and byte 3 the command; e.g. 0x1B reads as "1234".
            result.HouseCode = ByteToFS20String(commandBytes[0]) + ByteToFS20String(commandBytes[1]);
            result.Adress = ByteToFS20String(commandBytes[2]);
            result.Command = commandBytes[3];

            // A fifth byte, when present, is the time value; otherwise Time stays 0.
            if (commandBytes.Length > 4)
                result.Time = commandBytes[4];
            return result;
        }

        /// <summary>
        /// überträgt ein byte-codiertes Kommando in eine lesbare Stringkodierung
        /// </summary>
        /// <param name="command">FS20-Kommandocode</param>
        /// <returns></returns>
        public static string CommandToString(byte command)
        {
            string commandText = string.Empty;

            // Bytes with no case below fall through to the CodeFF text.
            switch (command)
            {
                case FS20Command.Off:
                    return FS20MST2.Properties.Resources.Code00;
                case FS20Command.OnStep1: return FS20MST2.Properties.Resources.Code01;
                case FS20Command.OnStep2: return FS20MST2.Properties.Resources.Code02;
                case FS20Command.OnStep3: return FS20MST2.Properties.Resources.Code03;
                case FS20Command.OnStep4: return FS20MST2.Properties.Resources.Code04;
                case FS20Command.OnStep5: return FS20MST2.Properties.Resources.Code05;
                case FS20Command.OnStep6: return FS20MST2.Properties.Resources.Code06;
                case FS20Command.OnStep7: return FS20MST2.Properties.Resources.Code07;
                case FS20Command.OnStep8: return FS20MST2.Properties.Resources.Code08;
                case FS20Command.OnStep9: return FS20MST2.Properties.Resources.Code09;
                case FS20Command.OnStep10: return FS20MST2.Properties.Resources.Code0A;
                case FS20Command.OnStep11: return FS20MST2.Properties.Resources.Code0B;
                case FS20Command.OnStep12: return FS20MST2.Properties.Resources.Code0C;
                case FS20Command.OnStep13: return FS20MST2.Properties.Resources.Code0D;
                case FS20Command.OnStep14: return FS20MST2.Properties.Resources.Code0E;
                case FS20Command.OnStep15: return FS20MST2.Properties.Resources.Code0F;
                case FS20Command.OnStep16: return FS20MST2.Properties.Resources.Code10;
                case FS20Command.OnOld: return FS20MST2.Properties.Resources.Code11;
                case FS20Command.Toggle: return FS20MST2.Properties.Resources.Code12;
                case FS20Command.DimUp: return FS20MST2.Properties.Resources.Code13;
                case FS20Command.DimDown: return FS20MST2.Properties.Resources.Code14;
                case FS20Command.DimUpDown: return FS20MST2.Properties.Resources.Code15;
                case FS20Command.TimeSet: return FS20MST2.Properties.Resources.Code16;
                case FS20Command.SendStatus: return FS20MST2.Properties.Resources.Code17;
                case FS20Command.OffForTimeOld: return FS20MST2.Properties.Resources.Code18;
                case FS20Command.OnForTimeOff: return FS20MST2.Properties.Resources.Code19;
                case FS20Command.OnOldForTimeOff: return FS20MST2.Properties.Resources.Code1A;
                case FS20Command.Reset: return FS20MST2.Properties.Resources.Code1B;
                case FS20Command.OnForTimeOld: return FS20MST2.Properties.Resources.Code1E;
                case FS20Command.OnOldForTimeOld: return FS20MST2.Properties.Resources.Code1F;
                
                // Codes 0x20 to 0x3F combine their own text with the shared Code2X_3X suffix; some
                // append a further shared suffix.
                case 0x20: return FS20MST2.Properties.Resources.Code20 + FS20MST2.Properties.Resources.Code2X_3X;
                case 0x21: return FS20MST2.Properties.Resources.Code21 + FS20MST2.Properties.Resources.Code2X_3X;
                case 0x22: return FS20MST2.Properties.Resources.Code22 + FS20MST2.Properties.Resources.Code2X_3X;
                case 0x23: return FS20MST2.Properties.Resources.Code23 + FS20MST2.Properties.Resources.Code2X_3X;
                case 0x24: return FS20MST2.Properties.Resources.Code24 + FS20MST2.Properties.Resources.Code2X_3X;
                case 0x25: return FS20MST2.Properties.Resources.Code25 + FS20MST2.Properties.Resources.Code2X_3X;
                case 0x26: return FS20MST2.Properties.Resources.Code26 + FS20MST2.Properties.Resources.Code2X_3X;
                case 0x27: return FS20MST2.Properties.Resources.Code27 + FS20MST2.Properties.Resources.Code2X_3X;
                case 0x28: return FS20MST2.Properties.Resources.Code28 + FS20MST2.Properties.Resources.Code2X_3X;
                case 0x29: return FS20MST2.Properties.Resources.Code29 + FS20MST2.Properties.Resources.Code2X_3X;
                case 0x2A: return FS20MST2.Properties.Resources.Code2A + FS20MST2.Properties.Resources.Code2X_3X;
                case 0x2B: return FS20MST2.Properties.Resources.Code2B + FS20MST2.Properties.Resources.Code2X_3X;
                case 0x2C: return FS20MST2.Properties.Resources.Code2C + FS20MST2.Properties.Resources.Code2X_3X;
                case 0x2D: return FS20MST2.Properties.Resources.Code2D + FS20MST2.Properties.Resources.Code2X_3X;
                case 0x2E: return FS20MST2.Properties.Resources.Code2E + FS20MST2.Properties.Resources.Code2X_3X;
                case 0x2F: return FS20MST2.Properties.Resources.Code2F + FS20MST2.Properties.Resources.Code2X_3X;
                case 0x30: return FS20MST2.Properties.Resources.Code30 + FS20MST2.Properties.Resources.Code2X_3X;
                case 0x31: return FS20MST2.Properties.Resources.Code31 + FS20MST2.Properties.Resources.Code2X_3X;
                case 0x32: return FS20MST2.Properties.Resources.Code32 + FS20MST2.Properties.Resources.Code2X_3X;
                case 0x33: return FS20MST2.Properties.Resources.Code33 + FS20MST2.Properties.Resources.Code2X_3X + FS20MST2.Properties.Resources.Code39_3A;
                case 0x34: return FS20MST2.Properties.Resources.Code34 + FS20MST2.Properties.Resources.Code2X_3X + FS20MST2.Properties.Resources.Code39_3A;
                case 0x35: return FS20MST2.Properties.Resources.Code35 + FS20MST2.Properties.Resources.Code2X_3X;
                case 0x36: return FS20MST2.Properties.Resources.Code36 + FS20MST2.Properties.Resources.Code2X_3X;
                case 0x38: return FS20MST2.Properties.Resources.Code38 + FS20MST2.Properties.Resources.Code2X_3X + FS20MST2.Properties.Resources.Code3E_3F;
                case 0x39: return FS20MST2.Properties.Resources.Code39 + FS20MST2.Properties.Resources.Code2X_3X + FS20MST2.Properties.Resources.Code39_3A;
                case 0x3A: return FS20MST2.Properties.Resources.Code3A + FS20MST2.Properties.Resources.Code2X_3X + FS20MST2.Properties.Resources.Code39_3A;
                case 0x3C: return FS20MST2.Properties.Resources.Code3C + FS20MST2.Properties.Resources.Code2X_3X;
                case 0x3D: return FS20MST2.Properties.Resources.Code3D + FS20MST2.Properties.Resources.Code2X_3X;
                case 0x3E: return FS20MST2.Properties.Resources.Code3E + FS20MST2.Properties.Resources.Code2X_3X + FS20MST2.Properties.Resources.Code3E_3F;
                case 0x3F: return FS20MST2.Properties.Resources.Code3F + FS20MST2.Properties.Resources.Code2X_3X + FS20MST2.Properties.Resources.Code3E_3F;
                case 0x56: return FS20MST2.Properties.Resources.Code56;
                case 0x5c: return FS20MST2.Properties.Resources.Code5C;
                case 0x5d: return FS20MST2.Properties.Resources.Code5D;

            }
            
            return FS20MST2.Properties.Resources.CodeFF;
        }

        /// <summary>
        /// überträgt einen lesbaren Commandostring in ein byte-Code
        /// </summary>
        /// <param name="value">String Commandonamen</param>
        /// <returns></returns>
        public static byte StringToCommand(string value)
        {
            // Texts beginning with this prefix map straight to 0xFF without the scan.
            if (value.StartsWith("unbekannter"))
                return FS20Command.UnknownCommandOpcode;

            // Scans bytes 0x00 to 0x5F, comparing each text from CommandToString, and the first
            // equal byte wins; the bound below 0x60 keeps the byte counter from wrapping.
            for (byte i = FS20Command.Off; i < 0x60; i++)
            {
                if (value == FS20Command.CommandToString(i))
                    return i;
            }
            // No byte in the scanned range produced this text.
            throw new InvalidOperationException();
        }
        /// <summary>
        /// FS20-Ziffernstring in byte konvertieren
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static byte FS20StringToByte(string value) // z.B. 1211
        {
            byte result = 0;

            // Int32.Parse throws on input that is not a number; only the last four decimal digits
            // are used.
            int val = Int32.Parse(value);

            // Each digit minus one fills a two-bit slot, last digit in the low bits: "1211" gives
            // 0, 0, 1<<4 and 0, i.e. 0x10.
            result += (byte)((val % 10 - 1) << 0);
            val = (val - val % 10) / 10; // z.B. 121
            result += (byte)((val % 10 - 1) << 2);
            val = (val - val % 10) / 10; // z.B. 12
            result += (byte)((val % 10 - 1) << 4);
            val = (val - val % 10) / 10; // z.B. 1
            result += (byte)((val % 10 - 1) << 6);

            return result;
        }

        /// <summary>
        /// FS20-Ziffernstring eines bytes erstellen
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ByteToFS20String(byte value)
        {
            string result = string.Empty;

            // Inverse of FS20StringToByte, highest bit pair first: 0x10 splits into 00, 01, 00, 00
            // and gives "1211".
            result += (((value & 0xC0) >> 6) + 1).ToString();
            result += (((value & 0x30) >> 4) + 1).ToString();
            result += (((value & 0x0C) >> 2) + 1).ToString();
            result += (((value & 0x03) >> 0) + 1).ToString();

            return result;
        }

        /// <summary>
        /// generiert einen zufälligen Hauscode
        /// </summary>
        /// <returns></returns>
        public static string GetRandomHouseCode()
        {
            Random rnd = new Random();

            // Next(0xff) yields 0 to 254, so 0xFF is never drawn; two four-digit halves make the
            // eight-digit code.
            string randomHouseCode = ByteToFS20String((byte)rnd.Next(0xff));
            randomHouseCode += ByteToFS20String((byte)rnd.Next(0xff));

            return randomHouseCode;
        }

        /// <summary>
        /// alte Kommandonummer auf aktuellere umrechnen
        /// </summary>
        /// <param name="oldCommand"></param>
        /// <returns></returns>
        public static byte ConvertOldCommandNumber(byte oldCommand)
        {
            // Old numbers 0 to 22 equal the new bytes; from 23 on the old list skips SendStatus
            // and Reset, so 23 gives 0x18, 26 gives 0x1C and 30 gives 0xFF. Anything above 30
            // falls back to Off.
            switch (oldCommand)
            {
                case 0:
                    return Off;
                case 1:
                    return OnStep1;
                case 2:
                    return OnStep2;
                case 3:
                    return OnStep3;
                case 4:
                    return OnStep4;
                case 5:
                    return OnStep5;
                case 6:
                    return OnStep6;
                case 7:
                    return OnStep7;
                case 8:
                    return OnStep8;
                case 9:
                    return OnStep9;
                case 10:
                    return OnStep10;
                case 11:
                    return OnStep11;
                case 12:
                    return OnStep12;
                case 13:
                    return OnStep13;
                case 14:
                    return OnStep14;
                case 15:
                    return OnStep15;
                case 16:
                    return OnStep16;
                case 17:
                    return OnOld;
                case 18:
                    return Toggle;
                case 19:
                    return DimUp;
                case 20:
                    return DimDown;
                case 21:
                    return DimUpDown;
                case 22:
                    return TimeSet;
                case 23:
                    return OffForTimeOld;
                case 24:
                    return OnForTimeOff;
                case 25:
                    return OnOldForTimeOff;
                case 26:
                    return SetDimUpTime;
                case 27:
                    return SetDimDownTime;
                case 28:
                    return OnForTimeOld;
                case 29:
                    return OnOldForTimeOld;
                case 30:
                    return UnknownCommandOpcode;
                default:
                    return Off;
            }
        }
      
        /// <summary>
        /// überträgt das Hausadressenpaar und die Kommandozeichenkodierung in einen lesbaren Stringkode
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Time and the option flags are left out of this text.
            return HouseCode + " " + Adress + " " + CommandToString(Command);
        }

        /// <summary>
        /// Zeitangabe als lesbarer String
        /// </summary>
        /// <returns></returns>
        public string TimeToString()
        {

            // Zero is shown as endless/immediate rather than as "0s".
            if (Time == 0)
                return "endlos/sofort";

            // Aufschlüsseln: Exponentenschlüssel bilden und Multiplikator direkt anwenden
            String label = String.Empty;
            int tmpTime = Time;
            // Low nibble is a multiplier and high nibble an exponent: seconds = 2^high * low *
            // 0.25, so 0x5A gives 32 * 10 * 0.25 = 80 s, shown as "1m 20s".
            int multiplier = tmpTime % 16;
            tmpTime = (tmpTime - multiplier) / 16;
            double seconds = Math.Pow(2, tmpTime) * multiplier * 0.25;
            double restsek = seconds % 60;
            double min = (seconds - restsek) / 60;
            min = min % 60;
            // Hours are not wrapped into days: 0xFF gives 122880 s, i.e. 34 h, 8 m and 0 s.
            double hour = (seconds - (min * 60) - restsek) / 3600;
            // Units above the largest nonzero one are omitted, but seconds always appear, so a
            // nonzero Time with multiplier 0 shows "0s".
            if (hour != 0)
                label = hour.ToString() + "h ";
            if (min != 0 || hour != 0)
                label = label + min.ToString() + "m ";
            label = label + restsek.ToString() + "s";
            return label;
        }

        /// <summary>
        /// konvertiert das FS20Command in ein Bytearray
        /// </summary>
        /// <returns></returns>
        public byte[] CommandToBytes()
        {
            byte[] bytes = new byte[4];

            // HouseCode's getter pads to eight digits, so both four-digit substrings exist even
            // for shorter stored codes.
            bytes[0] = FS20Command.FS20StringToByte(HouseCode.Substring(0, 4));
            bytes[1] = FS20Command.FS20StringToByte(HouseCode.Substring(4, 4));
            bytes[2] = FS20Command.FS20StringToByte(Adress);
            bytes[3] = Command;
            // Only bytes above 0x40 lose the add-on bit, and bytes up to 0x40 are sent unchanged,
            // e.g. 0x5C becomes 0x3C while 0x33 stays 0x33.
            if (Command > 0x40)
                bytes[3] = (byte)(Command - AddonBit); // AddOn-Bit entfernen
            return bytes;
        }

        /// <summary>
        /// konvertiert das FS20Command in einen Bytearray inkl. dem Zeitfeld in 5. Byte
        /// </summary>
        /// <returns></returns>
        public byte[] ExtCommandToBytes()
        {
            byte[] bytes = new byte[5];
            // The first four bytes, with the add-on handling, come from CommandToBytes.
            this.CommandToBytes().CopyTo(bytes, 0);

            bytes[4] = Time;
            // Commands above 0x40 always send time 0, whatever Time holds.
            if (Command > 0x40)
                bytes[4] = 0; // Zeitfeld löschen
            
            return bytes;
        }

        /// <summary>
        /// gibt ein 8-Bit-Kommando ohne AddOn-Bit zurück
        /// </summary>
        /// <returns></returns>
        public byte[] CommandToBytesWithoutAddonBit()
        {
            byte[] result = CommandToBytes();

            // Masks Command itself, not the byte CommandToBytes produced, keeping the low five
            // bits: 0x5C gives 0x1C and 0x33 gives 0x13.
            result[3] = (byte)(Command & 0x1F);

            return result;
        }
      
        public FS20Command Clone()
        {
            // Copies through the setters, so padding and the cached command text are rebuilt, and
            // the copy starts without PropertyChanged subscribers.
            return new FS20Command { 
                HouseCode = this.HouseCode,
                Adress = this.Adress,
                Command = this.Command,
                Time = this.Time,
                Comment = this.Comment,
                UseReceivedTime = this.UseReceivedTime,
                UsePause = UsePause,
                PauseLength = this.PauseLength
            };
        }

        private void RaisePropertyChangedEvent(String propertyname)
        {
            // Skips raising when nothing has subscribed, since the event field is null then.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
        }


    }
}
