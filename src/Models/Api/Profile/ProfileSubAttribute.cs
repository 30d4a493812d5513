/*
 * A selectable value under an attribute. Two instances are equal when both Id and AttributeId
 * match. The hash uses Id alone, which stays consistent with that rule because equal instances
 * always share an Id.
 */
namespace MivoVan.Models.Api.Profile
{
    public class ProfileSubAttribute
    {
        public int Id { get; set; }
        public int AttributeId { get; set; }
        public string Name { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (obj is ProfileSubAttribute subAttribute)
            {
                if (subAttribute.Id == this.Id && subAttribute.AttributeId == this.AttributeId)
                    return true;

                return false;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
