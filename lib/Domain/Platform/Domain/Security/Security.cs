using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Brimerel.MIP.Platform.Domain.Security
{
    /// <summary>
    /// A signed-in user.
    /// </summary>
    [Serializable]
    public class User
    {
        /// <summary>Gets or sets the identifier.</summary>
        public Guid Id { get; set; }

        /// <summary>Gets or sets the account name (DOMAIN\name).</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the domain.</summary>
        public string DomainName { get; set; }

        /// <summary>Gets or sets the security identifier of the account.</summary>
        public string Sid { get; set; }

        /// <summary>Gets or sets the public key of the user (RSA key XML).</summary>
        public string PublicKey { get; set; }
    }

    /// <summary>
    /// The identity and key pair of this machine, used to sign audit trail entries and signatures.
    /// The key pair is made once and kept in the local application data folder.
    /// </summary>
    public static class CryptoProvider
    {
        private static readonly object Sync = new object();

        private static RSAParameters? key;

        /// <summary>Returns an identifier of this machine that stays the same between runs.</summary>
        public static string GetMachineSid()
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant() + "|" + GetPublicMachineKey()));
                return "M-" + BitConverter.ToString(hash, 0, 16).Replace("-", string.Empty);
            }
        }

        /// <summary>Returns the public key of this machine as RSA key XML.</summary>
        public static string GetPublicMachineKey()
        {
            using (var rsa = CreateRsa())
            {
                return rsa.ToXmlString(false);
            }
        }

        /// <summary>Signs data with the private key of this machine (SHA-256, PKCS#1).</summary>
        public static byte[] Sign(byte[] data)
        {
            using (var rsa = CreateRsa())
            {
                return rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }

        /// <summary>Returns whether the signature of the data was made with the key given as RSA key XML.</summary>
        public static bool Verify(byte[] data, byte[] signature, string publicKey)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(publicKey);
                return rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }

        private static RSA CreateRsa()
        {
            lock (Sync)
            {
                if (!key.HasValue)
                {
                    var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Brimerel", "MIP");
                    var file = Path.Combine(folder, "machine.key");
                    var rsa = new RSACryptoServiceProvider(2048);
                    if (File.Exists(file))
                    {
                        rsa.FromXmlString(File.ReadAllText(file));
                    }
                    else
                    {
                        Directory.CreateDirectory(folder);
                        File.WriteAllText(file, rsa.ToXmlString(true));
                    }

                    key = rsa.ExportParameters(true);
                    rsa.Dispose();
                }

                var result = new RSACryptoServiceProvider();
                result.ImportParameters(key.Value);
                return result;
            }
        }
    }
}
