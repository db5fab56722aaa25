using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Ibe200.Database
{
	/// <summary>
	/// The licence check refused: no key, or a key that is malformed, forged, for another product
	/// or expired.
	/// </summary>
	class LicenseException : Exception
	{
		public LicenseException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Checks the runtime licence key of a component. A key is "payload.signature", both base64,
	/// where the payload reads "productId;yyyyMMdd" (the last day it is valid) and the signature is
	/// RSA/SHA-256 over the payload. Only the public half of the signing key is held here, so no key
	/// can be made from this code; without a key every check refuses.
	/// </summary>
	static class LicenseManager
	{
		private const string PublicModulus = "v9Hs+e0HxiR87+cEP6tNG9VThfvwyHBjHPGbYrzGpnhOBcsLj+3OErILRSndBKkC9F0weWAxEBnW3GCoIdo62c5ZELugl64ocjvNUJUM4PM0WuWY2CZkun/2v8utH2YnPho6xX7/lL7mskLnBqhaj7rClk0xpaoVuyAwMMIMuzSKohWHlj5eADYQIUbinGRzhmKX+7Z5/LTx0rF3oOD5TRReoh2Cjrw1LdnONCr5wwB4imf+yjQE9VyBlWT0rSUcPPPx9Nxm1SuFE8G0qH1Rd+vLjg2ujd9Vud5f7I4YqnYP6bTbODa0EyJvWQL6UUzFjCl4IuZaZC/UGrl20JTdFw==";

		/// <summary>
		/// Returns quietly when the key is valid for the product; throws LicenseException otherwise.
		/// </summary>
		public static void CheckLicense(int productId, Type component, string key)
		{
			string reason = Refusal(productId, key);
			if (reason != null)
			{
				throw new LicenseException(reason);
			}
		}

		/// <summary>
		/// The runtime key of an installed development licence. None is installed with this
		/// library, so this always throws.
		/// </summary>
		public static string GetRuntimeLicense(int productId, Type component, ref int length)
		{
			throw new LicenseException("No development license is installed for " + component.Name + ".");
		}

		public static string GetLicenseInfo(int productId, Type component, string key, string extra)
		{
			string reason = Refusal(productId, key);
			if (reason != null)
			{
				return "Unlicensed: " + reason;
			}
			return "Licensed: product " + productId + ", valid until " + ReadPayload(key)[1];
		}

		/// <summary>
		/// Null for a valid key, otherwise why the key is refused.
		/// </summary>
		private static string Refusal(int productId, string key)
		{
			if (key == null || key.Length == 0)
			{
				return "No runtime license key was given.";
			}
			string[] payload = ReadPayload(key);
			if (payload == null)
			{
				return "The runtime license key is malformed.";
			}
			if (!SignatureMatches(key))
			{
				return "The runtime license key is not valid.";
			}
			if (payload[0] != productId.ToString(CultureInfo.InvariantCulture))
			{
				return "The runtime license key is for another product.";
			}
			DateTime lastDay;
			if (!DateTime.TryParseExact(payload[1], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out lastDay) || DateTime.Today > lastDay)
			{
				return "The runtime license key has expired.";
			}
			return null;
		}

		private static string[] ReadPayload(string key)
		{
			string[] parts = key.Split('.');
			if (parts.Length != 2)
			{
				return null;
			}
			try
			{
				string[] fields = Encoding.UTF8.GetString(Convert.FromBase64String(parts[0])).Split(';');
				return fields.Length == 2 ? fields : null;
			}
			catch (FormatException)
			{
				return null;
			}
		}

		private static bool SignatureMatches(string key)
		{
			string[] parts = key.Split('.');
			try
			{
				using (RSA rsa = RSA.Create())
				{
					RSAParameters parameters = new RSAParameters();
					parameters.Modulus = Convert.FromBase64String(PublicModulus);
					parameters.Exponent = new byte[] { 1, 0, 1 };
					rsa.ImportParameters(parameters);
					return rsa.VerifyData(Convert.FromBase64String(parts[0]), Convert.FromBase64String(parts[1]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				}
			}
			catch (FormatException)
			{
				return false;
			}
			catch (CryptographicException)
			{
				return false;
			}
		}
	}
}
