/*
 * Enumerates startup timing steps, their categories and process kinds, giving each member an
 * explicit number. Subcategory numbers fall in bands. Main, Electron and Laguna steps sit below
 * 10000. Addon, Fuel, Minecraft and startup-manager steps start at 10000, 20000, 30000 and 40000,
 * which lines up with the category names.
 */
namespace Dratavo.Radium.Desktop.Models.Reporting
{
    public enum PerfStartupReportSubcategory
    {
        RadiumAppInit = 50,
        RadiumSettingsInitialized = 75,
        RadiumInitializeLoggerAndSettings = 100,
        RadiumInitializeCrashHandlerAndElevated = 200,
        RadiumRanSingleInstanceManager = 300,
        RadiumFuelGameLaunchWindow = 400,
        RadiumHtmlManagerStart = 500,
        RadiumHttpProviderInitialized = 600,
        RadiumHtmlManagerSocketServerInitialized = 700,
        RadiumElectronProcessStart = 800,
        RadiumElectronProcessStarted = 900,
        RadiumRanInitializedComponent = 1000,
        RadiumCheckedThreadstate = 1100,
        RadiumProcessedStartupArgs = 1200,
        RadiumFinishedMigrations = 1300,


        ElectronJavascriptInitialized = 1400,
        RadiumRefreshedNotificationAreaAndPeriodicTasks = 1500,
        ElectronReady = 1600,
        ElectronMainExecuted = 1700,
        RadiumHttpProviderIndexRequest = 1800,
        RadiumHttpProviderIndexResponse = 1900,
        ElectronHtmlLoaded = 2000,
        RadiumHttpProviderBundleResponse = 2100,

        LagunaJavascriptInitialized = 2200,
        /// <summary>
        /// 2250 lies between 2200 and 2300, so the order within a band comes from the number itself
        /// rather than from steps of 100.
        /// </summary>
        LagunaStartupEntered = 2250,
        LagunaInitGlobalsComplete = 2300,
        LagunaElectronHelperInitComplete = 2400,
        LagunaInitComplete = 2500,
        LagunaWebsocketConnected = 2600,
        LagunaSettingsLoaded = 2700,
        LagunaPostInitStart = 2800,
        LagunaPostInitComplete = 2900,
        LagunaUiReady = 3000,


        /// <summary>
        /// This group is declared before the 10000 band but carries the highest numbers. Sorting by
        /// value therefore places these steps last, after Minecraft's 30300.
        /// </summary>
        RadiumStartupManagerStart = 40000,
        RadiumStartupProcessInitialized = 40100,
        RadiumCheckConnectionComplete = 40200,
        RadiumGameDatabaseInitialized = 40300,
        RadiumPluginManagerInitialized = 40400,
        RadiumCheckCoreComplete = 40500,
        RadiumCheckFileIntegrity = 40600,
        RadiumCheckOverlay = 40700,
        RadiumStartupManagerStepsCompleted = 40800,
        RadiumWindowCreated = 40900,
        RadiumInitialized = 41000,

        RadiumAddonPluginStart = 10000,
        RadiumAddonInitialized = 10100,
        RadiumAddonsInitializedServiceProxyData = 10200,
        RadiumAddonsReady = 10300,

        RadiumFuelStart = 20000,
        RadiumFuelReady = 20100,
        RadiumFuelLaunchComplete = 20200,

        RadiumMinecraftStart = 30000,
        RadiumMinecraftInitialized = 30100,
        RadiumMinecraftInitializedServiceProxyData = 30200,
        RadiumMinecraftReady = 30300,
    }

    /// <summary>
    /// Numbering starts at 1, so default(PerfStartupReportCategory), which is 0, names no member.
    /// </summary>
    public enum PerfStartupReportCategory
    {
        Main = 1,
        StartupManager = 2,
        Addons = 3,
        Fuel = 4,
        Minecraft = 5,
    }

    /// <summary>
    /// This enum also starts at 1, so an unset value of this type holds 0, which matches no member.
    /// </summary>
    public enum ProcessType
    {
        CSharp = 1,
        ElectronMain = 2,
        ElectronRenderer = 3,
        ElectronCrashHandler = 4,
        ElectronGPU = 5
    }
}
