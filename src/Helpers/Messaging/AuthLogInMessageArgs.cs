namespace MivoVan.Helpers.Messaging
{
    /// <summary>
    /// Payload of "AuthLogInMessage" and "RegisterdMessage".
    /// </summary>
    public class AuthLogInMessageArgs
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        public string AccessToken { get; set; }
    }
}
