/*
 * Exposes Minecraft instance management as request/response service methods, most of which wrap
 * their work in try/catch and turn any exception into a response with Status Error and the
 * exception's message. Most methods parse the request's GUID string, look the instance up through
 * GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.GetByID and throw a not-found
 * exception when it is absent. Work such as creating, updating, importing, repairing, exporting,
 * trimming backups and submitting crashlogs is not done inline: a task is built and enqueued on
 * the shared static InstallTaskManager, so Success there means the task was queued, not that it
 * finished. Property edits, enable toggles, cloning, deletion, launcher checks and launching act
 * directly. Launcher state comes from MinecraftLauncherManager, and paths and counts come from
 * ElectronSettingsManager.
 */
using Dratavo.Common.Base;
using Dratavo.Common.Extensions;
using Dratavo.Common.Files;
using Dratavo.Logging;
using Dratavo.Radium.Addons;
using Dratavo.Radium.Addons.ServiceClient;
using Dratavo.Radium.Addons.ServiceClient.Extensions;
using Dratavo.Radium.Addons.Types;
using Dratavo.Radium.Auth;
using Dratavo.Radium.Collections;
using Dratavo.Radium.DesktopService.Features.Mods.Settings;
using Dratavo.Radium.DesktopService.Framework;
using Dratavo.Radium.Games;
using Dratavo.Radium.InstallManagement;
using Dratavo.Radium.Minecraft.DesktopService.Extensions;
using Dratavo.Radium.Minecraft.DesktopService.Models;
using Dratavo.Radium.Minecraft.InstallTasks;
using Dratavo.Radium.Minecraft.Models;
using Dratavo.Radium.Minecraft.Utility;
using Dratavo.Radium.PluginManagement;
using Dratavo.Radium.Settings;
using Dratavo.ServiceClients;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Twitch.AddonService.DataModels.Client;

namespace Dratavo.Radium.Minecraft.DesktopService
{
	/// <summary>
	/// The class has no instance fields; every method works only through its request, the static
	/// logger and the singletons it calls.
	/// </summary>
	public class MinecraftService : IDesktopService
	{
		/// <summary>
		/// One static log category is shared by every method, so all errors and timings from this
		/// service appear under the same name.
		/// </summary>
		private static readonly LogCategory Logger = new LogCategory("MinecraftService");

		/// <summary>
		/// An empty Guids collection returns every instance. Otherwise each instance's
		/// Guid.ToString(), the lowercase hyphenated form, is tested with Contains against the
		/// requested strings, so a GUID sent in another form does not match and is left out without
		/// any error.
		/// </summary>
		public GetMinecraftInstancesResponse GetMinecraftInstances(GetMinecraftInstancesRequest request)
		{
			try
			{
				// The stopwatch is started before the lookup, so the logged time covers fetching,
				// filtering and mapping the instances.
				var sw = new Stopwatch();
				sw.Start();
				var response = new GetMinecraftInstancesResponse();
				response.MinecraftInstances = request.Guids.IsEmpty() ?
					MinecraftGameInstance.GetAllInstances().ToMinecraftInstanceModels() :
					MinecraftGameInstance.GetAllInstances().Where(i => request.Guids.Contains(i.Guid.ToString())).ToMinecraftInstanceModels();

				Logger.Info($"GetMinecraftInstances(): took {sw.ElapsedMilliseconds}ms");

				return response;
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				return new GetMinecraftInstancesResponse() { Status = ResponseStatus.Error, StatusMessage = ex.Message };
			}
		}

		/// <summary>
		/// Filters by modpack project ID instead of by GUID, so there is no GUID parsing here and
		/// an unknown project simply yields whatever GetAllForModpack returns.
		/// </summary>
		public GetMinecraftInstancesResponse GetMinecraftInstancesByModpackId(GetMinecraftInstancesByModpackIdRequest request)
		{
			try
			{
				return new GetMinecraftInstancesResponse()
				{
					MinecraftInstances = MinecraftGameInstance.GetAllForModpack(request.ModpackProjectId).ToMinecraftInstanceModels()
				};
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				return new GetMinecraftInstancesResponse() { Status = ResponseStatus.Error, StatusMessage = ex.Message };
			}
		}

		public DesktopServiceResponse UpdateMinecraftInstanceProperties(UpdateMinecraftInstancePropertiesRequest request)
		{
			try
			{
				// new Guid throws on a null or malformed string; the catch below turns that into
				// an Error response carrying the parse message.
				MinecraftGameInstance instance = GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.GetByID(new Guid(request.MinecraftInstanceGuid));
				if (instance == null)
				{
					throw new Exception("Minecraft Instance not found");
				}

				// All five properties are overwritten from the request without checking which ones
				// were sent, so a caller must send the current values for fields it does not mean
				// to change, or they get the request's defaults.
				instance.Name = request.Name;
				instance.IsUnlocked = request.IsUnlocked;
				instance.IsMemoryOverride = request.IsMemoryOverride;
				instance.AllocatedMemory = request.AllocatedMemory;
				instance.PreferenceReleaseType = request.PreferredReleaseType;

				return new DesktopServiceResponse()
				{
					Status = ResponseStatus.Success
				};
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				return new StartMinecraftInstanceTaskResponse() { Status = ResponseStatus.Error, StatusMessage = ex.Message };
			}
		}

		/// <summary>
		/// Queues a profile install for a chosen game version with an optional modloader; the
		/// modloader is checked before anything is queued, so a bad name produces an Error and no
		/// task.
		/// </summary>
		public StartMinecraftInstanceTaskResponse CreateCustomInstance(CreateMinecraftCustomInstanceRequest request)
		{
			try
			{
				MinecraftModLoaderIndex modLoaderIndex = null;
				// An empty or null ModloaderVersionString leaves modLoaderIndex null, and that
				// null is passed on to the install task.
				if (!request.ModloaderVersionString.IsNullOrEmpty())
				{
					// Matches on the exact Name in the local modloader database; if several
					// entries share a name the first one enumerated wins.
					modLoaderIndex = ModLoaderDatabase.Instance.GetCollection().Values.FirstOrDefault(m => m.Name == request.ModloaderVersionString);
					if (modLoaderIndex == null)
					{
						throw new Exception($"Modloader version {request.ModloaderVersionString} does not exist.");
					}
				}

				var profileInstallTask = new ProfileInstallTask(null, request.Name, null, request.MinecraftVersionString, modLoaderIndex);
				// Returning Success only means the task was enqueued; progress and failure of the
				// install are reported by the task, not by this response.
				GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.InstallTaskManager.Enqueue(profileInstallTask);

				return new StartMinecraftInstanceTaskResponse()
				{
					Status = ResponseStatus.Success
				};
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				return new StartMinecraftInstanceTaskResponse() { Status = ResponseStatus.Error, StatusMessage = ex.Message };
			}
		}

		public StartMinecraftInstanceTaskResponse CreateModpackInstance(CreateMinecraftModpackInstanceRequest request)
		{
			try
			{
				// An unknown addon ID throws here, so no task is queued for a modpack missing from
				// the database.
				BrowsableAddon modpackAddon = MinecraftAddonDatabase.Instance.GetAddonById(request.AddonId, true);
				if (modpackAddon == null)
				{
					throw new Exception($"Modpack addon id: {request.AddonId} does not exist in the database");
				}

				// A negative FileId means use the parent addon's default file: FileId -1 with
				// DefaultFileId 4567 targets 4567, while FileId 0 or any positive value is used as
				// given.
				int targetFileId = request.FileId < 0 ? modpackAddon.ParentAddon.DefaultFileId : request.FileId;
				var modpackInstallTask = new ModpackInstallTask(modpackAddon, targetFileId, request.Name);
				GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.InstallTaskManager.Enqueue(modpackInstallTask);

				return new StartMinecraftInstanceTaskResponse()
				{
					Status = ResponseStatus.Success
				};
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				return new StartMinecraftInstanceTaskResponse() { Status = ResponseStatus.Error, StatusMessage = ex.Message };
			}
		}

		public StartMinecraftInstanceTaskResponse UpdateMinecraftInstance(UpdateMinecraftModpackInstanceRequest request)
		{
			try
			{
				MinecraftGameInstance instance = GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.GetByID(new Guid(request.MinecraftInstanceGuid));
				if (instance == null)
				{
					throw new Exception("Minecraft Instance not found");
				}

				// An instance without an installed modpack cannot be updated, so the request fails
				// before a file ID is chosen.
				MinecraftAddonInstance installedModpack = instance.InstalledModpack;
				if (installedModpack == null)
				{
					throw new Exception($"Addon ID: {instance.Addon.Id} does not exist in the database");
				}

				// A negative FileId falls back to the instance's UpdateFileID; any other value is
				// used as given.
				int targetFileId = request.FileId < 0 ? instance.UpdateFileID : request.FileId;

				// With CreateAsNewInstance the target file is installed by a fresh
				// ModpackInstallTask built from the database record of the installed modpack's ID,
				// with a null name; the existing instance is not passed to that task.
				if (request.CreateAsNewInstance)
				{
					var modpackInstallTask = new ModpackInstallTask(MinecraftAddonDatabase.Instance.GetAddonById(instance.InstalledModpack.ID, true), targetFileId, null);
					GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.InstallTaskManager.Enqueue(modpackInstallTask);
				}
				else
				{
					// Otherwise the update task receives the existing instance and its installed
					// modpack, so it works on that instance.
					var modpackInstallTask = new ModpackUpdateInstallTask(instance, installedModpack, targetFileId);
					GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.InstallTaskManager.Enqueue(modpackInstallTask);
				}

				return new StartMinecraftInstanceTaskResponse()
				{
					Status = ResponseStatus.Success
				};
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				return new StartMinecraftInstanceTaskResponse() { Status = ResponseStatus.Error, StatusMessage = ex.Message };
			}
		}

		public StartMinecraftInstanceTaskResponse ImportMinecraftInstance(ImportMinecraftInstanceRequest request)
		{
			try
			{
				string sourcePath = request.SourceZipPath;
				// The zip path is checked up front so a missing file is reported at once instead
				// of failing inside the queued task.
				if (!File.Exists(sourcePath))
				{
					throw new Exception("Import file not found");
				}

				// Import is the only method here that checks IsAvailable before enqueueing, so it
				// is refused while another install runs, whereas the other methods enqueue
				// regardless.
				if (!GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.InstallTaskManager.IsAvailable)
				{
					throw new Exception("Cannot start task, another install is in progress");
				}

				var instanceImportInstallTask = new MinecraftInstanceImportInstallTask(sourcePath);
				GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.InstallTaskManager.Enqueue(instanceImportInstallTask);

				return new StartMinecraftInstanceTaskResponse()
				{
					Status = ResponseStatus.Success
				};
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				return new StartMinecraftInstanceTaskResponse() { Status = ResponseStatus.Error, StatusMessage = ex.Message };
			}
		}

		public StartMinecraftInstanceTaskResponse DuplicateMinecraftInstance(DuplicateMinecraftInstanceRequest request)
		{
			try
			{
				MinecraftGameInstance instance = GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.GetByID(new Guid(request.MinecraftInstanceGuid));
				if (instance == null)
				{
					throw new Exception("Minecraft Instance not found");
				}

				// Cloning runs directly on the manager singleton, not through the install queue,
				// so it completes or throws before this method returns.
				BaseSingleton<MinecraftInstanceManager>.Instance.Clone(instance, null);

				return new StartMinecraftInstanceTaskResponse()
				{
					Status = ResponseStatus.Success
				};
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				return new StartMinecraftInstanceTaskResponse() { Status = ResponseStatus.Error, StatusMessage = ex.Message };
			}
		}

		public StartMinecraftInstanceTaskResponse DeleteMinecraftInstance(DeleteMinecraftInstanceRequest request)
		{
			try
			{
				MinecraftGameInstance instance = GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.GetByID(new Guid(request.MinecraftInstanceGuid));
				if (instance == null)
				{
					throw new Exception("Minecraft Instance not found");
				}

				// DeleteBackups is passed straight through, so whether backups are removed with
				// the instance is decided per request.
				BaseSingleton<MinecraftInstanceManager>.Instance.Delete(instance, null, request.DeleteBackups);

				return new StartMinecraftInstanceTaskResponse()
				{
					Status = ResponseStatus.Success
				};
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				return new StartMinecraftInstanceTaskResponse() { Status = ResponseStatus.Error, StatusMessage = ex.Message };
			}
		}

		public StartMinecraftInstanceTaskResponse RepairMinecraftInstance(RepairMinecraftInstanceRequest request)
		{
			try
			{
				MinecraftGameInstance instance = GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.GetByID(new Guid(request.MinecraftInstanceGuid));
				if (instance == null)
				{
					throw new Exception("Minecraft Instance not found");
				}

				// Repair goes through the queue like installs, so Success here again means only
				// that the task was enqueued.
				var task = new MinecraftRepairVersionInstallTask(null, instance);
				GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.InstallTaskManager.Enqueue(task);

				return new StartMinecraftInstanceTaskResponse()
				{
					Status = ResponseStatus.Success
				};
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				return new StartMinecraftInstanceTaskResponse() { Status = ResponseStatus.Error, StatusMessage = ex.Message };
			}
		}

		public StartMinecraftInstanceTaskResponse UpdateMinecraftInstanceModloaderVersion(UpdateMinecraftInstanceModloaderRequest request)
		{
			try
			{
				MinecraftGameInstance instance = GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.GetByID(new Guid(request.MinecraftInstanceGuid));
				if (instance == null)
				{
					throw new Exception("Minecraft Instance not found");
				}

				// The modloader is resolved through the remote addon service, unlike
				// CreateCustomInstance, which looks names up in the local ModLoaderDatabase.
				ServiceResponse<MinecraftModLoaderVersion> modLoaderVersionResponse = AddonServiceClient.Instance.GetModloader(request.ModloaderVersionString);
				// A failed service call and a successful call with no payload both leave
				// targetModLoader null and end in the same not-found exception.
				MinecraftModLoaderVersion targetModLoader = modLoaderVersionResponse.Success ? modLoaderVersionResponse.Response : null;
				if (targetModLoader == null)
				{
					throw new Exception($"UpdateMinecraftInstanceModloaderVersion(): Modloader '{request.ModloaderVersionString}' not found.");
				}

				// The instance's current GameVersion is passed back unchanged, so only the
				// modloader is switched.
				instance.ChangeMinecraftVersion(instance.GameVersion, targetModLoader);

				return new StartMinecraftInstanceTaskResponse()
				{
					Status = ResponseStatus.Success
				};
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				return new StartMinecraftInstanceTaskResponse() { Status = ResponseStatus.Error, StatusMessage = ex.Message };
			}
		}

		public StartMinecraftInstanceTaskResponse TrimMinecraftBackups(TrimMinecraftBackupsRequest request)
		{
			try
			{
				// The ProfileBackups setting is read at the moment of the call, with 0 as the
				// fallback value given to GetSetting, and that number is handed to the trim task.
				var task = new TrimBackupsInstallTask(null, ElectronSettingsManager.Instance.GetSetting(s => s.MinecraftSettings.ProfileBackups, 0, false), null);
				GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.InstallTaskManager.Enqueue(task);

				return new StartMinecraftInstanceTaskResponse()
				{
					Status = ResponseStatus.Success
				};
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				return new StartMinecraftInstanceTaskResponse() { Status = ResponseStatus.Error, StatusMessage = ex.Message };
			}
		}

		public DesktopServiceResponse CancelMinecraftInstanceTask(CancelMinecraftInstanceTaskRequest request)
		{
			try
			{
				MinecraftGameInstance instance = GameInstance<MinecraftGameInstance,MinecraftAddonInstance>.GetByID(new Guid(request.MinecraftInstanceGuid));
				// An instance with no InstallToken is reported with the same not-found message as
				// a missing instance, so the caller cannot tell the two cases apart from the
				// message.
				if (instance == null || instance.InstallToken == null)
				{
					throw new Exception("Minecraft Instance not found");
				}

				// The method returns right after calling Cancel; it does not wait for the task to
				// stop.
				instance.InstallToken.Cancel();
				return new DesktopServiceResponse()
				{
					Status = ResponseStatus.Success
				};
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				return new DesktopServiceResponse() {  Status = ResponseStatus.Error, StatusMessage = ex.Message}; 
			}
		}

		public StartMinecraftInstanceTaskResponse LaunchMinecraftInstance(LaunchMinecraftInstanceRequest request)
		{
			try
			{
				MinecraftGameInstance instance = GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.GetByID(new Guid(request.MinecraftInstanceGuid));
				if (instance == null)
				{
					throw new Exception("Minecraft Instance not found");
				}

				// The launch task is run synchronously on the calling thread, so the request does
				// not return until the launch task completes or throws.
				var task = new LaunchMinecraftTask(null, instance, request.IsOffline);
				task.RunSynchronously();

				return new StartMinecraftInstanceTaskResponse()
				{
					Status = ResponseStatus.Success,
					StatusMessage = $"Minecraft instance '{instance.Name}' launched successfully'"
				};
			}
			catch (InstallTaskCancelledException)
			{
				// A cancelled launch counts as Success with a message, so callers must read
				// StatusMessage to tell a cancel from a real launch.
				return new StartMinecraftInstanceTaskResponse()
				{
					Status = ResponseStatus.Success,
					StatusMessage = $"User cancelled launch"
				};
			}
			catch (InstallTaskFailedException ex)
			{
				// Task failures are returned as Error without being logged, while any other
				// exception is logged in the next handler.
				return new StartMinecraftInstanceTaskResponse() { Status = ResponseStatus.Error, StatusMessage = ex.Message };
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				return new StartMinecraftInstanceTaskResponse() { Status = ResponseStatus.Error, StatusMessage = ex.Message };
			}
		}

		public StartMinecraftInstanceTaskResponse ExportMinecraftInstance(ExportMinecraftInstanceRequest request)
		{
			try
			{
				MinecraftGameInstance instance = GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.GetByID(new Guid(request.MinecraftInstanceGuid));
				if (instance == null)
				{
					throw new Exception("Minecraft Instance not found");
				}

				// The selection tree from the request is converted to the export item type; a null
				// RootNode gives a null root to the export task.
				var rootNode = request?.RootNode?.ToMinecraftExportSelectionItem();

				var task = new MinecraftInstanceExportInstallTask(instance, rootNode, request.TargetPath, request.PackageName, request.PackageVersion);
				GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.InstallTaskManager.Enqueue(task);

				return new StartMinecraftInstanceTaskResponse()
				{
					Status = ResponseStatus.Success
				};
			}
			catch (Exception ex)
			{
				// Errors from export are returned without being logged.
				return new StartMinecraftInstanceTaskResponse() { Status = ResponseStatus.Error, StatusMessage = ex.Message };
			}
		}

		public GetMinecraftExportTreeResponse GetMinecraftExportTree(GetMinecraftExportTreeRequest request)
		{
			try
			{
				// GUID parsing and the instance lookup happen inside MinecraftServiceUtility, so
				// what a bad or unknown GUID produces is decided there.
				MinecraftExportItemModel rootNode = MinecraftServiceUtility.GetMinecraftExportTree(request.MinecraftInstanceGuid);

				return new GetMinecraftExportTreeResponse()
				{
					Status = ResponseStatus.Success,
					RootNode = rootNode
				};
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				return new GetMinecraftExportTreeResponse() { Status = ResponseStatus.Error, StatusMessage = ex.Message };
			}
		}

		public StartMinecraftInstanceTaskResponse ValidateInstalledAddonsEnabledState(ValidateMinecraftInstanceInstalledAddonsEnabledStateRequest request)
		{
			try
			{
				MinecraftGameInstance instance = GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.GetByID(new Guid(request.MinecraftInstanceGuid));
				if (instance == null)
				{
					throw new Exception("Minecraft game instance not found");
				}

				// The request asks to validate the enabled state, but the instance method called
				// checks the disabled state of installed addons.
				instance.ValidateInstalledAddonsDisabledState();

				return new StartMinecraftInstanceTaskResponse()
				{
					Status = ResponseStatus.Success
				};
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				return new StartMinecraftInstanceTaskResponse() { Status = ResponseStatus.Error, StatusMessage = ex.Message };
			}
		}

		public GetMinecraftInstanceUnknownModsResponse GetMinecraftInstanceUnknownMods(GetMinecraftInstanceUnknownModsRequest request)
		{
			try
			{
				MinecraftGameInstance instance = GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.GetByID(new Guid(request.MinecraftInstanceGuid));
				if (instance == null)
				{
					throw new Exception("Minecraft Instance not found");
				}

				// UnknownMods is copied with ToArray before mapping, so the response is built from
				// a snapshot of the collection.
				return new GetMinecraftInstanceUnknownModsResponse()
				{
					Status = ResponseStatus.Success,
					UnknownMods = instance.UnknownMods.ToArray().ToMinecraftUnknownModModels()
				};
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				return new GetMinecraftInstanceUnknownModsResponse() { Status = ResponseStatus.Error, StatusMessage = ex.Message };
			}
		}

		public DesktopServiceResponse DeleteMinecraftUnknownMod(DeleteMinecraftUnknownModRequest request)
		{
			try
			{
				MinecraftGameInstance instance = GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.GetByID(new Guid(request.MinecraftInstanceGuid));
				if (instance == null)
				{
					throw new Exception("Minecraft Instance not found");
				}

				// The unknown mod is identified only by the Name sent in the request.
				instance.DeleteUnknownModResult(request.Name);

				return new DesktopServiceResponse()
				{
					Status = ResponseStatus.Success
				};
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				return new DesktopServiceResponse() { Status = ResponseStatus.Error, StatusMessage = ex.Message };
			}
		}

		public DesktopServiceResponse UpdateMinecraftInstalledAddonEnabled(UpdateMinecraftInstalledAddonEnabledRequest request)
		{
			try
			{
				MinecraftGameInstance instance = GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.GetByID(new Guid(request.MinecraftInstanceGuid));
				if (instance == null)
				{
					throw new Exception("Minecraft Instance not found");
				}

				// An addon ID the instance does not have is reported with both the addon ID and
				// the instance GUID in the message.
				MinecraftAddonInstance addon = instance.GetAddOnById(request.AddonId);
				if (addon == null)
				{
					throw new Exception($"Addon: {request.AddonId} not found for instance: {request.MinecraftInstanceGuid}");
				}

				// ShouldEnable is passed straight to ToggleDisabled, so the same call both enables
				// and disables depending on the flag.
				addon.ToggleDisabled(request.ShouldEnable);

				return new DesktopServiceResponse()
				{
					Status = ResponseStatus.Success
				};
			}
			catch (Exception ex)
			{
				Logger.Error(ex, ex.Message);
				return new DesktopServiceResponse() { Status = ResponseStatus.Error, StatusMessage = ex.Message };
			}
		}

		public DesktopServiceResponse UpdateMinecraftUnknownModEnabled(UpdateMinecraftUnknownModEnabledRequest request)
		{
			try
			{
				MinecraftGameInstance instance = GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.GetByID(new Guid(request.MinecraftInstanceGuid));
				if (instance == null)
				{
					throw new Exception($"Minecraft game instance not found");
				}

				// Unknown mods are matched by FriendlyName, and only the first match is toggled if
				// names repeat.
				var mod = instance.UnknownMods.FirstOrDefault(u => u.FriendlyName == request.Name);
				if (mod == null)
				{
					throw new Exception($"Unknown mod '{request.Name}' not found for minecraft instance {request.MinecraftInstanceGuid}");
				}

				mod.ToggleDisabled(request.ShouldEnable);

				return new DesktopServiceResponse()
				{
					Status = ResponseStatus.Success
				};
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				return new DesktopServiceResponse() { Status = ResponseStatus.Error, StatusMessage = ex.Message };
			}
		}

		public GetMinecraftInstallStateResponse GetMinecraftInstallState(GetMinecraftInstallStateRequest request)
		{
			try
			{
				// CheckInstall runs first so IsValid is read after a fresh check instead of from
				// an older result.
				MinecraftLauncherManager.Instance.CheckInstall();
				return new GetMinecraftInstallStateResponse()
				{
					Status = ResponseStatus.Success,
					IsInstalled = MinecraftLauncherManager.Instance.IsValid,
					MinecraftRoot = ElectronSettingsManager.Instance.GetSetting((s) => s.MinecraftSettings?.InstallRoot, null, false),
					InstanceRoot = ElectronSettingsManager.Instance.GetSetting((s) => s.MinecraftSettings?.InstanceRoot, null, false)
				};
			}
			catch (Exception ex)
			{
				return new GetMinecraftInstallStateResponse() { Status = ResponseStatus.Error, StatusMessage = ex.Message };
			}
		}

		public DesktopServiceResponse InstallMinecraftLauncher(InstallMinecraftLauncherRequest request)
		{
			try
			{
				// RunAsync and InstallRoot are passed through unchanged; with RunAsync set,
				// Success may be returned before the install itself completes.
				MinecraftLauncherManager.Instance.InstallLauncher(request.RunAsync, request.InstallRoot);
				return new DesktopServiceResponse()
				{
					Status = ResponseStatus.Success
				};
			}
			catch (Exception ex)
			{
				return new DesktopServiceResponse() { Status = ResponseStatus.Error, StatusMessage = ex.Message };
			}
		}

		public IsValidMinecraftLocationResponse IsValidMinecraftLocation(IsValidMinecraftLocationRequest request)
		{
			try
			{
				return new IsValidMinecraftLocationResponse()
				{
					Status = ResponseStatus.Success,
					IsValid = MinecraftLauncherManager.IsValidLauncherFolder(request.TargetFolder)
				};
			}
			catch (Exception ex)
			{
				// IsValid is set to false on the error path, so a failed check never reports a
				// valid folder.
				return new IsValidMinecraftLocationResponse()
				{
					Status = ResponseStatus.Error,
					StatusMessage = ex.Message,
					IsValid = false
				};
			}
		}

		public GetDefaultMinecraftLocationResponse GetDefaultMinecraftLocation(DesktopServiceRequest request)
		{
			try
			{
				return new GetDefaultMinecraftLocationResponse()
				{
					Status = ResponseStatus.Success,
					Folder = MinecraftSettings.GetDefaultMinecraftRoot()
				};
			}
			catch (Exception ex)
			{
				return new GetDefaultMinecraftLocationResponse()
				{
					Status = ResponseStatus.Error,
					StatusMessage = ex.Message
				};
			}
		}

		public DesktopServiceResponse ChangeMinecraftLocation(ChangeMinecraftLocationRequest request)
		{
			try
			{
				// The new folder must already be saved as MinecraftRoot in settings before this
				// call; if the stored value differs from TargetFolder the method throws.
				if (ElectronSettingsManager.Instance.GetSetting((s) => s.MinecraftSettings.MinecraftRoot, null, false) != request.TargetFolder)
				{
					throw new Exception("Error while changing minecraft install location: newLocation did not match settings MinecraftRoot");
				}
				// All cached instances are dropped before the install is checked again, so none
				// stays tied to the old location.
				GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.RemoveAllInstances();
				MinecraftLauncherManager.Instance.CheckInstall();
				return new DesktopServiceResponse()
				{
					Status = ResponseStatus.Success
				};
			}
			catch (Exception ex)
			{
				return new DesktopServiceResponse()
				{
					Status = ResponseStatus.Error,
					StatusMessage = ex.Message
				};
			}
			finally
			{
				// The finally block runs on success and on error alike: it checks the install
				// again, installs the launcher when the check is not valid and refreshes the
				// instance manager, so even a failed change leaves the instance list reloaded.
				MinecraftLauncherManager.Instance.CheckInstall();
				if (!MinecraftLauncherManager.Instance.IsValid)
				{
					MinecraftLauncherManager.Instance.InstallLauncher(true, null);
				}
				BaseSingleton<MinecraftInstanceManager>.Instance.Refresh();
			}
		}

		/// <summary>
		/// With refresh set, JavaFinder rescans before reading JavaExecutables; each model gets its
		/// zero-based index, so the first executable found is 0. Exceptions here are not caught and
		/// reach the caller.
		/// </summary>
		public MinecraftJavaInfoModel[] GetInstalledJavaVersions(bool refresh = true)
		{
			if (refresh)
			{
				JavaFinder.Refresh();
			}

			return JavaFinder.JavaExecutables.Select((exe, i) => new MinecraftJavaInfoModel(exe, i)).ToArray();
		}

		public CheckMinecraftPluginResponse CheckMinecraftPlugin(DesktopServiceRequest request)
		{
			// IsAvailable mirrors the plugin singleton's IsReady, and this method has no
			// try/catch.
			return new CheckMinecraftPluginResponse()
			{
				Status = ResponseStatus.Success,
				IsAvailable = BaseSingleton<MinecraftPlugin>.Instance.IsReady
			};
		}

		public GetMinecraftInstanceCrashlogResponse GetMinecraftInstanceCrashlog(GetMinecraftInstanceCrashlogRequest request)
		{
			try
			{
				MinecraftGameInstance instance = GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.GetByID(new Guid(request.MinecraftInstanceGuid));
				if (instance == null)
				{
					throw new Exception("Minecraft Instance not found");
				}

				string crashlogPath = instance.GetLatestCrashlogFile();
				// A missing crashlog is returned as an Error response with a fixed message rather
				// than thrown, so it is not logged.
				return crashlogPath != null ? new GetMinecraftInstanceCrashlogResponse()
				{
					Status = ResponseStatus.Success,
					CrashlogFullPath = crashlogPath
				} : new GetMinecraftInstanceCrashlogResponse()
				{
					Status = ResponseStatus.Error,
					StatusMessage = "No crash report found for this minecraft instance"
				};
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				return new GetMinecraftInstanceCrashlogResponse() { Status = ResponseStatus.Error, StatusMessage = ex.Message };
			}
		}

		public StartMinecraftInstanceTaskResponse SubmitMinecraftInstanceCrashlog(SubmitMinecraftInstanceCrashlogRequest request)
		{
			try
			{
				MinecraftGameInstance instance = GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.GetByID(new Guid(request.MinecraftInstanceGuid));
				if (instance == null)
				{
					throw new Exception("Minecraft Instance not found");
				}

				// A crashlog record is first created through the addon service with the current
				// UTC time, the session's display name, the instance's modpack project and file
				// IDs, and the request's message and file name.
				ServiceResponse<string> crashlogIDResponse = AddonServiceClient.Instance.CreateCrashlog(DateTime.UtcNow,
					SessionManager.Instance.Session.DisplayName,
					instance.ModpackProjectID,
					instance.ModpackFileID,
					request.Message,
					request.Filename);
				// If that call fails nothing is queued, and the service's exception text goes into
				// the error message.
				if (!crashlogIDResponse.Success)
				{
					throw new Exception($"SubmitMinecraftInstanceCrashlog():  '{crashlogIDResponse.ResponseException()}'");
				}
				string crashlogID = crashlogIDResponse.Response;

				// The queued task receives the crashlog ID returned by the service, so it always
				// runs after the record exists.
				var task = new MinecraftSubmitCrashlogTask(null, instance, request.Filename, request.Reporter, request.Message, crashlogID);
				GameInstance<MinecraftGameInstance, MinecraftAddonInstance>.InstallTaskManager.Enqueue(task);

				return new StartMinecraftInstanceTaskResponse()
				{
					Status = ResponseStatus.Success
				};
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				return new StartMinecraftInstanceTaskResponse() { Status = ResponseStatus.Error, StatusMessage = ex.Message };
			}
		}
	}
}
