/*
 * Holds one toast notification's content and display state, filled in full by its constructor and
 * open to JSON serialization through Newtonsoft.Json. Title, Subtitle, Message and PendingRemoval
 * keep private backing fields and are written through BaseClass.SetField, while the other values
 * are plain auto-properties or public fields. Read-only properties derive display choices from the
 * stored values: buttons show by null checks on their text, and the secondary icon shows by the
 * category. Members marked JsonIgnore are computed or transient and stay out of the serialized
 * form.
 */
namespace Dratavo.Radium.Desktop.Models.Toasts;

using Dratavo.Common.Base;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Sound;
using Dratavo.Radium.Notifications;
using Dratavo.Radium.Settings;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Runtime.CompilerServices;

public class ToastNotificationData : BaseClass, IDesktopAdapterModel
{
    /// <summary>
    /// Backing fields for the properties that go through SetField; code that writes these directly
    /// bypasses the setter's SetField call.
    /// </summary>
    private string title;

    private string subtitle;

    private string message;

    private bool pendingRemoval;

    public string Id { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    public ToastCategory Type { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    public NotificationPriority Priority { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    public string Icon { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    public string SecondaryIcon { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    public string Title
    {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return title; }
        // Every write, the constructor's included, goes through SetField with the property name as
        // a literal string, so renaming the property means changing this string too.
        [MethodImpl(MethodImplOptions.NoInlining)] set { SetField(ref title, value, "Title"); }
    }

    public string Subtitle
    {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return subtitle; }
        [MethodImpl(MethodImplOptions.NoInlining)] set { SetField(ref subtitle, value, "Subtitle"); }
    }

    public string Message
    {
        // The raw text is stored and HTML entities are decoded on every read, so "&amp;" is read
        // back as "&" while the stored field keeps the encoded form.
        [MethodImpl(MethodImplOptions.NoInlining)] get { return WebUtility.HtmlDecode(message); }
        // Stores the text exactly as given; an encoded value such as "&lt;b&gt;" stays encoded
        // until read, and a null stays null because HtmlDecode returns null for null.
        [MethodImpl(MethodImplOptions.NoInlining)] set { SetField(ref message, value, "Message"); }
    }

    public SoundCategory Sound { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    public string CustomSound { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    public bool Silent { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    public bool HideInGame { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    public string PrimaryButtonContent { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    public string SecondaryButtonContent { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    public string TertiaryButtonContent { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    [JsonIgnore]
    public bool ShouldShowPrimaryButton { [MethodImpl(MethodImplOptions.NoInlining)] get => PrimaryButtonContent != null; }

    [JsonIgnore]
    public bool ShouldShowSecondaryButton { [MethodImpl(MethodImplOptions.NoInlining)] get => SecondaryButtonContent != null; }

    [JsonIgnore]
    public bool ShouldShowTertiaryButton { [MethodImpl(MethodImplOptions.NoInlining)] get => TertiaryButtonContent != null; }

    /// <summary>
    /// True when any of the three button texts is non-null, for example only TertiaryButtonContent
    /// set gives true. Unlike the other derived flags it has no JsonIgnore, so Newtonsoft.Json
    /// writes it out as a read-only value.
    /// </summary>
    public bool ShouldShowButtons
    { [MethodImpl(MethodImplOptions.NoInlining)] get => ShouldShowPrimaryButton || ShouldShowSecondaryButton || ShouldShowTertiaryButton; }

    [JsonIgnore]
    public bool ShouldShowTitle { [MethodImpl(MethodImplOptions.NoInlining)] get => true; }

    [JsonIgnore]
    public bool ShouldShowSecondaryIcon { [MethodImpl(MethodImplOptions.NoInlining)] get => Type == ToastCategory.GameStart; }

    [JsonIgnore]
    public double MessageFontSize { [MethodImpl(MethodImplOptions.NoInlining)] get => 12; }

    [JsonIgnore]
    public bool PendingRemoval
    {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return pendingRemoval; }
        // Transient display state, marked JsonIgnore, so it is not serialized and a deserialized
        // toast starts with false.
        [MethodImpl(MethodImplOptions.NoInlining)] set { SetField(ref pendingRemoval, value, "PendingRemoval"); }
    }

    /// <summary>
    /// Public fields rather than properties, so they skip SetField, yet Newtonsoft.Json still
    /// serializes them since they are public.
    /// </summary>
    public DateTime Timestamp;

    public DateTime Timeout;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ToastNotificationData(
        string id,
        ToastCategory type,
        NotificationPriority priority,
        DateTime timestamp,
        DateTime timeout,
        string icon,
        string secondaryIcon,
        string title,
        string message,
        string subtitle = null,
        SoundCategory sound = SoundCategory.Notification,
        bool silent = true,
        string primaryButtonContent = null,
        string secondaryButtonContent = null,
        string tertiaryButtonContent = null,
        bool hideInGame = false,
        string customSound = null)
    {
        Id = id;
        Type = type;
        Priority = priority;
        Timestamp = timestamp;
        Timeout = timeout;
        Icon = icon;
        SecondaryIcon = secondaryIcon;
        // Title, Subtitle and Message are assigned through their setters, so each one triggers
        // SetField during construction, before the object has been handed to any caller.
        Title = title;
        Subtitle = subtitle;
        Message = message;
        Sound = sound;
        CustomSound = customSound;
        Silent = silent;
        PrimaryButtonContent = primaryButtonContent;
        SecondaryButtonContent = secondaryButtonContent;
        HideInGame = hideInGame;
        TertiaryButtonContent = tertiaryButtonContent;
    }
}
