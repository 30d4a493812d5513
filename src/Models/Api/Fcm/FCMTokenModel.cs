/*
 * Pairs a device type and an FCM token value with a ProjectNames value.
 */
namespace MivoVan.Models.Api.Fcm
{
    public class FCMTokenModel
    {
        public string DeviceType { get; set; }
        public string FcmTokenValue { get; set; }
        public ProjectNames ProjectName { get; set; }
    }
}
