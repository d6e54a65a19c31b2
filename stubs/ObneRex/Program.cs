// ObneRex canlı servisinin yerine geçen küçük sunucu (stand-in).
// Kullanım: dotnet run --project stubs/ObneRex -- [port=8765] [avatar klasörü=.]
// WebSocket istemcileri "/" adresine bağlanır; standart girdideki her dolu satır (bir JSON olay)
// bağlı tüm istemcilere gönderilir. GET /avatar/<dosya> klasördeki dosyayı verir (yoksa 404).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ObneRexSunucu
{
    /// <summary>
    /// Baslat opens the listener and runs an accept loop on a background task, passing each request
    /// to Karsila on its own task; the loop ends when GetContextAsync throws, as it does after
    /// Durdur closes the listener. A WebSocket client stays in the concurrent dictionary, used as a
    /// set, from acceptance until its receive loop sees Close or fails. Gonder waits for each send
    /// to finish and drops any client whose send throws.
    /// </summary>
    public class Sunucu
    {
        readonly HttpListener dinleyici = new HttpListener();
        readonly string klasor;
        readonly ConcurrentDictionary<WebSocket, bool> istemciler = new ConcurrentDictionary<WebSocket, bool>();

        /// <summary>Bağlı WebSocket istemcisi sayısı.</summary>
        public int Istemci => istemciler.Count;

        public Sunucu(int port, string klasor)
        {
            this.klasor = Path.GetFullPath(klasor);
            dinleyici.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Baslat()
        {
            dinleyici.Start();
            Task.Run(async () =>
            {
                while (dinleyici.IsListening)
                {
                    HttpListenerContext c;
                    try { c = await dinleyici.GetContextAsync(); } catch (Exception) { break; }
                    _ = Task.Run(() => Karsila(c));
                }
            });
        }

        async Task Karsila(HttpListenerContext c)
        {
            try
            {
                if (c.Request.IsWebSocketRequest)
                {
                    WebSocket ws = (await c.AcceptWebSocketAsync(null)).WebSocket;
                    istemciler[ws] = true;
                    // Kapanana dek gelenler okunup atılır.
                    var tampon = new ArraySegment<byte>(new byte[1024]);
                    try { while ((await ws.ReceiveAsync(tampon, CancellationToken.None)).MessageType != WebSocketMessageType.Close) { } }
                    catch (Exception) { }
                    istemciler.TryRemove(ws, out _);
                    ws.Dispose();
                    return;
                }
                string yol = c.Request.Url.AbsolutePath;
                string dosya = yol.StartsWith("/avatar/")
                    ? Path.GetFullPath(Path.Combine(klasor, Uri.UnescapeDataString(yol.Substring(8)))) : null;
                // Klasörün dışına çıkan yollar (..) verilmez.
                if (dosya != null && dosya.StartsWith(klasor + Path.DirectorySeparatorChar) && File.Exists(dosya))
                {
                    byte[] b = File.ReadAllBytes(dosya);
                    c.Response.ContentLength64 = b.Length;
                    await c.Response.OutputStream.WriteAsync(b, 0, b.Length);
                }
                else c.Response.StatusCode = 404;
                c.Response.Close();
            }
            catch (Exception e) { Console.Error.WriteLine("ObneRex: " + e.Message); }
        }

        /// <summary>Metni bağlı tüm istemcilere tek mesaj olarak gönderir.</summary>
        public void Gonder(string json)
        {
            var b = new ArraySegment<byte>(Encoding.UTF8.GetBytes(json));
            int n = 0;
            foreach (WebSocket ws in istemciler.Keys)
            {
                try { ws.SendAsync(b, WebSocketMessageType.Text, true, CancellationToken.None).Wait(); n++; }
                catch (Exception) { istemciler.TryRemove(ws, out _); }
            }
            Console.WriteLine("ObneRex: " + n + " istemciye gönderildi");
        }

        public void Durdur()
        {
            foreach (WebSocket ws in istemciler.Keys) ws.Abort();
            istemciler.Clear();
            dinleyici.Close();
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            var s = new Sunucu(port, args.Length > 1 ? args[1] : ".");
            s.Baslat();
            Console.WriteLine("ObneRex stand-in: ws://127.0.0.1:" + port + "/ · avatar: http://127.0.0.1:" + port + "/avatar/<dosya>");
            string satir;
            while ((satir = Console.ReadLine()) != null)
                if (satir.Trim().Length > 0) s.Gonder(satir.Trim());
            s.Durdur();
        }
    }
}
