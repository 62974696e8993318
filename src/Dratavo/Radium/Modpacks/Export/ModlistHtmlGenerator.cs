/*
 * Renders an HTML unordered list naming the projects behind a set of manifest resources. Each
 * resource's ProjectID is resolved through the project repository, one awaited lookup at a time.
 * Each project found becomes one linked list item, in manifest order. Project name, author and
 * website URL are HTML-encoded before being placed into markup.
 */
using Dratavo.Logging;
using Dratavo.Radium.InstallManagement;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Dratavo.Domain.Projects;
using Dratavo.Common.Extensions;

namespace Dratavo.Radium.Modpacks.Export
{
    public interface IModlistHtmlGenerator
    {
        Task<string> GenerateAsync(IEnumerable<ManifestResource> files);
    }

    internal class ModlistHtmlGenerator : IModlistHtmlGenerator
    {
        private readonly ILogger _logger;
        private readonly IProjectRepository _projectRepository;

        public ModlistHtmlGenerator(ILogger logger, IProjectRepository projectRepository)
        {
            _logger = logger;
            _projectRepository = projectRepository;
        }

        public async Task<string> GenerateAsync(IEnumerable<ManifestResource> files)
        {
            // Null or empty input logs a warning and yields an empty string, not an empty ul
            // element.
            if (files == null || files.IsEmpty())
            {
                _logger.Warn("No hosted files in manifest");
                return string.Empty;
            }

            var builder = new StringBuilder();

            builder.AppendLine("<ul>");

            // Materializes the sequence once unless it is already a list, so the loop does not
            // re-run a deferred query.
            var manifestFiles = files as IList<ManifestResource> ?? files.ToList();
            foreach (var file in manifestFiles)
            {
                // Resources whose project the repository cannot find are skipped without logging,
                // so the list may have fewer items than the input.
                var project = await _projectRepository.GetProjectByIdAsync(file.ProjectID);
                if (project != null)
                {
                    // The text reads like "Name (by Author)". Every value is encoded first, so
                    // characters such as < or & in names become entities, and a quote in the URL
                    // cannot close the href attribute early.
                    var atag = string.Format("{0} (by {1})", WebUtility.HtmlEncode(project.Name), WebUtility.HtmlEncode(project.PrimaryAuthorName))
                        .WrapHtmlTag("a href=\"" + WebUtility.HtmlEncode(project.WebsiteUrl) + "\"");
                    var li = atag.WrapHtmlTag("li");

                    builder.AppendLine(li);
                }
            }

            builder.AppendLine("</ul>");

            return builder.ToString();
        }
    }
}
