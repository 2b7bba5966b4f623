// Stand-in for the four web sites that the app reads its figures from. It answers proxy-style
// requests ("GET http://host/path") on a loopback port with pages/<host>.html, whatever the path,
// and 404 for a host that has no page. Editing a page changes what the app shows.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DataSites
{
    public static class SiteServer
    {
        /// <summary>
        /// Serves pagesFolder on 127.0.0.1:port (0 takes a free port) until the process ends.
        /// </summary>
        public static TcpListener Start(string pagesFolder, int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(state => Answer(client, pagesFolder));
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        static void Answer(TcpClient client, string pagesFolder)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                string[] request = (reader.ReadLine() ?? string.Empty).Split(' ');
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                }

                Uri address;
                string page = request.Length > 1 && Uri.TryCreate(request[1], UriKind.Absolute, out address)
                    ? Path.Combine(pagesFolder, address.Host + ".html") : null;
                bool found = page != null && File.Exists(page);
                byte[] body = found ? File.ReadAllBytes(page) : Encoding.ASCII.GetBytes("No such site here");
                string status = found ? "200 OK" : "404 Not Found";
                byte[] head = Encoding.ASCII.GetBytes(string.Format(
                    "HTTP/1.1 {0}\r\nContent-Type: text/html\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n", status, body.Length));
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
                Console.WriteLine("{0} {1}", status, request.Length > 1 ? request[1] : string.Empty);
            }
        }

        /// <summary>
        /// DataSites [pages folder] [port]: prints the address it listens on, then serves.
        /// </summary>
        static void Main(string[] args)
        {
            string pagesFolder = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "pages");
            TcpListener listener = Start(pagesFolder, args.Length > 1 ? int.Parse(args[1]) : 0);
            Console.WriteLine("listening on {0}", listener.LocalEndpoint);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
