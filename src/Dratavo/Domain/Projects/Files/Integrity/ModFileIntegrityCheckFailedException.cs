/*
 * Exception type that carries only a message, with no inner exception or extra data.
 */
using System;

namespace Dratavo.Domain.Projects.Files.Integrity
{
   public class ModFileIntegrityCheckFailedException : Exception
   {
      public ModFileIntegrityCheckFailedException(string msg)
          : base(msg)
      {
      }
   }
}
