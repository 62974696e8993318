/*
 * Reads display text for an enum value from attributes on its declaring field, which reflection
 * finds through the name that ToString returns; each method takes only the first attribute of its
 * kind.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Dratavo.Common.Extensions
{
	public static class EnumExtensions
	{
		public static string GetEnumDescription(this Enum value)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			// Get the Description attribute value for the enum value
			FieldInfo fi = value.GetType().GetField(value.ToString());
			// Description wins over XmlEnum, so a field carrying both yields the Description text.
			DescriptionAttribute[] attributes = fi.GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];
			if (attributes != null && attributes.Length > 0)
			{
				return attributes[0].Description;
			}

			XmlEnumAttribute[] xmlAttributes = fi.GetCustomAttributes(typeof(XmlEnumAttribute), false) as XmlEnumAttribute[];
			if (xmlAttributes != null && xmlAttributes.Length > 0)
			{
				return xmlAttributes[0].Name;
			}

			// If we have no description attribute, just return the ToString of the enum
			return value.ToString();
		}

		/// <summary>
		/// Unlike GetEnumDescription there is no fallback: a field without StringValueAttribute
		/// yields null rather than the enum name.
		/// </summary>
		public static String ToStringValue(this Enum value)
		{
			var attributes = value.GetType().GetField(value.ToString())
				.GetCustomAttributes(typeof(StringValueAttribute), false) as StringValueAttribute[];
			if (attributes != null && attributes.Length > 0)
			{
				return attributes[0].StringValue;
			}
			return null;
		}
	}
}
