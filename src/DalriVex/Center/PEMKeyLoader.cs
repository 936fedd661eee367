// Reads an RSA public key from PEM (or bare Base64) SubjectPublicKeyInfo text.
using System;
using System.Linq;
using System.Security.Cryptography;

namespace DalriVex.Center
{
    public static class PEMKeyLoader
    {
        public static RSACryptoServiceProvider CryptoServiceProviderFromPublicKeyInfo(string pem)
        {
            var base64 = string.Concat(pem.Split('\n').Select(l => l.Trim()).Where(l => !l.StartsWith("-----")));
            var rsa = new RSACryptoServiceProvider();
            int read;
            rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(base64), out read);
            return rsa;
        }
    }
}
