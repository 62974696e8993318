/*
 * A message-only exception type that adds no fields of its own.
 */
using System;

namespace Dratavo.Domain.Mods.Files.Integrity
{
	public class ModFileIntegrityCheckFailedException : Exception
	{
		public ModFileIntegrityCheckFailedException(string msg) : base(msg)
		{
		}
	}
}
