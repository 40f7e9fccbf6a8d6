/*
 * Writes and reads a password-protected version 5 document. WriteDocument lets the base class
 * write the document into memory, encrypts those bytes under keys derived from the password and a
 * new salt, and appends an HMAC. ReadDocument reverses these steps, checking the HMAC before it
 * decrypts, then hands the plain bytes to the base reader. The base SaveSync and OpenSync write
 * and check the header, then call these overrides, so the encrypted block follows the version and
 * the flag.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace LorreNor.Document.Saving
{
    /// <summary>
    /// A password-protected .opm file: the header of JalbeTraSaveFormat_5 with the flag set, then
    /// a 16-byte salt, a 16-byte IV, the length and bytes of the document encrypted with AES-256,
    /// and an HMAC-SHA256 of the encrypted bytes. Both keys are derived from the password and the
    /// salt with PBKDF2, so a wrong password is told apart from a damaged file.
    /// </summary>
    public class JalbeTraEncryptedSaveFormat_5 : JalbeTraSaveFormat_5
    {
        private const int SALT_SIZE = 16;
        /// <summary>
        /// Reading uses this same constant, so a file written with another count would derive other
        /// keys and fail the HMAC check.
        /// </summary>
        private const int ITERATIONS = 10000;

        private readonly SecureString _password;

        public JalbeTraEncryptedSaveFormat_5(string file, SecureString password) : base(file)
        {
            _password = password;
        }

        public JalbeTraEncryptedSaveFormat_5(Document document, string file, SecureString password) : base(document, file)
        {
            _password = password;
        }

        internal SecureString Password => _password;

        /// <summary>
        /// Makes the base header carry true, and makes OpenSync refuse any file whose flag is
        /// false.
        /// </summary>
        protected override bool IsEncrypted => true;

        protected override void WriteDocument(BinaryWriter writer)
        {
            var plain = new MemoryStream();
            // The document goes to memory first because its encrypted length must be written ahead
            // of the cipher bytes.
            base.WriteDocument(new BinaryWriter(plain));

            // A new random salt on every save gives a new pair of keys each time, even for the
            // same password.
            byte[] salt = new byte[SALT_SIZE];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(salt);

            using (var aes = CreateAes(salt, out byte[] macKey))
            {
                // With the default AES settings (CBC, PKCS7), the cipher is the plain length
                // rounded up to the next 16-byte block, so 100 bytes give 112.
                aes.GenerateIV();
                byte[] cipher;
                using (var encryptor = aes.CreateEncryptor())
                    cipher = encryptor.TransformFinalBlock(plain.ToArray(), 0, (int)plain.Length);

                writer.Write(salt);
                writer.Write(aes.IV);
                writer.Write(cipher.Length);
                writer.Write(cipher);
                using (var hmac = new HMACSHA256(macKey))
                    writer.Write(hmac.ComputeHash(cipher));
            }
        }

        protected override Document ReadDocument(BinaryReader reader)
        {
            byte[] salt = reader.ReadBytes(SALT_SIZE);
            using (var aes = CreateAes(salt, out byte[] macKey))
            {
                // AES has a 128-bit block, so this reads the 16 IV bytes that were written after
                // the salt.
                aes.IV = reader.ReadBytes(aes.BlockSize / 8);
                // The Int32 written on save tells how many cipher bytes follow.
                byte[] cipher = reader.ReadBytes(reader.ReadInt32());
                // An HMAC-SHA256 hash is 32 bytes.
                byte[] mac = reader.ReadBytes(32);
                using (var hmac = new HMACSHA256(macKey))
                {
                    // Any mismatch is reported as a wrong password, and decryption is never
                    // attempted.
                    if (!hmac.ComputeHash(cipher).SequenceEqual(mac))
                        throw new CryptographicException("The password is incorrect.");
                }

                byte[] plain;
                using (var decryptor = aes.CreateDecryptor())
                    plain = decryptor.TransformFinalBlock(cipher, 0, cipher.Length);
                // The decrypted bytes are exactly what base.WriteDocument wrote, so the base
                // reader parses them as an unencrypted document.
                using (var plainReader = new BinaryReader(new MemoryStream(plain)))
                    return base.ReadDocument(plainReader);
            }
        }

        /// <summary>
        /// Derives 64 bytes from the password: the first 32 are the AES key, the rest the HMAC key.
        /// </summary>
        private Aes CreateAes(byte[] salt, out byte[] macKey)
        {
            byte[] password = PasswordBytes();
            try
            {
                using (var derive = new Rfc2898DeriveBytes(password, salt, ITERATIONS))
                {
                    var aes = Aes.Create();
                    aes.KeySize = 256;
                    // The two GetBytes calls continue one PBKDF2 output, so they give two
                    // different keys; saving and opening must take them in the same order.
                    aes.Key = derive.GetBytes(32);
                    macKey = derive.GetBytes(32);
                    return aes;
                }
            }
            finally
            {
                // This runs whether or not derivation throws.
                Array.Clear(password, 0, password.Length);
            }
        }

        private byte[] PasswordBytes()
        {
            // The SecureString is copied to unmanaged memory, then to a char array sized by its
            // Length, and encoded as UTF-8; both copies are zeroed in finally.
            IntPtr text = Marshal.SecureStringToGlobalAllocUnicode(_password);
            char[] chars = new char[_password.Length];
            try
            {
                Marshal.Copy(text, chars, 0, chars.Length);
                return Encoding.UTF8.GetBytes(chars);
            }
            finally
            {
                Array.Clear(chars, 0, chars.Length);
                Marshal.ZeroFreeGlobalAllocUnicode(text);
            }
        }
    }
}
