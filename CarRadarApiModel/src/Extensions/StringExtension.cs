/*
 * Turns a URL into a Base64 key with no slashes, and turns such a key back into the URL.
 */
namespace CarRadar.Api.Model.Extensions {
    using System;
    using System.Text;

    public static class StringExtension {
        public static string EncodeUrlInKey(this string url) {
            var urlBytes     = Encoding.UTF8.GetBytes(url);
            var encodedBytes = Convert.ToBase64String(urlBytes);

            // Base64 output can contain '/', which is swapped for '_'; '+' and '=' are left as
            // they are.
            return encodedBytes.Replace('/', '_');
        }

        public static string DecodeUrlInKey(this string encodedKey) {
            // Standard Base64 never yields '_', so this swap exactly reverses the encoding; a key
            // that is not valid Base64 makes FromBase64String throw FormatException.
            var urlchars     = encodedKey.Replace('_', '/');
            var encodedBytes = Convert.FromBase64String(urlchars);

            return Encoding.UTF8.GetString(encodedBytes, 0, encodedBytes.Length);
        }
    }
}
