namespace FS20MST2.Utils
{
    using System;
    using System.Windows;

    /// <summary>
    /// The message utils.
    /// </summary>
    public static class MessageUtils
    {
        #region Public Methods and Operators

        /// <summary>
        /// The show error.
        /// </summary>
        /// <param name="ex">
        /// The ex.
        /// </param>
        public static void ShowError(Exception ex)
        {
            // Only Message is shown, without inner exceptions or the stack trace. A null ex throws
            // a NullReferenceException.
            ShowError(ex.Message);
        }

        /// <summary>
        /// The show error.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public static void ShowError(string message)
        {
            // The box is modal and blocks until OK is pressed. The captions in this class are
            // German ("Fehler", "Warnung").
            MessageBox.Show(message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// The show warning.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public static void ShowWarning(string message)
        {
            MessageBox.Show(message, "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// The show info.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public static void ShowInfo(string message)
        {
            MessageBox.Show(message, "Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// The show question.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="title">
        /// The title.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        public static bool ShowQuestion(string message, string title)
        {
            // The question uses the warning icon. Only Yes returns true; any other result gives
            // false.
            MessageBoxResult result = MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Warning);
            return result == MessageBoxResult.Yes;
        }

        #endregion
    }
}
