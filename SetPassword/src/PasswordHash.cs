using System;
using System.Security.Cryptography;
using System.Text;

public static partial class Program
{
    /// <summary>
    /// One-way hash of the password text: SHA-256 of its UTF-8 bytes, as lowercase hex. The web
    /// controller compares a typed password with the stored AdminPasswordHash through it.
    /// </summary>
    public static string getPasswordHash(string password)
    {
        return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(password)));
    }

    public static int Main(string[] argv) => main(argv);
}
