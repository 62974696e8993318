/*
 * Declares ServiceOptional, an attribute with no members that is applied to properties such as
 * NewToken.
 */
using System;

namespace Dratavo.Radium.DesktopService.Framework
{
    public class ServiceOptional : Attribute
    {
    }
}
