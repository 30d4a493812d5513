/*
 * Checks user input: an email address against a loose pattern, and links to social profiles by
 * scheme, host and path.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace MivoVan.Helpers
{
    public static class Validations
    {
        static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Null is invalid, and surrounding spaces are trimmed before matching.
        /// </summary>
        public static bool IsEmailValid(string email) => email != null && EmailRegex.IsMatch(email.Trim());

        public static bool IsFacebookProfileValid(string url) => IsProfileUrl(url, "facebook.com");

        public static bool IsTwitterProfileValid(string url) => IsProfileUrl(url, "twitter.com");

        public static bool IsInstagramProfileValid(string url) => IsProfileUrl(url, "instagram.com");

        /// <summary>
        /// An absolute http(s) link to the site (or a subdomain such as www. or m.) that names a
        /// profile, e.g. http://facebook.com/example.
        /// </summary>
        static bool IsProfileUrl(string url, string site)
        {
            // Null, blank or relative input fails here.
            if (!Uri.TryCreate(url?.Trim(), UriKind.Absolute, out var uri))
                return false;

            // The site itself or any subdomain passes, but a host that merely ends with the site's
            // name without a dot does not. A path of only slashes trims to empty and fails.
            return (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                && (uri.Host.Equals(site, StringComparison.OrdinalIgnoreCase) || uri.Host.EndsWith("." + site, StringComparison.OrdinalIgnoreCase))
                && uri.AbsolutePath.Trim('/').Length > 0;
        }
    }
}
