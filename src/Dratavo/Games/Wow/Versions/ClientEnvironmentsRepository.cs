/*
 * Finds a client environment by branch tag or by folder name. It prefers overrides from this
 * game's settings config and otherwise asks the ClientEnvironments table. The overrides are parsed
 * once, on the first lookup of either kind, into a branch map and a path map. They are then kept
 * for the object's lifetime, so config changes made after that are not seen.
 */
using System.Collections.Generic;
using Dratavo.Domain.Settings;
using Dratavo.Logging;
using Newtonsoft.Json;

namespace Dratavo.Games.Wow.Versions
{
	internal class ClientEnvironmentsRepository : IClientEnviromentsRepository
	{
		private readonly ISettingsRepository _settingsRepository;

		private readonly ILogger _logger;

		/// <summary>
		/// Both maps use the default case-sensitive comparer, and callers pass lower-cased text, so
		/// override branch and path values must be lower-case to match.
		/// </summary>
		private IDictionary<string, ClientEnvironment> _overrideEnvironmentsByBranch;

		private IDictionary<string, ClientEnvironment> _overrideEnvironmentsByPath;

		public ClientEnvironmentsRepository(ISettingsRepository settingsRepository, ILogger logger)
		{
			_settingsRepository = settingsRepository;
			_logger = logger;
		}

		public ClientEnvironment GetByBranch(string branch)
		{
			if (_overrideEnvironmentsByBranch == null)
			{
				UpdateClientEnvironments();
			}
			if (_overrideEnvironmentsByBranch.TryGetValue(branch, out var value))
			{
				return value;
			}
			return ClientEnvironments.GetByBranch(branch);
		}

		public ClientEnvironment GetByPath(string path)
		{
			if (_overrideEnvironmentsByPath == null)
			{
				UpdateClientEnvironments();
			}
			if (_overrideEnvironmentsByPath.TryGetValue(path, out var value))
			{
				return value;
			}
			return ClientEnvironments.GetByPath(path);
		}

		private void UpdateClientEnvironments()
		{
			// Both maps are set before any early return, so a missing or unparsable config leaves
			// them empty but non-null, and parsing is not tried again.
			_overrideEnvironmentsByBranch = new Dictionary<string, ClientEnvironment>();
			_overrideEnvironmentsByPath = new Dictionary<string, ClientEnvironment>();
			object gameConfig = _settingsRepository.GetGameSettings(Constants.kWoWGameID)?.GameConfig;
			if (gameConfig == null)
			{
				return;
			}
			List<ClientEnvironmentOverride> overrides = new List<ClientEnvironmentOverride>();
			try
			{
				// If the JSON has no "clientEnvironments" array, the list comes back null and is
				// treated as empty.
				overrides = JsonConvert.DeserializeObject<ClientEnvironmentOverride.ClientEnvironments>(gameConfig.ToString()).ClientEnvironmentsOverrides ?? new List<ClientEnvironmentOverride>();
			}
			catch (System.Exception exception)
			{
				_logger.Error("Failed to parse client environments overrides from json", exception);
				// A parse error discards all overrides, not just the bad entry.
				return;
			}
			foreach (ClientEnvironmentOverride environmentOverride in overrides)
			{
				// Only the branch is checked; an entry without a path is not added to the path map.
				if (string.IsNullOrWhiteSpace(environmentOverride.Branch))
				{
					_logger.Warn("Skipping invalid override entry");
					continue;
				}
				// The flavor must have a GameFlavors entry. Unknown has none, so such entries are
				// skipped.
				GameFlavor flavor = GameFlavors.GetByFlavorType(environmentOverride.FlavorType);
				if (flavor == null)
				{
					_logger.Warn($"Invalid override flavor type: {environmentOverride.FlavorType}");
					continue;
				}
				ClientEnvironment clientEnvironment = new ClientEnvironment(environmentOverride.Name, environmentOverride.FriendlyName, environmentOverride.Path, environmentOverride.Branch, flavor);
				// A later entry with the same branch or path replaces the earlier one.
				_overrideEnvironmentsByBranch[environmentOverride.Branch] = clientEnvironment;
				if (environmentOverride.Path != null)
				{
					_overrideEnvironmentsByPath[environmentOverride.Path] = clientEnvironment;
				}
			}
		}
	}
}
