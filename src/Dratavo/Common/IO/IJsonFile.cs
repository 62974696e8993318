/*
 * Contract for loading and saving a collection of entities.
 */
namespace Dratavo.Common.IO
{
    using System.Collections.Generic;

    public interface IJsonFile<TEntity>
    {
        IEnumerable<TEntity> Load();

        void Save(IEnumerable<TEntity> entities);
    }
}
