/*
 * Marks messages that carry a web link for deferred Imgur handling. Because IsDeferred is true,
 * this processor's output is treated as deferred content rather than inline text.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Dratavo.CloudServices.Client;
using Dratavo.Common.Exceptions;
using Dratavo.Common.Extensions;
using Dratavo.Radium.Chat.Processors.Imgur;
using Dratavo.Radium.CloudServices;
using Dratavo.Radium.Networking;
using Dratavo.Radium.Data;
using Dratavo.Radium.Desktop.Controls.Chat;
using Dratavo.Radium.Utilities;
using Dratavo.Chat.Processors;

namespace Dratavo.Radium.Chat.Processors
{
    public abstract class BaseImgurProcessor : BaseChatProcessor<BaseImgurProcessor, IImgurViewer>
    {
        protected BaseImgurProcessor()
            : base()
        {
            // Every construction initialises ImgurSharp with the client id and secret and adds
            // "i.imgur.com" to the avatar whitelist.
            ImgurSharp.Initialize("YOUR_IMGUR_CLIENT_ID", "YOUR_IMGUR_CLIENT_SECRET");

            var fqdn = "i.imgur.com";

            ServiceConstants.AvatarWhitelist.Add(fqdn);
        }

        protected override bool IsDeferred
        {
            get { return true; }
        }

        protected override bool HasMatch(string message)
        {
            // Uses the same link pattern as the hyperlink processor, but ignores case. A message
            // containing the literal text EXCLUDED_LINK_TEXT is never matched.
            return ImgurRegex.IsMatch(message) && !message.Contains("EXCLUDED_LINK_TEXT");
        }

        static readonly Regex ImgurRegex = new Regex(@"\b((?:(?:https?:\/\/|ftp:\/\/|www.)[^\s+]+))", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
    }

    public class XamlImgurProcessor : BaseImgurProcessor
    {
    }

    public class HtmlImgurProcessor : BaseImgurProcessor
    {
    }
}
