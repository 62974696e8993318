/*
 * Converts voice-user and audio-device models into the desktop info types and adds reflection and
 * settings helpers. The single-item converters return null for null input. The collection
 * converters apply them element by element, drop null results, and return null only for a null
 * sequence. Device kinds are mapped explicitly, and a kind outside the three handled ones stops a
 * whole conversion. The type helpers detect generic types by walking interfaces and base classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Dratavo.Radium.Desktop.Models.Settings.Laguna;
using Dratavo.Radium.Desktop.Models.Voice;
using Dratavo.Radium.Voice;

namespace Dratavo.Radium.Desktop.Utility
{
    public static class Extensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static VoiceUserInfo ToUserInfo(this VoiceUser voiceUser)
        {
            if (voiceUser == null)
                return null;
            // Copies nine fields one to one, with no transformation.
            return new VoiceUserInfo(voiceUser.UserID, voiceUser.IsMuted, voiceUser.Volume, voiceUser.DisplayName,
                voiceUser.AvatarUrl, voiceUser.InGameName, voiceUser.InGameRegion,
                voiceUser.InviteStatus, voiceUser.IsTalking);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static VoiceUserInfo[] ToUserInfos(this IEnumerable<VoiceUser> voiceUsers)
        {
            if (voiceUsers == null)
                return null;
            // Null users vanish from the result, so the array can be shorter than the input.
            return voiceUsers.Select(ToUserInfo).Where(u => u != null).ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AudioDeviceInfo ToAudioDeviceInfo(this DratavoAudioManager.Common.AudioDeviceInfo audioDevice)
        {
            if (audioDevice == null)
                return null;
            return new AudioDeviceInfo(audioDevice.DeviceGuid, audioDevice.Title, ConvertDeviceKind(audioDevice.Kind));
        }

        /// <summary>
        /// Maps the three known kinds one to one, with None becoming Unknown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioDeviceType ConvertDeviceKind(DratavoAudioManager.Common.DeviceKind kind)
        {
            switch (kind)
            {
                    case DratavoAudioManager.Common.DeviceKind.None:
                    return AudioDeviceType.Unknown;
                    case DratavoAudioManager.Common.DeviceKind.Microphone:
                    return AudioDeviceType.Microphone;
                    case DratavoAudioManager.Common.DeviceKind.Speakers:
                    return AudioDeviceType.Speakers;
                default:
                    // An unmapped kind propagates out of ToAudioDeviceInfos while ToArray runs, so
                    // no partial array is returned.
                    throw new NotSupportedException();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AudioDeviceInfo[] ToAudioDeviceInfos(this IEnumerable<DratavoAudioManager.Common.AudioDeviceInfo> audioDevices)
        {
            if (audioDevices == null)
                return null;
            return audioDevices.Select(ToAudioDeviceInfo).Where(u => u != null).ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsNullableType(this Type type)
        {
            return IsAssignableToGenericType(type, typeof(Nullable<>));
        }

        /// <summary>
        /// Checks all implemented interfaces, then the type itself, then recurses up the base
        /// chain. For example, int? matches Nullable&lt;&gt; directly, while int passes through
        /// ValueType and Object and returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsAssignableToGenericType(this Type givenType, Type genericType)
        {
             var interfaceTypes = givenType.GetInterfaces();

            if (interfaceTypes.Any(it => it.IsGenericType && it.GetGenericTypeDefinition() == genericType))
                return true;

            if (givenType.IsGenericType && givenType.GetGenericTypeDefinition() == genericType)
                return true;

            var baseType = givenType.BaseType;
            if (baseType == null) return false;

            return IsAssignableToGenericType(baseType, genericType);
        }

        /// <summary>
        /// The default is used only when the settings object or its inner Settings is null.
        /// Otherwise the getter's result is returned as is, even when that is null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T GetSetting<T>(this LagunaSettings settings, Func<Dratavo.Radium.Desktop.Models.Settings.Laguna.Settings, T> getter, T defaultValue)
        {
            if (settings == null || settings.Settings == null)
                return defaultValue;
            return getter(settings.Settings);
        }
    }
}
