using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

public static partial class PartialDateTime
{
	/// <summary>
	/// Reads "[[[yyyy/]mm]/dd] hh:mm": date parts separated by '/', a space before the hour, ':'
	/// before the minute. None when the text has another form.
	/// </summary>
	public static FSharpOption<TimeSpec> TryParse(string s)
	{
		FSharpList<int> prev = FSharpList<int>.Empty;
		string rest = s;
		bool dateRead = false;
		while (true)
		{
			FSharpOption<System.Tuple<int, string>> number = TryParseLeadingNumber(rest);
			if (number == null)
			{
				return null;
			}
			prev = FSharpList<int>.Cons(number.Value.Item1, prev);
			string after = number.Value.Item2;
			if (after.StartsWith(":"))
			{
				return ParseTimeSpec(prev, after.Substring(1));
			}
			if (!dateRead && after.StartsWith("/"))
			{
				rest = after.Substring(1);
			}
			else if (!dateRead && after.Length > 0 && char.IsWhiteSpace(after[0]))
			{
				rest = after;
				dateRead = true;
			}
			else
			{
				return null;
			}
		}
	}

	/// <summary>
	/// Builds the TimeSpec from the minute, the hour and the date parts read before them, last
	/// first ([day; month; year]); month carries the month part once it is built.
	/// </summary>
	internal static FSharpOption<TimeSpec> BuildTimeSpec(int minute, FSharpList<int> dateParts, int hour, FSharpOption<MonthSpec> month)
	{
		switch (dateParts.Length)
		{
			case 0:
				return FSharpOption<TimeSpec>.Some(new TimeSpec(hour, minute, null));
			case 1:
				return FSharpOption<TimeSpec>.Some(new TimeSpec(hour, minute, FSharpOption<DateSpec>.Some(new DateSpec(dateParts.Head, month))));
			case 2:
			case 3:
				FSharpOption<int> year = dateParts.Length == 3 ? FSharpOption<int>.Some(dateParts.Tail.Tail.Head) : null;
				return BuildTimeSpec(minute, FSharpList<int>.Cons(dateParts.Head, FSharpList<int>.Empty), hour, FSharpOption<MonthSpec>.Some(new MonthSpec(dateParts.Tail.Head, year)));
			default:
				return null;
		}
	}
}
