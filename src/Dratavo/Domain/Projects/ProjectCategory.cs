/*
 * Category link of a project with category id and avatar URL; Project.PrimaryCategory matches
 * CategoryId against PrimaryCategoryId.
 */
namespace Dratavo.Domain.Projects
{
    public class ProjectCategory
    {
        private ProjectCategory()
        {
        }

        public ProjectCategory(int categoryId, string avatarUrl)
        {
            CategoryId = categoryId;
            AvatarUrl = avatarUrl;
        }

        public int CategoryId { get; private set; }

        public string AvatarUrl { get; private set; }
    }
}
