/*
 * Socket transport kinds; None is zero, the value of an unset field.
 */
namespace Dratavo.Radium.Html.Providers.RadiumSockets
{
	public enum RadiumSocketType
	{
		None = 0,
		WebSockets
	}
}
