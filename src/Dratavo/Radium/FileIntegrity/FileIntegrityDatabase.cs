/*
 * Process-wide local store of FileIntegrityCheck records keyed by string, reached through one
 * shared Instance. It adds no logic of its own; its overrides only name the storage for the base
 * local database.
 */
using System;
using Dratavo.Radium.Base;
using Dratavo.Common.IO;
using Dratavo.Radium.UI;
using Dratavo.Common.Net;
using Dratavo.Common.Async;
using Dratavo.Radium;
using Dratavo.Common.Windows;
using Dratavo.Common.Exceptions;
using Dratavo.Radium.Cloud;
using Dratavo.Logging;
using Dratavo.Radium.Networking;
using Dratavo.Radium.Install;
using Dratavo.Radium.Properties;
using Dratavo.Hashing;
using Dratavo.AddOns;
using Dratavo.Radium.Loc;
using Dratavo.UpdaterCore;
using Dratavo.Radium.Games;
using Dratavo.Radium.Addons;
using Dratavo.Radium.NewsManager;
using Dratavo.Extensions;
using Dratavo.Common.Extensions;
using Dratavo.Common;
using Dratavo.Radium.Interop;
using Dratavo.Radium.LauncherService;
using System.Windows.Threading;
using Dratavo.Common.Controls;

namespace Dratavo.Radium.FileIntegrity
{
    public class FileIntegrityDatabase : BaseLocalDatabase<String, FileIntegrityCheck>
    {
        /// <summary>
        /// Created eagerly when the type initializes, so every caller of Instance gets the same
        /// object.
        /// </summary>
        private static readonly FileIntegrityDatabase _instance = new FileIntegrityDatabase();

        public static FileIntegrityDatabase Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// The base class is given "FileIntegrityStatus" as the file name and "Data" as the
        /// relative directory for this store.
        /// </summary>
        protected override string Filename
        {
            get
            {
                return "FileIntegrityStatus";
            }
        }

        protected override string RelativeDirectoryPath
        {
            get
            {
                return "Data";
            }
        }
    }
}
