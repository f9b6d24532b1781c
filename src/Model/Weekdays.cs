namespace FS20MST2.Model
{
    using System.ComponentModel;
    using System.Text;

    /// <summary>
    /// The weekdays.
    /// </summary>
    public class Weekdays : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// The monday.
        /// </summary>
        private bool monday;

        /// <summary>
        /// The tuesday.
        /// </summary>
        private bool tuesday;

        /// <summary>
        /// The wednesday.
        /// </summary>
        private bool wednesday;

        /// <summary>
        /// The thursday.
        /// </summary>
        private bool thursday;

        /// <summary>
        /// The friday.
        /// </summary>
        private bool friday;

        /// <summary>
        /// The saturday.
        /// </summary>
        private bool saturday;

        /// <summary>
        /// The sunday.
        /// </summary>
        private bool sunday;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Weekdays"/> class.
        /// </summary>
        public Weekdays()
        {
            // A new instance starts with all seven days selected. WeekdayFromByte and Clone then
            // overwrite every flag in their initializers.
            this.Monday = true;
            this.Tuesday = true;
            this.Wednesday = true;
            this.Thursday = true;
            this.Friday = true;
            this.Saturday = true;
            this.Sunday = true;
        }

        #endregion

        #region Public Events

        /// <summary>
        /// The property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether monday.
        /// </summary>
        public bool Monday
        {
            get
            {
                return this.monday;
            }

            set
            {
                this.monday = value;
                // PropertyChanged is raised on every assignment, even when the value does not
                // change.
                this.RaisePropertyChangedEvent("Monday");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether tuesday.
        /// </summary>
        public bool Tuesday
        {
            get
            {
                return this.tuesday;
            }

            set
            {
                this.tuesday = value;
                this.RaisePropertyChangedEvent("Tuesday");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether wednesday.
        /// </summary>
        public bool Wednesday
        {
            get
            {
                return this.wednesday;
            }

            set
            {
                this.wednesday = value;
                this.RaisePropertyChangedEvent("Wednesday");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether thursday.
        /// </summary>
        public bool Thursday
        {
            get
            {
                return this.thursday;
            }

            set
            {
                this.thursday = value;
                this.RaisePropertyChangedEvent("Thursday");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether friday.
        /// </summary>
        public bool Friday
        {
            get
            {
                return this.friday;
            }

            set
            {
                this.friday = value;
                this.RaisePropertyChangedEvent("Friday");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether saturday.
        /// </summary>
        public bool Saturday
        {
            get
            {
                return this.saturday;
            }

            set
            {
                this.saturday = value;
                this.RaisePropertyChangedEvent("Saturday");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether sunday.
        /// </summary>
        public bool Sunday
        {
            get
            {
                return this.sunday;
            }

            set
            {
                this.sunday = value;
                this.RaisePropertyChangedEvent("Sunday");
            }
        }

        /// <summary>
        /// Gets or sets the overview.
        /// </summary>
        public string Overview
        {
            get
            {
                var sb = new StringBuilder();
                // The text is Monday first, in German two-letter abbreviations, each followed by a
                // space. All days give "Mo Di Mi Do Fr Sa So " with a trailing space; no days give
                // an empty string.
                sb.Append(this.Monday ? "Mo " : string.Empty);
                sb.Append(this.Tuesday ? "Di " : string.Empty);
                sb.Append(this.Wednesday ? "Mi " : string.Empty);
                sb.Append(this.Thursday ? "Do " : string.Empty);
                sb.Append(this.Friday ? "Fr " : string.Empty);
                sb.Append(this.Saturday ? "Sa " : string.Empty);
                sb.Append(this.Sunday ? "So " : string.Empty);

                return sb.ToString();
            }

            // Assigned values are discarded; Overview is always derived from the seven day flags.
            set
            {
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The weekday from byte.
        /// </summary>
        /// <param name="value">
        /// The weekday byte.
        /// </param>
        /// <returns>
        /// The FS20MST2.Model.Weekdays.
        /// </returns>
        public static Weekdays WeekdayFromByte(byte value)
        {
            // Bit layout: bit 0 (1) is Sunday and bit 6 (64) is Saturday; bit 7 (128) is ignored.
            // Example: 62 = 2 + 4 + 8 + 16 + 32 gives Monday to Friday. This must stay the same as
            // in ToByte.
            return new Weekdays
                {
                    Sunday = (value & 1) != 0, 
                    Monday = (value & 2) != 0, 
                    Tuesday = (value & 4) != 0, 
                    Wednesday = (value & 8) != 0, 
                    Thursday = (value & 16) != 0, 
                    Friday = (value & 32) != 0, 
                    Saturday = (value & 64) != 0
                };
        }

        /// <summary>
        /// The clone.
        /// </summary>
        /// <returns>
        /// The FS20MST2.Model.Weekdays.
        /// </returns>
        public Weekdays Clone()
        {
            // The copy has the same day flags but none of the PropertyChanged subscribers of the
            // source.
            return new Weekdays
                {
                    Monday = this.Monday, 
                    Tuesday = this.Tuesday, 
                    Wednesday = this.Wednesday, 
                    Thursday = this.Thursday, 
                    Friday = this.Friday, 
                    Saturday = this.Saturday, 
                    Sunday = this.Sunday
                };
        }

        /// <summary>
        /// The to byte.
        /// </summary>
        /// <returns>
        /// The System.Byte.
        /// </returns>
        public byte ToByte()
        {
            // The layout matches WeekdayFromByte, so WeekdayFromByte(w.ToByte()) gives back the
            // same days. The largest sum is 127 with all days set, so the byte never overflows; no
            // days gives 0.
            byte result = 0;

            if (this.Sunday)
            {
                result += 1;
            }

            if (this.Monday)
            {
                result += 2;
            }

            if (this.Tuesday)
            {
                result += 4;
            }

            if (this.Wednesday)
            {
                result += 8;
            }

            if (this.Thursday)
            {
                result += 16;
            }

            if (this.Friday)
            {
                result += 32;
            }

            if (this.Saturday)
            {
                result += 64;
            }

            return result;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The raise property changed event.
        /// </summary>
        /// <param name="propertyName">
        /// The property name.
        /// </param>
        private void RaisePropertyChangedEvent(string propertyName)
        {
            // Without this check, raising the event with no subscribers would throw a
            // NullReferenceException.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
