/*
 * Carries the string id of a created instance; null until assigned.
 */
namespace Dratavo.Domain.Modpacks
{
    public class CreateMcInstanceResult
    {
        public string Id { get; set; }
    }
}
