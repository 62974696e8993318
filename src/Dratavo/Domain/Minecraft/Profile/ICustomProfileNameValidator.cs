/*
 * Checks whether a custom profile name is valid.
 */
namespace Dratavo.Domain.Minecraft.Profile
{
    public interface ICustomProfileNameValidator
    {
        bool IsValidate(string profileName);
    }
}
