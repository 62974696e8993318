namespace Dratavo.Radium.InstallManagement.Cmod2.Scripting
{
    #region Using Declarations

    using Dratavo.Radium.InstallManagement.Cmod2.Models;
    #endregion
    
    /// <summary>
    /// Parameters sent on start to the script
    /// </summary>
    public class ScriptStartParameters
    {
        public ScriptStartParameters(PackageInstance package)
        {
            this.Package = package;
        }

        /// <summary>
        /// Stored exactly as passed to the constructor, with no null check.
        /// </summary>
        public PackageInstance Package { get; set; }
    }
}
