using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace ObneRex
{
    /// <summary>
    /// ObneRex servisine WebSocket ile bağlanır (koparsa 3 sn'de bir yeniden dener); gelen olayları
    /// ana iş parçacığında, Update içinde yayar. Avatar resimlerini indirir ve saklar.
    /// </summary>
    public class KKBaglanti : MonoBehaviour
    {
        public static KKBaglanti Ornek;
        public event Action<KKOlay> Olay;
        public bool Bagli { get; private set; }

        static readonly HttpClient http = new HttpClient();
        readonly CancellationTokenSource iptal = new CancellationTokenSource();
        readonly ConcurrentQueue<KKOlay> olaylar = new ConcurrentQueue<KKOlay>();
        readonly ConcurrentQueue<Action> isler = new ConcurrentQueue<Action>();   // ana iş parçacığına bırakılan işler
        readonly Dictionary<string, Texture2D> avatarlar = new Dictionary<string, Texture2D>();

        void Awake()
        {
            Ornek = this;
            string adres = KKAyar.Adres;   // ayar ana iş parçacığında okunur
            Task.Run(() => Dongu(adres, iptal.Token));
        }

        void OnDestroy()
        {
            if (Ornek == this) Ornek = null;
            iptal.Cancel();
        }

        async Task Dongu(string adres, CancellationToken ct)
        {
            var tampon = new byte[8192];
            var mesaj = new MemoryStream();
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    using (var ws = new ClientWebSocket())
                    {
                        await ws.ConnectAsync(new Uri(adres), ct);
                        Bagli = true;
                        Debug.Log("KK: ObneRex bağlandı " + adres);
                        mesaj.SetLength(0);
                        while (true)
                        {
                            var r = await ws.ReceiveAsync(new ArraySegment<byte>(tampon), ct);
                            if (r.MessageType == WebSocketMessageType.Close) break;
                            mesaj.Write(tampon, 0, r.Count);
                            if (!r.EndOfMessage) continue;   // parçalı mesaj: sonu beklenir
                            string metin = Encoding.UTF8.GetString(mesaj.GetBuffer(), 0, (int)mesaj.Length);
                            mesaj.SetLength(0);
                            if (r.MessageType != WebSocketMessageType.Text) continue;
                            try { olaylar.Enqueue(KKOlay.Coz(metin)); }
                            catch (Exception e) { Debug.LogWarning("KK: bozuk olay atlandı (" + e.Message + "): " + metin); }
                        }
                    }
                }
                catch (Exception) { }   // bağlanamadı ya da koptu
                Bagli = false;
                try { await Task.Delay(3000, ct); } catch (OperationCanceledException) { }
            }
        }

        void Update()
        {
            while (isler.TryDequeue(out Action a)) a();
            while (olaylar.TryDequeue(out KKOlay o)) Olay?.Invoke(o);
        }

        /// <summary>
        /// Kişinin avatarını indirir, ana iş parçacığında Texture2D yapar ve adrese göre saklar;
        /// geri(doku) ya da başarısızlıkta geri(null) çağrılır.
        /// </summary>
        public void Avatar(KKKisi kisi, Action<Texture2D> geri)
        {
            string url = kisi?.Avatar;
            if (string.IsNullOrEmpty(url)) { geri(null); return; }
            if (avatarlar.TryGetValue(url, out Texture2D hazir)) { geri(hazir); return; }
            Task.Run(async () =>
            {
                byte[] b = null;
                try { b = await http.GetByteArrayAsync(url); } catch (Exception) { }
                isler.Enqueue(() => AvatarGeldi(url, b, geri));
            });
        }

        void AvatarGeldi(string url, byte[] b, Action<Texture2D> geri)
        {
            Texture2D tex = null;
            if (b != null)
            {
                tex = new Texture2D(2, 2);
                if (tex.LoadImage(b)) avatarlar[url] = tex;
                else { Destroy(tex); tex = null; }
            }
            geri(tex);
        }
    }
}
