using FenlaLia.Contract.Project;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace FenlaLia.Contract.Modpack
{
    /// <summary>
    /// Arguments for importing a modpack zip file for a given game.
    /// </summary>
    public class ImportModpackArgs
    {
        /// <summary>
        /// Id of the game the modpack will be imported for
        /// </summary>
        public int GameId { get; set; }

        /// <summary>
        /// Path to source modpack zip file
        /// </summary>
        public string SourceZipPath { get; set; }

        /// <summary>
        /// Should the source zip file be deleted after an import
        /// </summary>
        public bool DeleteSource { get; set; }

        /// <summary>
        /// List of files to exclude for an import (paths relative to zip)
        /// </summary>
        public List<string> ExcludedFiles { get; set; }
        /// <summary>
        /// Never null for readers. When ExcludedFiles was not sent, this returns an empty list, so
        /// callers can iterate it without a null check.
        /// </summary>
        public IReadOnlyList<string> ExcludedFilesOrEmpty => (IReadOnlyList<string>)ExcludedFiles ?? Array.Empty<string>();

        /// <summary>
        /// Takes a JObject or a JSON string. Note that the error message says ImportInstanceArgs,
        /// not this class's name.
        /// </summary>
        public static ImportModpackArgs FromJson(object json) {
            try {
                if(json is JObject obj) {
                    return obj.ToObject<ImportModpackArgs>();
                } else {
                    return JsonConvert.DeserializeObject<ImportModpackArgs>((string)json);
                }
            } catch (Exception e) {
                throw new Exception("Unable to parse ImportInstanceArgs", e);
            }
        }
    }
}
