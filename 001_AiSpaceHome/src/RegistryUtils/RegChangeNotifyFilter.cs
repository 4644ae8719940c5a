/*
 * Bit flags for kinds of registry change; [Flags] lets them combine, e.g. Key | Value = 5.
 */
using System;
using Microsoft.Win32;
using AiSpaceHome.Utilities;
namespace RegistryUtils
{
    [Flags]
    public enum RegChangeNotifyFilter
    {
        Key = 1,
        Attribute = 2,
        Value = 4,
        Security = 8,
    }
}
