/*
 * Exposes a fixed build timestamp and its date and time parts as static read-only values, plus a
 * debug flag that is false here.
 */
namespace OblaRo;

public static class BuildInfo
{
	public static DateTime DateTime => _dateTime;
	public static int BuildYear => _dateTime.Year;
	public static int BuildMonth => _dateTime.Month;
	public static int BuildDay => _dateTime.Day;
	public static int BuildHour => _dateTime.Hour;
	public static int BuildMinute => _dateTime.Minute;
	public static int BuildSecond => _dateTime.Second;

	public static readonly bool IsDebug = false;

	private static DateTime _dateTime = new DateTime( 2026, 7, 12, 11, 55, 23 );
}
