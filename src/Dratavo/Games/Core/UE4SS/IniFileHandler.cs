using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dratavo.Games.Core.UE4SS;

internal class IniFileHandler
{
    private string filePath;
    public IniFileHandler(string filePath)
    {
        this.filePath = filePath;
    }

    public void UpdateKey(string section, string key, string newValue)
    {
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException("The specified INI file was not found.");
        }

        List<string> lines = File.ReadAllLines(filePath).ToList();
        bool inSection = false;

        for (int i = 0; i < lines.Count; i++)
        {
            string line = lines[i].Trim();

            // Check if we are entering the correct section
            if (line.StartsWith("[") && line.EndsWith("]") && line.Substring(1, line.Length - 2).Trim() == section)
            {
                inSection = true;
            }
            else if (inSection && line.Contains("="))
            {
                // Split the key and check if it's the one to update
                string[] keyValue = line.Split(new[] { '=' }, 2);
                if (keyValue.Length == 2 && keyValue[0].Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    // Replace the line with the new key-value pair
                    lines[i] = $"{key}={newValue}";
                    break;
                }
            }
        }

        // Write the updated content back to the file
        File.WriteAllLines(filePath, lines);
    }
}
