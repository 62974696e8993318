/*
 * A game prerequisite is either a project, which must carry a ProjectVersion, or external. The
 * constructor enforces that rule, while Type stays publicly settable afterwards.
 */
using System;
using Dratavo.Domain.Projects;

namespace Dratavo.Domain.Games.Prerequisites
{
    public enum PrerequisiteType
    {
        Project,
        External
    }

    public class GamePrerequisite
    {
        public int Id { get; private set; }
        public PrerequisiteType Type { get; set; }
        public ProjectVersion ProjectVersion { get; private set; }

        public  GamePrerequisite(int id, PrerequisiteType type, ProjectVersion projectVersion)
        {
            Id = id;
            Type = type;
            ProjectVersion = projectVersion;

            // The check runs after assignment, so a Project type with a null version throws. An
            // External prerequisite accepts a null version.
            if (type == PrerequisiteType.Project && ProjectVersion == null)
            {
                throw new InvalidOperationException("Game prerequisite of type Project requires a ProjectVersion");
            }
        }
    }
}
