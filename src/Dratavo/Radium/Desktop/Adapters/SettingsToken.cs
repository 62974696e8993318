using System.Runtime.CompilerServices;
namespace Dratavo.Radium.Desktop.Adapters
{
    /// <summary>
    /// A reference to a settings state. Can invalidate out quickly.
    /// </summary>
    public class SettingsToken
    {
        /// <summary>
        /// Volatile so a reader on another thread sees the flip to false without taking a lock; the
        /// flag only ever goes from true to false.
        /// </summary>
        private volatile bool _isValid;
        public bool IsValid {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _isValid; }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Invalidate()
        {
            _isValid = false;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SettingsToken()
        { _isValid = true;
        }
    }
}
