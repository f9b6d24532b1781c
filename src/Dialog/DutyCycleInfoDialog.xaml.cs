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
            int[] usage = new int[24 * 7];
            // MakroList must be set before the window renders; if it is null, the foreach throws a
            // NullReferenceException.
            foreach (Makro makro in this.MakroList)
            {
                if (makro.StartTrigger)
                {
                    // Each trigger adds FS20Actions.Count commands to its hour on every selected
                    // weekday.
                    usage = this.AddUsage(usage, makro.WeekdaysTime, makro.StartTime.Hour, makro.FS20Actions.Count);
                }

                if (makro.EndTrigger)
                {
                    usage = this.AddUsage(usage, makro.WeekdaysTime, makro.EndTime.Hour, makro.FS20Actions.Count);
                }

                if (makro.IntervallTrigger)
                {
                    // The interval run is placed on EndTime's date at StartTime's hour and minute,
                    // so the loop compares only times of day. Example: start 08:00, end 10:30 and
                    // interval 01:00 add the actions to hours 8, 9 and 10.
                    DateTime tempDate = new DateTime(makro.EndTime.Year, makro.EndTime.Month, makro.EndTime.Day, makro.StartTime.Hour, makro.StartTime.Minute, 0);
                    while (tempDate <= makro.EndTime)
                    {
                        usage = this.AddUsage(usage, makro.WeekdaysTime, tempDate.Hour, makro.FS20Actions.Count);
                        // A zero interval (the default until the time is edited) does not
                        // advance tempDate, so the start hour is counted once.
                        tempDate = tempDate.AddHours(makro.Intervall.Hour);
                        tempDate = tempDate.AddMinutes(makro.Intervall.Minute);
                        if (makro.Intervall.Hour == 0 && makro.Intervall.Minute == 0)
                        {
                            break;
                        }
                    }
                }
            }

            this.Usage = usage;
        }

        /// <summary>
        /// The add usage.
        /// </summary>
        /// <param name="usage">
        /// The usage.
        /// </param>
        /// <param name="weekdays">
        /// The weekdays.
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
        private int[] AddUsage(int[] usage, Weekdays weekdays, int hour, int actionCount)
        {
            // The day offsets are Monday 0, Tuesday 24 and so on up to Sunday 144. Example: hour 9
            // on Wednesday goes to index 57. The hour comes from DateTime.Hour, so it stays within
            // 0 to 23. The array passed in is changed and then returned.
            if (weekdays.Monday)
            {
                usage[hour] += actionCount;
            }

            if (weekdays.Tuesday)
            {
                usage[hour + 24] += actionCount;
            }

            if (weekdays.Wednesday)
            {
                usage[hour + 48] += actionCount;
            }

            if (weekdays.Thursday)
            {
                usage[hour + 72] += actionCount;
            }

            if (weekdays.Friday)
            {
                usage[hour + 96] += actionCount;
            }

            if (weekdays.Saturday)
            {
                usage[hour + 120] += actionCount;
            }

            if (weekdays.Sunday)
            {
                usage[hour + 144] += actionCount;
            }

            return usage;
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
