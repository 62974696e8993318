/*
 * A mutable id and name pair for an author, set by the constructor or the setters.
 */
using Newtonsoft.Json;

namespace FenlaLia.Contract.Mods
{
    public class ModAuthorModel
    {
        public ModAuthorModel(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; set; }
        public string Name { get; set; }
    }
}
