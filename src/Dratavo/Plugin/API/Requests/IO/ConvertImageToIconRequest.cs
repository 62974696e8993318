/*
 * Request to convert the image at ImagePath into an icon, with IconPath as the icon's path and the
 * callback alongside.
 */
using System;

namespace Dratavo.Plugin.API.Requests.IO
{
    internal class ConvertImageToIconRequest : ApiRequestBase
    {
        internal ConvertImageToIconRequest(string imagePath, string iconPath, Action<object> callback) : base(callback)
        {
            ImagePath = imagePath;
            IconPath = iconPath;
        }

        public string ImagePath { get; }

        public string IconPath { get; }
    }
}
