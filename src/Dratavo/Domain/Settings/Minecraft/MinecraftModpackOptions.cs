namespace Dratavo.Domain.Settings.Minecraft
{
    /// <summary>
    /// Defaults a modpack can apply to the game's options; the quoted texts in the summaries name
    /// the options they stand for.
    /// </summary>
    public class MinecraftModpackOptions
    {

        /// <summary>
        /// Carries no summary of its own, unlike the other options here.
        /// </summary>
        public bool AutoJump { get; set; }

        /// <summary>
        /// "Default Fullscreen"
        /// </summary>
        public bool Fullscreen { get; set; }

        /// <summary>
        /// "bobView"
        /// </summary>
        public bool BobView { get; set; }

        /// <summary>
        /// "Default Invert mouse"
        /// </summary>
        public bool InvertMouse { get; set; }

        /// <summary>
        /// Default Mouse sensitivity
        /// </summary>
        public double MouseSensitivity { get; set; }

        /// <summary>
        /// "Default gamma"
        /// </summary>
        public double Gamma { get; set; }

        /// <summary>
        /// "renderDistance"
        /// </summary>
        public int RenderDistance { get; set; }

        /// <summary>
        /// "Default FOV"
        /// </summary>
        public int FOV { get; set; }

        /// <summary>
        /// "Default GUI Scale"
        /// </summary>
        public int GuiScale { get; set; }

        /// <summary>
        /// "Default MASTER Volume"
        /// </summary>
        public double MasterVolume { get; set; }

        /// <summary>
        /// "Default MUSIC Volume"
        /// </summary>
        public double MusicVolume { get; set; }

        /// <summary>
        /// "Default JUKEBOX Volume"
        /// </summary>
        public double JukeboxVolume { get; set; }

        /// <summary>
        /// "Default WEATHER Volume"
        /// </summary>
        public double WeatherVolume { get; set; }

        /// <summary>
        /// "Default BLOCK Volume"
        /// </summary>
        public double BlockVolume { get; set; }

        /// <summary>
        /// "Default HOSTILE Volume"
        /// </summary>
        public double HostileVolume { get; set; }

        /// <summary>
        /// "Default NEUTRAL Volume"
        /// </summary>
        public double NeutralVolume { get; set; }

        /// <summary>
        /// "Default PLAYER Volume"
        /// </summary>
        public double PlayerVolume { get; set; }

        /// <summary>
        /// "Default AMBIENT Volume"
        /// </summary>
        public double AmbientVolume { get; set; }

        /// <summary>
        /// "Default VOICE Volume"
        /// </summary>
        public double VoiceVolume { get; set; }

        /// <summary>
        /// "Default Keybind for sneak"
        /// </summary>
        public string SneakKeyBind { get; set; }

        /// <summary>
        /// "Default Keybind for sprint"
        /// </summary>
        public string SprintKeyBind { get; set; }
    }
}
