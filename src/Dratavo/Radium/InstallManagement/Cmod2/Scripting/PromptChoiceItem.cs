/*
 * One option offered by the script's choice prompt: JSEngine matches the user's answer against
 * Text and returns SourceObject, the script's own object for the option. Order and IsDefault raise
 * PropertyChanged when set; the other properties do not.
 */
namespace Dratavo.Radium.InstallManagement.Cmod2.Scripting
{
    using System.ComponentModel;
    #region Using Declarations
    #endregion

    public class PromptChoiceItem : INotifyPropertyChanged
    {
        private int order;
        private bool isDefault;
        public string Text { get; set; }
        /// <summary>
        /// Returned to the script unchanged when this option is picked.
        /// </summary>
        public object SourceObject { get; set; }

        public string Description { get; set; }

        public int Order
        {
            get { return this.order; }
            set
            {
                this.order = value;
                this.OnPropertyChanged("Order");
            }
        }

        public bool IsDefault
        {
            get { return this.isDefault; }
            set
            {
                this.isDefault = value;
                this.OnPropertyChanged("IsDefault");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
