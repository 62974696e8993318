/*
 * Carries a single path string, null until a caller assigns it.
 */
namespace Dratavo.Domain.Modpacks
{
    public class GetAvailableInstancePathResult
    {
        public string Path { get; set; }
    }
}
