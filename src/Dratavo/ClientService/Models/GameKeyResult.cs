/*
 * Returns the status of a game key request together with the key string.
 */
namespace Dratavo.ClientService.Models
{
    public class GameKeyResult
    {
        public GameKeyResultStatus Status { get; set; }
        public string Key { get; set; }
    }
}
