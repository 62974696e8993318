/*
 * Holds the files found in a modpack zip. The list is empty, never null, by default.
 */
using System;

namespace Dratavo.Domain.Modpacks.Import
{
    public class GetModpackZipInfoResult
    {
        public string[] Files { get; set; } = Array.Empty<string>();
    }
}
