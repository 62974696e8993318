/*
 * Mutable set of inputs for an install: the game and category ids, the target and backup paths,
 * and the file modules, each with a public setter.
 */
namespace Dratavo.Domain.Projects
{
    using System.Collections.Generic;

    using Dratavo.Domain.Games;
    using Dratavo.Domain.Projects.Files;

    public class InstallOperationContext
    {
        public GameId GameId { get; set; }

        public int GameCategoryId { get; set; }

        public string InstallPath { get; set; }

        public string BackupPath { get; set; }

        public IEnumerable<ModFileModule> Modules { get; set; }
    }
}
