/*
 * An author's id and name, fixed at construction; Mod treats the first author as primary.
 */
namespace Dratavo.Domain.Mods
{
    public class ModAuthor
    {
        private ModAuthor()
        {

        }

        public ModAuthor(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; private set; }

        public string Name { get; private set; }
    }
}
