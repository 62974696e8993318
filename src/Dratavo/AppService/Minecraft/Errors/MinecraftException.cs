/*
 * Defines exceptions whose reason string is the name of a MinecraftError member, passed on to
 * ReasonException. ModpackNotFoundException fixes that reason to ModpackNotFound, so callers give
 * only a message and, optionally, the inner exception.
 */
using System;
using Dratavo.Domain;
using Dratavo.Domain.Minecraft.ModLoader;
using Dratavo.Domain.Projects;
using Dratavo.Games.Minecraft;
using Dratavo.Domain.Projects.Files;
using Dratavo.Radium.Utilities;

namespace Dratavo.AppService.Minecraft.Errors
{
	public class MinecraftException : ReasonException
	{
		/// <summary>
		/// Enum.GetName returns null for a value with no named member, such as (MinecraftError)7,
		/// so that reason reaches the base as null.
		/// </summary>
		public MinecraftException(MinecraftError reason, string message)
			: base(Enum.GetName(typeof(MinecraftError), reason), message)
		{
		}

		public MinecraftException(Exception innerException, MinecraftError reason, string message)
			: base(innerException, Enum.GetName(typeof(MinecraftError), reason), message)
		{
		}
	}

	public class ModpackNotFoundException : MinecraftException
	{
		public ModpackNotFoundException(string message)
			: base(MinecraftError.ModpackNotFound, message)
		{
		}

		public ModpackNotFoundException(Exception innerException, string message)
			: base(innerException, MinecraftError.ModpackNotFound, message)
		{
		}
	}
}
