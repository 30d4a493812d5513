/*
 * Profile attribute kinds with fixed numbers; the values skip 4 through 8.
 */
namespace MivoVan.Models.Api.Profile
{
    public enum Attribute
    {
        LookingFor = 1,
        Ethnicity = 2,
        BodyType = 3,
        Gender = 9,
        Sexuality = 10,
        RelationshipStatus = 11
    }
}
