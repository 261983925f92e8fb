using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ObvaVex.Communication;

namespace ObvaVex.Security
{
    /// <summary>
    /// The cryptography of the device link. A password is never sent: devices keep its hash (<see cref="GetPasswordHash"/>,
    /// 16 ASCII characters), and the 16 bytes of that hash are the key with which the app encrypts for a password.
    /// </summary>
    public static class CommSecurity
    {
        /// <summary>The length of a password hash, in characters.</summary>
        private const int HashLength = 16;

        /// <summary>The environment variable that holds the master password, if the installation has one.</summary>
        private const string PassepartoutVariable = "OBVAVEX_PASSEPARTOUT";

        /// <summary>AES-128 in CBC mode with a zero IV; the data is padded with zeros to whole blocks.</summary>
        public static class AES
        {
            /// <summary>Encrypts <paramref name="count"/> bytes of <paramref name="data"/> from <paramref name="offset"/> for <paramref name="password"/>.</summary>
            public static Err Encode(byte[] data, int offset, int count, string password, out byte[] result)
            {
                result = null;
                Err err = GetKey(password, out byte[] key);
                return err != Err.Ok ? err : Transform(data, offset, count, key, true, out result);
            }

            /// <summary>Decrypts <paramref name="count"/> bytes of <paramref name="data"/> from <paramref name="offset"/> with the 16-byte <paramref name="key"/>.</summary>
            public static Err Decode(byte[] data, int offset, int count, byte[] key, out byte[] result)
            {
                return Transform(data, offset, count, key, false, out result);
            }

            private static Err Transform(byte[] data, int offset, int count, byte[] key, bool encrypt, out byte[] result)
            {
                result = null;
                try
                {
                    using (Aes aes = Aes.Create())
                    {
                        aes.Mode = CipherMode.CBC;
                        aes.Padding = PaddingMode.Zeros;
                        aes.Key = key;
                        aes.IV = new byte[16];
                        using (ICryptoTransform transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                            result = transform.TransformFinalBlock(data, offset, count);
                    }
                    return Err.Ok;
                }
                catch (Exception ex) when (ex is CryptographicException || ex is ArgumentException)
                {
                    return CommErr.SetErr(encrypt ? Err.Security_EncodeFailed : Err.Security_DecodeFailed, ex.Message);
                }
            }
        }

        /// <summary>Speck64/128 (27 rounds) in CBC mode with a zero IV; the data is padded with zeros to whole 8-byte blocks.</summary>
        public static class Speck
        {
            private const int BlockSize = 8;
            private const int Rounds = 27;

            /// <summary>Encrypts <paramref name="count"/> bytes of <paramref name="data"/> from <paramref name="offset"/> for <paramref name="password"/>.</summary>
            public static Err Encode(byte[] data, int offset, int count, string password, out byte[] result)
            {
                result = null;
                Err err = GetKey(password, out byte[] key);
                if (err != Err.Ok)
                    return err;

                uint[] roundKeys = ExpandKey(key);
                result = new byte[(count + BlockSize - 1) / BlockSize * BlockSize];
                Buffer.BlockCopy(data, offset, result, 0, count);

                uint chainX = 0, chainY = 0;
                for (int pos = 0; pos < result.Length; pos += BlockSize)
                {
                    uint y = BitConverter.ToUInt32(result, pos) ^ chainY;
                    uint x = BitConverter.ToUInt32(result, pos + 4) ^ chainX;
                    EncryptBlock(roundKeys, ref x, ref y);
                    Buffer.BlockCopy(BitConverter.GetBytes(y), 0, result, pos, 4);
                    Buffer.BlockCopy(BitConverter.GetBytes(x), 0, result, pos + 4, 4);
                    chainX = x;
                    chainY = y;
                }
                return Err.Ok;
            }

            /// <summary>The round keys of a 16-byte key (little-endian words k0, l0, l1, l2).</summary>
            internal static uint[] ExpandKey(byte[] key)
            {
                var roundKeys = new uint[Rounds];
                var l = new uint[Rounds + 2];
                roundKeys[0] = BitConverter.ToUInt32(key, 0);
                for (int i = 0; i < 3; i++)
                    l[i] = BitConverter.ToUInt32(key, 4 + 4 * i);
                for (int i = 0; i < Rounds - 1; i++)
                {
                    l[i + 3] = (roundKeys[i] + RotateRight(l[i], 8)) ^ (uint)i;
                    roundKeys[i + 1] = RotateLeft(roundKeys[i], 3) ^ l[i + 3];
                }
                return roundKeys;
            }

            /// <summary>Encrypts the block whose words are <paramref name="x"/> (high) and <paramref name="y"/> (low).</summary>
            internal static void EncryptBlock(uint[] roundKeys, ref uint x, ref uint y)
            {
                foreach (uint roundKey in roundKeys)
                {
                    x = (RotateRight(x, 8) + y) ^ roundKey;
                    y = RotateLeft(y, 3) ^ x;
                }
            }

            private static uint RotateRight(uint value, int bits) => (value >> bits) | (value << (32 - bits));

            private static uint RotateLeft(uint value, int bits) => (value << bits) | (value >> (32 - bits));
        }

        /// <summary>Replaces <paramref name="password"/> by its hash: the first 16 hexadecimal digits of the SHA-256 of its UTF-8 bytes.</summary>
        public static void GetPasswordHash(ref string password)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? string.Empty));
                password = string.Concat(hash.Take(HashLength / 2).Select(b => b.ToString("x2")));
            }
        }

        /// <summary><paramref name="length"/> random bytes from the cryptographic generator.</summary>
        public static byte[] GenerateRandomPassword(int length)
        {
            var result = new byte[length];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                random.GetBytes(result);
            return result;
        }

        /// <summary>
        /// The master password that this installation accepts for every device, read from the environment variable
        /// OBVAVEX_PASSEPARTOUT; null when the variable is not set, so that no password is a master password.
        /// </summary>
        public static string GetPassepartout()
        {
            string value = Environment.GetEnvironmentVariable(PassepartoutVariable);
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>The 16-byte key of <paramref name="password"/>: the ASCII bytes of its hash.</summary>
        private static Err GetKey(string password, out byte[] key)
        {
            key = null;
            if (string.IsNullOrEmpty(password))
                return Err.Security_EmptyPassword;

            GetPasswordHash(ref password);
            key = Encoding.ASCII.GetBytes(password);
            return Err.Ok;
        }
    }
}
