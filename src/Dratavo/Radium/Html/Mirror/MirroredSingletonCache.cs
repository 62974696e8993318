/*
 * Finds, once per process, every type marked with MirroredSingletonAttribute in loaded assemblies
 * whose full name starts with "Dratavo". It hands out a type's singleton by reading that type's
 * public static Instance property through reflection. The shared cache, the type list and the name
 * list are each built lazily. The name list is built from the type list, so reading it also starts
 * the scan, and Initialize just reads the types to run the scan early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Dratavo.Common;
using Dratavo.Common.Extensions;

namespace Dratavo.Radium.Html.Mirror
{
	public class MirroredSingletonCache
	{
		#region Fields

		private static readonly Lazy<MirroredSingletonCache> _instance;

		private readonly Lazy<Type[]> _mirroredSingletonTypes = new Lazy<Type[]>( FindAllMirroredSingletonTypes );

		private readonly Lazy<string[]> _mirroredSingletonNames;

		#endregion

		#region Constructors
		static MirroredSingletonCache()
		{
			_instance = new Lazy<MirroredSingletonCache>(() => new MirroredSingletonCache());
		}

		private MirroredSingletonCache()
		{
			_mirroredSingletonNames = new Lazy<string[]>(
				() => MirroredSingletonTypes
					.Select(x => x.Name)
					.Distinct()
					.ToArray()
			);
		}

		#endregion

		#region Properties

		public static MirroredSingletonCache Instance { get { return _instance.Value; } }

		public Type[] MirroredSingletonTypes { get { return _mirroredSingletonTypes.Value; } }

		public string[] MirroredSingletonNames { get { return _mirroredSingletonNames.Value; } }

		#endregion

		#region Public Methods

		public void Initialize()
		{
			//Force initialization
			var types = MirroredSingletonTypes;
		}

		public object this[string mirroredSingletonName]
		{
			get
			{
				// Matches on the simple name, not the full name, so if marked types in different
				// namespaces share a name, the first one in scan order wins; an unknown name
				// returns null.
				var type = MirroredSingletonTypes.FirstOrDefault(t => t.Name == mirroredSingletonName);
				if (type == default(Type)) return null;

				// FlattenHierarchy lets a static Instance declared on a base class be found; a
				// type with no public static Instance yields null.
				var instanceProperty = type.GetProperty("Instance", BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.Static);
				if (instanceProperty == default(PropertyInfo)) return null;

				return instanceProperty.GetValue(null);
			}
		}

		#endregion

		#region Private Methods

		private static Type[] FindAllMirroredSingletonTypes()
		{
			var result = new List<Type>();
			try
			{
				foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.FullName.StartsWith("Dratavo")))
				{
					try
					{
						result.AddRange(assembly.GetTypesWithAttribute<MirroredSingletonAttribute>(true));
					}
					catch (ReflectionTypeLoadException ex)
					{
						Logging.Logger.Error(ex, "MirroredSingleton type load failure in " + assembly.FullName, ex.LoaderExceptions);
						try
						{
							// A partly failed load still reports the types that did load through
							// ex.Types, so the marked ones among them are kept instead of dropping
							// the whole assembly.
							result.AddRange(ex.Types.GetTypesWithAttribute<MirroredSingletonAttribute>(true));
						}
						catch (Exception exIn)
						{
							Logging.Logger.Error(exIn);
						}
					}
					catch (Exception ex)
					{
						Logging.Logger.Error(ex);
					}
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.Error(ex, "Failed find mirrored singleton types");
				return new Type[] { };
			}
			return result.ToArray();
		}

		#endregion
	}
}
