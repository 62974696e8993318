using AutoMapper;
using Dratavo.Domain.Projects.Files.Fingerprint;

namespace Dratavo.Plugin.Mappers.Profiles
{
    /// <summary>
    /// The automapper profile responsible for creating automapped
    /// object maps for converting server contract models back into
    /// <see cref="FingerprintMatch"/> objects.
    /// </summary>
    internal class FingerprintMappingProfile : Profile
    {
        /// <summary>
        /// Constructs the maps required at object construction.
        /// </summary>
        public FingerprintMappingProfile()
        {
            // These three maps rely entirely on matching member names between the server contract
            // and domain types, so a renamed contract member leaves its domain member at its
            // default.
            CreateMap<Dratavo.Server.Contract.Mods.Fingerprint.FingerprintMatch, Dratavo.Domain.Projects.Files.Fingerprint.FingerprintMatch>();
            CreateMap<Dratavo.Server.Contract.Mods.Fingerprint.FingerprintMatchResult, Dratavo.Domain.Projects.Files.Fingerprint.FingerprintMatchResult>();
            CreateMap<Dratavo.Server.Contract.Mods.Fingerprint.FolderFingerprint, Dratavo.Domain.Projects.Files.Fingerprint.FolderFingerprint>();
        }
    }
}
