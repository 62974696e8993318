/*
 * Lets a property carry one or more command names, with each distinct name counted as a separate
 * attribute instance.
 */
using System;

namespace Dratavo.FenlaLia.Shared
{
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
	public class EffectsCommandAttribute : Attribute
	{
		private readonly string _commandName;

		public string CommandName
		{
			get { return _commandName; }
		}

		public override object TypeId
		{
			// TypeId is keyed by the name, so uses with different names all stay on the member.
			// Unnamed uses fall back to the type and share one id.
			get { return (object)_commandName ?? GetType(); }
		}

		public EffectsCommandAttribute()
		{
		}

		public EffectsCommandAttribute(string commandName)
		{
			_commandName = commandName;
		}
	}
}
