/*
 * Wraps one dependency task in a graph node that runs when every prerequisite node is linked and
 * complete. Prerequisites are slots keyed by task type, created empty from the task's declared
 * types and filled by AddPrerequisites. A node subscribes to the Completed event of each linked
 * prerequisite not yet complete, and each such completion calls ExecuteIfReady again. When the
 * task finishes, a continuation marks the node Complete and raises Completed, or marks it Failed.
 */
using Dratavo.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Radium.Core.DependencyManagement
{
    public class DependencyNode
    {
        private BaseDependencyTask _task;

        public DependencyState State { get; private set; }

        public event EventHandler Completed;

        /// <summary>
        /// Keyed by concrete task type; a null value is a prerequisite not yet linked to a node.
        /// </summary>
        private readonly Dictionary<Type, DependencyNode> _prerequisites = new Dictionary<Type, DependencyNode>();

        public DependencyNode(BaseDependencyTask task)
        {
            _task = task;

            // Create prereq dictionary
            foreach (var prereq in task.GetPrerequisiteTaskTypes())
            {
                _prerequisites.Add(prereq, null);
            }
        }

        private void Execute()
        {
            State = DependencyState.Executing;

            Task<BaseDependencyTask.DependencyTaskResult> task = _task.GetExecution();
            // The continuation is attached before Start, which requires GetExecution to return an
            // unstarted task.
            task.ContinueWith((Task<BaseDependencyTask.DependencyTaskResult> t) =>
            {
                if (t.Result == BaseDependencyTask.DependencyTaskResult.Completed)
                {
                    State = DependencyState.Complete;
                    // Only a Completed result raises Completed, so a failed node never notifies
                    // its dependents.
                    Completed?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    State = DependencyState.Failed;
                    Logger.Warn("Dependency Task failed to execute.", new { _task.GetType().FullName });
                }
            }, GetBestTaskScheduler());

            task.Start();
        }

        private TaskScheduler GetBestTaskScheduler()
        {
            if (SynchronizationContext.Current == null)
            {
                Logger.Warn("No SynchronizationContext found, using the current task scheduler.", null);
                return TaskScheduler.Current;
            }
            
            // The scheduler is captured when Execute runs, so if a synchronization context exists,
            // the state change and the Completed handlers run on that context.
            return TaskScheduler.FromCurrentSynchronizationContext();
        }

        /// <summary>
        /// Executes the task if prerequisites exist and are completed.
        /// </summary>
        public void ExecuteIfReady()
        {
            // All is true for an empty set, so a task with no prerequisites becomes Ready on its
            // first call.
            if (_prerequisites.Values.All((i) => i != null && i.State == DependencyState.Complete))
            {
                State = DependencyState.Ready;
            }

            if (State == DependencyState.Ready)
            {
                Execute();
            }
        }

        public void AddPrerequisites(Dictionary<Type, DependencyNode> nodes)
        {
            foreach (var pair in nodes.Values)
            {
                var taskType = pair._task.GetType();
                if (_prerequisites.ContainsKey(taskType) && _prerequisites[taskType] == null)
                {
                    AddPrerequisite(pair);
                }

                taskType = _task.GetType();
                // Links are made in both directions but only into empty slots, so the first node
                // linked for a type stays.
                if (pair._prerequisites.ContainsKey(taskType) && pair._prerequisites[taskType] == null)
                {
                    pair.AddPrerequisite(this);
                }
            }
        }

        private void AddPrerequisite(DependencyNode node)
        {
            _prerequisites[node._task.GetType()] = node;
            // A prerequisite that is already complete needs no subscription, because
            // ExecuteIfReady reads its State directly.
            if (node.State != DependencyState.Complete)
            {
                node.Completed += Node_Completed;
            }
        }

        private void Node_Completed(object sender, EventArgs e)
        {
            try
            {
                DependencyNode node = sender as DependencyNode;
                // Unsubscribing makes this handler run once per prerequisite. The catch keeps
                // exceptions from escaping into the completing node's continuation.
                node.Completed -= Node_Completed;
                ExecuteIfReady();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to complete prerequisite node.", null);
            }
        }

        public override string ToString()
        {
            return $"Prerequisites: {_prerequisites.Count} State: {State}";
        }

        public enum DependencyState
        {
            Waiting,
            Ready,
            Executing,
            Complete,
            Failed
        }
    }
}
