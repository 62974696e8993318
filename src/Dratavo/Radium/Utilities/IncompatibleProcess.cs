/*
 * Describes one process that the application treats as incompatible, and decides whether a running
 * Process is that one. A process matches by exact name or by a window-title prefix, both ignoring
 * case. The identifiers, message, warning frequency and compatibility level are only stored here
 * for callers to read. The two match lists can only be written, and are copied into
 * case-insensitive sets when assigned.
 */
using Dratavo.Radium.Enumerations;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Dratavo.Radium.Utilities
{
  public class IncompatibleProcess
  {
    private string _identifier;
    private string _longIdentifier;
    /// <summary>
    /// Stays null until ProcessNames is assigned, and then IsMatch skips the name test.
    /// </summary>
    private HashSet<string> _processNames;
    /// <summary>
    /// Holds title prefixes, not whole titles; stays null until MainWindowTitles is assigned.
    /// </summary>
    private HashSet<string> _mainWindowTitles;
    private string _message;
    private EWarningFrequency _warningFrequency;
    private ECompatibilityLevel _compatibilityLevel;

    public string Identifier
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return _identifier; }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set { _identifier = value; }
    }

    public string LongIdentifier
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return _longIdentifier; }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set { _longIdentifier = value; }
    }

    public string[] ProcessNames
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      set { _processNames = new HashSet<string>( value, StringComparer.InvariantCultureIgnoreCase ); }
    }

    public string[] MainWindowTitles
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      set { _mainWindowTitles = new HashSet<string>( value, StringComparer.InvariantCultureIgnoreCase ); }
    }

    public string Message
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return _message; }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set { _message = value; }
    }

    public EWarningFrequency WarningFrequency
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return _warningFrequency; }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set { _warningFrequency = value; }
    }

    public ECompatibilityLevel CompatibilityLevel
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return _compatibilityLevel; }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set { _compatibilityLevel = value; }
    }

    [MethodImpl( MethodImplOptions.NoInlining )]
    public bool IsMatch( Process process )
    {
      // Either test alone is enough: when the name matches, the window title is never read.
      if (_processNames != null && process.ProcessName != null)
      {
        if (_processNames.Contains( process.ProcessName.ToLowerInvariant() ))
        {
          return true;
        }
      }

      if (_mainWindowTitles != null && process.MainWindowTitle != null)
      {
        foreach (var title in _mainWindowTitles)
        {
          // Both sides are lowered for the prefix test, so the entry "Editor" matches the title
          // "editor - notes.txt" but not "My Editor".
          if (process.MainWindowTitle.ToLowerInvariant().StartsWith( title.ToLowerInvariant() ))
          {
            return true;
          }
        }
      }

      // Also reached when neither list was ever assigned.
      return false;
    }
  }
}
