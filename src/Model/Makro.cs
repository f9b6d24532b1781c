using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;

namespace FS20MST2.Model
{
	/// <summary>
	/// The Makro.
	/// </summary>
	[XmlRoot("Makro")]
	public class Makro : INotifyPropertyChanged
	{
		/// <summary>
		/// The max makros.
		/// </summary>
		public const int MaxMakros = 50;

		/// <summary>
		/// The max fs20 commands.
		/// </summary>
		public const int MaxFS20Commands = 50;

		/// <summary>
		/// The config data length.
		/// </summary>
		public const int ConfigDataLength = 13;

		/// <summary>
		/// The FS20 command data length.
		/// </summary>
		public const int FS20CommandDataLength = 5;

		/// <summary>
		/// The value if the device is selected.
		/// </summary>
		private bool isSelected;

		/// <summary>
		/// The name of the makro.
		/// </summary>
		private string name;

		/// <summary>
		/// The activation of the makro.
		/// </summary>
		private bool active;

		/// <summary>
		/// The trigger.
		/// </summary>
		private FS20Command trigger;

		/// <summary>
		/// The trigger for the input.
		/// </summary>
		private byte inputTrigger;

		/// <summary>
		/// The input trigger for the recurrence.
		/// </summary>
		private bool intervallTrigger = false;

		/// <summary>
		/// The intervall for the recurrent input trigger.
		/// </summary>
		private DateTime intervall;

		/// <summary>
		/// The start trigger for the time.
		/// </summary>
		private bool startTrigger;

		/// <summary>
		/// The end trigger for the time.
		/// </summary>
		private bool endTrigger;

		/// <summary>
		/// The start time of the makro.
		/// </summary>
		private DateTime startTime = new DateTime(1, 1, 1, 0, 0, 0);

		/// <summary>
		/// The end time of the makro.
		/// </summary>
		private DateTime endTime = new DateTime(1, 1, 1, 23, 59, 0);

		/// <summary>
		/// The activation days of the time trigger.
		/// </summary>
		private Weekdays weekdaysTime;

		/// <summary>
		/// The task of the contact trigger.
		/// </summary>
		private ContactTaskEnum contactTask;

		/// <summary>
		/// The signal on which the input should be triggered.
		/// </summary>
		private ContactStateEnum contactState;

		/// <summary>
		/// The actions.
		/// </summary>
		private ObservableCollection<FS20Command> actions;

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Initializes a new instance of the <see cref="Makro"/> class.
		/// </summary>
		public Makro()
		{
			FS20Trigger = new FS20Command();
			FS20Trigger.Command = FS20Command.UnknownCommandOpcode;

			WeekdaysTime = new Weekdays();
			FS20Actions = new ObservableCollection<FS20Command>();
			Name = string.Empty;
			Active = true;
		}

		/// <summary>
		/// The enumeration for the contact task which should exectue the makro.
		/// </summary>
		public enum ContactTaskEnum
		{
			/// <summary>
			/// The makro should trigger by the contact.
			/// </summary>
			Trigger = 0,

			/// <summary>
			/// The contact condition should be checked.
			/// </summary>
			Condition = 1
		}

		/// <summary>
		/// The enumeration for the contact task which should exectue the makro.
		/// </summary>
		public enum ContactStateEnum
		{
			/// <summary>
			/// The contact must be high for the makro execution.
			/// </summary>
			High = 0,

			/// <summary>
			/// The contact must be low for the makro execution.
			/// </summary>
			Low = 1
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is selected.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is selected; otherwise, <c>false</c>.
		/// </value>
		public bool IsSelected
		{
			get
			{
				return isSelected;
			}

			set
			{
				isSelected = value;
				RaisePropertyChangedEvent("IsSelected");
			}
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
		public string Name
		{
			get
			{
				return name;
			}

			set
			{
				name = value;
				RaisePropertyChangedEvent("Name");
			}
		}
		
		/// <summary>
		/// Gets or sets the value of the activation of the makro.
		/// </summary>
		/// <value>
		///   <c>true</c> if the makro is activated; <c>false</c> if not.
		/// </value>
		public bool Active
		{
			get
			{
				return active;
			}

			set
			{
				active = value;
				RaisePropertyChangedEvent("Active");
			}
		}

		/// <summary>
		/// Gets or sets the trigger for the makro. The trigger normaly are the first 4 bytes.
		/// </summary>
		/// <value>
		/// The trigger.
		/// </value>
		public FS20Command FS20Trigger
		{
			get
			{
				return trigger;
			}

			set
			{
				trigger = value;
				RaisePropertyChangedEvent("FS20Trigger");
			}
		}

		/// <summary>
		/// Gets or sets the trigger for a input.
		/// </summary>
		/// <value>
		/// The input trigger.
		/// </value>
		public byte InputTrigger
		{
			get
			{
				return inputTrigger;
			}

			set
			{
				inputTrigger = value;
				RaisePropertyChangedEvent("InputTrigger");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the makro has a trigger for a recurrence.
		/// </summary>
		/// <value>
		///   <c>true</c> if it uses a recurrence trigger; otherwise, <c>false</c>.
		/// </value>
		public bool IntervallTrigger
		{
			get
			{
				return intervallTrigger;
			}

			set
			{
				intervallTrigger = value;
				RaisePropertyChangedEvent("IntervallTrigger");
			}
		}

		/// <summary>
		/// Gets or sets the intervall for the recurrence.
		/// </summary>
		/// <value>
		/// The intervall.
		/// </value>
		public DateTime Intervall
		{
			get
			{
				return intervall;
			}

			set
			{
				intervall = value;
				RaisePropertyChangedEvent("Intervall");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the makro has a start trigger for the time.
		/// </summary>
		/// <value>
		///   <c>true</c> if it uses a start trigger; otherwise, <c>false</c>.
		/// </value>
		public bool StartTrigger
		{
			get
			{
				return startTrigger;
			}

			set
			{
				startTrigger = value;
				RaisePropertyChangedEvent("StartTrigger");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the makro has a end trigger for the time.
		/// </summary>
		/// <value>
		///   <c>true</c> if it uses a end trigger; otherwise, <c>false</c>.
		/// </value>
		public bool EndTrigger
		{
			get
			{
				return endTrigger;
			}

			set
			{
				endTrigger = value;
				RaisePropertyChangedEvent("EndTrigger");
			}
		}

		/// <summary>
		/// Gets or sets the start time for the start trigger.
		/// </summary>
		/// <value>
		/// The start time.
		/// </value>
		public DateTime StartTime
		{
			get
			{
				return startTime;
			}

			set
			{
				startTime = value;
				RaisePropertyChangedEvent("StartTime");
			}
		}

		/// <summary>
		/// Gets or sets the end time for the end trigger.
		/// </summary>
		/// <value>
		/// The end time.
		/// </value>
		public DateTime EndTime
		{
			get
			{
				return endTime;
			}

			set
			{
				endTime = value;
				RaisePropertyChangedEvent("EndTime");
			}
		}

		/// <summary>
		/// Gets or sets the weekdays for the trigger.
		/// </summary>
		/// <value>
		/// The weekdays.
		/// </value>
		public Weekdays WeekdaysTime
		{
			get
			{
				return weekdaysTime;
			}

			set
			{
				weekdaysTime = value;
				RaisePropertyChangedEvent("WeekdaysTime");
			}
		}

		/// <summary>
		/// Gets or sets the contact task.
		/// </summary>
		/// <value>
		/// The contact task.
		/// </value>
		public ContactTaskEnum ContactTask
		{
			get
			{
				return contactTask;
			}

			set
			{
				contactTask = value;
				RaisePropertyChangedEvent("ContactTask");
			}
		}

		/// <summary>
		/// Gets or sets the contact state.
		/// </summary>
		/// <value>
		/// The contact state.
		/// </value>
		public ContactStateEnum ContactState
		{
			get
			{
				return contactState;
			}

			set
			{
				contactState = value;
				RaisePropertyChangedEvent("ContactState");
			}
		}

		/// <summary>
		/// Gets or sets the actions.
		/// </summary>
		/// <value>
		/// The FS20 actions.
		/// </value>
		public ObservableCollection<FS20Command> FS20Actions
		{
			get
			{
				return actions;
			}

			set
			{
				actions = value;
				RaisePropertyChangedEvent("FS20Actions");
			}
		}

		/// <summary>
		/// Gets the input trigger overview.
		/// </summary>
		/// <value>
		/// The input trigger overview.
		/// </value>
		public string InputTriggerOverview
		{
			get
			{
				if (InputTrigger == 0)
				{
					return "Kein Eingang";
				}

				switch (ContactTask)
				{
					case ContactTaskEnum.Trigger:
						return string.Format("löst aus bei {0}", InputTrigger);
					case ContactTaskEnum.Condition:
						return string.Format("bedingt, wenn {0} {1}", InputTrigger, ContactState == ContactStateEnum.High ? "betätigt" : "nicht betätigt");
					default:
						throw new ArgumentException();
				}
			}
		}

		/// <summary>
		/// Returns a new <see cref="FS20MST2.Model.Makro"/> with the specified makroBytes..
		/// </summary>
		/// <param name="makroBytes">The makro bytes.</param>
		/// <returns>
		/// Returns a new <see cref="FS20MST2.Model.Makro"/> with the specified makroBytes.
		/// </returns>
		public static Makro MakroFromBytes(byte[] makroBytes)
		{
			Makro makro = new Makro();

			// Layout: bytes 0 to 3 trigger, 4 to 5 start hour and minute, 6 to 7 end, 8 weekdays
			// plus bit 7 interval flag, 9 to 10 interval, 11 input and start/end flags, 12 action
			// count. Hours above 23 or minutes above 59 make the DateTime constructor throw.
			makro.StartTime = new DateTime(2010, 1, 1, makroBytes[4], makroBytes[5], 0);
			makro.EndTime = new DateTime(2010, 1, 1, makroBytes[6], makroBytes[7], 0);

			makro.Intervall = new DateTime(2010, 1, 1, makroBytes[9], makroBytes[10], 0);

			makro.WeekdaysTime = Weekdays.WeekdayFromByte(makroBytes[8]);
			makro.IntervallTrigger = (makroBytes[8] & 0x80) >= 128;

			// The low 6 bits of byte 11 hold one set bit per input 1 to 6. If no bit is set, or
			// more than one, the value maps to 0, meaning no input.
			switch (makroBytes[11] & 0x3f)
			{
				case 0x01:
					{
						makro.InputTrigger = 1;
						break;
					}

				case 0x02:
					{
						makro.InputTrigger = 2;
						break;
					}

				case 0x04:
					{
						makro.InputTrigger = 3;
						break;
					}

				case 0x08:
					{
						makro.InputTrigger = 4;
						break;
					}

				case 0x10:
					{
						makro.InputTrigger = 5;
						break;
					}

				case 0x20:
					{
						makro.InputTrigger = 6;
						break;
					}

				default:
					{
						makro.InputTrigger = 0;
						break;
					}
			}

			makro.StartTrigger = !((makroBytes[11] & 0x40) == 0);
			makro.EndTrigger = makroBytes[11] >= 128;

			byte[] triggerBytes = new byte[FS20CommandDataLength - 1];
			for (int i = 0; i < FS20CommandDataLength - 1; i++)
			{
				triggerBytes[i] = makroBytes[i];
			}

			makro.FS20Trigger = FS20Command.BytesToFS20Command(triggerBytes);

			// Only placeholder actions are created, one for each count. Their data must be filled
			// in separately.
			for (int i = 0; i < makroBytes[12]; i++)
			{
				makro.FS20Actions.Add(new FS20Command());
			}

			return makro;
		}
		
		/// <summary>
		/// Clones the makro.
		/// </summary>
		/// <returns> The cloned Makro. </returns>
		public Makro Clone()
		{
			// The trigger, the weekdays and each action are cloned, so editing the copy leaves
			// this makro unchanged.
			Makro newMakro = new Makro()
			{
				Name = this.Name,
				Active = this.Active,
				ContactTask = this.ContactTask,
				ContactState = this.ContactState,
				FS20Trigger = this.FS20Trigger.Clone(),
				FS20Actions = new ObservableCollection<FS20Command>(),
				InputTrigger = this.InputTrigger,
				IntervallTrigger = this.IntervallTrigger,
				Intervall = this.Intervall,
				StartTrigger = this.StartTrigger,
				StartTime = this.StartTime,
				EndTrigger = this.EndTrigger,
				EndTime = this.EndTime,
				WeekdaysTime = this.WeekdaysTime.Clone()
			};

			foreach (FS20Command command in FS20Actions)
			{
				newMakro.FS20Actions.Add(command.Clone());
			}

			return newMakro;
		}

		/// <summary>
		/// Gets the makro bytes.
		/// </summary>
		/// <returns> The makro confoguration as an array of bytes. </returns>
		public byte[] GetMST2MakroBytes()
		{
			byte[] config = new byte[ConfigDataLength];

			//// Main configuration
			FS20Trigger.CommandToBytes().CopyTo(config, 0);

			config[4] = (byte)StartTime.Hour;
			config[5] = (byte)StartTime.Minute;
			config[6] = (byte)EndTime.Hour;
			config[7] = (byte)EndTime.Minute;
			config[8] = this.WeekdaysTime.ToByte();

			if (IntervallTrigger)
			{
				config[8] += 128;
			}

			config[9] = (byte)Intervall.Hour;
			config[10] = (byte)Intervall.Minute;

			// Input n becomes bit n-1, for example 3 gives 4. With input 0, 2^-1 = 0.5 is
			// truncated to 0, so no bit is set.
			config[11] = (byte)Math.Pow(2, InputTrigger - 1);

			if (StartTrigger)
			{
				config[11] += 64;
			}

			if (EndTrigger)
			{
				config[11] += 128;
			}
			
			// Byte 12 holds the count of actions, not the actions themselves.
			config[12] = (byte)FS20Actions.Count;

			return config;
		}

		/// <summary>
		/// Returns the config bytes for a MST 1.x device.
		/// </summary>
		/// <returns>The config bytes.</returns>		
		public byte[] GetMST1MakroBytes()
		{
			byte[] config = new byte[11];

			////Trigger Bits
			FS20Trigger.CommandToBytesWithoutAddonBit().CopyTo(config, 0);

			if (IntervallTrigger)
			{
				config[4] = 128;
				config[5] = (byte)Intervall.Hour;
				config[6] = (byte)Intervall.Minute;

				// Steps forward from the start time by whole intervals until it reaches the
				// current clock time, and writes that as the next due time. For example, with
				// start 08:00, interval 02:30 and now 13:10, it produces 08:00, 10:30, 13:00,
				// 15:30. Steps that come back to the start time without reaching the clock time (a
				// zero interval, or 08:00 every 12:00 after 20:00) stop there, at the start time.
				DateTime tempTime = StartTime;

				while (tempTime.Hour < DateTime.Now.Hour || 
					(tempTime.Hour == DateTime.Now.Hour && tempTime.Minute < DateTime.Now.Minute))
				{
					tempTime = tempTime.AddHours(Intervall.Hour);
					tempTime = tempTime.AddMinutes(Intervall.Minute);
					if (tempTime.TimeOfDay == StartTime.TimeOfDay)
					{
						break;
					}
				}

				config[9] = (byte)tempTime.Hour;
				config[10] = (byte)tempTime.Minute;
			}
			else
			{
				////Action Days Bit
				config[4] = WeekdaysTime.ToByte();

				if (StartTrigger)
				{
					config[5] = (byte)StartTime.Hour;
					config[6] = (byte)StartTime.Minute;
				}
				else if (EndTrigger)
				{
					config[5] = (byte)EndTime.Hour;
					config[6] = (byte)EndTime.Minute;
				}
				else
				{
					// With neither start nor end trigger set, the weekday byte is cleared so that
					// no time trigger applies.
					config[4] = 0;
				}
			}

			//// Event bits
			config[7] = InputTrigger;

			// Target device bits
			config[8] = (byte)FS20Actions.Count;

			return config;
		}

		/// <summary>
		/// Gets the byte array of the makro name and the comments.
		/// </summary>
		/// <returns>
		/// The string lengths followed by the UTF-8 bytes of the name and the comments.
		/// </returns>
		public List<byte> GetMakroStringBytes()
		{
			List<byte> data = new List<byte>();
			
			UTF8Encoding enc = new UTF8Encoding();
			data.Add((byte)enc.GetBytes(Name).Length);

			foreach (FS20Command fS20Command in FS20Actions)
			{
				data.Add((byte)enc.GetBytes(fS20Command.Comment).Length);
			}

			data.AddRange(enc.GetBytes(Name));

			foreach (FS20Command fS20Command in FS20Actions)
			{
				data.AddRange(enc.GetBytes(fS20Command.Comment));
			}

			return data;
		}

		/// <summary>
		/// Sets the strings.
		/// </summary>
		/// <param name="data">The string.</param>
		public void SetStrings(List<byte> data)
		{
			// The buffer must be longer than the action count. Otherwise not even the length
			// header fits.
			if (data.Count <= FS20Actions.Count)
			{
				return;
			}

			UTF8Encoding enc = new UTF8Encoding();

			// The offset starts after the length bytes. The +1 below skips the name's own length
			// byte, so the header is FS20Actions.Count + 1 bytes long.
			int currentShift = FS20Actions.Count;
			for (int i = 0; i <= FS20Actions.Count; i++)
			{
				// If a string would run past the end of the buffer, reading stops, and the
				// remaining fields keep their present values.
				if (currentShift + 1 + data[i] > data.Count)
				{
					break;
				}

				byte[] currentString = new byte[data[i]];
				data.CopyTo(currentShift + 1, currentString, 0, data[i]);
				if (i == 0)
				{
					Name = enc.GetString(currentString);
				}
				else
				{
					FS20Actions[i - 1].Comment = enc.GetString(currentString);
				}

				currentShift += data[i];
			}
		}
		
		/// <summary>
		/// check if a new FS20 Command can be added
		/// </summary>
		/// <returns>yes or no</returns>
		public bool IsFS20CommandAddable()
		{
			return FS20Actions.Count < MaxFS20Commands;
		}

		/// <summary>
		/// Raises the property changed event.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		private void RaisePropertyChangedEvent(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
