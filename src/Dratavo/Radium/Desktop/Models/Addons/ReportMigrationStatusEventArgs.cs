/*
 * Event data holding a single migration flag that is set once in the constructor and cannot change
 * because its setter is private.
 */
using System;
using System.Runtime.CompilerServices;
using Dratavo.Radium.Desktop.Framework;

namespace Dratavo.Radium.Desktop.Models.Addons
{
    public class ReportMigrationStatusEventArgs : EventArgs, IDesktopAdapterModel
    {
        private bool _isMigration;

        public bool IsMigration
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _isMigration;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                _isMigration = value;
            }
        }

        /// <summary>
        /// Stores the flag exactly as passed. There is no parameterless constructor, so every
        /// instance states the flag explicitly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public ReportMigrationStatusEventArgs(bool isMigration)
        {
            IsMigration = isMigration;
        }
    }
}
