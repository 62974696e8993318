/*
 * Bundles a container instance and a project instance model as the single argument of
 * RaiseProjectInstanceUninstalled; both are set once and exposed read-only.
 */
using FenlaLia.Contract.Instance;
using FenlaLia.Contract.Modpacks;

namespace FenlaLia.Contract.Project
{
	public class ProjectInstanceUninstalledClientEvent
	{
		public ProjectInstanceUninstalledClientEvent( ContainerInstanceModel containerInstance, ProjectInstanceModel projectInstanceModel )
		{
			this.containerInstance = containerInstance;
			// The projectInstanceModel argument is stored under the shorter property name project.
			project = projectInstanceModel;
		}

		public ContainerInstanceModel containerInstance { get; private set; }

		public ProjectInstanceModel project { get; private set; }
	}
}
