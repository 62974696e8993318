/*
 * Shared constant strings, so every caller sends one spelling per analytics event name.
 */
namespace Dratavo.Common.Analytics
{
    public static class AnalyticsEventType
    {
        public const string CfModpackInstallSummary = "cf_modpack_install_summary";
        public const string CfGeneralError = "cf_error";
        public const string cfModsPortfolioStatus = "cf_mods_portfolio_status";
    }
}
