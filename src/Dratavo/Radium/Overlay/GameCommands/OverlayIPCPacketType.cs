/*
 * Overlay IPC packet codes: KeyValue is 2, SendCommand is 10, so AutoMatchResponseChoice is 13.
 */
namespace Dratavo.Radium.Overlay.GameCommands
{
	internal enum OverlayIPCPacketType
	{
		Register = 1,

		KeyValue,

		SendCommand = 0xA,
		SendUserCommand,
		RequestEvent,
		AutoMatchResponseChoice,

		SendGameFriendsList = 50,
	}
}
