/*
 * Exposes one shared instance of T per closed generic type, built once through T's parameterless
 * constructor.
 */
namespace Dratavo.Common.Base
{
    public class BaseSingleton<T> where T : class, new()
    {
        #region Fields

        private static readonly T _instance = new T();

        #endregion Fields

        #region Constructors

        public BaseSingleton()
        {
        }

        #endregion Constructors

        #region Properties

        public static T Instance => _instance;

        #endregion Properties
    }
}
