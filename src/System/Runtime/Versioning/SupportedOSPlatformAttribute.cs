namespace System.Runtime.Versioning
{
    /// <summary>
    /// The .NET 5 attribute that names the platforms a member supports; net48 does not have it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Constructor
                    | AttributeTargets.Event | AttributeTargets.Method | AttributeTargets.Module
                    | AttributeTargets.Property | AttributeTargets.Struct, AllowMultiple = true, Inherited = false)]
    internal sealed class SupportedOSPlatformAttribute : Attribute
    {
        public SupportedOSPlatformAttribute(string platformName)
        {
            PlatformName = platformName;
        }

        public string PlatformName { get; }
    }
}
