/*
 * Identifies draggable overlay parts, numbered explicitly from 1 rather than zero.
 */
namespace Dratavo.Radium.Overlay
{
	public enum DraggableComponent
	{
		Toolbar = 1,
		VoiceSession = 2,
	}
}
