/*
 * Builds domain Project objects from server Mod contracts and adds each one's category section
 * from the game found in IGameRepository. Nested collections go through IModelMapper or through
 * local converters via MapToGenericList, which turns null lists into empty ones. File mapping is
 * handed to IModelMapper unchanged.
 */
using System;
using System.Collections.Generic;
using Dratavo.Domain.Games;
using Dratavo.Domain.Projects;
using Dratavo.Domain.Projects.Files;
using Dratavo.Model.Mapping;
using Dratavo.Server.Contract.Mods;
using Dratavo.Server.Contract.Mods.Files;
using GameVersionLatestFile = Dratavo.Domain.Projects.GameVersionLatestFile;

namespace Dratavo.TechService.Mappers
{
    internal class ProjectMapper : IProjectMapper
    {
        private readonly IGameRepository _gameRepository;
        private readonly IModelMapper _modelMapper;

        public ProjectMapper(IGameRepository gameRepository, IModelMapper modelMapper)
        {
            _gameRepository = gameRepository;
            _modelMapper = modelMapper;
        }

        public Project MapToMod(Server.Contract.Mods.Mod mod)
        {
            if (mod == null)
            {
                throw new ArgumentNullException(nameof(mod));
            }

            // An unknown GameId aborts the mapping with ArgumentNullException, using the parameter
            // name "game".
            var game = _gameRepository.Get(mod.GameId);

            if (game == null)
            {
                throw new ArgumentNullException(nameof(game));
            }

            // mod.Links is dereferenced without a check, so it must not be null. CategorySection
            // is the game's section whose GameCategoryId equals mod.ClassId, or null.
            var projectMod = new Project()
            {
                Id = mod.Id,
                Name = mod.Name,
                Authors = _modelMapper.Map<IEnumerable<ProjectAuthor>>(mod.Authors),
                Attachments = GetAddonAttachmentFromScreenshotsAndLogo(mod.GalleryItems, mod.Logo),
                WebsiteUrl = mod.Links.WebsiteUrl,
                IssuesUrl = mod.Links.IssuesUrl,
                WikiUrl = mod.Links.WikiUrl,
                GameId = mod.GameId,
                Summary = mod.Summary,
                DefaultFileId = mod.MainFileId,
                DownloadCount = mod.DownloadCount,
                LatestFiles = _modelMapper.Map<List<ProjectFile>>(mod.LatestFiles),
                Categories = MapToGenericList<ProjectCategory, ModCategory>(mod.Categories, ToAddonCategory),
                Status = mod.Status,
                PrimaryCategoryId = mod.PrimaryCategoryId,
                CategorySection = GetCategoriesFromGameCategorySectionsSections(
                    game.CategorySections,
                    mod.ClassId),
                GameVersionLatestFiles =
                    MapToGenericList<GameVersionLatestFile, LatestFilesIndexes>(
                        mod.LatestFilesIndexes, ToGameVersionLatestFile),
                CacheDate = mod.CacheDate,
                AllowModDistribution = mod.AllowModDistribution,
                GroupId = mod.GroupId
            };

            return projectMod;
        }
        
        /// <summary>
        /// Each mod goes through MapToMod, so a single null mod or unknown game aborts the whole
        /// list with an exception.
        /// </summary>
        public List<Project> MapToModList(List<Server.Contract.Mods.Mod> mods)
        {
            if (mods == null)
            {
                throw new ArgumentNullException(nameof(mods));
            }
            var modsList = new List<Project>();
            foreach (var mod in mods)
            {
                var project = MapToMod(mod);
                if (project != null)
                {
                    modsList.Add(project);
                }
            }
            
            return modsList;
        }

        /// <summary>
        /// A null source list gives an empty list. Null items are passed to the converter
        /// unchanged, in source order.
        /// </summary>
        public List<T> MapToGenericList<T, B>(List<B> list, Func<B, T> toPropertyMethod)
        {
            var convertedList = new List<T>();
            if (list != null)
            {
                foreach (var item in list)
                {
                    convertedList.Add(toPropertyMethod(item));
                }
            }
            return convertedList;
        }

        /// <summary>
        /// Gallery items come first in their order, with nulls skipped, and the logo is appended
        /// last as the default. Two screenshots and a logo give three attachments, and only the
        /// last one has isDefault true.
        /// </summary>
        private List<ProjectAttachment> GetAddonAttachmentFromScreenshotsAndLogo(IEnumerable<GalleryItem> galleryItems, ModAttachment logo)
        {
            var modAttachments = new List<ProjectAttachment>();

            if (galleryItems != null)
            {
                foreach(var screenshot in galleryItems)
                {
                    if (screenshot == null)
                        continue;

                    modAttachments.Add(ToAddonAttachment(screenshot, false));
                }
            }

            if (logo != null)
            {
                modAttachments.Add(ToAddonAttachment(logo, true));
            }

            return modAttachments;
        }
        
        private ProjectAttachment ToAddonAttachment(ModAttachment modAttachment, bool isDefault)
        {
            return new ProjectAttachment(modAttachment.Id, modAttachment.Description, isDefault, modAttachment.ThumbnailUrl, modAttachment.Title, modAttachment.Url);
        }

        private ProjectAttachment ToAddonAttachment(GalleryItem galleryItem, bool isDefault)
        {
            return new ProjectAttachment(galleryItem.Id, galleryItem.Description, isDefault, galleryItem.ThumbnailUrl, galleryItem.Title, galleryItem.Url);
        }
        
        private ProjectCategory ToAddonCategory(ModCategory moCategory)
        {
            return new ProjectCategory(moCategory.Id, moCategory.IconUrl);
        }

        private GameVersionLatestFile ToGameVersionLatestFile(LatestFilesIndexes index)
        {
            // The fourth constructor argument is always null here.
            return new GameVersionLatestFile(index.GameVersion, index.FileId, index.ReleaseType, null, index.ModLoader);
        }
        
        /// <summary>
        /// Returns the first section whose GameCategoryId equals classId. Returns null if the
        /// sections are null or none match.
        /// </summary>
        private CategorySection GetCategoriesFromGameCategorySectionsSections(
            IEnumerable<CategorySection> categorySections, int classId)
        {
            if (categorySections != null)
            {
                foreach (var category in categorySections)
                {
                    if (classId == category.GameCategoryId)
                    {
                        return category;
                    }
                }
            }

            return null;
        }

        #region ProjectFile mapping 

        /// <summary>
        /// Single files and lists are both mapped by IModelMapper alone, with no game lookup.
        /// </summary>
        public ProjectFile MapToAddonFile(ModFile modFile)
        {
            return _modelMapper.Map<ProjectFile>(modFile);
        }
        
        public List<ProjectFile> MapToAddonFileList(List<ModFile> data)
        {
            return _modelMapper.Map<List<ProjectFile>>(data);
        }

        #endregion
    }
}
