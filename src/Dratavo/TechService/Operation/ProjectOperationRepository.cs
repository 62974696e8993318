/*
 * Stores project operation records in the project_operations table through ISqliteService, and
 * maps between domain items and database models with IModelMapper on every read and write. Adding
 * a record inserts it or updates it by OperationId. It uses a single upsert statement when the
 * database reports upsert support, and otherwise an UPDATE followed by an INSERT in one
 * transaction. Status changes, lookups and bulk deletes go straight to SQL with named parameters.
 */
namespace Dratavo.TechService.Operation;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Db;
using Dratavo.Db.Models;
using Dratavo.Domain.Projects.Operation;
using Dratavo.Model.Mapping;

public class ProjectOperationRepository : IProjectOperationRepository
{
    private readonly ISqliteService _sqliteService;
    private readonly IModelMapper _modelMapper;
    
    // Cache column list for better maintainability
    private static readonly string[] InsertColumns = new[]
    {
        "OperationId", "GameId", "ProjectId", "FileId", "Title", "Status",
        "Author", "ThumbnailUrl", "InstanceId", "FileName", "ProjectType",
        "CanRetry", "OperationType"
    };
    
    /// <summary>
    /// InsertColumns must stay declared above this field, because static initializers run in
    /// textual order and BuildInsertSql would otherwise read a null array.
    /// </summary>
    private static readonly string InsertSql = BuildInsertSql();
    private static readonly string UpsertSql = BuildUpsertSql();
    /// <summary>
    /// Sets the same two columns as the upsert's conflict clause, so both paths leave an existing
    /// row in the same state.
    /// </summary>
    private const string LegacyUpdateSql = @"
      UPDATE project_operations
      SET Status = @Status, InstanceId = @InstanceId
      WHERE OperationId = @OperationId";
    
    public ProjectOperationRepository(ISqliteService sqliteService, IModelMapper modelMapper)
    {
        _sqliteService = sqliteService;
        _modelMapper = modelMapper;
    }

    public async Task AddAsync(ProjectOperationItem operation)
    {
        var model = _modelMapper.Map<ProjectOperationDatabaseModel>(operation);
        
        if (_sqliteService.Capabilities.SupportsUpsert)
        {
            await _sqliteService.ExecuteAsync(UpsertSql, model);
            return;
        }
        
        // Without upsert support the update runs first; zero affected rows means no row has this
        // OperationId yet, so the insert follows, and the transaction keeps the two statements
        // together.
        await _sqliteService.ExecuteInTransactionAsync(tx =>
        {
            var updated = tx.Execute(LegacyUpdateSql, model);
            if (updated == 0)
            {
                tx.Execute(InsertSql, model);
            }

            return updated;
        });
    }

    public async Task UpdateStatusAsync(string operationId, ProjectOperationStatus status)
    {
        const string sql = @"
        UPDATE project_operations SET Status = @Status WHERE OperationId = @OperationId";

        await _sqliteService.ExecuteAsync(sql, new
        {
            OperationId = operationId,
            Status = status
        });
    }

    public async Task<bool> ExistsAsync(string operationId)
    {
        const string sql = "SELECT COUNT(1) FROM project_operations WHERE OperationId = @OperationId";

        var count = await _sqliteService.ExecuteScalarAsync<int>(sql, new { OperationId = operationId });
        return count > 0;
    }

    public async Task<ProjectOperationItem?> GetByOperationIdAsync(string operationId)
    {
        const string sql = "SELECT * FROM project_operations WHERE OperationId = @OperationId LIMIT 1";

        var operations = await _sqliteService.QueryAsync<ProjectOperationDatabaseModel>(sql, new { OperationId = operationId });
        // With no matching row FirstOrDefault gives null, and the method then returns null instead
        // of mapping.
        var model = operations.FirstOrDefault();

        return model != null ? _modelMapper.Map<ProjectOperationItem>(model) : null;
    }

    public async Task<List<ProjectOperationItem>> GetAllAsync()
    {
        const string sql = "SELECT * FROM project_operations";

        // No filter and no parameters, so every stored operation is read and mapped into one list.
        var operations = await _sqliteService.QueryAsync<ProjectOperationDatabaseModel>(sql, null);
        
        return _modelMapper.Map<List<ProjectOperationItem>>(operations);
    }

    public async Task<List<ProjectOperationItem>> GetByStatusAsync(ProjectOperationStatus status)
    {
        const string sql = "SELECT * FROM project_operations WHERE Status = @Status";

        var operations = await _sqliteService.QueryAsync<ProjectOperationDatabaseModel>(sql, new { Status = status });
        
        return _modelMapper.Map<List<ProjectOperationItem>>(operations);
    }

    public async Task DeleteAsync(IEnumerable<string> operationIds)
    {
        // The sequence is enumerated once here, so the emptiness check and the query see the same
        // ids; an empty set returns without touching the database.
        var operationIdList = operationIds.ToList();
        
        if (!operationIdList.Any())
        {
            return;
        }

        const string sql = "DELETE FROM project_operations WHERE OperationId IN @OperationIds";

        await _sqliteService.ExecuteAsync(sql, new { OperationIds = operationIdList });
    }
    
    /// <summary>
    /// Builds the plain INSERT SQL statement from the column array.
    /// </summary>
    private static string BuildInsertSql()
    {
        var columnList = string.Join(", ", InsertColumns);
        // Each column name becomes a parameter of the same name, so the list must match the mapped
        // model's properties; the first two columns give "@OperationId, @GameId".
        var parameterList = string.Join(", ", InsertColumns.Select(c => "@" + c));
        
        return $"INSERT INTO project_operations ({columnList}) VALUES ({parameterList})";
    }
    
    /// <summary>
    /// Builds the upsert SQL statement from the column array.
    /// </summary>
    private static string BuildUpsertSql()
    {
        // On a duplicate OperationId only Status and InstanceId take the incoming values, and
        // every other column keeps what is already stored.
        return BuildInsertSql() + @" ON CONFLICT(OperationId) DO UPDATE SET Status = excluded.Status, InstanceId = excluded.InstanceId";
    }
}
