/*
 * Holds one string property named Ak, with no logic of its own.
 */
using FenlaLia.Contract;
using FenlaLia.Contract.Settings.Addons;
using FenlaLia.Contract.Settings.Global;
using FenlaLia.Contract.Settings.Minecraft;

namespace FenlaLia.Contract.Settings
{
    public class SystemProps
    {
        public string Ak { get; set; }
    }
}
