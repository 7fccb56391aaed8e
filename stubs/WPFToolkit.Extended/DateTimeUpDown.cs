// Stand-in for DateTimeUpDown of the Extended WPF Toolkit, with only the members TrackFu's Reports
// window uses: a date and time typed as text, read and written as a nullable DateTime Value.
using System;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class DateTimeUpDown : TextBox
    {
        private DateTime? value;

        /// <summary>
        /// The value last set while its text stands unchanged, else the typed text read as a date,
        /// or null when it is not one.
        /// </summary>
        public DateTime? Value
        {
            get
            {
                DateTime typed;
                if (value.HasValue && Text == value.Value.ToString()) return value;
                return DateTime.TryParse(Text, out typed) ? typed : (DateTime?)null;
            }
            set
            {
                this.value = value;
                Text = value.HasValue ? value.Value.ToString() : string.Empty;
            }
        }
    }
}
