/*
 * Keeps operation contexts in memory in a thread-safe dictionary keyed by string id, so callers on
 * several threads can store, look up and remove them; nothing is persisted.
 */
namespace Dratavo.TechService.Operation;
using Dratavo.Domain.Operation;
using System.Collections.Concurrent;
using Dratavo.Logging;
using System;

public class OperationRepository : IOperationRepository
{
    private readonly ConcurrentDictionary<string, IOperationContext> _operationDictionary;
    private readonly ILogger _logger;

    public OperationRepository(ILogger logger)
    {
        _operationDictionary = new ConcurrentDictionary<string, IOperationContext>();
        _logger = logger;
    }

    public bool TryGet(string id, out IOperationContext operationContext)
    {
        return _operationDictionary.TryGetValue(id, out operationContext);
    }
    
    public void Add(string id, IOperationContext operationContext)
    {
        if(id == null)
        {
            throw new ArgumentNullException(nameof(id));
        }
        if(operationContext == null)
        {
            throw new ArgumentNullException(nameof(operationContext));
        }
        try {
            // If the id is already present, TryAdd returns false and the existing context is kept;
            // the result is discarded, so the new context is dropped without any error.
            _ = _operationDictionary.TryAdd(id, operationContext);
        }
        catch(Exception ex)
        {
            _logger.Error("Failed to add operation context for " + id + ": " + ex.Message);
            throw;
        }
    }
    
    public bool TryRemove(string id, out IOperationContext operationContext)
    {
        // A null id returns false with a null context and never reaches the dictionary.
        if(id == null)
        {
            operationContext = null;
            return false;
        }
        return _operationDictionary.TryRemove(id, out operationContext);
    }

    public bool Delete(string id)
    {
        if (!_operationDictionary.TryRemove(id, out _)) return false;

        return true;
    }
}
