/*
 * Persists a project operation through the repository and, when the save throws, reports the
 * failure three ways: a log error, a cf_error_v2 analytics event tagged as a database error, and a
 * Sentry capture. Any SQLite details carried by the exception go into the Sentry report.
 */
namespace Dratavo.TechService.Operation;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Common.Sentry;
using Dratavo.Db.Database;
using Dratavo.Domain.Analytics;
using Errors = Dratavo.Domain.Analytics.Errors;
using Dratavo.Domain.Operation;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Logging;
using Sentry;

public class ProjectOperationService : IProjectOperationService
{
    private readonly IProjectOperationRepository _projectOperationRepository;
    private readonly IAnalyticsService _analyticsService;
    private readonly ISentryService _sentryService;
    private readonly ILogger _logger;

    public ProjectOperationService(
        IProjectOperationRepository projectOperationRepository,
        IAnalyticsService analyticsService,
        ISentryService sentryService,
        ILogger logger)
    {
        _projectOperationRepository = projectOperationRepository;
        _analyticsService = analyticsService;
        _sentryService = sentryService;
        _logger = logger;
    }

    public async Task SaveOperationAsync(ProjectOperationItem operation)
    {
        // Null operations or ones with no OperationId are skipped without saving or reporting.
        if (operation == null || string.IsNullOrEmpty(operation.OperationId))
        {
            return;
        }
        // Save errors are logged and reported but not rethrown, so callers never see them.
        try
        {
            // The save is awaited inside the try, so asynchronous failures from the repository
            // also reach the catch below.
            await _projectOperationRepository.AddAsync(operation);
        }
        catch (Exception ex)
        {
            _logger.Error($"Failed to save project operation {operation.OperationId}: {ex.Message}", ex);   
            
            // The event text joins the database error type and the exception message with a
            // hyphen, and null is passed as its first argument.
            await _analyticsService.TrySendEventAsync("cf_error_v2",
                new ErrorAnalyticsEvent(null, $"{Errors.GeneralErrorType.Database}-{ex.Message}"));
            
            var extras = new Dictionary<string, string>();
            // SQLite failures add the query, its parameters and the SQLite version and error code
            // to the Sentry report.
            if (ex is SqliteServiceException sqliteServiceException)
            {
                extras["sql-query"] = sqliteServiceException.SqlQuery;
                extras["sql-params"] = sqliteServiceException.SqlParams;
                extras["sqlite-version"] = sqliteServiceException.SqlVersion;
                if (sqliteServiceException.SqliteErrorCode.HasValue)
                {
                    // The error code key is added only when a code is present, so the Sentry
                    // extras leave it out rather than holding an empty value.
                    extras["sqlite-error-code"] = sqliteServiceException.SqliteErrorCode.Value.ToString();
                }
            }

            // Exceptions of other types are still captured, with an empty extras dictionary.
            _sentryService.CaptureException(ex, extras);
        }
    }
}
