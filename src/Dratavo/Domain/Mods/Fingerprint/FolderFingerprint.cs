/*
 * Pairs a folder name with the fingerprints computed for it; the sequence is stored unevaluated,
 * so a deferred query runs again on each enumeration.
 */
using System.Collections.Generic;

namespace Dratavo.Domain.Mods.Fingerprint
{
	public class FolderFingerprint
	{
	    private FolderFingerprint()
	    {

	    }

		public FolderFingerprint(string folderName, IEnumerable<long> fingerprints)
		{
			Foldername = folderName;
			Fingerprints = fingerprints;
		}

		public string Foldername { get; private set; }

		public IEnumerable<long> Fingerprints { get; private set; }
	}
}
