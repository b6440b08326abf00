/*
 * Converts bytes to and from the URL-safe Base64 alphabet without padding. Encoding swaps + and /
 * for - and _ and drops the trailing =. Decoding reverses the swap and restores the padding before
 * calling Convert.
 */
using System;
using System.Text;

namespace GardaRia.Helpers
{
    public static class Base64Helper
    {
        public static string UrlEncode(byte[] data)
        {
            return UrlEncode(data, 0, data.Length);
        }

        public static string UrlEncode(byte[] data, int offset, int length)
        {
            var encoded = Convert.ToBase64String(data, offset, length);
            var sb = new StringBuilder();

            // For example, bytes FB FF encode to "+/8=", which becomes "-_8".
            foreach (var c in encoded)
            {
                if (c == '+')
                {
                    sb.Append('-');
                }
                else if (c == '/')
                {
                    sb.Append('_');
                }
                else
                {
                    if (c == '=') // base64 'end of data' marker
                    {
                        break;
                    }

                    sb.Append(c);
                }
            }

            return sb.ToString();
        }

        public static byte[] UrlDecode(string encoded)
        {
            var input = encoded;
            input = input.Replace('_', '/');
            input = input.Replace('-', '+');
            // Unpadded text leaves a length remainder of 2 or 3, needing two or one =; a remainder
            // of 0 needs none.
            switch (input.Length % 4)
            {
                case 2:
                    input += "==";
                    break;
                case 3:
                    input += "=";
                    break;
            }

            return Convert.FromBase64String(input);
        }
    }
}
