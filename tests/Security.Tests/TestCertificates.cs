/*
 * Builds a root, an intermediate and a localhost leaf as one chain, plus a second self-signed
 * root, each with a fresh 2048-bit RSA key. It then writes the three CAs to a new temporary folder
 * that Dispose deletes with its contents. Each signed certificate needs its issuer already made,
 * so the order in the constructor matters, and the leaf is kept only in memory.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Cyvatra.Libraries.CSharp.Tools.Certificates.Abstractions.Models;

namespace Security.Tests;

/// <summary>
/// A root CA, an intermediate signed by it, a leaf for localhost signed by the intermediate and an
/// unrelated root, made at run time; the CAs are written to a temporary folder.
/// </summary>
public sealed class TestCertificates : IDisposable
{
    public const string Password = "secret";

    public readonly string Folder = Directory.CreateTempSubdirectory("security-tests").FullName;
    public readonly X509Certificate2 Root, Intermediate, Leaf, OtherRoot;
    public readonly CertificateCredentials RootCredentials, IntermediateCredentials, OtherRootCredentials;

    public TestCertificates()
    {
        Root = Create("Test Root", null, true);
        Intermediate = Create("Test Intermediate", Root, true);
        Leaf = Create("localhost", Intermediate, false);
        OtherRoot = Create("Other Root", null, true);

        // The roots are written without a password, the intermediate as a PFX with one.
        RootCredentials = new CertificateCredentials(Write("root.cer", Root.Export(X509ContentType.Cert)), null);
        // A PFX export with a password carries the private key; the root files hold only the
        // public certificate.
        IntermediateCredentials = new CertificateCredentials(Write("intermediate.pfx", Intermediate.Export(X509ContentType.Pfx, Password)), Password);
        OtherRootCredentials = new CertificateCredentials(Write("other-root.cer", OtherRoot.Export(X509ContentType.Cert)), null);
    }

    private string Write(string name, byte[] data)
    {
        string path = Path.Combine(Folder, name);
        File.WriteAllBytes(path, data);
        return path;
    }

    private static X509Certificate2 Create(string name, X509Certificate2 issuer, bool authority)
    {
        using RSA key = RSA.Create(2048);
        CertificateRequest request = new CertificateRequest($"CN={name}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Marks authorities as CAs with no path length limit; the extension is critical.
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(authority, false, 0, true));
        request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
        if (authority)
        {
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        }
        else
        {
            // Leaves get their name as a DNS subject alternative name, which a TLS client checks
            // against the host it dialled.
            SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
            names.AddDnsName(name);
            request.CertificateExtensions.Add(names.Build());
        }

        if (issuer == null)
        {
            // Self-signed roots are valid from a day ago to thirty days ahead, so a check sixty
            // days on falls after expiry.
            return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
        }

        using X509Certificate2 signed = request.Create(issuer, issuer.NotBefore, issuer.NotAfter, RandomNumberGenerator.GetBytes(8));
        // The signed certificate comes without a private key; attaching it lets the intermediate
        // sign the leaf and the leaf serve TLS.
        return signed.CopyWithPrivateKey(key);
    }

    public void Dispose()
    {
        Directory.Delete(Folder, true);
    }
}
