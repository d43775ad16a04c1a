/*
 * Declares an empty marker attribute usable on classes, structs, enums, interfaces and delegates
 * and not inherited by derived types, with warnings disabled and nullable annotations enabled
 * here.
 */
#pragma warning disable
#nullable enable

namespace Microsoft.CodeAnalysis
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Runtime.CompilerServices.CompilerGenerated]
    [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate, Inherited = false)]
    internal sealed class EmbeddedAttribute
      : global::System.Attribute
    {
    }
}
