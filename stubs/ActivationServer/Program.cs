// Stand-in for the vendor's licence and update server at activation.example. It listens on
// 127.0.0.1 at the port given on its command line; the program reaches it through the ordinary
// HTTP proxy setting pointed at that port, so requests arrive in proxy form. Each request's path is
// written to standard output.
//   /activate.php            always refuses: {"activate":"no"}
//   /update.php              {"new": the latest version given, "url": the installer zip below}
//   /zalrilix-installer.zip  the bytes of the zip file given
//   anything else            404
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ActivationServer
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: ActivationServer PORT LATEST-VERSION INSTALLER-ZIP");
                return 2;
            }
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(_ => Serve(client, args[1], args[2]));
            }
        }

        static void Serve(TcpClient client, string latestVersion, string zipPath)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                string requestLine = reader.ReadLine();
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                }
                if (requestLine == null || requestLine.Split(' ').Length < 2) return;

                // Proxy form ("http://activation.example/update.php?...") or origin form ("/update.php?...").
                var target = new Uri(new Uri("http://activation.example/"), requestLine.Split(' ')[1]);
                Console.WriteLine(target.PathAndQuery);

                string status = "200 OK", type = "application/json; charset=utf-8";
                byte[] body;
                switch (target.AbsolutePath)
                {
                    case "/activate.php":
                        body = Encoding.UTF8.GetBytes("{\"activate\":\"no\"}");
                        break;
                    case "/update.php":
                        body = Encoding.UTF8.GetBytes("{\"new\":\"" + latestVersion + "\",\"url\":\"http://activation.example/zalrilix-installer.zip\"}");
                        break;
                    case "/zalrilix-installer.zip":
                        body = File.ReadAllBytes(zipPath);
                        type = "application/zip";
                        break;
                    default:
                        status = "404 Not Found";
                        type = "text/plain; charset=utf-8";
                        body = Encoding.UTF8.GetBytes("Not found");
                        break;
                }
                byte[] head = Encoding.ASCII.GetBytes(string.Format(
                    "HTTP/1.1 {0}\r\nContent-Type: {1}\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n",
                    status, type, body.Length));
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
            }
        }
    }
}
