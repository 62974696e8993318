/*
 * Loads a version JSON from a path, sets its assets, jar and inheritsFrom values from key/value
 * pairs, and saves the result back to the same path. Pairs are applied in order, so a repeated key
 * ends with its last value.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Games.Minecraft.Models
{
    public static class MinecraftVersionJsonPatcher
    {
        public const string kAssets = "assets";
        public const string kJar = "jar";
        public const string kInheritsFrom = "inheritsFrom";

        public static void WriteFields(string path, IEnumerable<KeyValuePair<string, string>> fields)
        {
            var json = MinecraftVersionJson.Load(path);

            foreach (var field in fields)
            {
                switch (field.Key)
                {
                    case kAssets:
                        json.Assets = field.Value;
                        break;
                    case kJar:
                        json.Jar = field.Value;
                        break;
                    case kInheritsFrom:
                        json.InheritsFrom = field.Value;
                        break;
                    default:
                        // Throwing here skips Save, so a single unknown key means this call writes
                        // none of its changes.
                        throw new ArgumentException($"Unknown version.json field '{field.Key}'");
                }
            }

            json.Save(path);
        }
    }
}
