using System;
using System.Security.Cryptography;
using System.Text;

namespace FocusLynx.Alpaca
{
    /// <summary>
    /// The stored password is the hex SHA-256 of the password's UTF-8 bytes, the value that
    /// <c>printf %s 'secret' | sha256sum</c> prints.
    /// </summary>
    public static class Hash
    {
        public static bool Validate(string stored, string password)
        {
            if (string.IsNullOrEmpty(stored) || password == null) return false;
            var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password)));
            return string.Equals(stored.Trim(), hash, StringComparison.OrdinalIgnoreCase);
        }
    }
}
