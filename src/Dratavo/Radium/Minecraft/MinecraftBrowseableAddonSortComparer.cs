/*
 * Orders browsable add-ons for a sorted view. The featured display index decides first. Add-ons
 * missing from the index map get int.MaxValue, so they follow every listed one. Ties then go
 * through each sort description in turn. Each value is read by a dotted property path and compared
 * as a number when both sides parse as double, otherwise as invariant-culture strings.
 */
#region USINGS

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Dratavo.Radium.Addons;

#endregion

namespace Dratavo.Radium.Minecraft
{
	public class MinecraftBrowseableAddonSortComparer : IComparer
	{
		/// <summary>
		/// Maps add-on ID to display index. It stays empty when no map is given, so every add-on
		/// then gets int.MaxValue and the sort descriptions alone decide.
		/// </summary>
		private Dictionary<int, int> _addonDisplayIndexItems = new Dictionary<int, int>();
		private string _lastStableSortPropertyName = null;
		private ListSortDirection _lastStableSortDirection;
		private SortDescriptionCollection _sortDescriptions;

		public MinecraftBrowseableAddonSortComparer(SortDescriptionCollection descriptions, Dictionary<int, int> featureList = null)
		{
			_sortDescriptions = descriptions;
			if (featureList != null)
				_addonDisplayIndexItems = featureList;
		}

		/// <summary>
		/// Returns 0 when either item is not a BrowsableAddon, so such items count as equal to
		/// everything.
		/// </summary>
		public int Compare(object x, object y)
		{
			BrowsableAddon firstAddon = x as BrowsableAddon;
			BrowsableAddon secondAddon = y as BrowsableAddon;
			if (firstAddon == null || secondAddon == null)
				return 0;

			// Example: with the map {10: 0, 20: 1}, ID 20 gets 1 and ID 30 gets int.MaxValue, so
			// 20 sorts before 30 whatever the sort descriptions say.
			int firstDisplayIndex = _addonDisplayIndexItems.ContainsKey(firstAddon.ID) ? _addonDisplayIndexItems[firstAddon.ID] : int.MaxValue;
			int secondDisplayIndex = _addonDisplayIndexItems.ContainsKey(secondAddon.ID) ? _addonDisplayIndexItems[secondAddon.ID] : int.MaxValue;

			if (firstDisplayIndex != secondDisplayIndex)
				return firstDisplayIndex.CompareTo(secondDisplayIndex);
			
			foreach (SortDescription sortDescription in _sortDescriptions)
			{
				Type firstValueType;
				object firstValue = FollowPropertyPath(firstAddon, sortDescription.PropertyName, out firstValueType);
				Type secondValueType;
				object secondValue = FollowPropertyPath(secondAddon, sortDescription.PropertyName, out secondValueType);
				double firstValueDouble;
				double secondValueDouble;
				int result;
				// A numeric compare keeps "9" before "10". A plain string compare would put "10"
				// first.
				if (double.TryParse(firstValue.ToString(), out firstValueDouble) && double.TryParse(secondValue.ToString(), out secondValueDouble))
				{
					result = firstValueDouble.CompareTo(secondValueDouble);
				}
				else
				{
					result = String.Compare(firstValue.ToString(), secondValue.ToString(), StringComparison.InvariantCulture);
				}

				// An equal result falls through to the next description. Descending negates the
				// result, so a result of -1 becomes 1.
				if (result != 0)
				{
					switch (sortDescription.Direction)
					{
						case ListSortDirection.Ascending:
							return result;
						case ListSortDirection.Descending:
							return -result;
					}
				}
			}

			return 0;
		}

		/// <summary>
		/// Splits the path on dots and reads each property from the previous value. For "A.B" it
		/// reads A from the add-on, then B from that value. It returns the last value and that
		/// property's declared type.
		/// </summary>
		public static object FollowPropertyPath(object value, string path, out Type propertyType)
		{
			Type currentType = value.GetType();

			foreach (string propertyName in path.Split('.'))
			{
				var property = currentType.GetProperty(propertyName);
				value = property.GetValue(value, null);
				currentType = property.PropertyType;
			}

			propertyType = currentType;
			return value;
		}
	}
}
