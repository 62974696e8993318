/*
 * A category id with its avatar URL; Mod.PrimaryCategory finds the one whose CategoryId equals
 * PrimaryCategoryId.
 */
namespace Dratavo.Domain.Mods
{
    public class ModCategory
    {
        private ModCategory()
        {

        }

        public ModCategory(int categoryId, string avatarUrl)
        {
            CategoryId = categoryId;
            AvatarUrl = avatarUrl;
        }

        public int CategoryId { get; private set; }

        public string AvatarUrl { get; private set; }
    }
}
