using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace gs.security
{
    /// <summary>
    /// Signs each request with HMAC-SHA256 keyed with the user's secret (its UTF-8 bytes) over
    /// "userId\ntime\npath\nbody", time being the Unix time in milliseconds. The headers sent:
    ///   X-GS-User: the user's id; X-GS-Time: the time; X-GS-Signature: the MAC in lowercase hex.
    /// The server computes the same MAC with the secret it keeps and refuses a request whose MAC differs.
    /// </summary>
    public class HMACAuthentication : Authentication
    {
        public const string USER_HEADER = "X-GS-User";
        public const string TIME_HEADER = "X-GS-Time";
        public const string SIGNATURE_HEADER = "X-GS-Signature";

        private readonly object sync = new object();
        private string userId;
        private byte[] key;

        public string UserId
        {
            get { lock (sync) { return userId; } }
        }

        public bool HasCredentials
        {
            get { lock (sync) { return key != null; } }
        }

        public void SetCredentials(string userId, string secret)
        {
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(secret))
            {
                throw new ArgumentException("Credentials need a user id and a secret");
            }
            lock (sync)
            {
                this.userId = userId;
                this.key = Encoding.UTF8.GetBytes(secret);
            }
        }

        public void ClearCredentials()
        {
            lock (sync)
            {
                userId = null;
                key = null;
            }
        }

        public IDictionary<string, string> Sign(string path, string body)
        {
            string user;
            byte[] secret;
            lock (sync)
            {
                user = userId;
                secret = key;
            }
            if (secret == null)
            {
                throw new InvalidOperationException("No credentials to sign a request with");
            }
            string time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString(CultureInfo.InvariantCulture);
            return new Dictionary<string, string>
            {
                { USER_HEADER, user },
                { TIME_HEADER, time },
                { SIGNATURE_HEADER, Mac(secret, user, time, path, body) },
            };
        }

        /// <summary>The MAC of a request, in lowercase hex.</summary>
        public static string Mac(byte[] secret, string userId, string time, string path, string body)
        {
            using (HMACSHA256 hmac = new HMACSHA256(secret))
            {
                byte[] mac = hmac.ComputeHash(Encoding.UTF8.GetBytes(userId + "\n" + time + "\n" + path + "\n" + (body ?? string.Empty)));
                return Convert.ToHexString(mac).ToLowerInvariant();
            }
        }
    }
}
