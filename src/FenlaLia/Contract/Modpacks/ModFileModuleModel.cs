/*
 * Pairs a module folder name with its long fingerprint and a flag marking that fingerprint
 * invalid; only the flag can be changed from outside.
 */
namespace FenlaLia.Contract.Modpacks
{
	public class ModFileModuleModel
	{

		/// <summary>
		/// The parameterless constructor is private, so outside code must supply all three values.
		/// </summary>
		ModFileModuleModel()
		{
		}

		public ModFileModuleModel( string foldername, long fingerprint, bool invalidFingerprint )
		{
			Foldername = foldername;
			Fingerprint = fingerprint;
			InvalidFingerprint = invalidFingerprint;	
		}

		public string Foldername { get; private set; }
		public long Fingerprint { get; private set; }
		public bool InvalidFingerprint { get; set; }
	}
}
