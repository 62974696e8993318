using FenlaLia.Contract.Instance;

namespace FenlaLia.Contract.Project.Operation
{
	/** Request to install a project into a project collection.
	 */
	public class InstallProjectRequest
	{
		/** The ID of the operation. */
		public string operationId { get; set; }

		/** The project collection to install the project into. */
		public ProjectCollectionModel projectCollection { get; set; }

		/** The game to which the project belongs. */
		public int gameId { get; set; }

		/** The project ID to install. */
		public int addonId { get; set; }

		/** The file ID of the project to install. */
		public int fileId { get; set; }

		/** The type of operation to perform (install or upgrade) */
		public ProjectOperationType operationType { get; set; }

		/** The type of project we are installing/updating (mod, modpack, worldsave, etc) */
		public ProjectType projectType { get; set; }

		/** The project name */
		public string name { get; set; }

		/** The project thumbnail URL */
		public string thumbnailUrl { get; set; }

		/** The project author name */
		public string authorName { get; set; }

		/** Only update the progress of the active operation with the same operationId defined */
		public bool progressOnly { get; set; }
	}
}
