/*
 * Abstract base for modpack install tasks: it fixes status reporting to percent-complete in the
 * base constructor and gives subclasses a shared log category and a profile-name field.
 */
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Radium.Minecraft.InstallTasks
{
    /// <summary>
    /// Base install task for installing modpacks
    /// </summary>
    public abstract class BaseModpackInstallTask : BaseInstallTask
    {
        protected static readonly LogCategory Logger = new LogCategory("Minecraft Install Flow");

        protected string _profileNameOverride;

        protected BaseModpackInstallTask(IInstallTask installTask)
            : base(installTask, InstallTaskReportsStatusType.ReportsPercentComplete)
        {
        }
    }
}
