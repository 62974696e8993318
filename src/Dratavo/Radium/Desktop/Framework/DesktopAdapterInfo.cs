/*
 * Wraps reflected adapter methods and events so callers can invoke methods with values keyed by
 * parameter name and subscribe to events through a generic proxy. DesktopAdapterActionInfo matches
 * each method parameter to a dictionary entry, converts it to the parameter's type, marks omitted
 * optional parameters as missing, and then calls the method by reflection. DesktopAdapterEventInfo
 * derives a proxy type from the event's argument type once and caches it. Each CreateProxy
 * instance can then be attached to a target object. Parameter arrays and proxy types are computed
 * on first use through Lazy fields and reused afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Dratavo.Logging;

namespace Dratavo.Radium.Desktop.Framework
{
    /// <summary>
    /// Marker attribute with no members; only its presence on a member carries meaning.
    /// </summary>
    public class AdapterIgnoredAttribute : Attribute
    {
    }

    public static class DesktopAdapterInfo
    {
        /// <summary>
        /// Lets the compiler infer T from the argument, so callers write Create(adapter) instead of
        /// spelling out the generic type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DesktopAdapterInfo<T> Create<T>(T instance) where T : IDesktopAdapter
        {
            return new DesktopAdapterInfo<T>(instance);
        }
    }

    /// <summary>
    /// The debugger shows DebugInfo for instances of this class instead of the default type name.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{DebugInfo}")]
    public class DesktopAdapterActionInfo
    {
        private readonly MethodInfo method;
        /// <summary>
        /// Lazy defers GetParameters until first use and then returns the same array, so every
        /// caller of ParameterInfos shares one array instance.
        /// </summary>
        private readonly Lazy<ParameterInfo[]> parameterInfosLazy;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DesktopAdapterActionInfo(MethodInfo methodInfo)
        {
            if (methodInfo == null)
                throw new ArgumentNullException("methodInfo");

            method = methodInfo;
            parameterInfosLazy = new Lazy<ParameterInfo[]>(() => method.GetParameters());
        }

        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return method.Name; }
        }

        public bool IsStatic
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return method.IsStatic; }
        }

        public Type ReturnType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return method.ReturnType; }
        }

        public ParameterInfo[] ParameterInfos
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return parameterInfosLazy.Value; }
        }

        public IEnumerable<string> ParameterNames
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ParameterInfos.Select(x => x.Name); }
        }

        /// <summary>
        /// Resolves the arguments from the name-keyed dictionary, then invokes the method on
        /// instance, which is ignored when the method is static.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Call(object instance, IDictionary<string, object> parameterValues)
        {
            var matchedValues = GetParameterValues(parameterValues);
            // A parameterless method gets null rather than an empty array. Optional parameters
            // carry Type.Missing, which reflection replaces with their declared default.
            return method.Invoke(instance, matchedValues.Length > 0 ? matchedValues.Select(p => p.Value).ToArray() : null);
        }

        /// <summary>
        /// Pairs a parameter with its value. It keeps a separate missing flag so that an explicitly
        /// supplied null stays distinct from an omitted argument.
        /// </summary>
        private class ParameterValue
        {
            private readonly ParameterInfo parameter;
            private readonly object value;
            private bool isMissing;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ParameterValue(ParameterInfo parameter, object value)
            {
                this.parameter = parameter;
                this.value = value;
            }

            public ParameterInfo Parameter
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return parameter; }
            }

            public object Value
            {
                // Type.Missing is returned for omitted optional parameters so that Invoke applies
                // the parameter's default instead of passing null.
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return isMissing ? Type.Missing : value; }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static ParameterValue CreateMissing(ParameterInfo parameter)
            {
                var missing = new ParameterValue(parameter, null);
                missing.isMissing = true;
                return missing;
            }
        }

        /// <summary>
        /// Walks the parameters in declaration order, so the result lines up positionally with the
        /// method signature. Dictionary entries that match no parameter name are ignored. A null
        /// dictionary only goes unnoticed when the method has no parameters.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ParameterValue[] GetParameterValues(IDictionary<string, object> parameterValues)
        {
            var results = new List<ParameterValue>();
            foreach (var p in ParameterInfos)
            {
                object suppliedValue;
                // Name matching uses the supplied dictionary's own key comparer, so case
                // sensitivity depends on how the caller built it.
                if (parameterValues.TryGetValue(p.Name, out suppliedValue))
                {
                    var converted = ConvertValue(suppliedValue, p.ParameterType);
                    results.Add(new ParameterValue(p, converted));
                }
                else if (p.IsOptional)
                {
                    // An omitted optional parameter still takes a slot, because Invoke needs one
                    // entry per parameter.
                    results.Add(ParameterValue.CreateMissing(p));
                }
                else
                {
                    // A required parameter with no entry aborts the call before anything is
                    // invoked.
                    throw new Exception("missing required parameter style #516233 " + p.Name + " for method " + method.Name);
                }
            }

            return results.ToArray();
        }

        private static readonly Dictionary<string, object> cache = new Dictionary<string, object>();
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static object ConvertValue(object value, Type type)
        {
            try
            {
                return TypeConverter.ConvertType(value, type);
            }
            catch (Exception ex)
            {
                // Wraps any conversion failure with the target type's full name and keeps the
                // original as the inner exception.
                throw new Exception("unable to convert to type style #999237 " + type.FullName, ex);
            }
        }

        /// <summary>
        /// Like DebugInfo but adds the parameter count. For example, an action named Play with two
        /// parameters gives "[parameter action:Play, count:2]".
        /// </summary>
        public string AddlDebugInfo
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var sb = new StringBuilder("[parameter action:");
                sb.Append(Name);
                sb.Append(", count:");
                sb.Append(ParameterInfos.Length);
                sb.Append("]");
                return sb.ToString();
            }
        }

        public string DebugInfo
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var sb = new StringBuilder("[parameter action:");
                sb.Append(Name);
                sb.Append("]");
                return sb.ToString();
            }
        }
    }

    /// <summary>
    /// Describes one reflected event and builds proxies that forward its firings as
    /// EventProxyEventArgs.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{DebugInfo}")]
    public class DesktopAdapterEventInfo
    {
        private readonly EventInfo reflectedEvent;
        private readonly Lazy<Type> proxyTypeLazy;
        private readonly string key;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DesktopAdapterEventInfo(string adapterName, EventInfo eventInfo)
        {
            if (eventInfo == null)
                throw new ArgumentNullException("eventInfo");

            reflectedEvent = eventInfo;
            // For example, adapter "Voice" and event "Changed" give the key
            // "Voice_EventInfo::Changed", which is also handed to every proxy built here.
            key = adapterName + "_EventInfo::" + eventInfo.Name;
            proxyTypeLazy = new Lazy<Type>(() =>
            {
                // A failed lookup is logged and yields null. Lazy caches that null, so every later
                // ProxyType read and CreateProxy call returns null without retrying.
                try
                {
                    var eventArgsType = ReflectionUtility.GetEventArgsType(reflectedEvent);
                    return typeof (ReflectionEventProxy<>).MakeGenericType(new[] {eventArgsType});
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    return null;
                }
            });
        }

        public string Key
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return key; }
        }

        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return reflectedEvent.Name; }
        }

        public Type ProxyType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return proxyTypeLazy.Value; }
        }

        /// <summary>
        /// Unlike ProxyType, this repeats the lookup on every call and has no catch, so failures
        /// reach the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Type GetEventArgsType()
        {
            return ReflectionUtility.GetEventArgsType(reflectedEvent);
        }

        /// <summary>
        /// Attaches the proxy's delegate to the target's event, then forwards the proxy's
        /// EventFired to eventHandler. Reflection rejects a delegate whose type doesn't match the
        /// event, which is why proxies come from CreateProxy for this same event.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddEventHandler(IReflectionEventProxy proxy, object target, EventHandler<EventProxyEventArgs> eventHandler)
        {
            reflectedEvent.AddEventHandler(target, proxy.EventHandlerDelegate);
            proxy.EventFired += eventHandler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IReflectionEventProxy CreateProxy()
        {
            // Callers must handle null, returned when the proxy type could not be built.
            var proxyType = ProxyType;
            if (proxyType == null) return null;
            // Passes the event and its key to the proxy type's constructor, so that constructor
            // must accept those two arguments.
            return (IReflectionEventProxy) Activator.CreateInstance(proxyType, reflectedEvent, Key);
        }

        public string DebugInfo
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return "[parameter event:" + Name + "]"; }
        }
    }
}
