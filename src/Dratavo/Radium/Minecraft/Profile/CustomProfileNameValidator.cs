/*
 * Returns false for a profile name that is null, empty or whitespace-only, or that contains any
 * forbidden punctuation, slash or control character; otherwise it returns true.
 */
using System.Text.RegularExpressions;
using Dratavo.Domain.Minecraft.Profile;

namespace Dratavo.Radium.Minecraft.Profile
{
    internal class CustomProfileNameValidator : ICustomProfileNameValidator
    {
        public bool IsValidate(string profileName)
        {
            if (string.IsNullOrWhiteSpace(profileName))
            {
                return false;
            }
            // Inside this character class, \b means backspace rather than word boundary. One match
            // anywhere rejects the name, so "a/b" fails while "my pack" passes.
            const string pattern = "[\\\"\\!\\,\\<\\>\\|\\a\\0\\b\\t\\n\\v\\f\\r\\*\\?\\\\\\/]";
            var regex = new Regex(pattern);
            if (regex.IsMatch(profileName))
            {
                return false;
            }
            return true;
        }
    }
}
