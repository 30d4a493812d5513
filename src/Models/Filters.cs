/*
 * Holds the search filter state as public fields: two numeric ranges, picker choices of profile
 * attributes and height bounds, and three flag options.
 */
using MivoVan.Helpers;
using MivoVan.Models.Api.Profile;
using System;

namespace MivoVan.Models
{
    public class Filters
    {
        //Range Sliders
        public RangeValue AgeRange;
        public RangeValue WeightRange;

        //Picker
        public ProfileSubAttribute Sexuality;
        public ProfileSubAttribute RelationshipStatus;
        public ProfileSubAttribute LookingFor;
        public ProfileSubAttribute Ethnicity;
        public ProfileSubAttribute BodyType;
        public ProfileSubAttribute Gender;
        /// <summary>
        /// Height bounds are picker entries, unlike age and weight, which are numeric ranges.
        /// </summary>
        public MivoVanPickerModel SelectedMaxHeight;
        public MivoVanPickerModel SelectedMinHeight;

        //Checkboxes
        public bool NewUsers;
        public bool Favorites;
        public bool Online;
    }
}
