/*
 * Registers a custom URL scheme for the current user so that opening a link with that scheme
 * starts LandeZo.exe from a per-app folder under LocalAppData. Register builds three nested key
 * paths under Software\Classes, builds the executable path and its command line, then writes one
 * value into each key through the injected registry service, from the scheme root down to the
 * command key.
 */
using System;
using System.IO;
using Dratavo.Common.Win.Reg;
using Dratavo.Domain.Application;

namespace Dratavo.TechService.Application
{
    public class AppSchemeRegistrationService: IAppSchemeRegistrationService
    {
        private readonly IRegistryService _registryService;
        
        public AppSchemeRegistrationService(IRegistryService registryService)
        {
            _registryService = registryService;
        }
        
        public void Register(string schemeName, string appId)
        {
            // On Windows Path.Combine joins with backslashes, so scheme X gives
            // Software\Classes\X, then Software\Classes\X\shell\open and
            // Software\Classes\X\shell\open\command.
            var rootKeyPath = Path.Combine("Software", "Classes", schemeName);
            var schemeShellPath = Path.Combine(rootKeyPath, "shell", "open");
            var schemeCommandPath = Path.Combine(schemeShellPath, "command");
            

            var localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var executablePath = Path.Combine(localAppDataPath, "Ixnevia\\PackagesCache", appId);
            var executableNamePath=Path.Combine(executablePath, "LandeZo.exe");
            
            // Example: scheme X and app A give
            // "<LocalAppData>\Ixnevia\PackagesCache\A\LandeZo.exe" -launchapp A
            // --origin=urlscheme --parameters="%1". Windows replaces %1 with the invoked URL.
            var schemeCommandValue = "\"" +
                                     executableNamePath +
                                     "\" -launchapp " + appId +
                                     " --origin=urlscheme" +
                                     " --parameters=\"%1\"";

            // The "URL Protocol" value on the root key is what marks this key to Windows as a URL
            // scheme rather than a file type.
            _registryService.CreateSubKey(RegistryRootKeyType.CurrentUser, rootKeyPath,
                "URL Protocol", "URL:" + schemeName);
            _registryService.CreateSubKey(RegistryRootKeyType.CurrentUser, schemeShellPath,
                "FriendlyAppName", "LandeZo");
            // An empty value name writes the key's default value, which Windows reads as the
            // command line to run for the scheme.
            _registryService.CreateSubKey(RegistryRootKeyType.CurrentUser, schemeCommandPath,
                "", schemeCommandValue);
        }
    }
}
