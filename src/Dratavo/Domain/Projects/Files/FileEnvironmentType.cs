/*
 * ClientAndServer is 3, which equals Client (1) plus Server (2).
 */
namespace Dratavo.Domain.Projects.Files
{
    public enum FileEnvironmentType
    {
        Unknown = 0,
        Client = 1,
        Server = 2,
        ClientAndServer = 3
    }
}
