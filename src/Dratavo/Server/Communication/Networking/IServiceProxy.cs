/*
 * Declares offline login and a logout that can be marked as leaving offline mode.
 */
namespace Dratavo.Server.Communication.Networking
{
	public interface IServiceProxy
	{
		void LoginUserOffline();
		void Logout(bool fromOffline = false);
	}
}
