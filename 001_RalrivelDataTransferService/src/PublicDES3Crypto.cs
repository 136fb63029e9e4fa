/*
 * Wraps TripleDES around a key and IV chosen at construction: explicit bytes, a string turned into
 * UTF-16 bytes with the built-in IV, or the built-in key and IV. Byte-array Encrypt and Decrypt
 * pass data through Transform with a fresh encryptor or decryptor; the string overloads add UTF-8
 * conversion and Base64 encoding. Encrypt(string) first checks whether the text already decrypts,
 * and Decrypt(string, out bool) returns its input unchanged when it is not Base64 or fails to
 * decrypt, reporting this through the out flag. The static methods build a built-in-key instance
 * for each call.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Ralrivel.DataTransferService
{
    public class PublicDES3Crypto
    {
        private readonly byte[] c_key = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };
        private readonly byte[] c_Defaultiv = new byte[] { 8, 7, 6, 5, 4, 3, 2, 1 };

        TripleDESCryptoServiceProvider m_des = new TripleDESCryptoServiceProvider();

        UTF8Encoding m_utf8 = new UTF8Encoding();

        byte[] m_key;
        byte[] m_iv;

        bool mblnUserProvidedKey;

        /// <summary>
        /// The arrays are stored as given; a key of other than 16 or 24 bytes is rejected only when
        /// CreateEncryptor or CreateDecryptor runs.
        /// </summary>
        public PublicDES3Crypto(byte[] key, byte[] iv)
        {
            m_key = key;
            m_iv = iv;
            mblnUserProvidedKey = true;
        }

        public PublicDES3Crypto(String pstrkey)
        {
            UnicodeEncoding enc = new UnicodeEncoding();
            // UnicodeEncoding gives two bytes per character, so an 8-character string yields a
            // 16-byte key and a 12-character string a 24-byte key.
            byte[] key = enc.GetBytes(pstrkey);

            m_key = key;
            m_iv = c_Defaultiv;
            mblnUserProvidedKey = true;
        }


        /// <summary>
        /// Leaves mblnUserProvidedKey false, which Decrypt(string, out bool) checks before it
        /// returns.
        /// </summary>
        public PublicDES3Crypto()
        {
            m_key = c_key;
            m_iv = c_Defaultiv;
        }

        public byte[] Encrypt(byte[] input)
        {
            return Transform(input, m_des.CreateEncryptor(m_key, m_iv));
        }


        public byte[] Decrypt(byte[] input)
        {
            return Transform(input, m_des.CreateDecryptor(m_key, m_iv));
        }

        // *** "Static" methods

        public static string EncryptString(String pstrText)
        {
            PublicDES3Crypto cryp = new PublicDES3Crypto();
            return cryp.Encrypt(pstrText);
        }

        public static string DecryptString(String pstrText)
        {
            PublicDES3Crypto cryp = new PublicDES3Crypto();
            return cryp.Decrypt(pstrText);
        }

        public static string DecryptString(String pstrText, out bool pblnSuccessfullyDecrypted)
        {
            PublicDES3Crypto cryp = new PublicDES3Crypto();
            return cryp.Decrypt(pstrText, out pblnSuccessfullyDecrypted);
        }


        public string Encrypt(string pstrText)
        {
            bool blnAlreadyEncrypted = false;

            // The test decrypt uses the static DecryptString, so it runs with the built-in key and
            // IV whatever this instance holds; only success there returns the text unchanged.
            if (IsBase64String(pstrText))
            {
                // https://stackoverflow.com/questions/21970661/check-if-string-is-base64-string-or-not
                // "12345678" satisfies the Base64 regex pattern, but cannot be decrypted
                DecryptString(pstrText, out blnAlreadyEncrypted);
            }

            if (blnAlreadyEncrypted == false)
            {
                byte[] inputbyteArray;
                inputbyteArray = m_utf8.GetBytes(pstrText);
                // For example, 5 UTF-8 bytes pad to one 8-byte block, which Base64 encodes as 12
                // characters.
                pstrText = Convert.ToBase64String(Transform(inputbyteArray, m_des.CreateEncryptor(m_key, m_iv)));
            }

            return pstrText;
        }

        public string Decrypt(string pstrBase64EncodedEncryptedText)
        {
            return Decrypt(pstrBase64EncodedEncryptedText, out _);
        }

        /// <summary>
        /// Needs a trimmed length that is a multiple of 4 ("abcd" passes, "abcde" fails) and only
        /// Base64 characters with at most three trailing '=' signs.
        /// </summary>
        private bool IsBase64String(string pstrBase64)
        {
            pstrBase64 = pstrBase64.Trim();
            // https://stackoverflow.com/questions/21970661/check-if-string-is-base64-string-or-not
            // "12345678" satisfies the Base64 regex pattern, but cannot be decrypted
            return (pstrBase64.Length % 4 == 0) && Regex.IsMatch(pstrBase64, @"^[a-zA-Z0-9\+/]*={0,3}$", RegexOptions.None);
        }

        public string Decrypt(string pstrBase64EncodedEncryptedText, out bool pblnSuccessfullyDecrypted)
        {
            // --- Added to accommodate VAT Registration Number bank account field that is not stored as encrypted ---
            string strDecryptedTextString = pstrBase64EncodedEncryptedText;
            pblnSuccessfullyDecrypted = true;

            // The result starts as the input and is replaced only after a full decrypt, so empty,
            // whitespace or non-Base64 text, or a thrown decrypt, returns the input with the flag
            // false.
            try
            {
                // https://stackoverflow.com/questions/21970661/check-if-string-is-base64-string-or-not
                // "12345678" satisfies the Base64 regex pattern, but cannot be decrypted
                if (string.IsNullOrWhiteSpace(pstrBase64EncodedEncryptedText) == false && IsBase64String(pstrBase64EncodedEncryptedText))
                {
                    // FromBase64String or the decryptor's padding check can throw here; the catch
                    // turns that into a false flag.
                    byte[] inputbyteArray = System.Convert.FromBase64String(pstrBase64EncodedEncryptedText);

                    byte[] outputByteArray = Transform(inputbyteArray, m_des.CreateDecryptor(m_key, m_iv));
                    strDecryptedTextString = m_utf8.GetString(outputByteArray);
                }
                else
                {
                    pblnSuccessfullyDecrypted = false;
                }
            }
            catch (Exception)
            {
                pblnSuccessfullyDecrypted = false;
            }

            if (mblnUserProvidedKey == false)
            {
                return null;
            }

            return strDecryptedTextString;
        }

        // The worker function
        private byte[] Transform(byte[] marrInputBytes, ICryptoTransform sysICryptoTransform)
        {
            // Create the necessary streams
            MemoryStream objMemoryStream = new MemoryStream();
            CryptoStream objCryptoStream = new CryptoStream(objMemoryStream, sysICryptoTransform, CryptoStreamMode.Write);

            // Transform the bytes as requested
            objCryptoStream.Write(marrInputBytes, 0, marrInputBytes.Length);
            // FlushFinalBlock pads the last block when encrypting or removes padding when
            // decrypting; without it the final block would never reach the memory stream.
            objCryptoStream.FlushFinalBlock();

            // Read the memory stream and convert it back into byte array format
            objMemoryStream.Position = 0;
            // Length - 1 + 1 equals the stream length, so 16 bytes of output give a 16-byte array.
            byte[] arrOutput = new byte[Convert.ToInt32(objMemoryStream.Length - 1) + 1];
            objMemoryStream.Read(arrOutput, 0, arrOutput.Length);

            // Clean up and go home
            objMemoryStream.Close();
            objCryptoStream.Close();
            return arrOutput;
        }
    }
}
