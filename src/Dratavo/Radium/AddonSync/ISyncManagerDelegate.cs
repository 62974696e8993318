/*
 * Callback contract through which a sync manager reports its busy state changing.
 */
namespace Dratavo.Radium.AddonSync
{
    public interface ISyncManagerDelegate
    {
        void IsBusyChanged(bool busy);
    }
}
