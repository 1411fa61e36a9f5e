/*
 * Lists four log categories, numbered from Info at zero upward: Warning, Debug, Error.
 */
namespace TempManage.Utils
{
	public enum LogFile { Info = 0, Warning, Debug, Error }
}
