using System;
using System.Security.Cryptography;
using System.Text;

namespace Ibe200.Database
{
	/// <summary>
	/// Identifies the machine the components run on (Config "NodeID"): the first eight bytes of
	/// the SHA-256 of the machine name, as hexadecimal.
	/// </summary>
	static class NodeIdentity
	{
		public static string GetNodeId()
		{
			using (SHA256 sha = SHA256.Create())
			{
				byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant()));
				return BitConverter.ToString(hash, 0, 8).Replace("-", "");
			}
		}
	}
}
