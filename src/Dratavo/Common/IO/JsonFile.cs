/*
 * Stores a sequence of entities as one indented JSON array at a fixed path. Load returns an empty
 * sequence when the file is missing and otherwise deserializes the whole file. Save creates the
 * parent folder, serializes, and writes through FileEx.AtomicWriteAllText, so a failed write
 * leaves the previous file in place.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Dratavo.Common.Extensions;

namespace Dratavo.Common.IO
{
	public class JsonFile<TEntity> : IJsonFile<TEntity>
	{
		private readonly string _filePath;

		public JsonFile(string filePath)
		{
			_filePath = filePath;
		}

		public IEnumerable<TEntity> Load()
		{
			return LoadFromDisk();
		}

		public void Save(IEnumerable<TEntity> entities)
		{
			SaveToDisk(entities);
		}

		private IEnumerable<TEntity> LoadFromDisk()
		{
			if (!File.Exists(_filePath))
				return Enumerable.Empty<TEntity>();

			return DeserializeInstances(_filePath);
		}

		private void SaveToDisk(IEnumerable<TEntity> entities)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(_filePath));

			var json = JsonConvert.SerializeObject(entities, Formatting.Indented);
			if (json.IsNullOrEmpty())
			{
				throw new JsonSerializationException("Unable to save game mods. Serialized value is null.");
			}

			FileEx.AtomicWriteAllText(_filePath, json);
		}

		private IEnumerable<TEntity> DeserializeInstances(string modFolderPath)
		{
			using (var jsonReader = new StreamReader(modFolderPath))
			{
				var jsonSerializer = new JsonSerializer();
				// The whole file is deserialized before the reader is disposed, so the returned
				// sequence does not depend on the open file.
				return (IEnumerable<TEntity>) jsonSerializer.Deserialize(jsonReader, typeof(IEnumerable<TEntity>));
			}
		}
	}
}
