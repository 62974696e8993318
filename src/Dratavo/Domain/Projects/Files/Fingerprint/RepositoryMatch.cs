/*
 * Match data holding an id and a list of latest files, both only settable within the class.
 */
namespace Dratavo.Domain.Projects.Files.Fingerprint
{
  using System.Collections.Generic;

  public class RepositoryMatch
  {
    public int Id { get; private set; }
    public List<ProjectFile> LatestFiles { get; private set; }
  }
}
