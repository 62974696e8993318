/*
 * Release channel of a file; None is 0, the value an unset field of this type holds.
 */
namespace FenlaLia.Contract.Modpacks
{
	public enum ProjectFileReleaseType
	{
		None = 0,
		Release = 1,
		Beta = 2,
		Alpha = 3,
	}
}
