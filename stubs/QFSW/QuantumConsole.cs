// Stand-in for the Quantum Console asset (QFSW.QC), which can't be had here: the attribute that marks console commands, with no console behind it.
using System;

namespace QFSW.QC
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class CommandAttribute : Attribute
    {
        public CommandAttribute(string alias = "") { }
    }
}
