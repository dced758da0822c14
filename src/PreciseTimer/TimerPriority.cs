/*
 * Four priority levels, valued 0 for BelowNormal up to 3 for Highest.
 */
namespace PreciseTimer
{
	public enum TimerPriority
	{
		BelowNormal,
		Normal,
		AboveNormal,
		Highest
	}
}
