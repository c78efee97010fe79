using System;
using System.Collections.Generic;
using System.Net.Security;
using Cyvatra.Libraries.CSharp.Tools.Certificates.Abstractions.Models;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;
using X509Chain = System.Security.Cryptography.X509Certificates.X509Chain;

namespace Cyvatra.Libraries.CSharp.Tools.Certificates.Abstractions;

public interface ICertificateHelpers
{
    /// <summary>
    /// Returns null when path is blank or the file does not exist; a blank password loads without
    /// one.
    /// </summary>
    X509Certificate2 LoadCertificate(string path, string password);
    
    /// <summary>
    /// Throws ArgumentNullException for null credentials, otherwise behaves like the path overload.
    /// </summary>
    X509Certificate2 LoadCertificate(CertificateCredentials credentials);

    /// <summary>
    /// Check SSL/TLS Certificate
    /// </summary>
    /// <param name="certificate">Remote SSL/TLS Certificate for Check</param>
    /// <param name="chain">Certificate chain</param>
    /// <param name="sslPolicyErrors">Detected SSL errors</param>
    /// <param name="root">Credentials for root certificate (Optional)</param>
    /// <param name="intermediate">Credentials for intermediate certificates (Optional)</param>
    /// <returns>Result for remote SSL/TLS certificate</returns>
    bool Check(X509Certificate2 certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors, CertificateCredentials root = default, IReadOnlyCollection<CertificateCredentials> intermediate = default);

    /// <summary>
    /// Check SSL/TLS Certificate
    /// </summary>
    /// <param name="caCertificatePath">Certificate authority path. The preferred option for storing the certificate authority parameters is environment variables.</param>
    /// <param name="caCertificatePassword">Certificate authority password. The preferred option for storing the certificate authority parameters is environment variables.</param>
    /// <param name="chain">Certificate chain.</param>
    /// <param name="sslPolicyErrors">Detected SSL errors.</param>
    /// <returns>Result for remote SSL/TLS certificate.</returns>
    [Obsolete("This method is obsolete and will removed later. Use the new method: CheckCertificate", false)]
    bool CheckChainCertificate(string caCertificatePath,string caCertificatePassword, X509Chain chain, SslPolicyErrors sslPolicyErrors);
}
