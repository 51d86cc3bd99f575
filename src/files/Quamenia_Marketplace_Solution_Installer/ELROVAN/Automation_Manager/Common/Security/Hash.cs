using System.Security.Cryptography;
using System.Text;

namespace ELROVAN.AutomationManager.Common.Security
{
	public static class ELROVANHash
	{
		public const int DEFAULT_ITERATIONS = 20000; // 100000+ widely considered secure in 2020

		private const int Pbkdf2OutputLength = 256 / 8; // SHA256 output size
		private static byte[] CalculateHash(string password, byte[] salt, int iterations)
		{
			Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(Encoding.ASCII.GetBytes(password), salt, 16);
			deriveBytes.IterationCount = iterations;
			return deriveBytes.GetBytes(Pbkdf2OutputLength);
		}

		private static byte[] CalculateSalt()
		{
			byte[] salt;
			using (RandomNumberGenerator rngCsp = new RNGCryptoServiceProvider())
			{
				salt = new byte[16];
				rngCsp.GetBytes(salt);
			}
			return salt;
		}
	}
}
