using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FS20MST2.Communication;
using FS20MST2.Expression;
using FS20MST2.Model;
using FS20MST2.Utils;

namespace FS20MST2.Dialog
{
	/// <summary>
	/// Interaction logic for ActionDialog.xaml.
	/// </summary>
	public partial class ActionDialog : Window
	{
		/// <summary>
		/// The FS20 action property.
		/// </summary>
		public static readonly DependencyProperty FS20ActionProperty = DependencyProperty.Register(
			"FS20Action",
			typeof(FS20Command),
			typeof(ActionDialog), new UIPropertyMetadata(null));

		/// <summary>
		/// The action command uses time property.
		/// </summary>
		public static readonly DependencyProperty ActionCommandUsesTimeProperty = DependencyProperty.Register(
			"ActionCommandUsesTime",
			typeof(bool),
			typeof(ActionDialog), new UIPropertyMetadata(false));

		/// <summary>
		/// The possible times.
		/// </summary>
		private readonly double[] possibleTimes;

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>		
		public ActionDialog()
		{
			// InitializeComponent must run first because every later step touches named controls
			// such as SliderTime and the combo boxes.
			InitializeComponent();

			// The bindings use paths like FS20Action.HouseCode, so the dialog itself is the
			// binding source.
			DataContext = this;

			// The times are loaded before FS20Action is assigned, because that setter moves the
			// slider, and the slider handler indexes into possibleTimes.
			possibleTimes = Times();

			// The slider position is an index into possibleTimes, so it must reach the last one.
			SliderTime.Maximum = possibleTimes.Length - 1;

			FS20Action = new FS20Command();

			// These rules are given the dialog so that they can reach it while they validate.
			BindingAdress.ValidationRules.Add(new FS20AdExpression(this));
			BindingHouseCode.ValidationRules.Add(new FS20HCExpression(this));

			InitGui();

			// The combo boxes are filled first, so the selected indexes set here refer to existing
			// items.
			RefreshPauseTimeGui();
		}

		/// <summary>
		/// Gets or sets the FS20 action.
		/// </summary>
		/// <value>
		/// The FS20 action.
		/// </value>
		public FS20Command FS20Action
		{
			get
			{
				return (FS20Command)GetValue(FS20ActionProperty);
			}

			set
			{
				SetValue(FS20ActionProperty, value);
				// Commands from 32 upward carry a switch duration, which enables the time panel.
				ActionCommandUsesTime = value.Command >= 32;
				// The stored time byte is turned into the slider position, that is, an index into
				// the table of possible times.
				SliderTime.Value = GetTimeNumberInTimes(value.Time);
				FS20ActionTimeString.Text = FS20Action.TimeToString();
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [action command uses time].
		/// </summary>
		/// <value>
		///   <c>true</c> if [action command uses time]; otherwise, <c>false</c>.
		/// </value>
		public bool ActionCommandUsesTime
		{
			get
			{
				return (bool)GetValue(ActionCommandUsesTimeProperty);
			}

			set
			{
				SetValue(ActionCommandUsesTimeProperty, value);
			}
		}

		/// <summary>
		/// Refreshs the pause time GUI.
		/// </summary>
		public void RefreshPauseTimeGui()
		{
			// PauseLength counts tenths of a second. For example, 735 gives 5 in the ms box (500
			// ms), 73 % 60 = 13 s and 73 / 60 = 1 min.
			int length = FS20Action.PauseLength;

			tbPauseHundredMiliSeconds.SelectedIndex = length % 10;

			int tempRest = length / 10;

			tbPauseSeconds.SelectedIndex = tempRest % 60;

			tbPauseMinutes.SelectedIndex = tempRest / 60;
		}

		/// <summary>
		/// Times the possible values.
		/// </summary>
		/// <returns>The possible values as an array.</returns>
		private static double[] Times()
		{
			return FS20Utils.GetPossibleTimes();
		}

		/// <summary>
		/// Gets the time.
		/// </summary>
		/// <param name="zeit">The zeit.</param>
		/// <returns>The introduced value.</returns>
		private static byte GetTime(double zeit)
		{
			int i = 0;
			for (int exponent = 0; exponent <= 12; exponent++)
			{
				for (int mantissa = 0; mantissa <= 15; mantissa++)
				{
					double potentialTime = Math.Pow(2, exponent) * mantissa * 0.25;

					if (potentialTime == zeit)
					{
						return (byte)i;
					}

					i++;
				}
			}

			// If nothing matches, the result is 13 * 16 = 208, which the cast wraps to 208.
			return (byte)i;
		}

		/// <summary>
		/// Gets the time number in times.
		/// </summary>
		/// <param name="time">The time.</param>
		/// <returns> The introduced value. </returns>
		private static int GetTimeNumberInTimes(byte time)
		{
			double[] times = Times();

			double zeit = time;
			double mantise = zeit % 16;

			zeit = (zeit - mantise) / 16d;
			double comparetime = Math.Pow(2, zeit) * mantise * 0.25d;

			for (int i = 0; i < times.Length; i++)
			{
				if (comparetime == times[i])
				{
					return i;
				}
			}

			return 0;
		}

		/// <summary>
		/// Inits the GUI.
		/// </summary>
		private void InitGui()
		{
			FillCommands();
			FillPauseTextBoxes();
		}

		/// <summary>
		/// Fills the commands.
		/// </summary>
		private void FillCommands()
		{
			ComboBoxCommand.Items.Clear();

			// Command codes 0 to 95 are listed, and codes whose text equals CodeFF are left out.
			// The text for 255 is then appended once at the end.
			for (byte i = 0; i < 96; i++)
			{
				string command = FS20Command.CommandToString(i);

				if (command != Properties.Resources.CodeFF)
				{
					ComboBoxCommand.Items.Add(command);
				}
			}

			ComboBoxCommand.Items.Add(FS20Command.CommandToString(FS20Command.UnknownCommandOpcode));
		}

		/// <summary>
		/// Fills the pause text boxes.
		/// </summary>
		private void FillPauseTextBoxes()
		{
			// Fills 0 to 59 minutes, 0 to 59 seconds and 0 to 900 ms in steps of 100. The selected
			// index in each box therefore equals its unit count.
			for (int i = 0; i < 101; i++)
			{
				if (59 >= tbPauseMinutes.Items.Count)
				{
					tbPauseMinutes.Items.Add(i);
				}

				if (59 >= tbPauseSeconds.Items.Count)
				{
					tbPauseSeconds.Items.Add(i);
				}

				if (9 >= tbPauseHundredMiliSeconds.Items.Count)
				{
					tbPauseHundredMiliSeconds.Items.Add(i * 100);
				}
			}
		}

		/// <summary>
		/// Handles the Click event of the ButtonOk control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void ButtonOk_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			// The combo box stores the command as text, so the byte is resolved again before the
			// dialog closes.
			FS20Action.Command = FS20Command.StringToCommand(FS20Action.CommandString);

			// Commands below 32 take no duration. 255 marks the time as unused, and the received
			// time is switched off as well.
			if (FS20Action.Command < 32)
			{
				FS20Action.Time = 255;
				FS20Action.UseReceivedTime = false;
			}

			Close();
		}

		/// <summary>
		/// Handles the Click event of the ButtonCancel control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void ButtonCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}

		/// <summary>
		/// Handles the Click event of the ButtonSend control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void ButtonSend_Click(object sender, RoutedEventArgs e)
		{
			SiUSBXpDevice device = MainWindow.GetDevice(0);
			bool communicationAllRight = false;

			// The same normalization as OK is applied, so the test send uses the current
			// selection.
			FS20Action.Command = FS20Command.StringToCommand(FS20Action.CommandString);

			if (FS20Action.Command < 32)
			{
				FS20Action.Time = 255;
			}

			if (device != null && device.IsConnected)
			{
				try
				{
					////communicate with device
					byte[] completeCommand = new byte[6];
					// The frame is 6 bytes: a leading 83, then the extended command bytes from
					// index 1. The command only counts as sent if the reply begins with the same
					// byte.
					completeCommand[0] = 83;
					FS20Action.ExtCommandToBytes().CopyTo(completeCommand, 1);

					completeCommand = device.CommunicateToDevice(completeCommand, 0, 10);

					if (completeCommand != null && completeCommand[0] == 83)
					{
						communicationAllRight = true;
					}
				}
				catch
				{
				}
				finally
				{
					// The device is disconnected whether sending succeeds or throws. Any exception
					// ends in the error message below.
					device.Disconnect();
				}
			}

			if (!communicationAllRight)
			{
				MessageUtils.ShowError("Bei der Übertragung des FS20 Befehls ist ein Fehler aufgetreten.\r\nBitte überprüfen Sie die Verbindung zum Gerät.");
			}
		}

		/// <summary>
		/// Sliders the time_ changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedPropertyChangedEventArgs&lt;System.Double&gt;"/> instance containing the event data.</param>
		private void SliderTime_Changed(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			FS20Action.Time = GetTime(possibleTimes[(int)((Slider)sender).Value]);
			FS20ActionTimeString.Text = FS20Action.TimeToString();
		}

		/// <summary>
		/// Handles the SelectionChanged event of the ComboBoxCommand control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
		private void ComboBoxCommand_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			FS20Action.Command = FS20Command.StringToCommand(ComboBoxCommand.SelectedItem.ToString());

			// Bit 0x20 is the same test as Command >= 32 for the codes listed, 0 to 95.
			ActionCommandUsesTime = (FS20Action.Command & FS20Command.AddonBit) != 0;

			// The first switch to a timed command replaces the 255 "no time" marker with code 1,
			// and the slider is moved to match.
			if (ActionCommandUsesTime && FS20Action.Time == 0xff)
			{
				SliderTime.Value = 0.5;
				FS20Action.Time = 1;
			}
			else if (!ActionCommandUsesTime)
			{
				FS20Action.Time = 255;
			}
		}

		/// <summary>
		/// Handles the MouseLeftButtonDown event of the Ellipse control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
		private void Ellipse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}


		/// <summary>
		/// Handles the SelectionChanged event of the PauseComboBoxes control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
		private void PauseComboBoxes_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// The pause time is only recomputed while pause is enabled. Otherwise the stored
			// PauseLength is left unchanged.
			if (!FS20Action.UsePause)
			{
				return;
			}

			// The boxes are combined back into tenths of a second: index of ms box + seconds * 10
			// + minutes * 600.
			FS20Action.PauseLength = 0;
			int milisec = tbPauseHundredMiliSeconds.SelectedIndex;

			FS20Action.PauseLength += milisec;

			int sec = tbPauseSeconds.SelectedIndex;

			FS20Action.PauseLength += sec * 10;

			int minutes = tbPauseMinutes.SelectedIndex;

			FS20Action.PauseLength += minutes * 60 * 10;
		}
	}
}
