using System.Security.Cryptography;
using System.Text;

namespace Assets.Scripts.Utils
{
    public static class MD5Util
    {
        /// <summary>
        /// Lowercase hex MD5 of the UTF-8 bytes of the text (the request signature).
        /// </summary>
        public static string ComputeHash(string text)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                var result = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    result.Append(b.ToString("x2"));
                }
                return result.ToString();
            }
        }
    }
}
