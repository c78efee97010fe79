/*
 * Exercises ICertificateHelpers against the certificate hierarchy that the TestCertificates
 * fixture creates once and shares across the tests of the class. Chain checks run either through a
 * real TLS handshake on loopback, where the callback gets the chain the client built, or on an
 * X509Chain built locally without revocation checks. Each test instance resolves its own helpers
 * from a fresh service collection.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Autofac;
using Cyvatra.Libraries.CSharp.Tools.Certificates;
using Cyvatra.Libraries.CSharp.Tools.Certificates.Abstractions;
using Cyvatra.Libraries.CSharp.Tools.Certificates.Abstractions.Models;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Security.Tests;

#pragma warning disable CS0618 // CheckChainCertificate is obsolete but still a job of the library.

public class CertificateTests : IClassFixture<TestCertificates>
{
    private readonly TestCertificates certificates;
    private readonly ICertificateHelpers helpers;

    public CertificateTests(TestCertificates certificates)
    {
        this.certificates = certificates;
        helpers = new ServiceCollection().AddCertificateHelpers().BuildServiceProvider().GetRequiredService<ICertificateHelpers>();
    }

    [Fact]
    public void LoadCertificate_LoadsPfxWithPasswordAndFileWithoutOne()
    {
        X509Certificate2 intermediate = helpers.LoadCertificate(certificates.IntermediateCredentials);
        // The root file was written without a password; a blank password is expected to load it
        // all the same.
        X509Certificate2 root = helpers.LoadCertificate(certificates.RootCredentials.Path, " ");

        Assert.Equal(certificates.Intermediate.Thumbprint, intermediate.Thumbprint);
        Assert.True(intermediate.HasPrivateKey);
        Assert.Equal(certificates.Root.Thumbprint, root.Thumbprint);
    }

    [Fact]
    public void LoadCertificate_BlankOrMissingPathGivesNull_NullCredentialsThrow()
    {
        // A blank or missing path is expected to give null, while null credentials throw
        // ArgumentNullException.
        Assert.Null(helpers.LoadCertificate(" ", TestCertificates.Password));
        Assert.Null(helpers.LoadCertificate(new CertificateCredentials(Path.Combine(certificates.Folder, "missing.pfx"), null)));
        Assert.Throws<ArgumentNullException>(() => helpers.LoadCertificate(null));
    }

    [Fact]
    public async Task Check_AcceptsServerIssuedThroughOwnRoot_RefusesUnrelatedRoot()
    {
        // The server here sends only the leaf, so the intermediate has to be supplied for the
        // chain to reach the root.
        CertificateCredentials[] intermediate = [certificates.IntermediateCredentials];

        Assert.True(await Handshake(false, (certificate, chain, errors) => helpers.Check(certificate, chain, errors, certificates.RootCredentials, intermediate)));
        Assert.False(await Handshake(false, (certificate, chain, errors) => helpers.Check(certificate, chain, errors, certificates.OtherRootCredentials, intermediate)));
    }

    [Fact]
    public void Check_NoErrorsAccepted_NameMismatchRefused()
    {
        using X509Chain chain = NewChain();

        // With no policy errors the leaf is accepted even against an unrelated root and an unbuilt
        // chain.
        Assert.True(helpers.Check(certificates.Leaf, chain, SslPolicyErrors.None, certificates.OtherRootCredentials));
        // A name mismatch is refused even with the right root and intermediate.
        Assert.False(helpers.Check(certificates.Leaf, chain, SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateChainErrors, certificates.RootCredentials, [certificates.IntermediateCredentials]));
    }

    [Fact]
    public async Task CheckChainCertificate_AcceptsCaInServersChain()
    {
        CertificateCredentials ca = certificates.IntermediateCredentials;

        // The server sends the intermediate too, so it appears in the chain the callback gets and
        // can be matched by the CA file and its password.
        Assert.True(await Handshake(true, (_, chain, errors) => helpers.CheckChainCertificate(ca.Path, ca.Password, chain, errors)));
    }

    [Fact]
    public void CheckChainCertificate_RefusesMissingOrAbsentCaNameMismatchAndExpiredChain()
    {
        using X509Chain chain = NewChain();
        // The extra store lets Build find the intermediate and the root without either being
        // installed in a system store.
        chain.ChainPolicy.ExtraStore.Add(certificates.Intermediate);
        chain.ChainPolicy.ExtraStore.Add(certificates.Root);
        // The root stands in this chain, so only the name mismatch refuses it below.
        chain.Build(certificates.Leaf);
        string root = certificates.RootCredentials.Path;

        // A CA file that does not exist and a root that is not in the chain are both refused.
        Assert.False(helpers.CheckChainCertificate(Path.Combine(certificates.Folder, "missing.cer"), null, chain, SslPolicyErrors.RemoteCertificateChainErrors));
        Assert.False(helpers.CheckChainCertificate(certificates.OtherRootCredentials.Path, null, chain, SslPolicyErrors.RemoteCertificateChainErrors));
        Assert.False(helpers.CheckChainCertificate(root, null, chain, SslPolicyErrors.RemoteCertificateNameMismatch));

        // Checked after the certificates expire, the root still stands in the chain but is refused.
        chain.ChainPolicy.VerificationTime = DateTime.Now.AddDays(60);
        chain.Build(certificates.Leaf);
        Assert.False(helpers.CheckChainCertificate(root, null, chain, SslPolicyErrors.RemoteCertificateChainErrors));
    }

    [Fact]
    public void AddCertificateHelpers_GivesWorkingHelpersInBothContainers()
    {
        using ServiceProvider provider = new ServiceCollection().AddCertificateHelpers().BuildServiceProvider();
        using IServiceScope scope = provider.CreateScope();
        using IContainer container = new ContainerBuilder().AddCertificateHelpers().Build();

        // Both the Microsoft container, resolved within a scope, and Autofac's are expected to
        // give helpers that load the root.
        Assert.NotNull(scope.ServiceProvider.GetRequiredService<ICertificateHelpers>().LoadCertificate(certificates.RootCredentials));
        Assert.NotNull(container.Resolve<ICertificateHelpers>().LoadCertificate(certificates.RootCredentials));
    }

    private static X509Chain NewChain()
    {
        // As a TLS client's chain: no revocation check for these certificates without CRLs.
        X509Chain chain = new X509Chain();
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        return chain;
    }

    /// <summary>
    /// Runs a TLS handshake on loopback against a server that sends the leaf, and the intermediate
    /// when asked; true when the client's validation accepted the server.
    /// </summary>
    private async Task<bool> Handshake(bool sendIntermediate, Func<X509Certificate2, X509Chain, SslPolicyErrors, bool> validate)
    {
        using TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // The true argument makes the context offline, so it is built only from the certificates
        // given here; with an empty list the server sends only the leaf.
        SslStreamCertificateContext context = SslStreamCertificateContext.Create(certificates.Leaf, sendIntermediate ? [certificates.Intermediate] : [], true);
        Task server = Task.Run(async () =>
        {
            using TcpClient accepted = await listener.AcceptTcpClientAsync();
            using SslStream stream = new SslStream(accepted.GetStream());
            // A client that refuses the certificate makes the server's handshake fail;
            // Record.ExceptionAsync absorbs that, so awaiting the server task in the finally block
            // does not throw.
            await Record.ExceptionAsync(() => stream.AuthenticateAsServerAsync(new SslServerAuthenticationOptions { ServerCertificateContext = context }));
        });

        using TcpClient client = new TcpClient();
        // Port 0 let the system pick a free port, read back here from the listener.
        await client.ConnectAsync(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
        using SslStream tls = new SslStream(client.GetStream(), false, (_, certificate, chain, errors) => validate((X509Certificate2)certificate, chain, errors));
        try
        {
            // The target name matches the leaf's DNS name, so the handshake itself raises no name
            // mismatch.
            await tls.AuthenticateAsClientAsync("localhost");
            return true;
        }
        catch (AuthenticationException)
        {
            // A validation callback that returns false surfaces here as AuthenticationException.
            return false;
        }
        finally
        {
            // Closing first ends the connection for the server task, then awaiting it lets the
            // server finish before the listener is disposed.
            client.Close();
            await server;
        }
    }
}
