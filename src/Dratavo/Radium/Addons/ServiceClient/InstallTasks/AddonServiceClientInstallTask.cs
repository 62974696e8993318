/*
 * Wraps a caller-supplied Action so it can run as an install task. The constructor stores the
 * action and tells the base task it reports no status. Run invokes the action synchronously and
 * returns null as its result.
 */
using System;
using System.Threading;
using Dratavo.Radium.Enumerations;
using Dratavo.Radium.InstallManagement;

namespace Dratavo.Radium.Addons.ServiceClient.InstallTasks
{
    public class AddonServiceClientInstallTask : BaseInstallTask
    {
        private readonly Action _action;

        public AddonServiceClientInstallTask(Action action) :
            base(null, InstallTaskReportsStatusType.None)
        {
            _action = action;
        }

        public override object Run()
        {
            // Any exception the action throws is not caught here and passes straight out of Run.
            _action();

            
            return null;
        }

        private static readonly int kMinCooldownPeriodInMS = 2500;
        private static readonly int kMaxCooldownPeriodInMS = 5000;
        private void RandomSleep()
        {
            Random generator = new Random();
            Thread.Sleep(generator.Next(kMinCooldownPeriodInMS, kMaxCooldownPeriodInMS + 1));
        }
    }
}
