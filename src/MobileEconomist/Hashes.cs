/*
 * Two static helpers each hash a whole byte array with a fresh provider per call: MyCrypto1
 * returns a 20-byte SHA-1 digest and MyCrypto2 a 16-byte MD5 digest.
 */
using System;

namespace MobileEconomist
{
    class MyCrypto1
    {
        internal static Byte[] Make(Byte[] ar)
        {
            System.Security.Cryptography.SHA1CryptoServiceProvider Cryptor = new System.Security.Cryptography.SHA1CryptoServiceProvider();
            Byte[] hash = Cryptor.ComputeHash(ar);
            Cryptor = null;
            return hash;
        }
    }
    class MyCrypto2
    {
        internal static Byte[] Make(Byte[] ar)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider Cryptor = new System.Security.Cryptography.MD5CryptoServiceProvider();
            Byte[] hash = Cryptor.ComputeHash(ar);
            Cryptor = null;
            return hash;
        }
    }
}
