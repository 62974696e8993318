/*
 * Author of a project, with id and name set only by the public constructor; Project.PrimaryAuthor
 * takes the first one.
 */
namespace Dratavo.Domain.Projects
{
    public class ProjectAuthor
    {
        private ProjectAuthor()
        {
        }

        public ProjectAuthor(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; private set; }

        public string Name { get; private set; }
    }
}
