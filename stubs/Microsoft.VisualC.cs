// Stand-in for .NET Framework's Microsoft.VisualC assembly, which .NET 10 lacks: the two markers
// that the C++ compiler puts on native types. They carry no behaviour.
using System;

namespace Microsoft.VisualC
{
    [AttributeUsage(AttributeTargets.All)]
    internal sealed class MiscellaneousBitsAttribute : Attribute
    {
        public MiscellaneousBitsAttribute(int miscellaneousBits)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    internal sealed class DebugInfoInPDBAttribute : Attribute
    {
    }
}
