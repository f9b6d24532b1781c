using System;
using System.Globalization;
using System.Windows.Controls;
using FS20MST2.Dialog;

namespace FS20MST2.Expression
{
	/// <summary>
	/// Class for the time validation.
	/// </summary>
	public class IntervallExpression : ValidationRule
	{
		/// <summary>
		/// The parent window.
		/// </summary>
		private MakroDialog makroDialog;

		/// <summary>
		/// Initializes a new instance of the <see cref="IntervallExpression"/> class. 
		/// </summary>
		/// <param name="makroDialog">The parent window.</param>
		public IntervallExpression(MakroDialog makroDialog)
		{
			this.makroDialog = makroDialog;
		}

		/// <summary>
		/// Overrides the validation.
		/// </summary>
		/// <param name="value">The entry value.</param>
		/// <param name="cultureInfo">The culture info.</param>
		/// <returns> The result to the validation. </returns>
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			// The value must parse as a time and must not be 00:00. The owning dialog's OK button
			// is turned on or off to match the result.
			DateTime dT = new DateTime();
			if (DateTime.TryParse(value.ToString(), out dT))
			{
				if (dT.Hour != 0 || dT.Minute != 0)
				{
					makroDialog.buttonOk.IsEnabled = true;
					return new ValidationResult(true, null);
				}
			}

			makroDialog.buttonOk.IsEnabled = false;
			return new ValidationResult(false, "Die eingegebene Zeit muss im Format HH:mm sein und der Intervall darf nicht 00:00 sein. z.B. 23:59, 10:12");
		}
	}
}
