/*
 * Orders notification priority from Lowest at 0 to Highest at 3, with larger numbers meaning
 * higher priority.
 */
namespace Dratavo.Radium.Notifications
{
	public enum NotificationPriority
	{
		Lowest = 0,
		Normal = 1,
		High = 2,
		Highest = 3		
	}
}
