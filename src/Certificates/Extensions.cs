/*
 * Registers CertificateHelpers as the ICertificateHelpers service, scoped with Microsoft
 * dependency injection or with Autofac's default per-dependency lifetime; each overload returns
 * the same builder for chaining.
 */
using Autofac;
using Microsoft.Extensions.DependencyInjection;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;
using Cyvatra.Libraries.CSharp.Tools.Certificates.Abstractions;

namespace Cyvatra.Libraries.CSharp.Tools.Certificates;

public static class Extensions
{
    public static IServiceCollection AddCertificateHelpers(this IServiceCollection builder)
    {
        builder.AddScoped<ICertificateHelpers, CertificateHelpers>();

        return builder;
    }

    public static ContainerBuilder AddCertificateHelpers(this ContainerBuilder builder)
    {
        builder.RegisterType<CertificateHelpers>()
            .As<ICertificateHelpers>();

        return builder;
    }
}
