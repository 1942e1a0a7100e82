/*
 * Declares the attribute the runtime reads to let this assembly reach non-public members of the
 * named assembly; the name is not stored.
 */
using System;

namespace System.Runtime.CompilerServices
{
    // 添加IgnoresAccessChecksTo属性定义
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class IgnoresAccessChecksToAttribute : Attribute
    {
        public IgnoresAccessChecksToAttribute(string assemblyName)
        {
        }
    }
}
