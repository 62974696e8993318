/*
 * Request to create a shortcut, carrying four strings: the link name, the shortcut path, the
 * destination and the icon file path. Each is stored unchanged beside the callback.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class CreateShortcutRequest : ApiRequestBase
    {
        internal CreateShortcutRequest(string linkName, string shortcutPath, string destination, string iconFilePath, Action<object> callback) : base(callback)
        {
            LinkName = linkName;
            ShortcutPath = shortcutPath;
            Destination = destination;
            IconFilePath = iconFilePath;
        }

        public string LinkName { get; }

        public string ShortcutPath { get; }

        public string Destination { get; }

        public string IconFilePath { get; }
    }
}
