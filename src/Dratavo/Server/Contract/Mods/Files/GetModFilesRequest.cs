/*
 * Request body holding the ids of the mod files to fetch, kept exactly as the constructor receives
 * them.
 */
using System.Collections.Generic;

namespace Dratavo.Server.Contract.Mods.Files
{
  public class GetModFilesRequest
  {
    public IEnumerable<int> fileIds;

    public GetModFilesRequest(IEnumerable<int> fileIds)
    {
      this.fileIds = fileIds;
    }
  }
}
