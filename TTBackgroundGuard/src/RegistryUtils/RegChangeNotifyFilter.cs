/*
 * Combinable registry change filters; for example, Key | Value equals 5.
 */
using System;

namespace RegistryUtils
{
    [Flags()]
    public enum RegChangeNotifyFilter
    {
        Key = 1,
        Attribute = 2,
        Value = 4,
        Security = 8
    }
}
