/*
 * Declares plain and generic result callbacks taking `CallbackResult`.
 */
namespace Dratavo.Plugin
{
    public delegate void Callback(Dratavo.Plugin.Models.CallbackResult result);
    public delegate void Callback<T>(Dratavo.Plugin.Models.CallbackResult<T> result);
}
