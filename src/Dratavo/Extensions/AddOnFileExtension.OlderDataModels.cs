using Dratavo.AddOns;
using Dratavo.Extensions;

namespace Dratavo.Extensions
{
	public static class AddOnFileExtension
	{
		/// <summary>
		/// A shortcut method to use the FileTypeExtension SortIndex
		/// </summary>
		public static bool IsAcceptable(this AddOnFile file, FileType releaseType)
		{
			// True when the file's release type sorts at or above the requested one, so equal
			// types are accepted.
			return file.ReleaseType.SortIndex() >= releaseType.SortIndex();
		}
	}
}
