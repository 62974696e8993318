/*
 * Carries a finished operation's install state, an error message and a result object to handlers.
 */
namespace Dratavo.Radium.InstallManagement.Cmod2.Models
{
    using System;

    public class CompletedEventArgs : EventArgs
    {
        public EPackageInstallState Status { get; set; }
        public string Error { get; set; }
        public object Result { get; set; }
    }
}
