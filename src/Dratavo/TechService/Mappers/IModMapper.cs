/*
 * Declares conversions from server-contract mods to domain mods, for one mod or a list, plus a
 * generic helper that maps each list element through a supplied function.
 */
using System;
using System.Collections.Generic;

using Dratavo.Server.Contract.Mods;
using Dratavo.Server.Contract.Mods.Files;

using ModCategory = Dratavo.Domain.Mods.ModCategory;
using ModFile = Dratavo.Domain.Mods.Files.ModFile;

namespace Dratavo.TechService.Mappers
{
    public interface IModMapper
    {
        Dratavo.Domain.Mods.Mod MapToMod(Dratavo.Server.Contract.Mods.Mod mod);

        List<Dratavo.Domain.Mods.Mod> MapToModList(List<Dratavo.Server.Contract.Mods.Mod> mods);

        List<T> MapToGenericList<T, B>(List<B> list, Func<B, T> toPropertyMethod);
    }
}
