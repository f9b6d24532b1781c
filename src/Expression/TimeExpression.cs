namespace FS20MST2.Expression
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;

    using FS20MST2.Dialog;

    /// <summary>
    /// The time expression.
    /// </summary>
    public class TimeExpression : ValidationRule
    {
        #region Fields

        /// <summary>
        /// The makro dialog.
        /// </summary>
        private readonly MakroDialog makroDialog;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeExpression"/> class.
        /// </summary>
        /// <param name="makroDialog">
        /// The makro dialog.
        /// </param>
        public TimeExpression(MakroDialog makroDialog)
        {
            // The dialog is kept so that Validate can enable or disable its buttonOk.
            this.makroDialog = makroDialog;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>The validate.</summary>
        /// <param name="value">The value.</param>
        /// <param name="cultureInfo">The culture info.</param>
        /// <returns>The System.Windows.Controls.ValidationResult.</returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var dt = new DateTime();
            // DateTime.TryParse uses the current culture and accepts any text it can read as a
            // date or time. value.ToString() throws if the bound value is null.
            if (DateTime.TryParse(value.ToString(), out dt))
            {
                // The result also sets the enabled state of the dialog's buttonOk, so the button
                // always reflects the last text validated.
                this.makroDialog.buttonOk.IsEnabled = true;
                return new ValidationResult(true, null);
            }

            this.makroDialog.buttonOk.IsEnabled = false;
            return new ValidationResult(false, "Die eingegebene Zeit muss im Format HH:mm sein. z.B. 23:59, 10:12");
        }

        #endregion
    }
}
