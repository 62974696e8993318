using Dratavo.Domain.Settings;

namespace Dratavo.TechService.Projects
{
    /// <summary>
    /// Gives the Referer of download requests: the type of the app they are made for, from the
    /// app properties in the settings. Null while the settings hold no app properties.
    /// </summary>
    internal class HttpRefererHeaderResolver : Domain.Projects.Files.IHttpRefererHeaderResolver, Domain.Mods.Files.IHttpRefererHeaderResolver
    {
        private readonly ISettingsRepository _settingsRepository;

        public HttpRefererHeaderResolver(ISettingsRepository settingsRepository)
        {
            _settingsRepository = settingsRepository;
        }

        public string Resolve() => _settingsRepository.AppProperties?.AppType;
    }
}
