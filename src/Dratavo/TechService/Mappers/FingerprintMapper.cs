/*
 * Converts server fingerprint-match contracts into domain fingerprint types, and domain folder
 * fingerprints back into the server contract. Single files go through IModelMapper. Match lists go
 * through IProjectMapper.MapToGenericList with this class's per-item methods as converters, so a
 * null list becomes an empty one.
 */
using System.Collections.Generic;
using Dratavo.Domain.Projects.Files;
using Dratavo.Domain.Projects.Files.Fingerprint;
using Dratavo.Model.Mapping;
using Dratavo.Server.Contract.Mods.Fingerprint;
using FingerprintMatch = Dratavo.Domain.Projects.Files.Fingerprint.FingerprintMatch;

namespace Dratavo.TechService.Mappers
{

    public class FingerprintMapper : IFingerprintsMapper
    {
        private readonly IProjectMapper _modMapper;
        private readonly IModelMapper _modelMapper;

        public FingerprintMapper(IProjectMapper modMapper, IModelMapper modelMapper)
        {
            _modMapper = modMapper;
            _modelMapper = modelMapper;
        }

        /// <summary>
        /// fingerprints must not be null; only its File may be, and then GameId falls back to 0.
        /// </summary>
        public Domain.Projects.Files.Fingerprint.FingerprintMatch MapToFingerprintMatch(
            Server.Contract.Mods.Fingerprint.FingerprintMatch fingerprints)
        {
            var file = fingerprints.File;
            return new Domain.Projects.Files.Fingerprint.FingerprintMatch(
                fingerprints.Id,
                file?.GameId ?? 0,
                _modelMapper.Map<ProjectFile>(file),
                _modelMapper.Map<List<ProjectFile>>(fingerprints.LatestFiles));
        }

        public Domain.Projects.Files.Fingerprint.FingerprintMatchResult MapToFingerprintMatchResult(
            Server.Contract.Mods.Fingerprint.FingerprintMatchResult fingerprints)
        {
            // A null result maps to null, not to an empty result.
            if (fingerprints == null)
                return null;

            return new Domain.Projects.Files.Fingerprint.FingerprintMatchResult(
                fingerprints.IsCacheBuilt,
                MapToFingerprintMatchList(fingerprints.ExactMatches),
                MapToFingerprintMatchList(fingerprints.PartialMatches));
        }

        private List<FingerprintMatch> MapToFingerprintMatchList(
            List<Server.Contract.Mods.Fingerprint.FingerprintMatch> fingerprintsList)
        {
            // A null contract list yields an empty list. Each item is mapped by
            // MapToFingerprintMatch, so a null item throws.
            return _modMapper.MapToGenericList<FingerprintMatch, Server.Contract.Mods.Fingerprint.FingerprintMatch>(
                fingerprintsList,
                MapToFingerprintMatch);
        }

        public Domain.Projects.Files.Fingerprint.FuzzyMatch
            MapToFingerprintFuzzyMatchResult(Server.Contract.Mods.Fingerprint.FuzzyMatches fuzzyMatches)
        {
            // A null item maps to null, so the list built below can contain null entries.
            if (fuzzyMatches == null)
                return null;

            var file = fuzzyMatches.File;
            return new Domain.Projects.Files.Fingerprint.FuzzyMatch(
                fuzzyMatches.Id,
                file?.GameId ?? 0,
                _modelMapper.Map<ProjectFile>(file),
                _modelMapper.Map<List<ProjectFile>>(fuzzyMatches.LatestFiles));
        }

        /// <summary>
        /// data itself must not be null, but a null FuzzyMatches list inside it gives an empty
        /// list.
        /// </summary>
        public List<Domain.Projects.Files.Fingerprint.FuzzyMatch> MapToFingerprintFuzzyMatchesList(FuzzyMatchesList data)
        {
            return _modMapper.MapToGenericList<Domain.Projects.Files.Fingerprint.FuzzyMatch, FuzzyMatches>(
                data.FuzzyMatches,
                MapToFingerprintFuzzyMatchResult);
        }

        public IEnumerable<Server.Contract.Mods.Fingerprint.FolderFingerprint> ToServerContractModel(
            IEnumerable<Domain.Projects.Files.Fingerprint.FolderFingerprint> folderFingerprint)
        {
            // The mapping result is an array, returned as the enumerable.
            return _modelMapper.Map<Server.Contract.Mods.Fingerprint.FolderFingerprint[]>(folderFingerprint);
        }
    }
}
