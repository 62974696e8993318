/*
 * Builds the HTTP headers for downloading a project file. It sets the user agent from the app
 * settings, an API key from CfCore.Ak and a Referer from the resolver. Only when the file belongs
 * to a modpack does it also add a header carrying the parent modpack's project id.
 */
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Settings;
using Dratavo.Radium.Settings.System;
using System.Globalization;
using System.Net;

namespace Dratavo.TechService.Projects
{
    internal class ProjectFileDownloadHeadersBuilder : IProjectFileDownloadHeadersBuilder
    {
        private IHttpRefererHeaderResolver _httpRefererHeaderResolver;
        private readonly ISettingsRepository _settingsRepository;

        public ProjectFileDownloadHeadersBuilder(IHttpRefererHeaderResolver httpRefererHeaderResolver, ISettingsRepository settingsRepository)
        {
            _httpRefererHeaderResolver = httpRefererHeaderResolver;
            _settingsRepository = settingsRepository;
        }

        /// <summary>
        /// url is not used in building the headers.
        /// </summary>
        public WebHeaderCollection Build(string url, int? parentModpackProjectId)
        {
            WebHeaderCollection headers = new WebHeaderCollection();

            headers.Add("User-Agent", _settingsRepository.AppProperties?.UserAgent);
            headers.Add("x-api-key", CfCore.Ak);

            string httpRefererHeaderValue = _httpRefererHeaderResolver.Resolve();
            headers.Add("Referer", httpRefererHeaderValue);
            if (parentModpackProjectId.HasValue)
            {
                // Invariant culture keeps the id as plain digits whatever the locale, e.g. 12345
                // becomes "12345".
                headers.Add("x-elerium-packfileid", parentModpackProjectId.Value.ToString(CultureInfo.InvariantCulture));
            }

            return headers;
        }
    }
}
