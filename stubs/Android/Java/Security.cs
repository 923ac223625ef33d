// Stand-in for java.security of Mono.Android: RSA keys and signatures done with System.Security.Cryptography.
using System;
using System.IO;
using System.Security.Cryptography;

namespace Java.Security
{
    /// <summary>
    /// Imitates java.security RSA key parsing and signature checking on .NET's RSA type, with
    /// Signature buffering every Update and checking the whole buffer in Verify.
    /// </summary>
    public class GeneralSecurityException : Java.Lang.Exception
    {
        public GeneralSecurityException(string message) : base(message) { }
    }

    public interface IKey : Android.Runtime.IJavaObject
    {
    }

    public interface IPublicKey : IKey
    {
    }

    internal sealed class RsaPublicKey : Java.Lang.Object, IPublicKey
    {
        internal RsaPublicKey(RSA rsa) { Rsa = rsa; }
        internal RSA Rsa { get; }
    }

    public sealed class KeyFactory : Java.Lang.Object
    {
        private KeyFactory() { }

        public static KeyFactory GetInstance(string algorithm)
        {
            if (algorithm != "RSA")
            {
                throw new GeneralSecurityException(algorithm + " KeyFactory not available");
            }
            return new KeyFactory();
        }

        public IPublicKey GeneratePublic(Spec.IKeySpec keySpec)
        {
            var rsa = RSA.Create();
            try
            {
                rsa.ImportSubjectPublicKeyInfo(((Spec.X509EncodedKeySpec)keySpec).GetEncoded(), out _);
            }
            catch (CryptographicException e)
            {
                throw new Spec.InvalidKeySpecException(e.Message);
            }
            return new RsaPublicKey(rsa);
        }
    }

    public sealed class Signature : Java.Lang.Object
    {
        private readonly HashAlgorithmName hash;
        private readonly MemoryStream data = new MemoryStream();
        private RSA key;

        private Signature(HashAlgorithmName hash) { this.hash = hash; }

        public static Signature GetInstance(string algorithm)
        {
            return algorithm switch
            {
                "SHA1withRSA" => new Signature(HashAlgorithmName.SHA1),
                "SHA256withRSA" => new Signature(HashAlgorithmName.SHA256),
                _ => throw new GeneralSecurityException(algorithm + " Signature not available"),
            };
        }

        public void InitVerify(IPublicKey publicKey)
        {
            key = ((RsaPublicKey)publicKey).Rsa;
            data.SetLength(0);
        }

        public void Update(byte[] bytes) => data.Write(bytes, 0, bytes.Length);

        /// <summary>
        /// Calling Verify before InitVerify throws NullReferenceException here, whereas Java's
        /// Signature throws SignatureException.
        /// </summary>
        public bool Verify(byte[] signature) => key.VerifyData(data.ToArray(), signature, hash, RSASignaturePadding.Pkcs1);
    }
}

namespace Java.Security.Spec
{
    public interface IKeySpec : Android.Runtime.IJavaObject
    {
    }

    public class InvalidKeySpecException : GeneralSecurityException
    {
        public InvalidKeySpecException(string message) : base(message) { }
    }

    public class X509EncodedKeySpec : Java.Lang.Object, IKeySpec
    {
        private readonly byte[] encoded;
        public X509EncodedKeySpec(byte[] encodedKey) { encoded = encodedKey; }
        public byte[] GetEncoded() => encoded;
    }
}
