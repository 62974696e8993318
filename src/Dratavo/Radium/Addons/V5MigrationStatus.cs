/*
 * Records a V5 migration's state: not yet checked, none found, failed, or succeeded.
 */
namespace Dratavo.Radium.Addons
{
    public enum V5MigrationStatus
    {
        Unchecked,
        NoV5Found,
        MigrationErred,
        MigrationSuccess
    }
}
