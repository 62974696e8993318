/*
 * Distinguishes whether an avatar belongs to a user or to a group.
 */
namespace Dratavo.Radium.Avatars {
	public enum AvatarType {
		User,
		Group
	}
}
