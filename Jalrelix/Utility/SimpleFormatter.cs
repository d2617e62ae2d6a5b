using System;
using System.Globalization;

namespace Jalrelix.Utility
{
    /// <summary>
    /// Plain display text for values shown to the user, e.g. the N of "Top N".
    /// </summary>
    public static class SimpleFormatter
    {
        /// <summary>
        /// Numbers without trailing zeros and with at most four decimals (10.0 shows as "10"),
        /// dates as yyyy-MM-dd (with the time when there is one), null as "", anything else
        /// through ToString.
        /// </summary>
        public static string Format(object value)
        {
            if (value == null)
            {
                return "";
            }
            if (value is double || value is float || value is decimal)
            {
                return ((IFormattable)value).ToString("0.####", CultureInfo.InvariantCulture);
            }
            if (value is DateTime)
            {
                DateTime date = (DateTime)value;
                if (date.TimeOfDay == TimeSpan.Zero)
                {
                    return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                }
                return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            IFormattable formattable = value as IFormattable;
            if (formattable != null && !(value is Enum))
            {
                return formattable.ToString(null, CultureInfo.InvariantCulture);
            }
            return value.ToString();
        }
    }
}
