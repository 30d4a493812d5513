/*
 * Profile data moving to and from the server. The options reply lists each attribute with its
 * choices, the profile reply holds a user's details with the chosen sub-attributes, and the update
 * object carries the editable fields back. The lookups cast an Attribute enum value to int and
 * match it against ProfileAttributes.Id or ProfileSubAttribute.AttributeId. ProfileImage and
 * ReportUserDto are small carriers for a user image and a report reason.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MivoVan.Models.Api.Profile
{
    public class ProfileOptionsResponse : BaseResponse
    {
        public List<ProfileAttributes> Attributes { get; set; }

        public List<ProfileSubAttribute> GetSubAttributes(Attribute attribute)
        {
            // Returns the stored list itself, not a copy, so changing the result changes this
            // response. It returns null when Attributes is null or no Id matches.
            return Attributes?.FirstOrDefault(x => x.Id == (int)attribute)?.SubAttributes;
        }

        /// <summary>
        /// Returns a copy of the attribute's sub-attributes (none when Attributes is null or
        /// nothing matches) with a "Cancel" entry, Id and AttributeId both -1, appended; the list
        /// held inside Attributes is left as it is.
        /// </summary>
        public List<ProfileSubAttribute> GetSubAttributesWithCancel(Attribute attribute)
        {
            var list = Attributes?.FirstOrDefault(x => x.Id == (int)attribute)?.SubAttributes?.ToList() ?? new List<ProfileSubAttribute>();
            list.Add(new ProfileSubAttribute { AttributeId = -1, Id = -1, Name = "Cancel" });

            return list;
        }
    }

    public class ProfileGetResponse : BaseResponse
    {
        public string UserId { get; set; }

        public string Image { get; set; }

        public string Username { get; set; }

        public string Email { get; set; }

        public string Headline { get; set; }

        public string AboutMe { get; set; }

        public double Distance { get; set; }

        /// <summary>
        /// Height, Weight and DateOfBirth are nullable, so an unset value stays distinct from zero.
        /// </summary>
        public decimal? Height { get; set; }

        public decimal? Weight { get; set; }

        public DateTime? DateOfBirth { get; set; }

        public bool ShowAge { get; set; }

        public bool Online { get; set; }

        public string TwitterLink { get; set; }
        public string FacebookLink { get; set; }
        public string InstagramLink { get; set; }

        public string ProfileImageUrl { get; set; }

        public List<ProfileSubAttribute> SubAttributes { get; set; }

        public List<ProfileImage> UserImages { get; set; }

        public bool IsFavorite { get; set; }

        public bool Blocked { get; set; }
        public bool CanNotCalculateDistance { get; set; }

        /// <summary>
        /// Returns the first chosen sub-attribute for that attribute, matched on AttributeId rather
        /// than Id. It returns null when SubAttributes is null or holds none for it.
        /// </summary>
        public ProfileSubAttribute GetSubAttributeValue(Attribute attribute)
        {
            return SubAttributes?.FirstOrDefault(s => s.AttributeId == (int)attribute);
        }
    }

    public class ProfileUpdateDto
    {
        public string UserId { get; set; }

        public string Image { get; set; }

        public string Username { get; set; }

        public string Email { get; set; }

        public string Headline { get; set; }

        public string AboutMe { get; set; }

        public decimal? Height { get; set; }

        public decimal? Weight { get; set; }

        public DateTime? DateOfBirth { get; set; }

        public bool ShowAge { get; set; }

        public string TwitterLink { get; set; }
        public string FacebookLink { get; set; }
        public string InstagramLink { get; set; }

        public List<ProfileSubAttribute> SubAttributes { get; set; }
    }

    public class ProfileImage
    {
        public Guid UserImageId { get; set; }
        public string ImagePath { get; set; }
    }

    public class ReportUserDto
    {
        /// <summary>
        /// The reason is an int code with optional free text.
        /// </summary>
        public int UserReportReason { get; set; }
        public string UserReportReasonText { get; set; }
    }
}
