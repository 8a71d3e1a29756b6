// STAND-IN: the launcher's download mirrors cannot be had here. This is a small HTTP server that
// serves one folder, as it is, on 127.0.0.1: GET only; "Range: bytes=N-" is answered 206 with a
// Content-Range; a file that is absent is answered 404. It signs nothing: the folder holds the
// documents and their .minisig files already. Tests may run it in-process.
//   mono stubs/mirror/bin/Release/net48/mirror.exe DIR PORT
// then start the launcher with --mirror-url http://127.0.0.1:PORT
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Stubs.Mirror
{
    public class MirrorServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();

        public string Root { get; }
        public int Port { get; }

        public MirrorServer(string root, int port)
        {
            Root = Path.GetFullPath(root);
            Port = port;
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        void Loop()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            // A client may hang up after the headers (the launcher's probe does): that is not an error.
            try { Serve(context.Request, context.Response); }
            catch (Exception) { }
            finally { try { context.Response.Close(); } catch (Exception) { } }
        }

        /// Answers one request. Tests may override it to answer otherwise and call it for the rest.
        protected virtual void Serve(HttpListenerRequest request, HttpListenerResponse response)
        {
            if (request.HttpMethod != "GET") { response.StatusCode = 405; return; }
            var path = Path.GetFullPath(Path.Combine(Root, Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/')));
            if (!path.StartsWith(Root + Path.DirectorySeparatorChar) || !File.Exists(path)) { response.StatusCode = 404; return; }
            using (var file = File.OpenRead(path))
            {
                long length = file.Length, from = 0;
                var range = request.Headers["Range"];
                if (range != null && range.StartsWith("bytes=") && range.EndsWith("-")
                    && long.TryParse(range.Substring(6, range.Length - 7), out from))
                {
                    if (from >= length) { response.StatusCode = 416; response.AddHeader("Content-Range", $"bytes */{length}"); return; }
                    response.StatusCode = 206;
                    response.AddHeader("Content-Range", $"bytes {from}-{length - 1}/{length}");
                    file.Seek(from, SeekOrigin.Begin);
                }
                else from = 0;
                response.ContentLength64 = length - from;
                file.CopyTo(response.OutputStream);
            }
        }

        public void Dispose() => listener.Close();

        static int Main(string[] args)
        {
            if (args.Length != 2 || !Directory.Exists(args[0]) || !int.TryParse(args[1], out var port))
            {
                Console.Error.WriteLine("usage: mirror.exe DIR PORT");
                return 2;
            }
            using (new MirrorServer(args[0], port))
            {
                Console.WriteLine($"serving {Path.GetFullPath(args[0])} on http://127.0.0.1:{port}");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
