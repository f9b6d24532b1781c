/*
 * xUnit tests for the model classes. They cover the texts of the command list, the XML round trip
 * of a makro list, the MST2 byte layout together with the name and comment block, the MST1 time
 * fields, the older string and command-number helpers, and the timer codes with their texts.
 * SampleMakro sets every trigger and adds two actions, one with the received time and one pause,
 * so each of these fields has a value that can be checked.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using FS20MST2.Model;
using FS20MST2.Utils;
using Xunit;

namespace FS20MST2.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// A new instance is built on each call, so a test can compare an independent expected
        /// makro with the one it read back.
        /// </summary>
        private static Makro SampleMakro()
        {
            Makro makro = new Makro
            {
                Name = "Flur Licht",
                Active = false,
                StartTrigger = true,
                StartTime = new DateTime(2010, 1, 1, 7, 30, 0),
                EndTrigger = true,
                EndTime = new DateTime(2010, 1, 1, 22, 15, 0),
                IntervallTrigger = true,
                Intervall = new DateTime(2010, 1, 1, 1, 45, 0),
                WeekdaysTime = Weekdays.WeekdayFromByte(0x3E),
                InputTrigger = 3,
                ContactTask = Makro.ContactTaskEnum.Condition,
                ContactState = Makro.ContactStateEnum.Low
            };
            makro.FS20Trigger.HouseCode = "12341234";
            makro.FS20Trigger.Adress = "4321";
            makro.FS20Trigger.Command = FS20Command.Toggle;
            // This action has a timed command with UseReceivedTime set and a non-ASCII comment;
            // the next one is a pause with an empty comment.
            makro.FS20Actions.Add(new FS20Command { HouseCode = "11223344", Adress = "1212", Command = 0x39, Time = 0x35, Comment = "Küche", UseReceivedTime = true });
            makro.FS20Actions.Add(new FS20Command { HouseCode = "44332211", Adress = "2121", Command = FS20Command.Off, Comment = "", UsePause = true, PauseLength = 1234 });
            return makro;
        }

        [Fact]
        public void CommandListTextsMapBackToTheirCodes()
        {
            // The codes ActionDialog.FillCommands lists: 0 to 95 without the CodeFF text, then 255.
            var listed = Enumerable.Range(0, 96).Select(c => (byte)c)
                .Where(c => FS20Command.CommandToString(c) != Properties.Resources.CodeFF)
                .Append((byte)0xFF).ToList();
            // 64 is the 63 codes from 0 to 95 whose text is not CodeFF, plus 255.
            Assert.Equal(64, listed.Count);
            foreach (byte code in listed)
            {
                // Each listed text must lead back to its own code, so no two codes share a text.
                Assert.Equal(code, FS20Command.StringToCommand(FS20Command.CommandToString(code)));
            }
            // The text for 255 maps back to 0xFF, and a text that is not in the list throws
            // instead.
            Assert.Equal(0xFF, FS20Command.StringToCommand("unbekannter Wert"));
            Assert.Throws<InvalidOperationException>(() => FS20Command.StringToCommand("kein Befehl"));
        }

        [Fact]
        public void XmlListKeepsMakroAndActionFields()
        {
            // The list is serialized to a string and read back, with no file involved.
            XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<Makro>));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, new ObservableCollection<Makro> { SampleMakro() });
            var read = (ObservableCollection<Makro>)serializer.Deserialize(new StringReader(writer.ToString()));

            Makro expected = SampleMakro(), makro = Assert.Single(read);
            Assert.Equal(expected.Name, makro.Name);
            Assert.False(makro.Active);
            Assert.Equal(expected.FS20Trigger.ToString(), makro.FS20Trigger.ToString());
            // A tuple compares all four time-trigger fields in one assertion.
            Assert.Equal((expected.StartTrigger, expected.StartTime, expected.EndTrigger, expected.EndTime), (makro.StartTrigger, makro.StartTime, makro.EndTrigger, makro.EndTime));
            Assert.Equal((expected.IntervallTrigger, expected.Intervall), (makro.IntervallTrigger, makro.Intervall));
            Assert.Equal(expected.WeekdaysTime.ToByte(), makro.WeekdaysTime.ToByte());
            Assert.Equal((expected.InputTrigger, expected.ContactTask, expected.ContactState), (makro.InputTrigger, makro.ContactTask, makro.ContactState));
            Assert.Equal(2, makro.FS20Actions.Count);
            for (int i = 0; i < 2; i++)
            {
                FS20Command e = expected.FS20Actions[i], a = makro.FS20Actions[i];
                Assert.Equal((e.HouseCode, e.Adress, e.Command, e.Time, e.Comment), (a.HouseCode, a.Adress, a.Command, a.Time, a.Comment));
                Assert.Equal((e.UsePause, e.PauseLength, e.UseReceivedTime), (a.UsePause, a.PauseLength, a.UseReceivedTime));
            }
        }

        [Fact]
        public void DeviceLayoutRoundTrips()
        {
            Makro expected = SampleMakro();
            // The makro is rebuilt from its own MST2 configuration bytes alone.
            Makro makro = Makro.MakroFromBytes(expected.GetMST2MakroBytes());
            Assert.Equal(expected.FS20Trigger.ToString(), makro.FS20Trigger.ToString());
            Assert.Equal((true, expected.StartTime, true, expected.EndTime), (makro.StartTrigger, makro.StartTime, makro.EndTrigger, makro.EndTime));
            Assert.Equal((true, expected.Intervall), (makro.IntervallTrigger, makro.Intervall));
            Assert.Equal(expected.WeekdaysTime.ToByte(), makro.WeekdaysTime.ToByte());
            Assert.Equal(3, makro.InputTrigger);
            // The configuration carries only the number of actions; their contents are checked
            // through the action encoding below.
            Assert.Equal(2, makro.FS20Actions.Count);

            // An action survives ExtCommandToBytes followed by BytesToFS20Command, including its
            // house code, address, command and time.
            FS20Command action = FS20Command.BytesToFS20Command(expected.FS20Actions[0].ExtCommandToBytes());
            Assert.Equal(("11223344", "1212", (byte)0x39, (byte)0x35), (action.HouseCode, action.Adress, action.Command, action.Time));
            byte[] high = new FS20Command { Command = 0x56, Time = 0x35 }.ExtCommandToBytes();
            // For command 0x56 with time 0x35, byte 3 must be 0x36 and the time byte 0.
            Assert.Equal((0x36, 0), (high[3], high[4]));

            // The name and comment block is parsed back, including the empty comment of the pause
            // action.
            makro.SetStrings(expected.GetMakroStringBytes());
            Assert.Equal(("Flur Licht", "Küche", ""), (makro.Name, makro.FS20Actions[0].Comment, makro.FS20Actions[1].Comment));

            // The lengths announce more than the buffer holds: nothing is overwritten.
            makro.SetStrings(new[] { (byte)5, (byte)0, (byte)0, (byte)'a' }.ToList());
            // After the rejected block, the name from the previous call is still in place.
            Assert.Equal("Flur Licht", makro.Name);
        }

        [Fact]
        public void Mst1LayoutTakesStartThenEndTime()
        {
            // StartTime and EndTime are both set, but only the start trigger is on.
            Makro makro = new Makro { StartTrigger = true, StartTime = new DateTime(2010, 1, 1, 7, 30, 0), EndTime = new DateTime(2010, 1, 1, 22, 15, 0) };
            byte[] bytes = makro.GetMST1MakroBytes();
            // Bytes 4 to 6 hold 0x7F and then the hour and minute of the start time.
            Assert.Equal((0x7F, 7, 30), (bytes[4], bytes[5], bytes[6]));

            makro.StartTrigger = false;
            makro.EndTrigger = true;
            bytes = makro.GetMST1MakroBytes();
            // With only the end trigger on, the same bytes carry 22 and 15 from the end time.
            Assert.Equal((0x7F, 22, 15), (bytes[4], bytes[5], bytes[6]));

            makro.EndTrigger = false;
            // With neither trigger on, byte 4 is 0.
            Assert.Equal(0, makro.GetMST1MakroBytes()[4]);

            // A zero interval never reaches the current time: the start time stays the next due time.
            makro.IntervallTrigger = true;
            makro.StartTime = new DateTime(2010, 1, 1, 0, 0, 0);
            makro.Intervall = new DateTime(2010, 1, 1, 0, 0, 0);
            // Running on a task with a 5-second wait turns an endless loop into a failed test
            // instead of a hung run.
            var interval = System.Threading.Tasks.Task.Run(() => makro.GetMST1MakroBytes());
            Assert.True(interval.Wait(TimeSpan.FromSeconds(5)));
            Assert.Equal((128, 0, 0), (interval.Result[4], interval.Result[9], interval.Result[10]));
        }

        [Fact]
        public void OldFormatHelpers()
        {
            for (int value = 0; value < 256; value++)
            {
                // Every byte value from 0 to 255 must survive the conversion to the four-digit
                // string and back.
                Assert.Equal(value, FS20Command.FS20StringToByte(FS20Command.ByteToFS20String((byte)value)));
            }
            Assert.Equal("1211", FS20Command.ByteToFS20String(0x10));
            // Old command number 30 becomes 0xFF, and 31 becomes Off.
            Assert.Equal(0xFF, FS20Command.ConvertOldCommandNumber(30));
            Assert.Equal(FS20Command.Off, FS20Command.ConvertOldCommandNumber(31));
        }

        [Fact]
        public void TimesAndTheirTexts()
        {
            // Time 0 gives the endless text; codes 0x35 and 0x4F give 10 seconds and one minute.
            Assert.Equal("endlos/sofort", new FS20Command { Time = 0 }.TimeToString());
            Assert.Equal("10s", new FS20Command { Time = 0x35 }.TimeToString());
            Assert.Equal("1m 0s", new FS20Command { Time = 0x4F }.TimeToString());

            double[] times = FS20Utils.GetPossibleTimes();
            // No two timer codes may yield the same duration, and the longest is 15360.
            Assert.Equal(times.Length, times.Distinct().Count());
            Assert.Equal(15360, times.Max());
        }
    }
}
