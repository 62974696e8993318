/*
 * Pairs a numeric hash type with its string value for one file.
 */
using System;
using Newtonsoft.Json;

namespace FenlaLia.Contract.Project
{
    public class FileHashModel
    {
        [JsonProperty]
        public int Type { get; set; }

        [JsonProperty]
        public string Value { get; set; }
    }
}
