/*
 * Reflection helpers that attach a handler to an event and read an event's argument type.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Dratavo.Radium.Desktop.Framework
{
	public static class ReflectionUtility
	{
		public class MethodInvokationInfo
		{
			public string Name
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get;
				[MethodImpl(MethodImplOptions.NoInlining)]
				set;
			}

			public MethodInfo MethodInfo
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get;
				[MethodImpl(MethodImplOptions.NoInlining)]
				set;
			}

			public ConcurrentDictionary<string, ParameterInfo> Parameters
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get;
				[MethodImpl(MethodImplOptions.NoInlining)]
				set;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void AddEventHandler(this EventInfo eventInfo, object instance, MethodInfo handlerMethodInfo)
		{
			// The delegate is bound to the same object whose event receives it. handlerMethodInfo
			// must therefore be an instance method callable on that object, with a signature
			// matching the handler type.
			Delegate @delegate = Delegate.CreateDelegate(eventInfo.EventHandlerType, instance, handlerMethodInfo);
			eventInfo.AddEventHandler(instance, @delegate);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static System.Type GetEventArgsType(this EventInfo eventInfo)
		{
			// Takes the second parameter of the handler delegate's Invoke method, so
			// EventHandler<TArgs> yields TArgs. A delegate with fewer than two parameters throws.
			return eventInfo.EventHandlerType.GetMethod("Invoke").GetParameters()[1].ParameterType;
		}
	}
}
