namespace Dratavo.Radium.Voice
{
	public static class VoiceConstants
	{
        /// <summary>
        /// The secure URL for the Voice Service
        /// </summary>
        public const string SecureServiceUrl = "https://service-beta.voice.example/VoiceService.svc";
        public const string StaticUrl = "https://clientupdate-v6.cdn.example";
        /// <summary>
        /// User is considered to be idle after this amount of time
        /// </summary>
        public const double IdleTimeout = 10.0;
        /// <summary>
        /// Filled by the static constructor before any member of this class is first used.
        /// </summary>
        public static readonly int[] SecondaryPorts;
		/// <summary>
		/// Maximum number of users that a Voice Call can have
		/// </summary>
		public const int MaxCallSize = 50;

		static VoiceConstants()
		{
            // Listed in ascending order; this array is shared and its elements can be changed by
            // callers.
            SecondaryPorts = new int[]
			{
				80,
				3784,
				6100,
				9987,
				10011
			};
		}
	}
}
