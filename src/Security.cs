/*
 * Computes an MD5 hash of a string's UTF-8 bytes and returns it either as raw bytes or as
 * uppercase hexadecimal, two characters per byte.
 */
using System.Security.Cryptography;
using System.Text;

namespace TorteTix
{
	public class Security
	{
		public Security ()
		{
			
		}
		public static byte[] GetHash (string inputString)
		{
			HashAlgorithm algorithm = MD5.Create ();
			return algorithm.ComputeHash (Encoding.UTF8.GetBytes (inputString));
		}

		public static string GetHashString (string inputString)
		{
			StringBuilder sb = new StringBuilder ();
			foreach (byte b in GetHash (inputString))
				sb.Append (b.ToString ("X2"));

			return sb.ToString ();
		}
	}
}
