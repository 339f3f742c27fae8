// Stand-in for the license server, which this machine can't reach. It listens on a free port on
// the loopback address and refuses every request (403), whatever host the request names, so that
// it also answers as the target of a proxy. It never issues a license.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace LicenseApplication.Stubs
{
    public sealed class LicenseServer : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        public LicenseServer()
        {
            listener.Start();
            Task.Run(AcceptAsync);
        }

        public string Address
        {
            get { return $"http://127.0.0.1:{Port}/"; }
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Dispose()
        {
            listener.Stop();
        }

        private async Task AcceptAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }

                _ = Task.Run(() => RefuseAsync(client));
            }
        }

        private static async Task RefuseAsync(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                // The whole request is read before the answer, so that closing the connection
                // does not reset it while the client is still sending.
                var request = new MemoryStream();
                var buffer = new byte[4096];
                int headerEnd, read;
                while ((headerEnd = Encoding.ASCII.GetString(request.ToArray()).IndexOf("\r\n\r\n")) < 0 && (read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    request.Write(buffer, 0, read);
                }

                var lengthMatch = Regex.Match(Encoding.ASCII.GetString(request.ToArray()), @"Content-Length:\s*(\d+)", RegexOptions.IgnoreCase);
                var remaining = headerEnd + 4 + (lengthMatch.Success ? int.Parse(lengthMatch.Groups[1].Value) : 0) - request.Length;
                while (remaining > 0 && (read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    remaining -= read;
                }

                var response = Encoding.ASCII.GetBytes("HTTP/1.1 403 Forbidden\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                await stream.WriteAsync(response, 0, response.Length);
            }
        }
    }
}
