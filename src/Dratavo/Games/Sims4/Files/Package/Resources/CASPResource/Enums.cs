/*
 * Named numeric codes for body regions, region sub-variants and species, with species given both
 * as a plain code and as combinable bit flags; nothing here converts between the two species
 * forms.
 */
namespace Dratavo.Games.Sims4.Files.Package.Resources.CASPResource
{
    public enum SimRegion : uint
    {
        /// <summary>
        /// Codes skip 0x07, 0x0B and 0x0D, so a raw value such as 7 cast to this enum yields an
        /// unnamed member.
        /// </summary>
        SIMREGION_EYES = 0x00000000,
        SIMREGION_NOSE = 0x00000001,
        SIMREGION_MOUTH = 0x00000002,
        SIMREGION_CHEEKS = 0x00000003,
        SIMREGION_CHIN = 0x00000004,
        SIMREGION_JAW = 0x00000005,
        SIMREGION_FOREHEAD = 0x00000006,
        SIMREGION_BROWS = 0x00000008,
        SIMREGION_EARS = 0x00000009,
        SIMREGION_HEAD = 0x0000000A,
        SIMREGION_FULLFACE = 0x0000000C,
        SIMREGION_CHEST = 0x0000000E,
        SIMREGION_UPPERCHEST = 0x0000000F,
        SIMREGION_NECK = 0x00000010,
        SIMREGION_SHOULDERS = 0x00000011,
        SIMREGION_UPPERARM = 0x00000012,
        SIMREGION_LOWERARM = 0x00000013,
        SIMREGION_HANDS = 0x00000014,
        SIMREGION_WAIST = 0x00000015,
        SIMREGION_HIPS = 0x00000016,
        SIMREGION_BELLY = 0x00000017,
        SIMREGION_BUTT = 0x00000018,
        SIMREGION_THIGHS = 0x00000019,
        SIMREGION_LOWERLEG = 0x0000001A,
        SIMREGION_FEET = 0x0000001B,
        SIMREGION_BODY = 0x0000001C,
        SIMREGION_UPPERBODY = 0x0000001D,
        SIMREGION_LOWERBODY = 0x0000001E,
        SIMREGION_TAIL = 0x0000001F,
        SIMREGION_FUR = 0x00000020,
        SIMREGION_FORELEGS = 0x00000021,
        SIMREGION_HINDLEGS = 0x00000022
    }

    /// <summary>
    /// No underlying type is given, so this is int-backed, unlike its uint siblings.
    /// </summary>
    public enum SimSubRegion
    {
        None = 0x00,
        EarsUp = 0x01,
        EarsDown = 0x02,
        TailLong = 0x03,
        TailRing = 0x04,
        TailScrew = 0x05,
        TailStub = 0x06
    }

    public enum Species : uint
    {
        Human = 0x00000001,
        Dog = 0x00000002,
        Cat = 0x00000003,
        LittleDog = 0x00000004
    }

    /// <summary>
    /// Each member is a single bit, so values combine with |. Cat = 0x08 | SmallDog = 0x10 gives
    /// 0x18.
    /// </summary>
    [System.Flags]
    public enum SpeciesFlags : uint
    {
        /// <summary>
        /// Shares the value 4 with Species.LittleDog but names a different animal. Casting between
        /// the two enums therefore mislabels species.
        /// </summary>
        LargeDog = 0x00000004,
        Cat = 0x00000008,
        SmallDog = 0x00000010,
    }
}
