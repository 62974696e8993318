using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using Dratavo.AddOns;
using Dratavo.Common;
using Dratavo.Common.Extensions;
using Dratavo.Logging;
using Dratavo.Radium.Desktop;
using Dratavo.Radium.Desktop.Models.Addons;
using Dratavo.Radium.Games;
using Dratavo.Radium.Networking;
using Dratavo.Radium.Utilities;

namespace Dratavo.Radium.Addons
{
	public class CCIPStartupCommandHandler : IStartupCommandHandler
	{
		public const string CCIPExtension = ".ccip";
		public const string CCIPUrlPrefix = "dratavo://";

		/// <summary>
		/// One Addon element of a pack; AddonFileID is null when the element has no fileID
		/// attribute.
		/// </summary>
		private class LaunchAddonFile
		{
			public int AddonID { get; private set; }
			public int? AddonFileID { get; private set; }

			public LaunchAddonFile(int addonID, int? addonFileID)
			{
				AddonID = addonID;
				AddonFileID = addonFileID;
			}
		}

		/// <summary>
		/// Only the first argument is checked; an empty collection yields null from FirstOrDefault
		/// and so returns false.
		/// </summary>
		public static bool AreCCIPArgs(System.Collections.ObjectModel.ReadOnlyCollection<string> args)
		{
			var firstArg = args.FirstOrDefault();

			return firstArg != null && firstArg.StartsWith(CCIPUrlPrefix);
		}

		/// <summary>
		/// A null path throws inside the try, so it is logged and reported as false rather than
		/// raised.
		/// </summary>
		public static bool IsCCIPFilePath(string path)
		{
			try
			{
				return path.EndsWith(CCIPExtension) && File.Exists(path);
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}

			return false;
		}

		/// <summary>
		/// URL text is accepted on its prefix alone, while a file path must also exist on disk.
		/// </summary>
		public bool CanProcessCommand(string commandText)
		{
			return commandText.StartsWith(CCIPUrlPrefix) || IsCCIPFilePath(commandText);
		}

		/// <summary>
		/// The extension test runs first, so text ending in .ccip takes the file branch even if it
		/// also starts with the URL prefix. The installs run through TaskEx.TryRun and are not
		/// reported through the return value.
		/// </summary>
		public bool ProcessCommand(string commandText)
		{
			try
			{
				if (commandText.EndsWith(CCIPExtension))
				{
					Logger.Info("Command text is a .CCIP editorial pack. " + commandText);

					if (commandText.StartsWith(CCIPExtension))
					{
						commandText = commandText.Replace(CCIPExtension, string.Empty);
					}

					if (IsCCIPFilePath(commandText))
                    {
                        TaskEx.TryRun(() => HandleFileCompleteEvent(commandText));
                    }
				}
				else if (commandText.StartsWith(CCIPUrlPrefix))
				{
					Logger.Info("Command text is a dratavo url. " + commandText);

					if (commandText.StartsWith(CCIPUrlPrefix))
					{
						commandText = commandText.Replace(CCIPUrlPrefix, CCIPUrlPrefix);
					}

					ProcessCCIPUrl(commandText);
				}

				return false;
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}

			return false;
		}

		void ProcessCCIPUrl(string command)
		{
			TaskEx.TryRun(() =>
			{
				Logger.Info("Processing CCIP url", new { Url = command });

				var startIndex = command.EndingIndexOf(CCIPUrlPrefix) - 1;
				var uri = new Uri("http://" + command.Substring(startIndex));
				var http = HttpHelper.GetWebClient(10);
				// The temp path is passed both as the download target and as the user state, which
				// is how the completion handler learns which file to install.
				var path = Utility.GetNextTempfile(CCIPExtension);

				// The handler is attached before DownloadFileAsync starts, so the completion
				// cannot fire unobserved.
				http.DownloadFileCompleted += HttpOnDownloadFileCompleted;
				http.DownloadFileAsync(uri, path, path);
			});
		}

		/// <summary>
		/// A cancelled or failed download is logged and nothing is installed.
		/// </summary>
		void HttpOnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			try
			{
				var client = (WebClientWithTimeout)sender;

				if (e.Cancelled)
				{
					Logger.Error("CCIP install operation was cancelled.", new { client.BaseAddress });
					return;
				}

				if (e.Error != null)
				{
					Logger.Error("CCIP install operation resulted in an error.", new { client.BaseAddress });
					return;
				}

				client.Dispose();

				var fileName = (string)e.UserState;
				// The install reads the temp file, so the file is deleted only after this call
				// returns.
				HandleFileCompleteEvent(fileName);
				var fileInfo = new FileInfo(fileName);

				if (fileInfo.Exists)
				{
					fileInfo.Delete();
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "[HttpOnDownloadFileCompleted]");
			}
		}

		/// <summary>
		/// Existence is checked again because the file can disappear between the command or
		/// download and this call.
		/// </summary>
		static void HandleFileCompleteEvent(string path)
		{
			try
			{
				if (File.Exists(path))
					InstallCCIPFile(path);
				else
					Logger.Error("Attempt to install CCIP file, but the file was no longer present on disk.", new { Path = path });
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Exception while handling a completed CCIP file");
			}
		}

		static void InstallCCIPFile(string path)
		{
            Logger.Info("Installing CCIP file", new { Path = path });

			try
			{
				// A null result means GetValidGameInstance has already raised the cancellation
				// event.
				var selectedGameInstance = GetValidGameInstance();

				if (selectedGameInstance == null)
				{
					return;
				}

				// Focus the client
				AppHelper.Invoke(() => Application.Current.MainWindow.Focus());

				LaunchAddonFile[] installData = GetCCIPInstallData(path);
				ProcessCCIPAddons(selectedGameInstance, installData);
			}
			catch (Exception ex)
			{
                Logger.Error(ex, "Exception while installing CCIP file", new { Path = path });
			}
		}

		/// <summary>
		/// External references are not resolved, since XmlResolver is null. Addon elements are
		/// taken from under the first EditorialPack found. For example, &lt;Addon id="12"
		/// fileID="345"/&gt;&lt;Addon id="7"/&gt; yields (12, 345) and (7, null).
		/// </summary>
		static LaunchAddonFile[] GetCCIPInstallData(string ccipFile)
		{
			string text;
			using (var r = new StreamReader(ccipFile))
			{
				text = r.ReadToEnd();
				r.Close();
			}

			var xmlDocument = new XmlDocument { XmlResolver = null, InnerXml = text };

			var pack = xmlDocument.SelectSingleNode(".//EditorialPack");
			if (pack == null)
				return new LaunchAddonFile[0];

			var addons = pack.SelectNodes(".//Addon");
			if (addons == null)
				return new LaunchAddonFile[0];

			var addonNodes = addons.OfType<XmlNode>().ToList();

			var files = new List<LaunchAddonFile>();
			foreach (var addon in addonNodes)
			{
				// One unusable node discards the whole pack, not just that entry.
				if (addon == null || addon.Attributes == null)
				{
					Logger.Error("Invalid CCIP document, XML data was not in a recognized format.", new { ccipXml = text });
                    return new LaunchAddonFile[0];
				}

				// A missing or non-numeric id throws, and the catch in InstallCCIPFile then
				// abandons the entire pack.
				var addonId = int.Parse(addon.Attributes["id"].Value);
				var fileIdAttr = addon.Attributes["fileID"];
				var fileId = (fileIdAttr == null)
					? (int?)null
					: int.Parse(fileIdAttr.Value);

				files.Add(new LaunchAddonFile(addonId, fileId));
			}

			return files.ToArray();
		}

		/// <summary>
		/// The index and the total are passed along so that InstallCCIPAddon can raise the
		/// remote-install event only for the first entry.
		/// </summary>
		static void ProcessCCIPAddons(AddonGameInstance gameInstance, LaunchAddonFile[] files)
		{
			for (var i = 0; i < files.Length; i++)
			{
				var file = files[i];

				InstallCCIPAddon(gameInstance, file, files.Length, i);
			}
		}

		static AddonGameInstance GetValidGameInstance()
		{
			// Only enabled AddonGameInstance entries with GameTypeID 1 are candidates.
			var validInstances = GameInstanceDatabase.Instance.EnabledGamesInstances.OfType<AddonGameInstance>().Where(p => p != null && p.GameTypeID == 1).ToArray();
			var selectedInstanceID = Laguna.Config(c => c.SelectedGameInstanceGuid);
			// When a selected GUID is configured but matches no candidate, the result is null; it
			// does not fall back to the first candidate.
			var selectedInstance = selectedInstanceID != null
				? validInstances.FirstOrDefault(i => i.Guid == selectedInstanceID)
				: validInstances.FirstOrDefault();

			if (selectedInstance == null)
			{
                Logger.Error("CCIP file received but GameInstance was not present.");
				Laguna.Addons.RaiseCCIPInstallCancelled(CCIPInstallCancelledReason.NoEnabledGameInstances);
				return null;
			}

			if (!selectedInstance.PreferenceProcessFileCommands)
			{
                Logger.Info("CCIP file received by HM but process file commands is false, not processing");
				Laguna.Addons.RaiseCCIPInstallCancelled(CCIPInstallCancelledReason.PreferenceProcessFileCommandsFalse);
				return null;
			}
			return selectedInstance;
		}

		static void InstallCCIPAddon(AddonGameInstance gameInstance, LaunchAddonFile file, int fileCount, int i)
		{
			// The cache is refreshed and the lookup retried once, for addons not yet known
			// locally.
			var addon = gameInstance.AddonDatabase.GetAddOnById(file.AddonID, false);

			if (addon == null)
			{
				gameInstance.AddonDatabase.UpdateCache(file.AddonID, false);
				addon = gameInstance.AddonDatabase.GetAddOnById(file.AddonID, false);
			}

			if (addon == null)
			{
                Logger.Error("Attempt to install CCIP addon, but an update of the addon database did not contain the addon ID.");
				return;
			}

			// The event fires only for index 0, with the flag true when the pack has more than one
			// entry (for example, 3 entries gives true). If the first addon is not found, the
			// event is not raised at all.
			if (i == 0)
			{
                Laguna.Addons.RaiseRemoteAddonInstall(addon.ID, addon.ParentAddOn.GameId, gameInstance.Guid, fileCount > 1);
			}

			// An explicit file ID greater than zero selects that file; otherwise the latest file
			// of the addon is used.
			var target = file.AddonFileID.HasValue && file.AddonFileID.Value > 0
				? gameInstance.AddonDatabase.GetAddOnFileById(file.AddonID, file.AddonFileID.Value)
				: gameInstance.GetLatestFile(addon, true);

			if (target == null)
			{
                Logger.Error("Attempt to install CCIP addon, but no file was available for download.");
				return;
			}

			if (!gameInstance.IsAddonInstalled(addon.ID))
			{
                Logger.Info("Addon " + addon.Name + " was not installed for " + gameInstance.Name + ", installing file");

				gameInstance.InstallAddOn(addon.ID, target, true);
				return;
			}

			var existingAddOnInstance = gameInstance.GetAddOnById(addon.ID);
			// Nothing is done when the requested file is already the installed one.
			if (existingAddOnInstance.InstalledFile != null && existingAddOnInstance.InstalledFile.Id == target.Id)
				return;

            Logger.Info("Addon " + addon.Name + " default file was not installed for " + gameInstance.Name + ", updating default file");
			gameInstance.UpdateAddon(existingAddOnInstance, CCIPAddonInstallValidation, addon, null, target);
		}

		/// <summary>
		/// The continuation is invoked only for an addon that is neither a working copy nor
		/// modified; otherwise the reason is logged and the continuation is not called.
		/// </summary>
		static void CCIPAddonInstallValidation(AddonInstance addon, Action continuation)
		{
			if (!addon.IsWorkingCopy && !addon.IsModified)
			{
				continuation();
				return;
			}

			Logger.Info(String.Format("Unable to install default file of addon ID {0}:  Addon was associated with a working copy or was modified.  Addon Working copy:  {1}, Addon Modified:  {2}",
				                          addon.ID, addon.IsWorkingCopy, addon.IsModified));
		}
	}
}
