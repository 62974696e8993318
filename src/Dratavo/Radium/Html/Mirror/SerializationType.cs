/*
 * Serialization modes; Default is zero, the value of an unset field.
 */
namespace Dratavo.Radium.Html.Mirror
{
	public enum SerializationType
	{
		Default = 0,
		SubstituteRadiumIDsForRadiumObjects
	}
}
