using System.ComponentModel;
using Dratavo.Radium.Enumerations;

namespace Dratavo.Radium.Addons
{
    /// <summary>
    /// Common functionality for any 'Task', but very focused on the Downloads feature
    /// </summary>
    public interface IDownloadTask : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the ID of the Task
        /// </summary>        
        int ID { get; }

        /// <summary>
        /// Gets an embedded WPF string pointing to the image for the type
        /// </summary>
        string KindIconPath { get; }

        /// <summary>
        /// Gets a name for the specific task
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets a description for the specific task, may be different from its name
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the progress of the Task
        /// </summary>
        int Progress { get; }

        /// <summary>
        /// Gets a display-ready action taken by the Task, will be displayed in the guis
        /// </summary>
        string StatusText { get; }

        /// <summary>
        /// Gets a value indicating whether this download task is cancellable (currently)
        /// </summary>
        bool IsCancellable { get; }

        /// <summary>
        /// Gets or sets the install or update state of the Task
        /// </summary>
        EInstallState State { get; set; }

        /// <summary>
        /// Gets when the Task was added to Download Status
        /// </summary>
        System.DateTime DownloadDate { get; }

        /// <summary>
        /// Gets a long integer that can be used to sort the item :-/
        /// </summary>
        long StatusSort { get; }

        /// <summary>
        /// Gets the empty value of the task.
        /// </summary>
        string Empty { get; }

        /// <summary>
        /// Cancels the download.
        /// </summary>
        void CancelDownload();
    }
}
