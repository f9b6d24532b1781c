using System.Windows.Controls;
using FS20MST2.Dialog;
using System.Globalization;

namespace FS20MST2.Expression
{
    public class FS20HCExpression : ValidationRule
    {
        private ActionDialog actionDialog = null;
        private MakroDialog makroDialog = null;
        public FS20HCExpression(MakroDialog makroDialog)
        {
            this.makroDialog = makroDialog;
        }

        public FS20HCExpression(ActionDialog actionDialog)
        {
            this.actionDialog = actionDialog;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // The house code is two groups of 4 digits from 1 to 4, each checked by the address
            // rule; built without a dialog, that rule touches no button.
            string houseCode = value.ToString();
            FS20AdExpression group = new FS20AdExpression();
            bool isValid = houseCode.Length == 8
                && group.Validate(houseCode.Substring(0, 4), cultureInfo).IsValid
                && group.Validate(houseCode.Substring(4, 4), cultureInfo).IsValid;

            // Every result switches the owning dialog's buttonOk, as FS20AdExpression does.
            if (makroDialog != null)
            {
                makroDialog.buttonOk.IsEnabled = isValid;
            }
            else if (actionDialog != null)
            {
                actionDialog.buttonOk.IsEnabled = isValid;
            }
            return isValid ? ValidationResult.ValidResult : new ValidationResult(false, "Der Hauscode muss 8 Ziffern von 1-4 enthalten.");
        }
    }
}
