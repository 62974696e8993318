/*
 * Wraps RelayCommandBase so a typed parameter is enumerated and cast element by element into a
 * List<T>, which the base CanExecute and Execute then receive.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.FenlaLia.Shared
{
	public class ListRelayCommand<T> : RelayCommandBase
	{
		public bool CanExecute(T parameter)
		{
			var parameters = GenerateListParameter(parameter);
			return base.CanExecute(parameters);
		}

		public void Execute(T parameter)
		{
			var parameters = GenerateListParameter(parameter);
			base.Execute(parameters);
		}

		private static List<T> GenerateListParameter(object parameter)
		{
			// A null parameter is passed on as null, not as an empty list.
			if (parameter == null)
				return null;

			var enumerable = parameter as IEnumerable;
			return (from object t in enumerable select (T)t).ToList();
		}
	}
}
