/*
 * Computes an HMAC-SHA256 of message keyed by secret and returns it as 64 lowercase hex
 * characters.
 */
using System.Security.Cryptography;
using System.Text;

namespace Ixnovik.Helpers
{
    public class HmacDigest
    {
        public static string CreateToken(string message, string secret)
        {
            // ASCII encoding turns every non-ASCII character into '?', so such inputs produce the
            // same bytes as their '?' forms.
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            byte[] keyByte = encoding.GetBytes(secret);
            byte[] messageBytes = encoding.GetBytes(message);
            using (var hmacsha256 = new System.Security.Cryptography.HMACSHA256(keyByte))
            {
                byte[] hashmessage = hmacsha256.ComputeHash(messageBytes);
                StringBuilder sb = new StringBuilder();

                for (int i = 0; i <= hashmessage.Length - 1; i++)
                {
                    // "x2" writes two digits per byte and keeps leading zeros, so byte 10 becomes
                    // "0a".
                    sb.Append(hashmessage[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
