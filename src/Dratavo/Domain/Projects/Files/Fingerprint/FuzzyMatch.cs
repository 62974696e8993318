/*
 * Has the same shape as FingerprintMatch (id, game id, matched file and latest files), but every
 * property has a public setter, so instances stay mutable after construction.
 */
using System.Collections.Generic;
using Dratavo.Domain.Projects.Files;

namespace Dratavo.Domain.Projects.Files.Fingerprint
{
	public class FuzzyMatch
	{
		#region Constructors

		private FuzzyMatch() { }

		public FuzzyMatch(int id, int gameId, ProjectFile file, List<ProjectFile> latestFiles)
		{
			Id = id;
			GameId = gameId;
			File = file;
			LatestFiles = latestFiles;
		}

		#endregion

		#region Properties

		public int Id { get; set; }
		public int GameId { get; set; }
		public ProjectFile File { get; set; }
		public List<ProjectFile> LatestFiles { get; set; }

		#endregion
	}
}
