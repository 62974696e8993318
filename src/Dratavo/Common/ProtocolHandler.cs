/*
 * Registers a URL scheme with Windows by writing its description, icon and open command to the
 * registry. It tries ClassesRoot first and falls back to the current user's Software\Classes when
 * access is denied. Both methods return true on success and false on any other failure instead of
 * throwing.
 */
using Microsoft.Win32;
using System;

namespace Dratavo.Common
{
    public static class ProtocolHandler
    {
        public static bool Register(string protocol, string title, string application, string arguments, bool padUri = true)
        {
            try
            {
                var key = Registry.ClassesRoot.OpenSubKey(protocol);
                key = Registry.ClassesRoot.CreateOpen(protocol);
                key.SetValue("", $"URL: {title} Handler");
                // An empty "URL Protocol" value is what marks the key as a URL scheme to Windows.
                key.SetValue("URL Protocol", "");

                key = Registry.ClassesRoot.CreateOpen(protocol + @"\DefaultIcon");
                key.SetValue("", application);

                key = Registry.ClassesRoot.CreateOpen(protocol + @"\shell\open\command");
                // %1 becomes the launched URI; e.g. C:\app.exe with padUri and arguments "-x"
                // gives "C:\app.exe" -- -x "%1", and without arguments "C:\app.exe" -- "%1".
                var strFormat = $"\"{application}\" {(padUri ? "-- " : "")}\"%1\"";
                if (arguments != null)
                {
                    strFormat = $"\"{application}\" {(padUri ? "-- " : "")}{arguments} \"%1\"";
                }
                key.SetValue("", strFormat);
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                // padUri isn't passed on, so a command written by the fallback never has the --
                // prefix.
                return RegisterLocal(protocol, title, application, arguments);
            }
            catch
            {
                return false;
            }
        }
        public static bool RegisterLocal(string protocol, string title, string application, string arguments)
        {
            try
            {
                var key = Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + protocol);
                key = Registry.CurrentUser.CreateOpen(@"Software\Classes\" + protocol);
                key.SetValue("", $"URL: {title} Handler");
                key.SetValue("URL Protocol", "");

                key = Registry.CurrentUser.CreateOpen(@"Software\Classes\" + protocol + @"\DefaultIcon");
                key.SetValue("", application);

                key = Registry.CurrentUser.CreateOpen(@"Software\Classes\" + protocol + @"\shell\open\command");
                // E.g. C:\app.exe with arguments "-x" gives "C:\app.exe" -x "%1".
                var strFormat = $"\"{application}\" \"%1\"";
                if (arguments != null)
                {
                    strFormat = $"\"{application}\" {arguments} \"%1\"";
                }
                key.SetValue("", strFormat);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
