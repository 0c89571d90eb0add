/*
 * Parses a trailing minute number and turns partial time specifications into concrete UTC
 * timestamps. TryParseLeadingNumber splits off a leading integer. ParseTimeSpec uses that integer
 * as the minute and passes it, with the head and tail of a list of earlier numbers, to
 * BuildTimeSpec. resolveDate fills any missing day, month or year from the current UTC date.
 * TimeSpec holds an hour, a minute and an optional DateSpec; DateSpec holds a day and an optional
 * MonthSpec; MonthSpec holds a month and an optional year, and all three share one pattern of
 * structural equality, ordering and hashing.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

public static partial class PartialDateTime
{
	/// <summary>
	/// Whitespace at the start is skipped before matching, and the digits are returned with
	/// everything after them, untrimmed: "  42 rest" gives (42, " rest"). Returns null (None) when
	/// no digit follows the whitespace, including signed text like "-5". A run of digits beyond int
	/// range makes int.Parse throw OverflowException.
	/// </summary>
	internal static FSharpOption<Tuple<int, string>> TryParseLeadingNumber(string s)
	{
		string text = s.TrimStart(new char[0]);
		Regex regex = new Regex("^[0-9]+");
		Match match = regex.Match(text);
		if (match.Success)
		{
			int number = int.Parse(match.Value);
			return FSharpOption<Tuple<int, string>>.Some(new Tuple<int, string>(number, text.Substring(match.Value.Length)));
		}
		return null;
	}

	/// <summary>
	/// Reads s as a minute that must stand alone; the earlier numbers in prev supply the remaining
	/// parts through BuildTimeSpec.
	/// </summary>
	internal static FSharpOption<TimeSpec> ParseTimeSpec(FSharpList<int> prev, string s)
	{
		FSharpOption<Tuple<int, string>> number = TryParseLeadingNumber(s);
		if (number == null)
		{
			return null;
		}
		string text = number.Value.Item2;
		int minute = number.Value.Item1;
		string rest = text.Trim();
		// TailOrNull is null only for the empty F# list, so a result is built only when prev holds
		// at least one number.
		if (prev.TailOrNull != null)
		{
			// Any text left after the minute rejects the input, so " 30 " succeeds while "30x"
			// yields None.
			if (string.Equals(rest, ""))
			{
				return BuildTimeSpec(minute, prev.TailOrNull, prev.HeadOrDefault, null);
			}
		}
		return null;
	}

	/// <summary>
	/// Missing parts fall back to the current date. A DateSpec with day 5 and no MonthSpec resolves
	/// to day 5 of the current UTC month and year, at the given hour and minute with zero seconds.
	/// A year can only come from a MonthSpec. The DateTime constructor throws
	/// ArgumentOutOfRangeException for an impossible combination, such as day 31 in a 30-day month
	/// or hour 24.
	/// </summary>
	public static DateTime resolveDate(TimeSpec timeSpec)
	{
		// Read once so that every fallback field comes from the same instant.
		DateTime utcNow = DateTime.UtcNow;
		FSharpOption<DateSpec> date = timeSpec.Date;
		int year;
		if (date != null && date.Value.Month != null && date.Value.Month.Value.Year != null)
		{
			year = date.Value.Month.Value.Year.Value;
		}
		else
		{
			year = utcNow.Year;
		}
		int month;
		if (date != null && date.Value.Month != null)
		{
			month = date.Value.Month.Value.MonthOfYear;
		}
		else
		{
			month = utcNow.Month;
		}
		int day;
		if (date != null)
		{
			day = date.Value.DayOfMonth;
		}
		else
		{
			day = utcNow.Day;
		}
		return new DateTime(year, month, day, timeSpec.Hour, timeSpec.Minute, 0, DateTimeKind.Utc);
	}

	/// <summary>
	/// Month of year with an optional year; no range check is made on the month value. Ordering
	/// compares the month first and only then the year. An absent year sorts before any present
	/// one, following F# option comparison.
	/// </summary>
	[Serializable]
	public sealed class MonthSpec : IEquatable<MonthSpec>, IStructuralEquatable, IComparable<MonthSpec>, IComparable, IStructuralComparable
	{
		internal int monthValue;
		internal FSharpOption<int> yearValue;

		public int MonthOfYear
		{
			get { return monthValue; }
		}

		public FSharpOption<int> Year
		{
			get { return yearValue; }
		}

		public MonthSpec(int monthOfYear, FSharpOption<int> year)
		{
			monthValue = monthOfYear;
			yearValue = year;
		}

		/// <summary>
		/// Formats with F# structured printing (%+A), showing field names and values.
		/// </summary>
		public override string ToString()
		{
			return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<MonthSpec, string>>(
				new PrintfFormat<FSharpFunc<MonthSpec, string>, Unit, string, string, MonthSpec>("%+A")).Invoke(this);
		}

		public int CompareTo(MonthSpec obj)
		{
			return CompareTo(obj, LanguagePrimitives.GenericComparer);
		}

		public int CompareTo(object obj)
		{
			return CompareTo((MonthSpec)obj);
		}

		/// <summary>
		/// A null argument returns 1, placing this instance after null. An argument of another type
		/// throws InvalidCastException from the cast.
		/// </summary>
		public int CompareTo(object obj, IComparer comp)
		{
			MonthSpec other = (MonthSpec)obj;
			if (other == null)
			{
				return 1;
			}
			int result = monthValue.CompareTo(other.monthValue);
			if (result != 0)
			{
				return result;
			}
			return LanguagePrimitives.GenericComparisonWithComparer(comp, yearValue, other.yearValue);
		}

		/// <summary>
		/// Fields are mixed in reverse order, year first and then month, with each step shifting
		/// the running hash. Because Equals reads the same fields, equal specs hash alike.
		/// </summary>
		public int GetHashCode(IEqualityComparer comp)
		{
			int hash = 0;
			hash = -1640531527 + (LanguagePrimitives.GenericHashWithComparer(comp, yearValue) + ((hash << 6) + (hash >> 2)));
			hash = -1640531527 + (monthValue + ((hash << 6) + (hash >> 2)));
			return hash;
		}

		public override int GetHashCode()
		{
			return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
		}

		/// <summary>
		/// Uses 'as', so an object of another type returns false rather than throwing as CompareTo
		/// does.
		/// </summary>
		public bool Equals(object obj, IEqualityComparer comp)
		{
			MonthSpec other = obj as MonthSpec;
			if (other == null)
			{
				return false;
			}
			return monthValue == other.monthValue
				&& LanguagePrimitives.GenericEqualityWithComparer(comp, yearValue, other.yearValue);
		}

		public bool Equals(MonthSpec obj)
		{
			if (obj == null)
			{
				return false;
			}
			return monthValue == obj.monthValue
				&& LanguagePrimitives.GenericEqualityER(yearValue, obj.yearValue);
		}

		public override bool Equals(object obj)
		{
			MonthSpec other = obj as MonthSpec;
			if (other != null)
			{
				return Equals(other);
			}
			return false;
		}
	}

	/// <summary>
	/// Day of month with an optional MonthSpec. Ordering compares the day before the month, so it
	/// follows field order rather than the calendar: day 2 of month 5 sorts before day 10 of month
	/// 1.
	/// </summary>
	[Serializable]
	public sealed class DateSpec : IEquatable<DateSpec>, IStructuralEquatable, IComparable<DateSpec>, IComparable, IStructuralComparable
	{
		internal int dayValue;
		internal FSharpOption<MonthSpec> monthSpec;

		public int DayOfMonth
		{
			get { return dayValue; }
		}

		public FSharpOption<MonthSpec> Month
		{
			get { return monthSpec; }
		}

		public DateSpec(int dayOfMonth, FSharpOption<MonthSpec> month)
		{
			dayValue = dayOfMonth;
			monthSpec = month;
		}

		public override string ToString()
		{
			return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DateSpec, string>>(
				new PrintfFormat<FSharpFunc<DateSpec, string>, Unit, string, string, DateSpec>("%+A")).Invoke(this);
		}

		public int CompareTo(DateSpec obj)
		{
			return CompareTo(obj, LanguagePrimitives.GenericComparer);
		}

		public int CompareTo(object obj)
		{
			return CompareTo((DateSpec)obj);
		}

		/// <summary>
		/// Same shape as the MonthSpec comparison: a null argument returns 1, and a wrong type
		/// throws from the cast.
		/// </summary>
		public int CompareTo(object obj, IComparer comp)
		{
			DateSpec other = (DateSpec)obj;
			if (other == null)
			{
				return 1;
			}
			int result = dayValue.CompareTo(other.dayValue);
			if (result != 0)
			{
				return result;
			}
			return LanguagePrimitives.GenericComparisonWithComparer(comp, monthSpec, other.monthSpec);
		}

		/// <summary>
		/// Mixes the MonthSpec hash first and then the day, in the same way as MonthSpec.
		/// </summary>
		public int GetHashCode(IEqualityComparer comp)
		{
			int hash = 0;
			hash = -1640531527 + (LanguagePrimitives.GenericHashWithComparer(comp, monthSpec) + ((hash << 6) + (hash >> 2)));
			hash = -1640531527 + (dayValue + ((hash << 6) + (hash >> 2)));
			return hash;
		}

		public override int GetHashCode()
		{
			return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
		}

		public bool Equals(object obj, IEqualityComparer comp)
		{
			DateSpec other = obj as DateSpec;
			if (other == null)
			{
				return false;
			}
			return dayValue == other.dayValue
				&& LanguagePrimitives.GenericEqualityWithComparer(comp, monthSpec, other.monthSpec);
		}

		public bool Equals(DateSpec obj)
		{
			if (obj == null)
			{
				return false;
			}
			return dayValue == obj.dayValue
				&& LanguagePrimitives.GenericEqualityER(monthSpec, obj.monthSpec);
		}

		public override bool Equals(object obj)
		{
			DateSpec other = obj as DateSpec;
			if (other != null)
			{
				return Equals(other);
			}
			return false;
		}
	}

	/// <summary>
	/// Hour and minute with an optional DateSpec. Ordering compares hour, then minute, then date,
	/// so 09:00 on any date sorts before 10:00 on any other date. No range check is made here;
	/// resolveDate is where invalid values fail.
	/// </summary>
	[Serializable]
	public sealed class TimeSpec : IEquatable<TimeSpec>, IStructuralEquatable, IComparable<TimeSpec>, IComparable, IStructuralComparable
	{
		internal int hourValue;
		internal int minuteValue;
		internal FSharpOption<DateSpec> dateSpec;

		public int Hour
		{
			get { return hourValue; }
		}

		public int Minute
		{
			get { return minuteValue; }
		}

		public FSharpOption<DateSpec> Date
		{
			get { return dateSpec; }
		}

		public TimeSpec(int hour, int minute, FSharpOption<DateSpec> date)
		{
			hourValue = hour;
			minuteValue = minute;
			dateSpec = date;
		}

		public override string ToString()
		{
			return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TimeSpec, string>>(
				new PrintfFormat<FSharpFunc<TimeSpec, string>, Unit, string, string, TimeSpec>("%+A")).Invoke(this);
		}

		public int CompareTo(TimeSpec obj)
		{
			return CompareTo(obj, LanguagePrimitives.GenericComparer);
		}

		public int CompareTo(object obj)
		{
			return CompareTo((TimeSpec)obj);
		}

		public int CompareTo(object obj, IComparer comp)
		{
			TimeSpec other = (TimeSpec)obj;
			if (other == null)
			{
				return 1;
			}
			int result = hourValue.CompareTo(other.hourValue);
			if (result != 0)
			{
				return result;
			}
			result = minuteValue.CompareTo(other.minuteValue);
			if (result != 0)
			{
				return result;
			}
			return LanguagePrimitives.GenericComparisonWithComparer(comp, dateSpec, other.dateSpec);
		}

		/// <summary>
		/// Mixes the date, then the minute, then the hour, reversing the field order.
		/// </summary>
		public int GetHashCode(IEqualityComparer comp)
		{
			int hash = 0;
			hash = -1640531527 + (LanguagePrimitives.GenericHashWithComparer(comp, dateSpec) + ((hash << 6) + (hash >> 2)));
			hash = -1640531527 + (minuteValue + ((hash << 6) + (hash >> 2)));
			hash = -1640531527 + (hourValue + ((hash << 6) + (hash >> 2)));
			return hash;
		}

		public override int GetHashCode()
		{
			return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
		}

		public bool Equals(object obj, IEqualityComparer comp)
		{
			TimeSpec other = obj as TimeSpec;
			if (other == null)
			{
				return false;
			}
			return hourValue == other.hourValue
				&& minuteValue == other.minuteValue
				&& LanguagePrimitives.GenericEqualityWithComparer(comp, dateSpec, other.dateSpec);
		}

		/// <summary>
		/// Both the hour and the minute must match before the optional dates are compared; two
		/// absent dates count as equal.
		/// </summary>
		public bool Equals(TimeSpec obj)
		{
			if (obj == null)
			{
				return false;
			}
			return hourValue == obj.hourValue
				&& minuteValue == obj.minuteValue
				&& LanguagePrimitives.GenericEqualityER(dateSpec, obj.dateSpec);
		}

		public override bool Equals(object obj)
		{
			TimeSpec other = obj as TimeSpec;
			if (other != null)
			{
				return Equals(other);
			}
			return false;
		}
	}
}
