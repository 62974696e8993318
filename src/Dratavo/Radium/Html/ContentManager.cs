/*
 * Supplies file bytes by URL from an asset package file in the application's Assets folder,
 * falling back to in-memory strings added through AddFile. The constructor opens the package once.
 * If the file is missing or opening throws, the package stays null and GetFile returns null for
 * every URL, including ones added through AddFile. Local entries are keyed by lowercased path, so
 * AddFile and GetFile match regardless of case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dratavo.Common.Base;
using Dratavo.Logging;

namespace Dratavo.Radium.Html
{
    public class ContentManager : BaseSingleton<ContentManager>
    {
        public const string DefaultFile = "/laguna/index.html";

        private AssetPackage _assetPackage;
        private readonly Dictionary<string, byte[]> _localResources = new Dictionary<string, byte[]>();

        public ContentManager()
        {
            try
            {
                if (File.Exists(AssetPath))
                {
                    _assetPackage = new AssetPackage(AssetPath);
                }
                else
                {
                    Logger.Warn("Failed to load asset package.");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        public void AddFile(string path, string data)
        {
            try
            {
                var dataBytes = System.Text.Encoding.UTF8.GetBytes(data);
                // Dictionary.Add throws on a repeated key and the catch logs it, so the first data
                // added for a path (ignoring case) is kept.
                _localResources.Add(path.ToLowerInvariant(), dataBytes);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        public string AssetPath
        {
            get
            {
                return Path.Combine(Path.Combine(RadiumApp.ApplicationPath, "Assets"), "Client.dat");
            }
        }

        public byte[] GetFile(string url)
        {
            try
            {
                if (_assetPackage == null) return null;
                var data = _assetPackage.GetFileData(url, 10000);
                if (data != null) return data;
                var loaded = _localResources.TryGetValue(url.ToLowerInvariant(), out data);
                if (!loaded)
                {
                    Logger.Info("Failed to load file: " + url);
                }
                // TryGetValue leaves data null on a miss, so the caller gets null after the info
                // log.
                return data;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return null;
        }
    }
}
