using System;

namespace MivoVan.Annotations
{
    /// <summary>
    /// Specify type of collection access.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        None = 0,

        Read = 1,

        ModifyExistingContent = 2,

        /// <summary>
        /// Includes the ModifyExistingContent bit, so the value is 6.
        /// </summary>
        UpdatedContent = ModifyExistingContent | 4
    }
}
