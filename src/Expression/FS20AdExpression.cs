using System;
using System.Windows.Controls;
using FS20MST2.Dialog;
using System.Globalization;

namespace FS20MST2.Expression
{
    public class FS20AdExpression : ValidationRule
    {
        private ActionDialog actionDialog = null;
        private MakroDialog makroDialog = null;
        public FS20AdExpression(MakroDialog makroDialog)
        {
            this.makroDialog = makroDialog;
        }

        public FS20AdExpression(ActionDialog actionDialog)
        {
            this.actionDialog = actionDialog;
        }

        public FS20AdExpression()
        { }
        
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            int output = 0;
            if (Int32.TryParse(value.ToString(), out output))
            {
                // The length check rejects inputs such as "+111" or "0111". MatchesExpression
                // checks only the four lowest digits, so without the length check a longer number
                // like 51111 would pass.
                if (MatchesExpression(output) && value.ToString().Length == 4)
                {
                    // Validation succeeded for each condition; return a valid result. 
                    if (makroDialog != null)
                    { 
                        // Every valid result enables the owning dialog's buttonOk and every invalid
                        // result disables it, so the button always tracks the last validation.
                        // With the parameterless constructor, no button is touched.
                        makroDialog.buttonOk.IsEnabled = true;
                    }
                    else if (actionDialog != null)
                    {
                        actionDialog.buttonOk.IsEnabled = true;
                    }
                    return new ValidationResult(true, null);
                }
                
            }

            if (makroDialog != null)
            {
                makroDialog.buttonOk.IsEnabled = false;
            }
            else if (actionDialog != null)
            {
                actionDialog.buttonOk.IsEnabled = false;
            }
            // Validation for one or more conditions failed; return an invalid result showing why.
            return new ValidationResult(false, "Die Adresse muss 4 Ziffern von 1-4 enthalten.");
        }

        private bool MatchesExpression(int value)
        {
            // parsed result must have 4 digits between 1 and 4. most valuable digit first.
            for (int i = 0; i < 4; i++)
            {
                // Zero also fails, so values with fewer than four digits are rejected.
                if (value % 10 > 4 || value % 10 < 1)
                    return false;
                value = (value - value % 10) / 10;
            }
            return true;
        }
    }
}
