/*
 * Builds a fixed table of client environments once and indexes it two ways: by branch tag such as
 * "wow" and by folder name such as "_retail_". The static constructor fills the array first and
 * then derives both dictionaries from it, so each entry becomes findable by either key. After
 * construction nothing in the class writes to the maps again. Both lookups return null for a key
 * that is absent rather than throwing. ClientEnvironmentsRepository consults this table only after
 * its settings overrides miss, so these entries act as the fallback.
 */
using System.Collections.Generic;

namespace Dratavo.Games.Wow.Versions
{
	/// <summary>
	/// Built-in table of client environments, indexed by branch tag and by folder name.
	/// </summary>
	internal static class ClientEnvironments
	{
		/// <summary>
		/// The array is the single source for both maps, so adding one entry here is enough to make
		/// it reachable by branch and by path.
		/// </summary>
		private static readonly ClientEnvironment[] kEnvironments;

		/// <summary>
		/// Keyed by Branch, the fourth constructor argument; for example "wowt" resolves to the PTR
		/// entry.
		/// </summary>
		private static readonly Dictionary<string, ClientEnvironment> kBranchToEnvironment;

		/// <summary>
		/// Keyed by Path, the third constructor argument. Matching is by exact key, not prefix, so
		/// "_classic_era_" resolves to Classic Era while "_classic_" resolves to MoP Classic.
		/// </summary>
		private static readonly Dictionary<string, ClientEnvironment> kPathToEnvironment;

		/// <summary>
		/// The runtime runs this once, before the first member access, so both maps are complete
		/// before any lookup reaches them.
		/// </summary>
		static ClientEnvironments()
		{
			// Path and branch keys are lower case because callers lower-case their input before
			// looking it up. Several entries share a flavor; for instance "_ptr_" and "_beta_"
			// both resolve to Retail. GetByFlavorType returns null for a flavor not in
			// GameFlavors, which would leave Flavor null.
			kEnvironments = new ClientEnvironment[25]
			{
				new ClientEnvironment("Retail", "Retail", "_retail_", "wow", GameFlavors.GetByFlavorType(FlavorType.Retail)),
				new ClientEnvironment("Beta", "Retail Beta", "_beta_", "wow_beta", GameFlavors.GetByFlavorType(FlavorType.Retail)),
				new ClientEnvironment("Dev 1", "World of Warcraft", "_alpha_", "wowdev", GameFlavors.GetByFlavorType(FlavorType.Retail)),
				new ClientEnvironment("Dev 3", "World of Warcraft", "_dev3_", "wowdev3", GameFlavors.GetByFlavorType(FlavorType.Retail)),
				new ClientEnvironment("Event 1", "World of Warcraft", "_event1_", "wowe1", GameFlavors.GetByFlavorType(FlavorType.Retail)),
				new ClientEnvironment("Event 3", "World of Warcraft", "_event3_", "wowe3", GameFlavors.GetByFlavorType(FlavorType.Retail)),
				new ClientEnvironment("Live Test", "World of Warcraft", "_dark_realm_", "wowlivetest", GameFlavors.GetByFlavorType(FlavorType.Retail)),
				new ClientEnvironment("Live Test 2", "World of Warcraft", "_dark_realm_2_", "wowlivetest2", GameFlavors.GetByFlavorType(FlavorType.Retail)),
				new ClientEnvironment("PTR", "Retail PTR", "_ptr_", "wowt", GameFlavors.GetByFlavorType(FlavorType.Retail)),
				new ClientEnvironment("Vendor 2", "World of Warcraft", "_vendor2_", "wowv2", GameFlavors.GetByFlavorType(FlavorType.Retail)),
				new ClientEnvironment("Vendor 3", "World of Warcraft", "_vendor3_", "wowv3", GameFlavors.GetByFlavorType(FlavorType.Retail)),
				new ClientEnvironment("PTR X", "Retail PTR X", "_xptr_", "wowxptr", GameFlavors.GetByFlavorType(FlavorType.Retail)),
				new ClientEnvironment("Classic Era", "Classic", "_classic_era_", "wow_classic_era", GameFlavors.GetByFlavorType(FlavorType.ClassicEra)),
				new ClientEnvironment("Vendor 4", "World of Warcraft", "_vendor4_", "wowv4", GameFlavors.GetByFlavorType(FlavorType.ClassicEra)),
				new ClientEnvironment("Submission", "World of Warcraft", "_submission_", "wowz", GameFlavors.GetByFlavorType(FlavorType.ClassicEra)),
				new ClientEnvironment("Classic", "MoP Classic", "_classic_", "wow_classic", GameFlavors.GetByFlavorType(FlavorType.ClassicMistsOfPandaria)),
				new ClientEnvironment("Classic PTR", "MoP Classic PTR", "_classic_ptr_", "wow_classic_ptr", GameFlavors.GetByFlavorType(FlavorType.ClassicMistsOfPandaria)),
				new ClientEnvironment("Vendor 1", "World of Warcraft", "_vendor_", "wowv", GameFlavors.GetByFlavorType(FlavorType.ClassicMistsOfPandaria)),
				new ClientEnvironment("Dev 2", "World of Warcraft", "_classic_alpha_", "wowdev2", GameFlavors.GetByFlavorType(FlavorType.ClassicForever)),
				new ClientEnvironment("Classic Beta", "Forever Beta", "_classic_beta_", "wow_classic_beta", GameFlavors.GetByFlavorType(FlavorType.ClassicForever)),
				new ClientEnvironment("Forever", "Forever", "_forever_", "wowf", GameFlavors.GetByFlavorType(FlavorType.ClassicForever)),
				new ClientEnvironment("CN Beta", "Forever Beta", "_cn_beta_", "wow_cn_beta", GameFlavors.GetByFlavorType(FlavorType.ClassicForever)),
				new ClientEnvironment("Titan Reforged Classic", "Titan Reforged Classic", "_classic_titan_", "wow_classic_titan", GameFlavors.GetByFlavorType(FlavorType.ClassicTitanReforged)),
				new ClientEnvironment("BCC Anniversary PTR", "BCC Anniversary PTR", "_classic_era_ptr_", "wow_classic_era_ptr", GameFlavors.GetByFlavorType(FlavorType.ClassicAnniversaryTheBurningCrusade))
				, new ClientEnvironment("BCC Anniversary", "BCC Anniversary", "_anniversary_", "wow_anniversary", GameFlavors.GetByFlavorType(FlavorType.ClassicAnniversaryTheBurningCrusade))
			};
			// If two entries share a branch or a path, the later one silently replaces the earlier
			// one.
			kBranchToEnvironment = new Dictionary<string, ClientEnvironment>();
			kPathToEnvironment = new Dictionary<string, ClientEnvironment>();
			foreach (ClientEnvironment clientEnvironment in kEnvironments)
			{
				// For example, the first entry adds the key "wow" pointing at Retail.
				kBranchToEnvironment[clientEnvironment.Branch] = clientEnvironment;
				// "_classic_era_ptr_" and "_classic_era_" are separate keys, so the BCC
				// Anniversary PTR entry does not displace Classic Era.
				kPathToEnvironment[clientEnvironment.Path] = clientEnvironment;
			}
		}

		/// <summary>
		/// Lookup is case-sensitive; a null branch throws from the dictionary.
		/// </summary>
		public static ClientEnvironment GetByBranch(string branch)
		{
			// TryGetValue avoids a KeyNotFoundException for unknown branches, so a miss costs only
			// a null result.
			if (!kBranchToEnvironment.TryGetValue(branch, out var value))
			{
				// ClientEnvironmentsRepository returns this null straight to its caller, which
				// must handle an unrecognised branch.
				return null;
			}
			return value;
		}

		/// <summary>
		/// Same contract as GetByBranch, but over folder names. "_Retail_" misses and returns null,
		/// while "_retail_" finds Retail.
		/// </summary>
		public static ClientEnvironment GetByPath(string path)
		{
			if (!kPathToEnvironment.TryGetValue(path, out var value))
			{
				// An unknown folder yields null here, not an exception.
				return null;
			}
			return value;
		}
	}
}
