/*
 * Nearby users for the home screen, with a flag saying whether the free-user limit has been
 * reached.
 */
using System.Collections.Generic;

namespace MivoVan.Models.Api.User
{
    public class HomeScreenUsersResponse : BaseResponse
    {
        public NearByUsersDto NearByUsersDto { get; set; }
    }

    public class NearByUsersDto
    {
        public bool FreeUserLimitReached { get; set; }
        public IEnumerable<SimpleUserModel> Users { get; set; }

    }
}
