// Stand-in del servidor SMTP del proveedor de correo (ver README.md): guarda cada mensaje como .eml en args[0].
using System.Buffers;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.Protocol;
using SmtpServer.Storage;

string folder = Path.GetFullPath(args[0]);
Directory.CreateDirectory(folder);

CertificateRequest request = new CertificateRequest("CN=localhost", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));

ISmtpServerOptions options = new SmtpServerOptionsBuilder()
    .ServerName("localhost")
    .Endpoint(endpoint => endpoint
        .Endpoint(new IPEndPoint(IPAddress.Loopback, 587))
        .Certificate(certificate)
        .SupportedSslProtocols(SslProtocols.Tls | SslProtocols.Tls12))
    .Build();

SmtpServer.ComponentModel.ServiceProvider services = new SmtpServer.ComponentModel.ServiceProvider();
services.Add(new FolderStore(folder));
services.Add(new AnyUser());

Task running = new SmtpServer.SmtpServer(options, services).StartAsync(CancellationToken.None);
File.WriteAllText(Path.Combine(folder, "localhost.pem"), certificate.ExportCertificatePem());
Console.WriteLine("SmtpStub escuchando en 127.0.0.1:587, mensajes en " + folder);
await running;

class AnyUser : IUserAuthenticator
{
    /// <summary>
    /// Any user name and password authenticate here, unlike a real mail provider's server, which
    /// rejects wrong credentials.
    /// </summary>
    public Task<bool> AuthenticateAsync(ISessionContext context, string user, string password, CancellationToken token)
    {
        return Task.FromResult(true);
    }
}

class FolderStore(string folder) : MessageStore
{
    /// <summary>
    /// Each message is written to the folder as an .eml file and is not delivered onward.
    /// </summary>
    public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken token)
    {
        string file = Path.Combine(folder, Guid.NewGuid() + ".eml");
        await File.WriteAllBytesAsync(file, buffer.ToArray(), token);
        Console.WriteLine("Mensaje de " + transaction.From.User + "@" + transaction.From.Host + " guardado en " + file);
        return SmtpResponse.Ok;
    }
}
