/*
 * Kinds of user input an install token may ask for or receive.
 */
namespace Dratavo.Radium.InstallManagement
{
    public enum InstallTokenUserInputType
    {
        LicenseAgreement,
        SelectValue,
        Cancel,
        Ok
    }
}
