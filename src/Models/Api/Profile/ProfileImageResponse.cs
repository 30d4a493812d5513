/*
 * A response giving the Guid and path of a stored user image.
 */
using System;

namespace MivoVan.Models.Api.Profile
{
    public class ProfileImageResponse : BaseResponse
    {
        public Guid UserImageId { get; set; }
        public string ImagePath { get; set; }
    }
}
