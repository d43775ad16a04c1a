/*
 * Declares the two attributes the C# nullable feature uses to record nullability in metadata, kept
 * internal so this assembly carries its own copies.
 */
#pragma warning disable
#nullable enable

namespace System.Runtime.CompilerServices
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Runtime.CompilerServices.CompilerGenerated]
    [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Property | global::System.AttributeTargets.Field | global::System.AttributeTargets.Event | global::System.AttributeTargets.Parameter | global::System.AttributeTargets.ReturnValue | global::System.AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableAttribute : global::System.Attribute
    {
        /// <summary>
        /// One byte per type position, in order: 0 means oblivious, 1 not annotated, 2 annotated.
        /// </summary>
        public readonly byte[] NullableFlags;

        /// <summary>
        /// A single flag applies to every type position of the annotated item.
        /// </summary>
        public NullableAttribute(byte flag)
            => NullableFlags = new byte[] { flag };

        public NullableAttribute(byte[] flags)
            => NullableFlags = flags;
    }

    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.Runtime.CompilerServices.CompilerGenerated]
    [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Method | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableContextAttribute : global::System.Attribute
    {
        /// <summary>
        /// The default flag for members inside this scope that carry no NullableAttribute of their
        /// own.
        /// </summary>
        public readonly byte Flag;

        public NullableContextAttribute(byte flag)
            => Flag = flag;
    }
}
