/*
 * Holds a timestamp as separate year, month, day, hour, minute and fractional-second fields. A
 * static year range is shared by all instances, and its first year sets the epoch that Clear and
 * IsEpoch use. Read and Write move the six numbers through text, space-separated and in the same
 * field order. Advance steps a date forward on a fixed calendar of 31-day months, and the
 * comparison operators order dates field by field. Static helpers render dates as zero-padded
 * text.
 */
using System.IO;
using System.Text;

namespace MapModel
{
	public class Date
	{
		private int _year;
		private int _month;
		private int _day;
		private int _hour;
		private int _minute;
		private double _seconds;

		/// <summary>
		/// Shared by every Date and set only through SetYearRange; until that call both stay 0, so
		/// Clear and IsEpoch treat year 0 as the epoch.
		/// </summary>
		private static int _first_year;
		private static int _last_year;

		public Date(int year = 1900, int month = 1, int day = 1, int hour = 0, int minute = 0, double seconds = 0)
		{
			_year = year;
			_month = month;
			_day = day;
			_hour = hour;
			_minute = minute;
			_seconds = seconds;
		}

		public Date(Date date)
		{
			_year = date.Year;
			_month = date.Month;
			_day = date.Day;
			_hour = date.Hour;
			_minute = date.Minute;
			_seconds = date.Seconds;
		}

		/// <summary>
		/// True only when every field equals what Clear assigns, so the result depends on the
		/// current static first year.
		/// </summary>
		public bool IsEpoch()
		{
			return _year == _first_year && _month == 1 && _day == 1 &&
				_hour == 0 && _minute == 0 && _seconds == 0;
		}

		public void Clear()
		{
			_year = _first_year;
			_month = 1;
			_day = 1;
			_hour = _minute = 0;
			_seconds = 0;
		}

		/// <summary>
		/// Calling this again shifts the epoch for all existing dates without touching their stored
		/// fields.
		/// </summary>
		public static void SetYearRange(int first_year, int last_year)
		{
			_first_year = first_year;
			_last_year = last_year;
		}

		public int Year
		{
			get {
				return _year;
			}
		}

		public int Month
		{
			get {
				return _month;
			}
		}

		public int Day
		{
			get {
				return _day;
			}
		}

		public int Hour
		{
			get {
				return _hour;
			}
		}

		public int Minute
		{
			get {
				return _minute;
			}
		}

		public double Seconds
		{
			get {
				return _seconds;
			}
		}

		/// <summary>
		/// Fields are read in the order Write emits them. A failure stops at that field and returns
		/// false, and the fields read before it have already been replaced.
		/// </summary>
		public bool Read(TextReader istr)
		{
			if (!Clash.StreamIO.Read(istr, out _year))
				return false;
			if (!Clash.StreamIO.Read(istr, out _month))
				return false;
			if (!Clash.StreamIO.Read(istr, out _day))
				return false;
			if (!Clash.StreamIO.Read(istr, out _hour))
				return false;
			if (!Clash.StreamIO.Read(istr, out _minute))
				return false;
			if (!Clash.StreamIO.Read(istr, out _seconds))
				return false;
			return true;
		}

		public bool Write(TextWriter ostr)
		{
			ostr.Write(_year);
			ostr.Write(' ');
			ostr.Write(_month);
			ostr.Write(' ');
			ostr.Write(_day);
			ostr.Write(' ');
			ostr.Write(_hour);
			ostr.Write(' ');
			ostr.Write(_minute);
			ostr.Write(' ');
			ostr.Write(_seconds);
			return true;
		}

		/// <summary>
		/// Folds the fields into one number on a 31-day-month scale, and the year does not enter
		/// the sum. Example: month 1, day 1 and the rest 0 give 3600*24*(1+31*1) = 2764800.
		/// </summary>
		public double Total()
		{
			return _seconds + 60 * (_minute + 60 * (_hour + 24 * (_day + 31 * _month)));
		}

		/// <summary>
		/// Adds delta to the seconds, then carries each overflow into the next larger field, with
		/// every month counted as 31 days. Example: day 31 of month 12 at 23:59:30 plus 45 gives
		/// seconds 15, then minute 0, hour 0, day 1, month 1, and the year goes up by one.
		/// </summary>
		public void Advance(double delta)
		{
			_seconds += delta;
			for (; _seconds >= 60; _seconds -= 60)
				++_minute;
			for (; _minute >= 60; _minute -= 60)
				++_hour;
			for (; _hour >= 24; _hour -= 24)
				++_day;
			for (; _day > 31; _day -= 31)
				++_month;
			for (; _month > 12; _month -= 12)
				++_year;
		}

		/// <summary>
		/// Defers to the == operator, so two dates are equal only when all six fields match.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
				return false;
			Date other = (Date)obj;
			return this == other;
		}

		public override int GetHashCode()
		{
			// Seconds are truncated first. Dates that differ only in fractional seconds therefore
			// share a hash, which still agrees with ==.
			return _year ^ _month ^ _day ^ _hour ^ _minute ^ (int)_seconds;
		}

		public static int FirstYear
		{
			get {
				return _first_year;
			}
		}

		public static int LastYear
		{
			get {
				return _last_year;
			}
		}

		/// <summary>
		/// The first field that differs decides the result, checked from year down to minute. Only
		/// when all of those match does the seconds comparison run.
		/// </summary>
		public static bool operator <=(Date date1, Date date2)
		{
			if (date1.Year < date2.Year)
				return true;
			if (date1.Year > date2.Year)
				return false;
			if (date1.Month < date2.Month)
				return true;
			if (date1.Month > date2.Month)
				return false;
			if (date1.Day < date2.Day)
				return true;
			if (date1.Day > date2.Day)
				return false;
			if (date1.Hour < date2.Hour)
				return true;
			if (date1.Hour > date2.Hour)
				return false;
			if (date1.Minute < date2.Minute)
				return true;
			if (date1.Minute > date2.Minute)
				return false;
			return date1.Seconds <= date2.Seconds;
		}

		public static bool operator ==(Date date1, Date date2)
		{
			return date1.Year == date2.Year &&
				date1.Month == date2.Month &&
				date1.Day == date2.Day &&
				date1.Hour == date2.Hour &&
				date1.Minute == date2.Minute &&
				date1.Seconds == date2.Seconds;
		}

		public static bool operator !=(Date date1, Date date2)
		{
			return !(date1 == date2);
		}

		/// <summary>
		/// Strict order is derived from the other operators: at most equal, and not equal.
		/// </summary>
		public static bool operator <(Date date1, Date date2)
		{
			return date1 <= date2 && date1 != date2;
		}

		public static bool operator >(Date date1, Date date2)
		{
			return !(date1 <= date2);
		}

		public static bool operator >=(Date date1, Date date2)
		{
			return !(date1 < date2);
		}

		// Formatting functions:

		public static string FormatDate(Date date)
		{
			// Writes year/month/day hour:minute:second, pads every field after the year to two
			// digits, and truncates the seconds.
			StringBuilder sb = new StringBuilder(256);
			sb.Append(date.Year); sb.Append('/');
			sb.AppendFormat("{0:d02}", date.Month); sb.Append('/');
			sb.AppendFormat("{0:d02}", date.Day); sb.Append(' ');
			sb.AppendFormat("{0:d02}", date.Hour); sb.Append(':');
			sb.AppendFormat("{0:d02}", date.Minute); sb.Append(':');
			sb.AppendFormat("{0:d02}", (int)date.Seconds);
			return sb.ToString();
		}

		public static string FormatHour(Date date)
		{
			// Example: hour 4, minute 5 and seconds 9.6 give 04:05:09.
			StringBuilder sb = new StringBuilder(256);
			sb.AppendFormat("{0:d02}", date.Hour); sb.Append(':');
			sb.AppendFormat("{0:d02}", date.Minute); sb.Append(':');
			sb.AppendFormat("{0:d02}", (int)date.Seconds);
			return sb.ToString();
		}

		/// <summary>
		/// Pads one number to at least two digits, so 7 becomes 07 while 123 stays 123.
		/// </summary>
		public static string ZeroString(int hour)
		{
			StringBuilder sb = new StringBuilder(256);
			sb.AppendFormat("{0:d2}", hour);
			return sb.ToString();
		}
	}
}
