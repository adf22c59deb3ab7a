using System;
using System.Security.Cryptography;

namespace Guardian.Shared
{
    // The parent's password as the API keeps it: Base64 of a 16-byte salt and the 20-byte PBKDF2 hash (10000 iterations), as NovaSenha checks it
    public static class CryptData
    {
        public static string Crypt(string password)
        {
            var salt = RandomNumberGenerator.GetBytes(16);
            var hash = new Rfc2898DeriveBytes(password, salt, 10000).GetBytes(20);

            var hashBytes = new byte[36];
            Array.Copy(salt, 0, hashBytes, 0, 16);
            Array.Copy(hash, 0, hashBytes, 16, 20);
            return Convert.ToBase64String(hashBytes);
        }

        public static string EncryptPwd(string password) => Crypt(password);
    }
}
