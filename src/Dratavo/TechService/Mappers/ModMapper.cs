/*
 * Converts server-contract mods into domain mods. MapToMod looks up the mod's game in the game
 * repository to fill in the game name and category section. It hands authors and files to the
 * general model mapper, and builds attachments, categories and per-version latest files with the
 * private helpers below. MapToModList and MapToGenericList repeat single-item conversions over
 * lists, so one failing item stops the whole list.
 */
using System;
using System.Collections.Generic;

using Dratavo.Domain.Games;
using Dratavo.Domain.Mods;
using Dratavo.Domain.Mods.Files;
using Dratavo.Server.Contract.Mods;
using Dratavo.Model.Mapping;

using ModAttachment = Dratavo.Domain.Mods.ModAttachment;
using ModAuthor = Dratavo.Domain.Mods.ModAuthor;
using ModFile = Dratavo.Domain.Mods.Files.ModFile;

namespace Dratavo.TechService.Mappers
{
    internal class ModMapper : IModMapper
    {
        private readonly IGameRepository _gameRepository;
        private readonly IModelMapper _modelMapper;

        public ModMapper(IGameRepository gameRepository, IModelMapper modelMapper)
        {
            _gameRepository = gameRepository;
            _modelMapper = modelMapper;
        }

        /// <summary>
        /// Throws ArgumentNullException both for a null mod and when the repository finds no game
        /// for mod.GameId, so a returned mod always carries its game's name.
        /// </summary>
        public Dratavo.Domain.Mods.Mod MapToMod(Server.Contract.Mods.Mod mod)
        {
            if (mod == null)
            {
                throw new ArgumentNullException(nameof(mod));
            }
            var game = this._gameRepository.Get(mod.GameId);
            if (game == null)
            {
                throw new ArgumentNullException(nameof(game));
            }

            // Categories and GameVersionLatestFiles come out as empty lists when their source
            // lists are null, while CategorySection stays null when no section of the game matches
            // the mod's ClassId.
            var result = new Dratavo.Domain.Mods.Mod
            {
                Id = mod.Id,
                Name = mod.Name,
                Authors = this._modelMapper.Map<IEnumerable<ModAuthor>>(mod.Authors),
                Attachments = this.GetAddonAttachmentFromScreenshotsAndLogo(mod.ScreenShots, mod.Logo),
                WebsiteUrl = mod.Links.WebsiteUrl,
                GameId = mod.GameId,
                Summary = mod.Summary,
                DefaultFileId = mod.MainFileId,
                DownloadCount = mod.DownloadCount,
                LatestFiles = this._modelMapper.Map<List<ModFile>>(mod.LatestFiles),
                Categories = this.MapToGenericList(mod.Categories, ToAddonCategory),
                Status = mod.Status,
                PrimaryCategoryId = mod.PrimaryCategoryId,
                CategorySection = this.GetCategoriesFromGameCategorySectionsSections(game.CategorySections, mod.ClassId),
                GameVersionLatestFiles = MapToGenericList(
                    mod.LatestFilesIndexes,
                    ToGameVersionLatestFile),
                GameName = game.Name,
                CacheDate = mod.CacheDate
            };

            return result;
        }

        /// <summary>
        /// Each mod goes through MapToMod, so a null element or a mod whose game is unknown throws
        /// and no partial list is returned.
        /// </summary>
        public List<Domain.Mods.Mod> MapToModList(List<Server.Contract.Mods.Mod> mods)
        {
            var result = new List<Domain.Mods.Mod>();
            foreach (var mod in mods)
            {
                var modResult = MapToMod(mod);

                if (modResult != null)
                {
                    result.Add(modResult);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a new list in source order; a null source gives an empty list, and null items are
        /// still passed to the converter.
        /// </summary>
        public List<T> MapToGenericList<T, B>(List<B> list, Func<B, T> toPropertyMethod)
        {
            var result = new List<T>();

            if (list != null)
            {
                foreach (var item in list)
                {
                    result.Add(toPropertyMethod(item));
                }
            }

            return result;
        }

        /// <summary>
        /// Screenshots keep their order, null entries are skipped and each is passed false for
        /// isDefault; the logo, when present, is appended last with true. Example: two screenshots
        /// and a logo give three attachments, with only the third marked default.
        /// </summary>
        private List<ModAttachment> GetAddonAttachmentFromScreenshotsAndLogo(List<Server.Contract.Mods.ModAttachment> screenShots, Server.Contract.Mods.ModAttachment logo)
        {
            var attachments = new List<ModAttachment>();

            if (screenShots != null)
            {
                foreach (var screenShot in screenShots)
                {
                    if (screenShot != null)
                    {
                        attachments.Add(this.ToAddonAttachment(screenShot, false));
                    }
                }
            }

            if (logo != null)
            {
                attachments.Add(this.ToAddonAttachment(logo, true));
            }

            return attachments;
        }

        private ModAttachment ToAddonAttachment(Server.Contract.Mods.ModAttachment modAttachment, bool isDefault)
        {
            return new ModAttachment(modAttachment.Id, modAttachment.Description, isDefault, modAttachment.ThumbnailUrl, modAttachment.Title, modAttachment.Url);
        }

        /// <summary>
        /// Only the Id and IconUrl of the contract category are carried over.
        /// </summary>
        private Domain.Mods.ModCategory ToAddonCategory(Server.Contract.Mods.ModCategory moCategory)
        {
            return new Domain.Mods.ModCategory(moCategory.Id, moCategory.IconUrl);
        }

        /// <summary>
        /// Version, file id, release type and mod loader are copied; the file status is always left
        /// null.
        /// </summary>
        private GameVersionLatestFile ToGameVersionLatestFile(LatestFilesIndexes index)
        {
            return new GameVersionLatestFile(
                index.GameVersion,
                index.FileId,
                index.ReleaseType,
                fileStatus: null,
                modLoader: index.ModLoader);
        }

        /// <summary>
        /// Returns the first section whose GameCategoryId equals classId, or null when the sections
        /// are null or none matches.
        /// </summary>
        private CategorySection GetCategoriesFromGameCategorySectionsSections(IEnumerable<CategorySection> categorySections, int classId)
        {
            if (categorySections != null)
            {
                foreach (var session in categorySections)
                {
                    if (classId == session.GameCategoryId)
                        return session;
                }
            }

            return null;
        }

        /// <summary>
        /// Both file conversions delegate entirely to the model mapper.
        /// </summary>
        public Dratavo.Domain.Mods.Files.ModFile MapToAddonFile(Server.Contract.Mods.Files.ModFile modFile)
        {
            return this._modelMapper.Map<ModFile>(modFile);
        }

        public List<Dratavo.Domain.Mods.Files.ModFile> MapToAddonFileList(List<Server.Contract.Mods.Files.ModFile> data)
        {
            return this._modelMapper.Map<List<ModFile>>(data);
        }
    }
}
