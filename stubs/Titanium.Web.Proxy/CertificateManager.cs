// Stand-in for Titanium.Web.Proxy's CertificateManager (not served on NuGet): creates, stores and trusts the
// proxy's self-signed root certificate with .NET's X509 classes. The certificate is DER-encoded here because
// Mono has no CertificateRequest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Titanium.Web.Proxy.Network
{
    public class CertificateManager
    {
        internal CertificateManager()
        {
        }

        public string RootCertificateIssuerName { get; set; } = "Titanium";
        public string RootCertificateName { get; set; } = "Titanium Root Certificate Authority";
        private X509Certificate2 RootCertificate { get; set; }

        private static string RootCertificatePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rootCert.pfx"); }
        }

        /// <summary>The stored root certificate, or null when none has been stored.</summary>
        public X509Certificate2 LoadRootCertificate()
        {
            if (!File.Exists(RootCertificatePath))
                return null;
            try
            {
                return RootCertificate = new X509Certificate2(File.ReadAllBytes(RootCertificatePath), string.Empty, X509KeyStorageFlags.Exportable);
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        /// <summary>Creates a self-signed CA certificate (RSA 2048, SHA-256, ten years), stored as rootCert.pfx when asked.</summary>
        public bool CreateRootCertificate(bool persistToFile = true)
        {
            if (RootCertificate != null)
                return true;

            var rsa = new RSACryptoServiceProvider(2048);
            RSAParameters key = rsa.ExportParameters(false);
            byte[] algorithm = Der(0x30, Oid("1.2.840.113549.1.1.11"), new byte[] { 5, 0 });
            byte[] name = Der(0x30,
                Der(0x31, Der(0x30, Oid("2.5.4.3"), Der(0x0C, Encoding.UTF8.GetBytes(RootCertificateName)))),
                Der(0x31, Der(0x30, Oid("2.5.4.10"), Der(0x0C, Encoding.UTF8.GetBytes(RootCertificateIssuerName)))));
            byte[] publicKey = Der(0x30, Der(0x30, Oid("1.2.840.113549.1.1.1"), new byte[] { 5, 0 }),
                Der(0x03, new byte[] { 0 }, Der(0x30, Integer(key.Modulus), Integer(key.Exponent))));
            byte[] serial = new byte[16];
            new RNGCryptoServiceProvider().GetBytes(serial);
            serial[0] &= 0x7F;
            // Basic constraints, critical: CA = true.
            byte[] extensions = Der(0xA3, Der(0x30, Der(0x30, Oid("2.5.29.19"), new byte[] { 1, 1, 0xFF }, Der(0x04, Der(0x30, new byte[] { 1, 1, 0xFF })))));
            byte[] validity = Der(0x30, Time(DateTime.UtcNow.AddDays(-1)), Time(DateTime.UtcNow.AddYears(10)));
            byte[] toBeSigned = Der(0x30, Der(0xA0, Integer(new byte[] { 2 })), Integer(serial), algorithm, name, validity, name, publicKey, extensions);
            byte[] signature = rsa.SignData(toBeSigned, "SHA256");
            byte[] certificate = Der(0x30, toBeSigned, algorithm, Der(0x03, new byte[] { 0 }, signature));

            RootCertificate = new X509Certificate2(certificate).CopyWithPrivateKey(rsa);
            if (persistToFile)
                File.WriteAllBytes(RootCertificatePath, RootCertificate.Export(X509ContentType.Pfx, string.Empty));
            return true;
        }

        /// <summary>Adds the root certificate to the trusted roots of the machine or of the current user.</summary>
        public void TrustRootCertificate(bool machineTrusted = false)
        {
            if (RootCertificate == null)
                return;
            var store = new X509Store(StoreName.Root, machineTrusted ? StoreLocation.LocalMachine : StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            try
            {
                store.Add(new X509Certificate2(RootCertificate.RawData));
            }
            finally
            {
                store.Close();
            }
        }

        private static byte[] Der(int tag, params byte[][] parts)
        {
            var content = new MemoryStream();
            foreach (var part in parts)
                content.Write(part, 0, part.Length);
            var result = new MemoryStream();
            result.WriteByte((byte)tag);
            long length = content.Length;
            if (length < 128)
                result.WriteByte((byte)length);
            else
            {
                var lengthBytes = new List<byte>();
                for (; length > 0; length >>= 8)
                    lengthBytes.Insert(0, (byte)length);
                result.WriteByte((byte)(0x80 | lengthBytes.Count));
                result.Write(lengthBytes.ToArray(), 0, lengthBytes.Count);
            }
            content.WriteTo(result);
            return result.ToArray();
        }

        private static byte[] Integer(byte[] bigEndian)
        {
            int start = 0;
            while (start < bigEndian.Length - 1 && bigEndian[start] == 0)
                start++;
            var value = new byte[bigEndian.Length - start + ((bigEndian[start] & 0x80) != 0 ? 1 : 0)];
            Array.Copy(bigEndian, start, value, value.Length - (bigEndian.Length - start), bigEndian.Length - start);
            return Der(0x02, value);
        }

        private static byte[] Oid(string oid)
        {
            return CryptoConfig.EncodeOID(oid);
        }

        private static byte[] Time(DateTime time)
        {
            return Der(0x17, Encoding.ASCII.GetBytes(time.ToString("yyMMddHHmmss") + "Z"));
        }
    }
}
