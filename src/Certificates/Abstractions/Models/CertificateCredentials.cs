/*
 * Mutable record pairing a certificate file path with its password; the certificate loader ignores
 * the password when it is blank.
 */
namespace Cyvatra.Libraries.CSharp.Tools.Certificates.Abstractions.Models;

public sealed record CertificateCredentials
{
    public CertificateCredentials()
    {
        return;
    }
    
    public CertificateCredentials(string path, string password)
        : this()
    {
        Path = path;
        Password = password;
        
        return;
    }
    
    public string Path { get; set; }
    public string Password { get; set; }
}
