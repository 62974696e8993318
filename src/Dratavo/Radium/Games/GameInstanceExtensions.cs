/*
 * Filters game instances to those whose runtime type has exactly the given type's full name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Radium.Games
{
	public static class GameInstanceExtensions
	{
		public static IEnumerable<T> OfType<T>(this IEnumerable<T> instances, Type type) where T : IGameInstance
		{
			// A null type disables filtering.
			if (type == null)
			{
				return instances;
			}

			return instances.Where(i => i.GetType().FullName == type.FullName);
		}
	}
}
