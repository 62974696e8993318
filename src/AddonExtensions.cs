/*
 * Extension helpers for addon data: null-tolerant conversion to arrays, lenient parsing of
 * free-form game version text into Version, and primary category lookup. ParseGameVersion first
 * reduces the text to digits and dots with GetVersionString, then reads up to four numbers with a
 * regex and ToInt. Failures are logged and give an empty Version (0.0) instead of throwing.
 */
using Dratavo.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dratavo.Common.IO;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects.Files;
using Dratavo.Common.Extensions;
using System.Globalization;
using System.Text.RegularExpressions;

public static class AddonExtensions
{
	/// <summary>
	/// Null gives an empty array; otherwise the converter runs eagerly, once per item.
	/// </summary>
	public static TDest[] Convert<TSource, TDest>(this IEnumerable<TSource> items, Func<TSource, TDest> converter)
	{
		if(items == null)
			return new TDest[0];
		return items.Select(converter).ToArray();
	}

	public static Version ParseGameVersion(this string gameVersion)
	{
        try
		{
            // For example, 'v1.20-beta4' becomes '1.20.4' here.
            gameVersion = GetVersionString(gameVersion);
            if (!string.IsNullOrWhiteSpace(gameVersion))
		    {
                // Each number adds a capture to the repeated named group, and {0,3} caps the count
                // at four, so '1.2.3.4.5' reads as 1.2.3.4.
                var regex = new Regex(@"^(?<version>\d+)(?:\.(?<version>\d+)){0,3}");
                CaptureCollection captures = regex.Match(gameVersion).Groups["version"].Captures;

                switch(captures.Count)
				{
					case 0:
                        Dratavo.Logging.Logger.Warn("Game version does not match the exepected format: " + gameVersion);
						return new Version();
					case 1:
						// Version needs both a major and a minor part, so '7' becomes 7.0.
						return new Version(captures[0].ToInt(), 0);
					case 2:
                        return new Version(captures[0].ToInt(), captures[1].ToInt());
                    case 3:
                        return new Version(captures[0].ToInt(), captures[1].ToInt(), captures[2].ToInt());
					default:
                        return new Version(captures[0].ToInt(), captures[1].ToInt(), captures[2].ToInt(), captures[3].ToInt());
                }
		    }
            return new Version();
        }
        catch(Exception e)
		{
            // Also reached when a number is too large for int.Parse, which then throws
            // OverflowException.
            Dratavo.Logging.Logger.Error(e, "Game version does not match the exepected format: " + gameVersion);
            return new Version();
		}
	}

    /// <summary>
    /// Keeps only digits, and puts one dot before a digit when punctuation came since the previous
    /// digit. Letters and spaces are dropped without splitting, so '1a2' gives '12' and '1..2'
    /// gives '1.2'. Leading punctuation adds no dot because the builder is still empty. Null stays
    /// null, and text without digits gives an empty string.
    /// </summary>
    private static string GetVersionString(string gameVersion)
	{
        if (gameVersion == null)
            return null;

        var gameVersionBuilder = new StringBuilder();

        var punctuationThatCanSplit = false;

        foreach (var c in gameVersion)
        {
            if (char.IsPunctuation(c))
                punctuationThatCanSplit = true;

            else if (char.IsDigit(c))
            {
                if (gameVersionBuilder.Length > 0 && punctuationThatCanSplit)
                    gameVersionBuilder.Append('.');

                gameVersionBuilder.Append(c);

                punctuationThatCanSplit = false;
            }
        }

        return gameVersionBuilder.ToString();
    }

	private static int ToInt(this Capture capture)
	{
		return int.Parse(capture.Value);
	}

    /// <summary>
    /// Returns null when Categories is null (after a warning) and also when no entry's CategoryId
    /// equals PrimaryCategoryId.
    /// </summary>
    public static ProjectCategory PrimaryCategory(this Project addon)
    {
        if (addon.Categories == null)
        {
            Dratavo.Logging.Logger.Warn("Unable to get a primary category from an addon.", addon.Id);
            return null;
        }

        return addon.Categories.FirstOrDefault(i => i.CategoryId == addon.PrimaryCategoryId);
    }

    private static readonly IComparer<string> SortStringComparer = StringComparer.Create(CultureInfo.InvariantCulture, ignoreCase: true);
}
