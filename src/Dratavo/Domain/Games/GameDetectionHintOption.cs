/*
 * Bit flags for detection hints. Values combine with bitwise OR, so IncludeSubFolders | FolderOnly
 * is 6.
 */
using System;

namespace Dratavo.Domain.Games
{
    [Flags]
    public enum GameDetectionHintOption
    {
        None = 1 << 0,
        IncludeSubFolders = 1 << 1,
        FolderOnly = 1 << 2
    }
}
