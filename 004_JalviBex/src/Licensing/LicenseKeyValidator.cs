using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Licensing
{
    internal sealed class LicenseKeyValidator
    {
        const string Alphabet = "0123456789ABCDEFGHJKLMPRSTUVWXYZ";
        const int KeyLength = 12;
        const byte DecodedLength = 8;/* number of bytes which activation code number decodes to */
        const sbyte BitsPerByte = 8;
        const byte BitsPerChar = 5;
        const byte DigestDataLength = 6;
        const byte SaltLength = 16;
        const byte ChecksumLength = 2;
        static byte[] salt = null;

        public static bool IsValidKey(string key)
        {
            if (key.Length != KeyLength)
                return false;

            Regex Pattern = new Regex("[^a-zA-Z0-9]");
            if (Pattern.IsMatch(key))
                return false;

            string normalizedKey = key.ToUpper(CultureInfo.InvariantCulture).Replace('O', '0').Replace('Q', '0').Replace('I', '1');
            const byte length = 8;
            byte[] data = new byte[length];
            Array.Clear(data, 0, data.Length);

            Decode(normalizedKey, ref data);

            byte[] checksum = new byte[2];
            Array.Copy(data, data.Length - 2, checksum, 0, 2);

            salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");
            byte[] digest = new byte[salt.Length + 6];
            Array.Copy(salt, 0, digest, 0, salt.Length);
            Array.Copy(data, 0, digest, salt.Length, 6);

            byte[] hashValue;
            global::C.HashHelper.ComputeHash(global::C.HashHelper.HashAlgorithm.Sha1, digest, out hashValue);
            hashValue[1] &= 0xF0;

            for (int i = 0; i < checksum.Length; i++)
            {
                if (hashValue[i] != checksum[i])
                {
                    return false;
                }
            }

            return true;
        }

        public static string FormatKey(string key, bool addSeparators)
        {
            string formatted = key.ToUpper(CultureInfo.InvariantCulture).Replace('O', '0').Replace('Q', '0').Replace('I', '1');
            if (addSeparators)
            {
                formatted = formatted.Substring(0, 4) + '-' + formatted.Substring(4, 4) + '-' + formatted.Substring(8, 4);
            }
            return formatted;
        }

        private static void Decode(string code, ref byte[] buffer)
        {
            for (int i = 0; i < KeyLength; i++)
            {
                sbyte index = (sbyte)Alphabet.IndexOf(code[i]); /* get value for character */
                sbyte lsb = (sbyte)(BitsPerByte - ((i * BitsPerChar) % BitsPerByte)); /* number of bits taken for us from current byte */
                sbyte rsb = (sbyte)(lsb - BitsPerChar); /* number of bits to be written to next byte (if negative, bits decoded don't go beyond lsb) */
                int k = (i * BitsPerChar) / BitsPerByte; /* write index - index of the byte to be modified */
                if (rsb < 0)
                {
                    buffer[k++] |= (byte)(index >> -rsb);
                    rsb += BitsPerByte;
                }
                buffer[k] |= (byte)(index << rsb);
            }
        }

        private LicenseKeyValidator()
        {
        }
    }
}
