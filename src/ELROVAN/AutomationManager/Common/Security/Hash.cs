using System.Security.Cryptography;
using System.Text;

namespace ELROVAN.AutomationManager.Common.Security
{
	public static class ELROVANHash
	{
		public const int DEFAULT_ITERATIONS = 20000; // 100000+ widely considered secure in 2020

		private const int Pbkdf2OutputLength = 256 / 8; // SHA256 output size
		private const char SEPARATOR = '$';

		/// <summary>
		/// Hashes a password (PBKDF2 with a random salt) as "iterations$salt$hash" (Base64 parts).
		/// </summary>
		/// <param name="password">The password.</param>
		/// <param name="hash">The hash string, or null on failure.</param>
		/// <param name="iterations">PBKDF2 iterations; 0 or less for <see cref="DEFAULT_ITERATIONS"/>.</param>
		public static bool Hash(string password, out string hash, int iterations = DEFAULT_ITERATIONS)
		{
			hash = null;
			if (password == null)
				return false;

			if (iterations <= 0)
				iterations = DEFAULT_ITERATIONS;

			var salt = CalculateSalt();
			hash = string.Join(SEPARATOR.ToString(), iterations.ToString(System.Globalization.CultureInfo.InvariantCulture),
				System.Convert.ToBase64String(salt), System.Convert.ToBase64String(CalculateHash(password, salt, iterations)));
			return true;
		}

		/// <summary>
		/// Checks a password against a hash made by <see cref="Hash"/>; false for any other hash string.
		/// </summary>
		public static bool CheckHash(string password, string hash)
		{
			if (password == null || string.IsNullOrEmpty(hash))
				return false;

			var parts = hash.Split(SEPARATOR);
			int iterations;
			if (parts.Length != 3 || !int.TryParse(parts[0], System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out iterations) || iterations <= 0)
				return false;

			byte[] salt, expected;
			try
			{
				salt = System.Convert.FromBase64String(parts[1]);
				expected = System.Convert.FromBase64String(parts[2]);
			}
			catch (System.FormatException)
			{
				return false;
			}

			if (salt.Length < 8)
				return false;

			var actual = CalculateHash(password, salt, iterations);
			var difference = actual.Length ^ expected.Length;
			for (var i = 0; i < actual.Length && i < expected.Length; i++)
				difference |= actual[i] ^ expected[i];
			return difference == 0;
		}

		private static byte[] CalculateHash(string password, byte[] salt, int iterations)
		{
			using (Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(Encoding.ASCII.GetBytes(password), salt, 16))
			{
				deriveBytes.IterationCount = iterations;
				return deriveBytes.GetBytes(Pbkdf2OutputLength);
			}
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
