/*
 * Process-wide singleton, created lazily on first access to Instance, that passes each registered
 * task to its single DependencyGraph.
 */
using System;

namespace Dratavo.Radium.Core.DependencyManagement
{
    public class DependencyTaskManager
    {
        public static DependencyTaskManager Instance { get { return _instance.Value; } }

        private static Lazy<DependencyTaskManager> _instance = new Lazy<DependencyTaskManager>(() => new DependencyTaskManager());

        private readonly DependencyGraph _graph = new DependencyGraph();

        public void RegisterTask(BaseDependencyTask task)
        {
            _graph.RegisterTask(task);
        }
    }
}
