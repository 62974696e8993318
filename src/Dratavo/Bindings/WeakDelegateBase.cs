using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Dratavo.Bindings
{
    /// <summary>
    /// Base of the weak delegates: holds the target weakly and an open invoker
    /// (Action&lt;object, T1, ...&gt;) that takes the target as its first argument.
    /// A static method has no target and is always alive.
    /// </summary>
    public abstract class WeakDelegateBase
    {
        private readonly WeakReference _target;
        protected readonly Delegate _invoke;

        protected WeakDelegateBase(Delegate action)
        {
            if (action == null)
                throw new ArgumentNullException("action");
            _target = action.Target == null ? null : new WeakReference(action.Target);
            _invoke = CreateOpenInvoker(action.Method);
            Method = action.Method;
        }

        protected WeakDelegateBase(object target, Delegate invoke)
        {
            if (invoke == null)
                throw new ArgumentNullException("invoke");
            _target = target == null ? null : new WeakReference(target);
            _invoke = invoke;
        }

        /// <summary>The method of the delegate this was made from (null when made from an open invoker).</summary>
        public MethodInfo Method { get; private set; }

        public object Target
        {
            get { return _target == null ? null : _target.Target; }
        }

        public bool IsAlive
        {
            get { return _target == null || _target.IsAlive; }
        }

        private static Delegate CreateOpenInvoker(MethodInfo method)
        {
            ParameterExpression target = Expression.Parameter(typeof(object), "target");
            ParameterExpression[] args = method.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            Expression call = method.IsStatic
                ? Expression.Call(method, args)
                : Expression.Call(Expression.Convert(target, method.DeclaringType), method, args);
            Type type = Expression.GetActionType(new[] { typeof(object) }.Concat(args.Select(a => a.Type)).ToArray());
            return Expression.Lambda(type, call, new[] { target }.Concat(args)).Compile();
        }
    }

    /// <summary>
    /// Creates weak delegates.
    /// </summary>
    public static class WeakDelegate
    {
        public static WeakDelegate<T1> Create<T1>(Action<T1> action)
        {
            return new WeakDelegate<T1>(action);
        }

        public static WeakDelegate<T1, T2> Create<T1, T2>(Action<T1, T2> action)
        {
            return new WeakDelegate<T1, T2>(action);
        }

        /// <summary>
        /// A weak delegate to <paramref name="target"/> that calls the unbound <paramref name="invoke"/> with it.
        /// </summary>
        public static WeakDelegate<T1> Create<TTarget, T1>(TTarget target, Action<TTarget, T1> invoke)
        {
            return new WeakDelegate<T1>(target, new Action<object, T1>((t, a1) => invoke((TTarget)t, a1)));
        }

        public static WeakDelegate<T1, T2> Create<TTarget, T1, T2>(TTarget target, Action<TTarget, T1, T2> invoke)
        {
            return new WeakDelegate<T1, T2>(target, new Action<object, T1, T2>((t, a1, a2) => invoke((TTarget)t, a1, a2)));
        }
    }

    /// <summary>
    /// Turns an instance's event handler into a delegate that takes the instance as its first
    /// argument, so it holds no instance itself.
    /// </summary>
    public static class UnboundDelegate
    {
        public static Action<TTarget, object, TArgs> Create<TTarget, TArgs>(Func<TTarget, EventHandler<TArgs>> handler)
        {
            return (target, sender, e) => handler(target)(sender, e);
        }
    }
}
