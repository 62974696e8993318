namespace Dratavo.Common.Win.ProcessService
{
    using System.Collections.Generic;

    public interface IProcessService
    {
        #region Methods

        /// <summary>
        /// Keys are process ids and values are command lines; strict selects how name is matched.
        /// </summary>
        Dictionary<int, string> GetProcessesWithCommandLine(string name, bool strict);

        string GetProcessCommandLine(int pid);

        #endregion Methods
    }
}
