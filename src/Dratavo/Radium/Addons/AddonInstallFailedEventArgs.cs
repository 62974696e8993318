/*
 * Carries the details of a failed addon install: a title, the addon involved, and a message, all
 * set once through the constructor.
 */
namespace Dratavo.Radium.Addons
{
    public class AddonInstallFailedEventArgs
    {
        public string Title { get; private set; }
        public BrowsableAddon Addon { get; private set; }
        public string Message { get; private set; }

        public AddonInstallFailedEventArgs(string title, BrowsableAddon addon, string message)
        {
            this.Title = title;
            this.Addon = addon;
            this.Message = message;
        }
    }

}
