/*
 * Builds a catalogue of one adapter instance's callable actions and events by reflection, then
 * dispatches calls by action name to that instance. The constructor gathers public instance
 * methods and events declared directly on T, keeps one action per name and stores both sets in
 * read-only dictionaries. Call looks up the action and invokes it with a map of parameter names to
 * values. Nothing is collected again after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Dratavo.Common;

namespace Dratavo.Radium.Desktop.Framework
{
	public class DesktopAdapterInfo<T> : IDesktopAdapterInfo
		where T : IDesktopAdapter
	{
		private class ActionDictionary : SafeReadOnlyDictionary<string, DesktopAdapterActionInfo>
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			public ActionDictionary(IEnumerable<DesktopAdapterActionInfo> actions, Func<DesktopAdapterActionInfo, string> keySelector)
				: base(actions, keySelector)
			{
			}
		}

		private class EventDictionary : SafeReadOnlyDictionary<string, DesktopAdapterEventInfo>
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			public EventDictionary(IEnumerable<DesktopAdapterEventInfo> events, Func<DesktopAdapterEventInfo, string> keySelector)
				: base(events, keySelector)
			{
			}
		}

		private readonly T _instance;

		private readonly string _name;

		private readonly ActionDictionary _actions;

		private readonly EventDictionary _events;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DesktopAdapterInfo(T instance)
		{
			_instance = instance;
			// Taken from the runtime type, which can be a subclass of T, whereas actions and
			// events come only from members declared on T itself.
			_name = instance.GetType().Name;
			_actions = new ActionDictionary(CollectActions(), (DesktopAdapterActionInfo a) => a.Name);
			_events = new EventDictionary(CollectEvents(_name, typeof(T)), (DesktopAdapterEventInfo e) => e.Name);
		}

		public string Name
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _name;
			}
		}

		public DesktopAdapterActionInfo[] Actions
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _actions.ToArray();
			}
		}

		public DesktopAdapterEventInfo[] Events
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _events.ToArray();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public object Call(string actionName, IDictionary<string, object> parameters)
		{
			if (string.IsNullOrWhiteSpace(actionName))
			{
				throw new ArgumentNullException("DAI262");
			}
			// A null result is treated as an unknown action name and reported with an exception.
			DesktopAdapterActionInfo desktopAdapterActionInfo = _actions[actionName];
			if (desktopAdapterActionInfo == null)
			{
				throw new ArgumentException(string.Format("DAI268", actionName, _name));
			}
			return desktopAdapterActionInfo.Call(_instance, parameters);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static IEnumerable<DesktopAdapterActionInfo> CollectActions()
		{
			Type type = typeof(T);
			IEnumerable<DesktopAdapterActionInfo> actions = GetActions(type);
			// Actions are keyed by name alone, so overloads fall into one group: Save(int) and
			// Save(string) make a group of two, log one error line, and only the first entry of
			// the group is kept.
			IGrouping<string, DesktopAdapterActionInfo>[] actionGroups = (from a in actions
				group a by a.Name).ToArray();
			StringBuilder stringBuilder = new StringBuilder();
			foreach (IGrouping<string, DesktopAdapterActionInfo> grouping in from g in actionGroups
				where g.Count() > 1
				select g)
			{
				stringBuilder.AppendLine(string.Format("DAI274", grouping.Key, type.Name));
			}
			string duplicateReport = stringBuilder.ToString();
			if (!string.IsNullOrWhiteSpace(duplicateReport))
			{
				Dratavo.Logging.Logger.Error(duplicateReport, null);
			}
			return from g in actionGroups
				select g.First();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static IEnumerable<DesktopAdapterActionInfo> GetActions(Type type)
		{
			// DeclaredOnly skips inherited methods, including those of object. IsSpecialName drops
			// property accessors, event add/remove methods and operators. Methods named Register,
			// and any carrying AdapterIgnoredAttribute (looked up with inherit set), are also left
			// out.
			IEnumerable<MethodInfo> source = type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);
			return from m in source
				where !m.IsSpecialName && m.Name != "Register" && !m.GetCustomAttributes(typeof(AdapterIgnoredAttribute), true).Any()
				select m into m
				select new DesktopAdapterActionInfo(m);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static IEnumerable<DesktopAdapterEventInfo> CollectEvents(string adapterName, Type type)
		{
			// Uses the same filtering as actions, except that EventFired is left out instead of
			// Register. Each event also receives the adapter name.
			IEnumerable<EventInfo> source = type.GetEvents(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);
			return from m in source
				where !m.IsSpecialName && m.Name != "EventFired" && !m.GetCustomAttributes(typeof(AdapterIgnoredAttribute), true).Any()
				select m into m
				select new DesktopAdapterEventInfo(adapterName, m);
		}
	}
}
