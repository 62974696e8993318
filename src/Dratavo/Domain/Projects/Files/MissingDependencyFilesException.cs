/*
 * Message-only exception type with no extra data or inner exception.
 */
using System;

namespace Dratavo.Domain.Projects.Files
{
   public class MissingDependencyFilesException : Exception
   {
      public MissingDependencyFilesException(string msg) : base(msg)
      {
      }
   }
}
