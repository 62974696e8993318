using Dratavo.Common.Extensions;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Games;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Radium.Core.DependencyManagement.Tasks
{
    public class CheckGameDatabaseDependencyTask : BaseDependencyTask
    {
        /// <summary>
        /// Register this dependency task.
        /// </summary>
        public CheckGameDatabaseDependencyTask() : base(GetAction())
        {
            TimeoutMS = 300000; // 5 minutes
        }

        /// <summary>
        /// Get an action which we can use to prime the cache.
        /// </summary>
        /// <returns>The action which will be used to run the dependency task.</returns>
        private static Action<CancellationToken> GetAction()
        {
            // Categories and games load in parallel. WaitAll also observes the token, so
            // cancellation can end the wait before both loads finish.
            return (token) =>
            {
                // if cancelled, return
                if (token.IsCancellationRequested)
                    return;

                // load all categories and games
                Task.WaitAll(new[]
                {
                    TaskEx.TryRun(() => { CategoryDatabase.Instance.Initialize(true, true, true); }, token),
                    TaskEx.TryRun(() => { GameDatabase.Instance.Initialize(true, true, true); }, token)
                }, token);
            };
        }

        /// <summary>
        /// This task requires a working connection to the addon service.
        /// </summary>
        /// <returns>Tasks which must complete before we run.</returns>
        public override Type[] GetPrerequisiteTaskTypes()
        {
            // Matched by exact type, so this runs only after the connection check completes.
            return new Type[] { typeof(CheckAddonConnectionDependencyTask) };
        }
    }
}
