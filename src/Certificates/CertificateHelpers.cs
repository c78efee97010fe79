/*
 * Loads certificates from files and validates TLS server certificates, tolerating only chain
 * errors. Check and the older CheckChainCertificate both accept at once when no policy error is
 * reported and reject when any error other than a chain error is present. Check then adds a custom
 * root and intermediate certificates to the chain policy and rebuilds the chain, while
 * CheckChainCertificate searches the existing chain for a given CA certificate. Every load ends in
 * the path-and-password overload, reached through the interface-typed self reference.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using Cyvatra.Libraries.CSharp.Tools.Certificates.Abstractions;
using Cyvatra.Libraries.CSharp.Tools.Certificates.Abstractions.Models;
using X509ChainElement = System.Security.Cryptography.X509Certificates.X509ChainElement;
using X509ChainStatus = System.Security.Cryptography.X509Certificates.X509ChainStatus;
using X509ChainStatusFlags = System.Security.Cryptography.X509Certificates.X509ChainStatusFlags;
using X509ChainTrustMode = System.Security.Cryptography.X509Certificates.X509ChainTrustMode;
using X509Certificate = System.Security.Cryptography.X509Certificates.X509Certificate;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;
using X509Chain = System.Security.Cryptography.X509Certificates.X509Chain;

namespace Cyvatra.Libraries.CSharp.Tools.Certificates;

internal class CertificateHelpers: ICertificateHelpers
{
    /// <summary>
    /// Interface-typed alias of this instance, needed because the members are implemented
    /// explicitly and can only be called through the interface.
    /// </summary>
    private readonly ICertificateHelpers self;

    public CertificateHelpers()
    {
        self = this;

        return;
    }

    #region Functionality
    
    /// <inheritdoc />
    X509Certificate2 ICertificateHelpers.LoadCertificate(string path, string password)
    {
        // Blank paths and missing files yield null rather than an exception; CheckChainCertificate
        // treats that null as rejection.
        if (string.IsNullOrWhiteSpace(path))
        {
            return null;
        }

        if (!File.Exists(path))
        {
            return null;
        }

        // A blank password loads the file without one, so an empty string, whitespace and null
        // behave alike.
        if (!string.IsNullOrWhiteSpace(password))
        {
            return new X509Certificate2(path, password);
        }

        return new X509Certificate2(path);
    }

    /// <inheritdoc />
    X509Certificate2 ICertificateHelpers.LoadCertificate(CertificateCredentials credentials)
    {
        if (credentials == null)
        {
            throw new ArgumentNullException(nameof(credentials));
        }
        
        return self.LoadCertificate(credentials.Path, credentials.Password);
    }
    
    /// <inheritdoc />
    bool ICertificateHelpers.Check(X509Certificate2 certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors, CertificateCredentials root, IReadOnlyCollection<CertificateCredentials> intermediate)
    {
        if (sslPolicyErrors == SslPolicyErrors.None)
        {
            return true;
        }

        if (HasErrorsBesideChain(sslPolicyErrors))
        {
            return false;
        }

        // Policy changes must come before Build, which only sees the root and intermediates added
        // here; with no root given, the chain keeps its existing trust mode.
        AddRootCertificate(chain, root);
        AddIntermediateToExtraStore(chain, intermediate);

        return chain.Build(certificate);
    }
    
    private static bool HasErrorsBesideChain(SslPolicyErrors sslPolicyErrors)
    {
        // Masks out the chain flag: RemoteCertificateChainErrors alone leaves None and gives
        // false, while RemoteCertificateNameMismatch added to it survives the mask and gives true.
        return (sslPolicyErrors & ~SslPolicyErrors.RemoteCertificateChainErrors) != SslPolicyErrors.None;
    }

    private void AddRootCertificate(X509Chain chain, CertificateCredentials root)
    {
        if (root == null)
        {
            return;
        }
        
        X509Certificate2 rootCertificate = self.LoadCertificate(root);
        
        // Custom root trust makes the chain take its anchor from the custom trust store instead of
        // the system store.
        chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        chain.ChainPolicy.CustomTrustStore.Add(rootCertificate);

        return;
    }
    
    private void AddIntermediateToExtraStore(X509Chain chain, IReadOnlyCollection<CertificateCredentials> intermediate)
    {
        if (intermediate == null)
        {
            return;
        }
        if (intermediate.Count == 0)
        {
            return;
        }

        foreach (CertificateCredentials intermediateCredential in intermediate)
        {
            X509Certificate2 intermediateCertificate = self.LoadCertificate(intermediateCredential);
            chain.ChainPolicy.ExtraStore.Add(intermediateCertificate);
        }

        return;
    }

    /// <inheritdoc />
    [Obsolete("This method is obsolete and will removed later. Use the new method: CheckCertificate", false)]
    bool ICertificateHelpers.CheckChainCertificate(string caCertificatePath, string caCertificatePassword, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        if (sslPolicyErrors == SslPolicyErrors.None)
        {
            return true;
        }

        if (HasErrorsBesideChain(sslPolicyErrors))
        {
            return false;
        }

        X509Certificate2 caCertificate = self.LoadCertificate(caCertificatePath, caCertificatePassword);

        if (caCertificate == null)
        {
            return false;
        }

        // Accepts when the CA certificate appears in the already built chain, without rebuilding
        // it, and no element up to it has an error beside the missing trust this check stands for.
        foreach (X509ChainElement element in chain.ChainElements)
        {
            foreach (X509ChainStatus status in element.ChainElementStatus)
            {
                // For example, UntrustedRoot alone masks to NoError and the walk goes on, while
                // NotTimeValid survives the mask and rejects at once.
                if ((status.Status & ~(X509ChainStatusFlags.UntrustedRoot | X509ChainStatusFlags.PartialChain)) != X509ChainStatusFlags.NoError)
                {
                    return false;
                }
            }

            if (caCertificate.Equals(element.Certificate))
            {
                return true;
            }
        }

        return false;
    }

    #endregion
}
