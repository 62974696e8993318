/*
 * Gives typed access to a non-generic WeakReference, so the target can still be collected while
 * this wrapper lives.
 */
using System;

namespace Dratavo.Common
{
    public class WeakReference<T>
    {
        readonly WeakReference _weak;

        public WeakReference( T value )
        {
            _weak = new WeakReference( value );
        }

        public bool TrackResurrection
        {
            get
            {
                return _weak.TrackResurrection;
            }
        }

        public bool IsAlive
        {
            get
            {
                return _weak.IsAlive;
            }
        }

        public T Target
        {
            get
            {
                return (T)_weak.Target;
            }
        }

        /// <summary>
        /// Reads Target once, so the out value stays reachable after the check; returns false when
        /// collected and also when the value equals default(T), e.g. 0 for int.
        /// </summary>
        public bool TryGetTarget( out T target )
        {
            target = Target;
            return !Utility.IsDefaultValue( target );
        }
    }
}
