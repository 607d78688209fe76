namespace Fenrerix.Client.Shared
{
    /// <summary>
    /// Month names and the "d"/"g" patterns come from the current culture. The same value therefore
    /// renders differently under each culture.
    /// </summary>
    public static class DisplayDateExtensions
    {
        /// <summary>
        /// Convert DateTimeOffset to Sytenex DisplayDate format DD. MMMM YYYY
        /// </summary>
        public static string ToSytenexDate(this DateTimeOffset dateTimeOffset)
        {
            // Uses the clock time in the value's own offset, without converting to local time.
            // "dd" pads the day, so day 5 gives "05.".
            return dateTimeOffset.ToString("dd. MMMM yyyy");
        }

        /// <summary>
        /// Convert DateTimeOffset to Sytenex short DisplayDate format DD. MMM YYYY
        /// </summary>
        public static string ToSytenexShortDate(this DateTimeOffset dateTimeOffset)
        {
            return dateTimeOffset.ToString("dd. MMM yyyy");
        }

        /// <summary>
        /// Convert DateTimeOffset to Sytenex DisplayTime format kl. HH:MM
        /// </summary>
        public static string ToSytenexTime(this DateTimeOffset dateTimeOffset)
        {
            // "HH" is a 24-hour clock: 9:05 in the evening gives "kl. 21:05".
            return $"kl. {dateTimeOffset.ToString("HH:mm")}";
        }

        /// <summary>
        /// Convert DateTimeOffset to Sytenex DisplayDateTime format DD. MMMM YYYY, kl. HH:MM
        /// </summary>
        public static string ToSytenexDateWithTime(this DateTimeOffset dateTimeOffset)
        {
            return dateTimeOffset.ToSytenexDate() + ", " + dateTimeOffset.ToSytenexTime();
        }

        public static string ToSytenexListDate(this DateTimeOffset dateTimeOffset)
        {
            // "d" is the culture's short date pattern, not a fixed layout.
            return dateTimeOffset.ToString("d");
        }
        public static string ToSytenexListDateTime(this DateTimeOffset dateTimeOffset)
        {
            // "g" is the culture's short date followed by its short time.
            return dateTimeOffset.ToString("g");
        }

        /// <summary>
        /// Convert DateTime to Sytenex DisplayDate format DD. MMMM YYYY
        /// </summary>
        public static string ToSytenexDate(this DateTime dateTime)
        {
            return dateTime.ToString("dd. MMMM yyyy");
        }

        /// <summary>
        /// Convert DateTime to Sytenex short DisplayDate format DD. MMM YYYY
        /// </summary>
        public static string ToSytenexShortDate(this DateTime dateTime)
        {
            return dateTime.ToString("dd. MMM yyyy");
        }


        /// <summary>
        /// Convert DateTime to Sytenex DisplayTime format kl. HH:MM
        /// </summary>
        public static string ToSytenexTime(this DateTime dateTime)
        {
            return $"kl. {dateTime.ToString("HH:mm")}";
        }

        /// <summary>
        /// Convert DateTime to Sytenex DisplayDateTime format DD. MMMM YYYY, kl. HH:MM
        /// </summary>
        public static string ToSytenexDateWithTime(this DateTime dateTime)
        {
            return dateTime.ToSytenexDate() + ", " + dateTime.ToSytenexTime();
        }

        public static string ToSytenexListDate(this DateTime dateTime)
        {
            return dateTime.ToString("d");
        }
    }
}
