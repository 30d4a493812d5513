/*
 * A short user summary for lists, with response types wrapping one user or many.
 */
using System;
using System.Collections.Generic;

namespace MivoVan.Models.Api
{
    public class SimpleUserModel
    {
        private const string _defaultImage = "loading.png";
        private string _imageUrl;

        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public bool Online { get; set; }
        public string ImageUrl {
            get
            {
                // A null or empty URL reads back as "loading.png", so the getter always returns an
                // image name. The setter stores the raw value.
                if (string.IsNullOrEmpty(_imageUrl))
                    return _defaultImage;

                return _imageUrl;
            }
            set => _imageUrl = value;
        }
        public double Distance { get; set; }
    }

    public class SimpleUserResponse : BaseResponse
    {
        public SimpleUserModel User { get; set; }
    }
    public class SimpleUsersResponse : BaseResponse
    {
        public IEnumerable<SimpleUserModel> Users { get; set; }
    }
}
