/*
 * Holds the constants shared by the Sims 4 code: file extensions, folder names, file-type
 * identifiers, a thumbnail folder and tables of numeric type values. Every member is a const, a
 * static readonly field or a getter-only static property, so none of them can be reassigned at run
 * time.
 */
using Dratavo.Common.Extensions;
using Dratavo.Domain.Games;
using Dratavo.Domain.IO;
using Dratavo.Domain.Platform;
using Dratavo.Radium;
using Dratavo.Radium.Extensions;
using Dratavo.Radium.Games.GameInstanceGameAdapters;
using Dratavo.Logging;
using System.IO;
using Dratavo.Domain.Operation;

namespace Dratavo.Games.Sims4
{
    internal static class Constants
    {
        public const string PackageExtension = ".package";
        public const string TS4Extension = ".ts4script";
        public const string TrayItemExtension = ".trayitem";
        public const string BPIExtension = ".bpi";
        public const string HHIExtension = ".hhi";
        public const string RMIExtension = ".rmi";
        public const string SGIExtension = ".sgi";
        public const string Mods = "Mods";
        public const string Tray = "Tray";
        /// <summary>
        /// Evaluated once, in the type initializer, from RadiumApp.DataPath, so a later change to
        /// that path is not reflected here.
        /// </summary>
        public static string ThumbnailDirectoryPath { get; } = Path.Combine(RadiumApp.DataPath, "Thumbnails", "Sims4");
        public static readonly string TS4ScriptFileType = "fileType://ts4script";
        public static readonly string TS4PackageFileType = "fileType://ts4package";
        public static readonly string TS4TrayItemFileType = "fileType://ts4trayitem";
        /// <summary>
        /// A name ending in .disabled counts as a supported mod file alongside packages and
        /// scripts.
        /// </summary>
        public static readonly string[] SupportedModFileExtensions = new string[3] { ".package", ".ts4script", ".disabled" };
        public static readonly string[] SupportedTrayImageExtensions = new string[4] { ".bpi", ".hhi", ".rmi", ".sgi" };

        /// <summary>
        /// Declared static readonly rather than const, so it cannot serve as a switch case label or
        /// an attribute argument.
        /// </summary>
        public static readonly uint CASP = 0x34AEECB;

        public static readonly uint[] THUMList = new uint[]
        {
            0x0580A2B4,
            0x0580A2B5,
            0x0580A2B6,
            0x0589DC44,
            0x0589DC45,
            0x0589DC46,
            0x0589DC47,
            0x05B17698,
            0x05B17699,
            0x05B1769A,
            0x05B1B524,
            0x05B1B525,
            0x05B1B526,
            0x0D338A3A,
            0x16CCF748,
            0x2653E3C8,
            0x2653E3C9,
            0x2653E3CA,
            0x2D4284F0,
            0x2D4284F1,
            0x2D4284F2,
            0x3C1AF1F2,
            0x3C2A8647,
            0x4D5B0931,
            0x5B282D45,
            0x5DE9DBA0,
            0x5DE9DBA1,
            0x5DE9DBA2,
            0x626F60CC,
            0x626F60CD,
            0x626F60CE,
            0x9C925813,
            0x9C925813,
            0xAD366F95,
            0xAD366F96,
            0xB67673A2,
            0xC1ED6D35,
            0xCD9DE247,
            0xE18CAEE2,
            0xE254AE6E,
            0xFCEAB65B,
        };
        public static readonly uint[] IMGList = new uint[]
        {
            0xB2D882,
            0xB6C8B6A0,
            0x3F8662EA,
        };
    }
}
