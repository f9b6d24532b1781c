namespace FS20MST2.Dialog
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Input;

    using FS20MST2.Model;

    /// <summary>
    /// Interaction logic for DutyCycleInfoDialog.xaml
    /// </summary>
    public partial class DutyCycleInfoDialog : Window
    {
        #region Static Fields

        /// <summary>
        /// The usage property.
        /// </summary>
        public static readonly DependencyProperty UsageProperty = DependencyProperty.Register(
            "Usage", 
            typeof(int[]), 
            typeof(DutyCycleInfoDialog), 
            new UIPropertyMetadata(null));

        #endregion

        #region Fields

        /// <summary>
        /// The max send.
        /// </summary>
        public const int MaxSend = 380;

        /// <summary>
        /// The makro list.
        /// </summary>
        private ObservableCollection<Makro> makroList;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DutyCycleInfoDialog"/> class.
        /// </summary>
        public DutyCycleInfoDialog()
        {
            this.InitializeComponent();

            this.DataContext = this; // this makes all the bindings wihtin the dialog relative to the dialog window
            // There is one slot per hour of each weekday: 24 * 7 = 168 entries. The index is the
            // day offset plus the hour, with Monday first.
            this.Usage = new int[24 * 7];
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the usage.
        /// </summary>
        public int[] Usage
        {
            get
            {
                return (int[])this.GetValue(UsageProperty);
            }

            set
            {
                this.SetValue(UsageProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the makro list.
        /// </summary>
        public ObservableCollection<Makro> MakroList
        {
            get
            {
                return this.makroList;
            }

            set
            {
                this.makroList = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The button cancel_click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">
        /// The RoutedEventArgs.
        /// </param>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window, and it works only when the window was opened
            // with ShowDialog.
            this.DialogResult = false;
        }

        /// <summary>
        /// The window_ on initialized.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">
        /// The EventArgs.
        /// </param>
        private void Window_Initialized(object sender, EventArgs e)
        {
            // The array is built fresh and then assigned whole to Usage. Changing elements of the
            // existing array in place would not raise a property change for the binding.
            int[] iTemp = new int[24 * 7];
            // MakroList must be set before the window renders; if it is null, the foreach throws a
            // NullReferenceException.
            foreach (Makro makroTemp in this.MakroList)
            {
                if (makroTemp.StartTrigger)
                {
                    // Each trigger adds FS20Actions.Count commands to its hour on every selected
                    // weekday.
                    iTemp = this.AddUsage(iTemp, makroTemp.WeekdaysTime, makroTemp.StartTime.Hour, makroTemp.FS20Actions.Count);
                }

                if (makroTemp.EndTrigger)
                {
                    iTemp = this.AddUsage(iTemp, makroTemp.WeekdaysTime, makroTemp.EndTime.Hour, makroTemp.FS20Actions.Count);
                }

                if (makroTemp.IntervallTrigger)
                {
                    // The interval run is placed on EndTime's date at StartTime's hour and minute,
                    // so the loop compares only times of day. Example: start 08:00, end 10:30 and
                    // interval 01:00 add the actions to hours 8, 9 and 10.
                    DateTime tempDate = new DateTime(makroTemp.EndTime.Year, makroTemp.EndTime.Month, makroTemp.EndTime.Day, makroTemp.StartTime.Hour, makroTemp.StartTime.Minute, 0);
                    while (tempDate <= makroTemp.EndTime)
                    {
                        iTemp = this.AddUsage(iTemp, makroTemp.WeekdaysTime, tempDate.Hour, makroTemp.FS20Actions.Count);
                        // A zero interval (the default until the time is edited) does not
                        // advance tempDate, so the start hour is counted once.
                        tempDate = tempDate.AddHours(makroTemp.Intervall.Hour);
                        tempDate = tempDate.AddMinutes(makroTemp.Intervall.Minute);
                        if (makroTemp.Intervall.Hour == 0 && makroTemp.Intervall.Minute == 0)
                        {
                            break;
                        }
                    }
                }
            }

            this.Usage = iTemp;
        }

        /// <summary>
        /// The add usage.
        /// </summary>
        /// <param name="oldvalues">
        /// The oldvalues.
        /// </param>
        /// <param name="tempWeekdays">
        /// The temp Weekdays.
        /// </param>
        /// <param name="hour">
        /// The hour.
        /// </param>
        /// <param name="actionCount">
        /// The action count.
        /// </param>
        /// <returns>
        /// The added usage int [ ].
        /// </returns>
        private int[] AddUsage(int[] oldvalues, Weekdays tempWeekdays, int hour, int actionCount)
        {
            // The day offsets are Monday 0, Tuesday 24 and so on up to Sunday 144. Example: hour 9
            // on Wednesday goes to index 57. The hour comes from DateTime.Hour, so it stays within
            // 0 to 23. The array passed in is changed and then returned.
            if (tempWeekdays.Monday)
            {
                oldvalues[hour] += actionCount;
            }

            if (tempWeekdays.Tuesday)
            {
                oldvalues[hour + 24] += actionCount;
            }

            if (tempWeekdays.Wednesday)
            {
                oldvalues[hour + 48] += actionCount;
            }

            if (tempWeekdays.Thursday)
            {
                oldvalues[hour + 72] += actionCount;
            }

            if (tempWeekdays.Friday)
            {
                oldvalues[hour + 96] += actionCount;
            }

            if (tempWeekdays.Saturday)
            {
                oldvalues[hour + 120] += actionCount;
            }

            if (tempWeekdays.Sunday)
            {
                oldvalues[hour + 144] += actionCount;
            }

            return oldvalues;
        }

        /// <summary>The ellipse_ mouse left button down.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void Ellipse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be down, which holds here because this handler
            // runs on MouseLeftButtonDown over the grid.
            this.DragMove();
        }

        #endregion
    }
}
