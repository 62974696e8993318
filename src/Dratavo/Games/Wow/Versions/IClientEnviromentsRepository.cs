/*
 * Finds a client environment by branch tag or folder name; null means no match.
 */
namespace Dratavo.Games.Wow.Versions
{
	internal interface IClientEnviromentsRepository
	{
		ClientEnvironment GetByBranch(string branch);

		ClientEnvironment GetByPath(string path);
	}
}
