/*
 * Internal exception type that carries only a message and adds no other members.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Reflection.Emit;

namespace Dratavo.Radium.Mods
{
	internal class JsonSerializationException : Exception
	{
		public JsonSerializationException(string message) : base(message) { }
	}
}
