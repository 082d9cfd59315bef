// Stand-in for the obfuscator's string store that PluginBase reads its strings from. The strings
// stay hidden: nothing is decoded here, and every call is refused.
using System;

internal static class Module
{
    internal static T du<T>(uint id) => throw Refused(id);
    internal static T dv<T>(uint id) => throw Refused(id);
    internal static T ds<T>(uint id) => throw Refused(id);
    internal static T dr<T>(uint id) => throw Refused(id);
    internal static T dt<T>(uint id) => throw Refused(id);

    private static NotSupportedException Refused(uint id) =>
        new NotSupportedException("The hidden string " + id + " is not available in this build.");
}
