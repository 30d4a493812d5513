namespace MivoVan.Annotations
{
    /// <summary>
    /// Specify type of assertion condition.
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary>
        /// Selects which condition an assertion method checks.
        /// </summary>
        IS_TRUE = 0,

        IS_FALSE = 1,

        IS_NULL = 2,

        IS_NOT_NULL = 3,
    }
}
