using System;

namespace MivoVan.Annotations
{
    /// <summary>
    /// Default combines bits 1, 2 and 4 to give 7.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default value.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// <summary>
        /// 1 Only entity marked with attribute considered used.
        /// </summary>
        Access = 1,

        /// <summary>
        /// 2 Indicates implicit assignment to a member.
        /// </summary>
        Assign = 2,

        /// <summary>
        /// 4 Indicates implicit instantiation of a type with fixed constructor signature.
        /// That means any unused constructor parameters won't be reported as such.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,

        /// <summary>
        /// 8 Indicates implicit instantiation of a type.
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }
}
