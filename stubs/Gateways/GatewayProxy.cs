// Stands in for the internet between the plug-in and its gateways: a proxy on 127.0.0.1 that takes
// CONNECT host:443, answers TLS with a certificate it makes when it starts, and hands each HTTP/1.1
// request to the stand-in of that host. A host it doesn't serve is refused. Starting it points
// WebRequest.DefaultWebProxy at it and trusts that one certificate; disposing it undoes both.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace Gateways
{
    public sealed class GatewayProxy : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Dictionary<string, StandIn> hosts;
        private readonly X509Certificate2 certificate;
        private readonly IWebProxy previousProxy = WebRequest.DefaultWebProxy;
        private readonly RemoteCertificateValidationCallback previousCheck = ServicePointManager.ServerCertificateValidationCallback;

        public GatewayProxy(params StandIn[] standIns)
        {
            hosts = standIns.SelectMany(s => s.Hosts.Select(h => (Host: h, StandIn: s))).ToDictionary(h => h.Host, h => h.StandIn, StringComparer.OrdinalIgnoreCase);
            using (var key = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=gateway-proxy", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            }
            listener.Start();
            _ = Accept();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) => cert != null && cert.GetCertHashString() == certificate.GetCertHashString();
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = previousProxy;
            ServicePointManager.ServerCertificateValidationCallback = previousCheck;
            listener.Stop();
        }

        private async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
                {
                    return;
                }
                _ = Serve(client);
            }
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            using (var network = client.GetStream())
            {
                try
                {
                    var connect = (await ReadHead(network))?.Split(' ');
                    var host = connect?.Length > 1 ? connect[1].Split(':')[0] : null;
                    if (connect?[0] != "CONNECT" || !hosts.TryGetValue(host, out var standIn))
                    {
                        await Write(network, "HTTP/1.1 403 Forbidden\r\nContent-Length: 0\r\n\r\n");
                        return;
                    }
                    await Write(network, "HTTP/1.1 200 Connection Established\r\n\r\n");
                    using (var tls = new SslStream(network))
                    {
                        await tls.AuthenticateAsServerAsync(certificate);
                        // A single request is read and then answered with Connection: close, so
                        // each connection carries one exchange, unlike a real server, which may
                        // keep it alive.
                        var request = await Request.Read(tls, host);
                        Response response;
                        try
                        {
                            response = standIn.Handle(request);
                        }
                        catch (Exception e)
                        {
                            response = new Response(500, "text/plain", e.Message);
                        }
                        var body = Encoding.UTF8.GetBytes(response.Body);
                        await Write(tls, "HTTP/1.1 " + response.Status + " " + (HttpStatusCode)response.Status + "\r\nContent-Type: " + response.ContentType
                            + "; charset=utf-8\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                        await tls.WriteAsync(body, 0, body.Length);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        internal static async Task<string> ReadHead(Stream stream)
        {
            var head = new List<byte>();
            var one = new byte[1];
            while (!(head.Count >= 4 && head[head.Count - 1] == '\n' && head[head.Count - 2] == '\r' && head[head.Count - 3] == '\n'))
            {
                if (await stream.ReadAsync(one, 0, 1) == 0)
                    return null;
                head.Add(one[0]);
            }
            return Encoding.ASCII.GetString(head.ToArray(), 0, head.Count - 4);
        }

        private static Task Write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            return stream.WriteAsync(bytes, 0, bytes.Length);
        }
    }
}
