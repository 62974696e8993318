/*
 * Holds string-keyed maps for Win and OSX, each mapping a key to a JavaVersion that pairs an x32
 * and an x64 string.
 */
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;

namespace Dratavo.Radium.Minecraft.Models
{
    [Obfuscation(ApplyToMembers = true)]
    internal class JavaVersionRedirect
    {
        public Dictionary<string, JavaVersion> Win { get; set; }
        public Dictionary<string, JavaVersion> OSX { get; set; }
    }

    [Obfuscation( ApplyToMembers = true )]
    public class JavaVersion
    {
        public string x32 { get; set; }
        public string x64 { get; set; }
    }
}
