/*
 * Maps server contract mods to domain projects, singly or as a list, and turns a list of B into a
 * list of T with a supplied Func<B,T>.
 */
using Dratavo.Domain.Projects;
using System;
using System.Collections.Generic;

namespace Dratavo.TechService.Mappers {
	public interface IProjectMapper {
		Project MapToMod(Dratavo.Server.Contract.Mods.Mod mod);
		List<Project> MapToModList(List<Dratavo.Server.Contract.Mods.Mod> mods);
		List<T> MapToGenericList<T,B>(List<B> list, Func<B,T> toPropertyMethod);
	}
}
