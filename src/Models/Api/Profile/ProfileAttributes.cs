/*
 * An attribute category with its list of selectable sub-attributes. Its Id is matched against the
 * int value of the Attribute enum.
 */
using System.Collections.Generic;

namespace MivoVan.Models.Api.Profile
{
    public class ProfileAttributes
    {
        public int Id { get; set; }
        public string Key { get; set; }
        public string Name { get; set; }

        public List<ProfileSubAttribute> SubAttributes { get; set; }
    }
}
