/*
 * A search filter for the user list, where each criterion sits in a small generic holder:
 * FilterValueSingle for one value and FilterValueRange for a pair. Because the holders are
 * classes, a null property is distinct from a criterion set to false or zero.
 */
namespace MivoVan.Models.Api.User
{
    public class FilterValueSingle<T>
    {
        public T Value { get; set; }
    }

    public class FilterValueRange<T>
    {
        /// <summary>
        /// Value1 and Value2 are neither ordered nor checked here.
        /// </summary>
        public T Value1 { get; set; }
        public T Value2 { get; set; }
    }


    public class UsersFilterModel
    {
        public FilterValueSingle<bool> Online { get; set; }
        public FilterValueSingle<bool> NewUser { get; set; }
        public FilterValueSingle<int> LookingFor { get; set; }
        public FilterValueSingle<int> Gender { get; set; }
        public FilterValueRange<int> AgeRange { get; set; }
        public FilterValueSingle<int> Sexuality { get; set; }
        public FilterValueSingle<int> Ethnicity { get; set; }
        public FilterValueSingle<int> BodyType { get; set; }
        public FilterValueRange<decimal> WeightRange { get; set; }
        public FilterValueSingle<decimal> MinHeight { get; set; }
        public FilterValueSingle<decimal> MaxHeight { get; set; }
        public FilterValueSingle<bool> Favorites { get; set; }
        public FilterValueSingle<int> RelationshipStatus { get; set; }
    }
}
