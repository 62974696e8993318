/*
 * Linux uses the Unix path helpers unchanged, adding no members.
 */
namespace Dratavo.Platform.Adapter.Env
{
    public class LinuxPath : UnixPath { }
}
