/*
 * Gives each class T one shared instance, created when the closed generic type is initialized,
 * plus a PropertyChanged event that derived classes raise through OnPropertyChanged.
 */
using System;
using System.ComponentModel;

namespace Dratavo.Radium.InstallManagement.Cmod2
{
    public class BaseSingleton<T>: INotifyPropertyChanged
        where T : class, new()
    {

        #region Fields

        #region Private Fields

        /// <summary>
        /// Singleton Instance
        /// </summary>
        private readonly static T instance = new T();
        #endregion

        #endregion

        #region Properties

        #region Public Properties
        public static T Instance
        {
            get
            {
                return instance;
            }
        }
        #endregion

        #endregion

        #region INotifyPropertyChanged
        /// <summary>
        /// NonSerialized on the backing field keeps subscribers out of any serialized copy.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // The local copy keeps a handler that unsubscribes between the null test and the call
            // from causing a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
