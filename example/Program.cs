/*
 * Fetches the URL given first with an HttpClient whose server certificate validation is handed to
 * helpers.Check along with the root file and optional password. It then prints the body or the
 * refusal, and each member value of those credentials read through MembersCache. The exit code is
 * 2 for missing arguments, 1 when the request fails, otherwise 0.
 */
using System;
using System.Net.Http;
using Cyvatra.Libraries.CSharp.Tools.Certificates;
using Cyvatra.Libraries.CSharp.Tools.Certificates.Abstractions;
using Cyvatra.Libraries.CSharp.Tools.Certificates.Abstractions.Models;
using Cyvatra.Libraries.CSharp.Tools.Members;
using Microsoft.Extensions.DependencyInjection;

// Fetches URL, trusting the server when its certificate chains up to ROOT_FILE.
if (args.Length < 2)
{
    Console.Error.WriteLine("Usage: dotnet run --project example -- URL ROOT_FILE [PASSWORD]");
    return 2;
}

ICertificateHelpers helpers = new ServiceCollection().AddCertificateHelpers().BuildServiceProvider().GetRequiredService<ICertificateHelpers>();
// The password is the third argument when given, otherwise null.
CertificateCredentials root = new CertificateCredentials(args[1], args.Length > 2 ? args[2] : null);

using HttpClientHandler handler = new HttpClientHandler
{
    ServerCertificateCustomValidationCallback = (_, certificate, chain, errors) => helpers.Check(certificate, chain, errors, root)
};
using HttpClient client = new HttpClient(handler);
int result = 0;
try
{
    Console.WriteLine(await client.GetStringAsync(args[0]));
}
catch (HttpRequestException error)
{
    Console.WriteLine($"Refused: {error.Message} {error.InnerException?.Message}");
    result = 1;
}

foreach (MemberInfo member in MembersCache.Members<CertificateCredentials>())
{
    Console.WriteLine($"{member.Name}: {member.GetValue(root)}");
}

return result;
