/*
 * Carries the string id of an imported instance; null until assigned.
 */
namespace Dratavo.Domain.Modpacks
{
    public class ImportMcInstanceFromPathResult
    {
        public string InstanceId { get; set; }
    }
}
