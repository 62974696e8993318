/*
 * Groups an instance's id, install path, profile image path and integer file id; all are settable.
 */
namespace Dratavo.Domain.Modpacks
{
    public class InternalCreateInstanceResult
    {
        public string Id { get; set; }

        public string InstallPath { get; set; }

        public string ProfileImagePath { get; set; }

        public int FileId { get; set; }
    }
}
