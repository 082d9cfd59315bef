/*
 * Assembly-only attribute holding one string tag, set only through its constructor.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly)]
internal sealed class AssemblyTagAttribute : Attribute
{
    public string Tag { get; private set; }
    public AssemblyTagAttribute(string tag)
    {
        Tag = tag;
    }
}
