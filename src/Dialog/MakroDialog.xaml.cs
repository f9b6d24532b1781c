using System;
using System.Windows;
using FS20MST2.Expression;
using FS20MST2.Model;

namespace FS20MST2.Dialog
{
	/// <summary>
	/// Interaction logic for MakroDialog.xaml.
	/// </summary>
	public partial class MakroDialog : Window
	{
		/// <summary>
		/// The temp makro property.
		/// </summary>
		public static readonly DependencyProperty TempMakroProperty = DependencyProperty.Register(
			"TempMakro",
			typeof(Makro),
			typeof(MakroDialog), new UIPropertyMetadata(null));

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		public MakroDialog()
		{
			InitializeComponent();

			// The combo boxes are filled before any binding resolves, so the selected items set by
			// the bindings exist.
			InitGui();

			// The bindings use paths like TempMakro.FS20Trigger.HouseCode, so the dialog itself is
			// the binding source.
			DataContext = this;

			// Add reads TempMakro after ShowDialog; Edit replaces it with a clone beforehand.
			TempMakro = new Makro();

			// These rules are given the dialog so that they can switch its buttonOk while they
			// validate.
			BindingHouseCode.ValidationRules.Add(new FS20HCExpression(this));
			BindingAdress.ValidationRules.Add(new FS20AdExpression(this));
			BindingStartTime.ValidationRules.Add(new TimeExpression(this));
			BindingEndTime.ValidationRules.Add(new TimeExpression(this));
			BindingIntervall.ValidationRules.Add(new IntervallExpression(this));
		}

		/// <summary>
		/// Gets or sets the makro that the dialog edits.
		/// </summary>
		/// <value>
		/// The makro.
		/// </value>
		public Makro TempMakro
		{
			get
			{
				return (Makro)GetValue(TempMakroProperty);
			}

			set
			{
				SetValue(TempMakroProperty, value);
			}
		}

		/// <summary>
		/// Inits the GUI.
		/// </summary>
		private void InitGui()
		{
			// The trigger offers the same commands as ActionDialog. A new makro's trigger is 255,
			// the "unbekannter" entry at the end, which means no radio trigger.
			for (byte i = 0; i < 96; i++)
			{
				string command = FS20Command.CommandToString(i);

				if (command != Properties.Resources.CodeFF)
				{
					ComboBoxCommand.Items.Add(command);
				}
			}

			ComboBoxCommand.Items.Add(FS20Command.CommandToString(FS20Command.UnknownCommandOpcode));

			// The index of an entry is the input number, so 0 means no input.
			ComboBoxInputTrigger.Items.Add("Kein Eingang");
			for (int i = 1; i <= 6; i++)
			{
				ComboBoxInputTrigger.Items.Add(i);
			}

			ComboBoxContactTask.ItemsSource = Enum.GetValues(typeof(Makro.ContactTaskEnum));
			ComboBoxContactState.ItemsSource = Enum.GetValues(typeof(Makro.ContactStateEnum));
		}

		/// <summary>
		/// Handles the Click event of the ButtonOk control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void ButtonOk_Click(object sender, RoutedEventArgs e)
		{
			// The time boxes write back when they lose focus, which Enter alone does not cause.
			// Taking the focus commits them, and a time that fails its rule switches OK off.
			buttonOk.Focus();
			if (!buttonOk.IsEnabled)
			{
				return;
			}

			DialogResult = true;
		}

		/// <summary>
		/// Handles the Click event of the ButtonCancel control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void ButtonCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}
	}
}
