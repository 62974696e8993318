using System;

namespace Dratavo.Bindings
{
    /// <summary>
    /// Represents a weak-referenced delegate that can currently accept 1 argument.
    /// </summary>
    /// <typeparam name="T1">The first parameter's type.</typeparam>
    public class WeakDelegate<T1> : WeakDelegateBase
    {
        public WeakDelegate(Delegate action)
            : base(action)
        {
        }

        internal WeakDelegate(object target, Delegate invoke)
            : base(target, invoke)
        {
        }

        /// <summary>
        /// Fire-and-forget form of TryInvoke; the result saying whether the target was still alive
        /// is dropped.
        /// </summary>
        public void Invoke(T1 arg1)
        {
            TryInvoke(arg1);
        }

        public bool TryInvoke(T1 arg1)
        {
            // Target is read into a local before IsAlive is checked, so the strong reference keeps
            // the object alive between the check and the call.
            object target = Target;
            if (!IsAlive)
                return false;

            ((Action<object, T1>)_invoke)(target, arg1);
            return true;
        }
    }

    /// <summary>
    /// Represents a weak-referenced delegate that can currently accept 2 arguments.
    /// </summary>
    /// <typeparam name="T1">The first parameter's type.</typeparam>
    /// <typeparam name="T2">The second parameter's type.</typeparam>
    public class WeakDelegate<T1, T2> : WeakDelegateBase
    {
        public WeakDelegate(Delegate action)
            : base(action)
        {
        }

        internal WeakDelegate(object target, Delegate invoke)
            : base(target, invoke)
        {
        }

        public void Invoke(T1 arg1, T2 arg2)
        {
            TryInvoke(arg1, arg2);
        }

        public bool TryInvoke(T1 arg1, T2 arg2)
        {
            // Held in a local first so the target cannot be collected after IsAlive returns true
            // but before the invoke runs.
            object target = Target;
            if (!IsAlive)
                return false;

            ((Action<object, T1, T2>)_invoke)(target, arg1, arg2);
            return true;
        }
    }
}
