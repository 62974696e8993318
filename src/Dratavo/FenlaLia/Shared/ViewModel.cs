/*
 * Base view model that keeps property values in a dictionary keyed by property name, with the name
 * read from lambda expressions, and raises PropertyChanged when Set changes a value. At
 * construction it reads the EffectsCommand attributes on the concrete type's properties into a
 * list of property-to-command links. Commands registered later by name get RaiseCanExecuteChanged
 * whenever a linked property is set. A link that names an unregistered command has no effect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace Dratavo.FenlaLia.Shared
{
	public abstract class ViewModel : IViewModel, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private Dictionary<string, object> viewModelProperties;
		private List<EffectCommand> effectCommands;
		private readonly Dictionary<string, RelayCommandBase> setCommands;

		protected ViewModel()
		{
			effectCommands = new List<EffectCommand>();
			setCommands = new Dictionary<string, RelayCommandBase>();
			viewModelProperties = new Dictionary<string, object>();

			// TypeDescriptor.GetProperties(this) sees the derived type's properties here, because
			// the runtime type is already the final type during the base constructor.
			InitializeCommandChangeNotification();
		}

		#region Property Set/Get

		private void _OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}

		protected void OnPropertyChanged<T>(Expression<Func<T>> path)
		{
			var propertyName = GetPropertyName(path);
			this._OnPropertyChanged(propertyName);
		}

		protected T Get<T>(Expression<Func<T>> path)
		{
			return Get(path, default(T));
		}

		/// <summary>
		/// The first read of a name stores defaultValue, so later calls return that stored value
		/// even if they pass a different default.
		/// </summary>
		protected virtual T Get<T>(Expression<Func<T>> path, T defaultValue)
		{
			var propertyName = GetPropertyName(path);
			if (viewModelProperties.ContainsKey(propertyName))
				return (T)viewModelProperties[propertyName];

			viewModelProperties.Add(propertyName, defaultValue);
			return defaultValue;
		}

		/// <summary>
		/// Compares against the stored value, and Get also seeds the default on a first read.
		/// Example: setting 5 over a stored 5 does nothing unless forceUpdate is true.
		/// </summary>
		protected virtual void Set<T>(T value, Expression<Func<T>> path, bool forceUpdate = false)
		{
			var current = Get(path);
			var propertyName = GetPropertyName(path);
			if (!Equals(value, current) || forceUpdate)
			{
				viewModelProperties[propertyName] = value;
				OnPropertyChanged(path);
				InvokeCommandCanExecuteChanged(propertyName);
			}
		}

		/// <summary>
		/// Accepts () =&gt; Prop and also a body wrapped in a conversion, such as a boxing cast, by
		/// unwrapping the UnaryExpression operand.
		/// </summary>
		protected static string GetPropertyName<T>(Expression<Func<T>> expression)
		{
			if (expression == null)
				throw new ArgumentNullException("expression");

			var body = expression.Body;
			var memberExp = body as MemberExpression
			                ?? (MemberExpression) ((UnaryExpression) body).Operand;

			return memberExp.Member.Name;
		}

		#endregion

		#region Commands

		/// <summary>
		/// Invokes the CanExecuteChanged event of all commands triggered by ViewModel-properties
		/// </summary>
		protected virtual void InvokeCommandCanExecuteChanged(string propertyName)
		{
			// An attribute with no command name refreshes every registered command. A named one
			// refreshes only that command, and only if it is registered.
			foreach (EffectCommand cmd in effectCommands)
			{
				if (cmd.PropertyName == propertyName)
				{
					if (cmd.CommandName != null)
					{
						if (setCommands.ContainsKey(cmd.CommandName))
							setCommands[cmd.CommandName].RaiseCanExecuteChanged();
					}
					else
					{
						foreach (var keyValuePair in setCommands)
						{
							keyValuePair.Value.RaiseCanExecuteChanged();
						}
					}
				}
			}
		}

		/// <summary>
		/// Crawls through all ViewModel-properties (those with the attribute "EffectsCommand") 
		/// </summary>
		private void InitializeCommandChangeNotification()
		{
			// get properties
			var propertyDescriptorsWithAttributes = TypeDescriptor
				.GetProperties(this)
				.Cast<PropertyDescriptor>()
				.Where(d => d.Attributes[typeof(EffectsCommandAttribute)] != null)
				.ToList();

			foreach (var descriptor in propertyDescriptorsWithAttributes)
				foreach (Attribute attribute in descriptor.Attributes)
				{
					// Each EffectsCommand attribute found on the property becomes one
					// property-to-command entry.
					if (attribute is EffectsCommandAttribute)
					{
						var effectCommand =
							new EffectCommand
							{
								PropertyName = descriptor.Name,
								CommandName = (attribute as EffectsCommandAttribute).CommandName
							};
						effectCommands.Add(effectCommand);
					}
				}
		}

		protected void RegisterCommand<T>(Expression<Func<T>> commandExpression, T command) where T : RelayCommandBase
		{
			if (command == null)
				throw new ArgumentNullException("command");

			var commandName = GetPropertyName(commandExpression);
			// Indexer assignment replaces an earlier command under the same name instead of
			// throwing.
			setCommands[commandName] = command;
		}

		private class EffectCommand
		{
			internal string PropertyName { get; set; }

			internal string CommandName { get; set; }
		}

		#endregion
	}
}
