using System.Collections;
using System.Collections.Generic;
using ObneRex;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Dovme
{
    /// <summary>
    /// Ekran arayüzü: başlangıç menüsü, gösterge, afiş, müşteri sözleri, canlı olay akışı,
    /// isim etiketleri ve açılır yazılar. ObneRex olaylarını hediye eylemlerine bağlar.
    /// </summary>
    public class Arayuz : MonoBehaviour
    {
        public static Arayuz Ornek;

        /// <summary>Bir nesnenin üstünde ekranda onu izleyen isim etiketi.</summary>
        public class Etiket
        {
            internal GameObject go;
            internal Text yazi;
            internal RawImage resim;
            internal Transform hedef;
            internal float yukari, bitis, solmaBas = -1f, solmaSure;

            /// <summary>Etiketi sure saniyede soldurup kaldırır.</summary>
            public void Birak(float sure)
            {
                if (solmaBas >= 0f) return;
                solmaBas = Time.time; solmaSure = Mathf.Max(sure, 0.01f);
            }

            // Konum ve solma; etiket bitince false döner.
            internal bool Guncelle(Camera kam)
            {
                if (!go) return false;
                if (!hedef) { Destroy(go); return false; }   // izlenen nesne gitti
                if (Time.time >= bitis) Birak(0.3f);
                float a = solmaBas < 0f ? 1f : 1f - (Time.time - solmaBas) / solmaSure;
                if (a <= 0f) { Destroy(go); return false; }
                Vector3 p = kam.WorldToScreenPoint(hedef.position + Vector3.up * yukari);
                go.SetActive(p.z > 0f);   // kameranın arkasındaysa gizli
                yazi.rectTransform.position = new Vector3(p.x, p.y, 0f);
                yazi.color = new Color(1f, 1f, 1f, a);
                if (resim) resim.color = new Color(1f, 1f, 1f, a);
                return true;
            }
        }

        // Müşterinin her olaya söylediği kısa söz.
        static readonly Dictionary<string, string> SOZ = new Dictionary<string, string>
        {
            { "aci", "Ahh! Yavaş ol biraz!" }, { "isindi", "Cihaz yanıyor, dur bir soğusun!" },
            { "esik1", "Hmm, azalıyor galiba." }, { "esik2", "Yarısı gitti bile!" },
            { "esik3", "Az kaldı, devam!" }, { "bozuldu", "Yine mi çıktı bu mürekkep?" },
            { "temiz", "Tertemiz! Eline sağlık." }, { "yeni", "Merhaba, bunları silebilir misin?" },
            { "bosta", "Uyudun mu usta?" }, { "isim", "Kimin adı bu şimdi?" },
            { "foto", "Koluma surat mı bastınız?" }, { "ejderha", "Ejderha mı?! Olamaz!" },
            { "uc", "Bu uç daha sert geliyor." }, { "sunger", "Alkol yakıyor!" },
            { "tavan", "Tavandan lazer mi?!" }, { "soguk", "Buz gibi su!" },
        };

        Oyun oyun;
        Font font;
        Transform tuval;
        GameObject menu, afis;
        Text baglantiYazi, gosterge, afisBaslik, afisAlt, soz, akisYazi;
        float afisBitis, sozBitis;
        readonly Queue<string> akis = new Queue<string>();
        readonly List<Etiket> etiketler = new List<Etiket>();

        /// <summary>Tuvali kurar, ObneRex bağlantısını ekler, oyunun afiş ve müşteri olaylarını dinler.</summary>
        public void Kur(Oyun o)
        {
            Ornek = this;
            oyun = o;
            font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            var tg = new GameObject("Arayuz_Tuval", typeof(RectTransform));
            tg.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            tuval = tg.transform;

            gosterge = Yazi(tuval, "Gosterge", new Vector2(0f, 1f), new Vector2(20f, -20f), new Vector2(420f, 140f), 22, TextAnchor.UpperLeft);
            akisYazi = Yazi(tuval, "Akis", Vector2.zero, new Vector2(20f, 20f), new Vector2(640f, 160f), 18, TextAnchor.LowerLeft);
            soz = Yazi(tuval, "Soz", new Vector2(0.5f, 0.2f), Vector2.zero, new Vector2(900f, 50f), 26, TextAnchor.MiddleCenter);
            soz.gameObject.SetActive(false);
            afis = Kutu(tuval, "Afis", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(1000f, 240f)).gameObject;
            afisBaslik = Yazi(afis.transform, "Baslik", new Vector2(0.5f, 0.5f), new Vector2(0f, 50f), new Vector2(1000f, 120f), 72, TextAnchor.MiddleCenter);
            afisAlt = Yazi(afis.transform, "Alt", new Vector2(0.5f, 0.5f), new Vector2(0f, -40f), new Vector2(1000f, 50f), 30, TextAnchor.MiddleCenter);
            afis.SetActive(false);

            // başlangıç menüsü: karartma, başlık, hediye listesi, bağlantı, ipucu
            menu = Kutu(tuval, "Menu", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(Screen.width, Screen.height)).gameObject;
            menu.AddComponent<RawImage>().color = new Color(0f, 0f, 0f, 0.75f);
            Yazi(menu.transform, "Baslik", new Vector2(0.5f, 0.82f), Vector2.zero, new Vector2(1000f, 90f), 56,
                TextAnchor.MiddleCenter).text = "DÖVME SİLME";
            var liste = new List<string> { "Hediyeler:" };
            foreach (var kv in KKAyar.Hediyeler) liste.Add(kv.Key + " → " + HediyeEylem.EylemAdi(kv.Value));
            Yazi(menu.transform, "Hediyeler", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(700f, 320f), 22,
                TextAnchor.MiddleCenter).text = string.Join("\n", liste);
            baglantiYazi = Yazi(menu.transform, "Baglanti", new Vector2(0.5f, 0.2f), Vector2.zero, new Vector2(700f, 40f), 22, TextAnchor.MiddleCenter);
            Yazi(menu.transform, "Ipucu", new Vector2(0.5f, 0.1f), Vector2.zero, new Vector2(900f, 50f), 28,
                TextAnchor.MiddleCenter).text = "başlamak için tıkla ya da boşluk";
            Lazer.GirisKapali = true;

            gameObject.AddComponent<KKBaglanti>().Olay += CanliOlay;
            o.Afis += AfisGoster;
            o.Musteri += MusteriSoz;
        }

        /// <summary>Başlangıç menüsünü oyuncu gibi kapatır.</summary>
        public void TestHazir() => MenuKapat();

        /// <summary>Canlı olayla aynı yoldan işlenir.</summary>
        public void TestOlay(KKOlay o) => CanliOlay(o);

        void MenuKapat() { if (menu) menu.SetActive(false); Lazer.GirisKapali = false; }

        void Update()
        {
            if (menu && menu.activeSelf)
            {
                baglantiYazi.text = KKBaglanti.Ornek && KKBaglanti.Ornek.Bagli ? "ObneRex: bağlı" : "ObneRex: bağlı değil";
                if (Mouse.current?.leftButton.isPressed == true || Keyboard.current?.spaceKey.isPressed == true) MenuKapat();
            }

            var sb = new System.Text.StringBuilder();
            if (oyun.Maske && oyun.Maske.Hazir) sb.AppendLine("Mürekkep %" + Yuzde(oyun.Maske.Oran));
            if (oyun.Onayda) sb.AppendLine("Onay %" + Yuzde(oyun.Onay));
            if (oyun.AnaLazer) sb.AppendLine("Isı %" + Yuzde(oyun.AnaLazer.Isi) + (oyun.AnaLazer.AsiriIsindi ? "  AŞIRI ISINDI!" : ""));
            sb.Append("Temiz müşteri: " + oyun.TemizMusteri);
            gosterge.text = sb.ToString();

            if (afis.activeSelf && Time.time >= afisBitis) afis.SetActive(false);
            if (soz.gameObject.activeSelf && Time.time >= sozBitis) soz.gameObject.SetActive(false);
            for (int i = etiketler.Count - 1; i >= 0; i--)
                if (!etiketler[i].Guncelle(oyun.Kamera)) etiketler.RemoveAt(i);
        }

        static int Yuzde(float f) => Mathf.RoundToInt(f * 100f);

        void AfisGoster(string baslik, string alt, bool tertemiz)
        {
            afisBaslik.text = baslik;
            afisAlt.text = alt;
            afisBaslik.color = tertemiz ? new Color(1f, 0.85f, 0.2f) : Color.white;
            afis.SetActive(true);
            afisBitis = Time.time + 3f;
        }

        void MusteriSoz(string tur)
        {
            if (!SOZ.TryGetValue(tur, out string s)) return;
            soz.text = "Müşteri: \"" + s + "\"";
            soz.gameObject.SetActive(true);
            sozBitis = Time.time + 2.5f;
        }

        // ObneRex olayı: hediye eşlenmişse eylemi çalışır; her olay akışa yazılır ve kaydedilir.
        void CanliOlay(KKOlay o)
        {
            string ad = o.Kisi?.Ad ?? "?", satir, kayit;
            switch (o.Tur)
            {
                case "gift":
                    string aksiyon = KKAyar.Aksiyon(o.HediyeAd);
                    if (aksiyon != null && HediyeEylem.Ornek) HediyeEylem.Ornek.Uygula(aksiyon, o.Adet, o.Kisi?.Ad, o.Kisi?.Avatar);
                    satir = aksiyon != null
                        ? ad + ": " + o.HediyeAd + " ×" + Mathf.Max(1, o.Adet) + " → " + HediyeEylem.EylemAdi(aksiyon)
                        : ad + ": " + o.HediyeAd + " (eşlenmemiş hediye, bir şey olmaz)";
                    kayit = o.HediyeAd + " | " + ad + " | " + (aksiyon ?? "eşlenmemiş");
                    break;
                case "chat": satir = ad + ": " + o.Metin; kayit = o.Metin + " | " + ad; break;
                case "like": satir = ad + " ♥ " + o.Adet; kayit = o.Adet + " | " + ad; break;
                default: return;
            }
            Debug.Log("KK olay: " + o.Tur + " | " + kayit);
            akis.Enqueue(satir);
            while (akis.Count > 5) akis.Dequeue();
            akisYazi.text = string.Join("\n", akis);
        }

        /// <summary>t'nin yukari kadar üstünü izleyen isim etiketi (avatar varsa resmiyle); sure saniye yaşar.</summary>
        public Etiket EtiketEkle(Transform t, string ad, string avatar, float yukari, float sure)
        {
            var e = new Etiket { hedef = t, yukari = yukari, bitis = Time.time + sure };
            e.yazi = Yazi(tuval, "Etiket_" + ad, new Vector2(0.5f, 0f), Vector2.zero, new Vector2(260f, 32f), 20, TextAnchor.MiddleCenter);
            e.yazi.text = ad;
            e.go = e.yazi.gameObject;
            if (!string.IsNullOrEmpty(avatar))
            {
                e.resim = Kutu(e.go.transform, "Avatar", new Vector2(0f, 0.5f), new Vector2(-20f, 0f), new Vector2(32f, 32f))
                    .gameObject.AddComponent<RawImage>();
                e.resim.enabled = false;   // resim gelince görünür
                if (KKBaglanti.Ornek)
                    KKBaglanti.Ornek.Avatar(new KKKisi { Ad = ad, Avatar = avatar }, tex =>
                    {
                        if (!e.resim || !tex) return;
                        e.resim.texture = tex; e.resim.enabled = true;
                    });
            }
            etiketler.Add(e);
            e.Guncelle(oyun.Kamera);
            return e;
        }

        /// <summary>p'nin ekrandaki yerinde yükselip sönen kısa yazı.</summary>
        public void Seri(Vector3 p, string ad, string avatar, string metin)
        {
            Vector3 e = oyun.Kamera.WorldToScreenPoint(p);
            if (e.z <= 0f) return;
            Text y = Yazi(tuval, "Seri", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(500f, 40f), 26, TextAnchor.MiddleCenter);
            y.text = string.IsNullOrEmpty(ad) ? metin : ad + ": " + metin;
            StartCoroutine(SeriAkis(y, new Vector3(e.x, e.y, 0f)));
        }

        IEnumerator SeriAkis(Text y, Vector3 p0)
        {
            for (float t = 0f; t < 1.5f && y; t += Time.deltaTime)
            {
                y.rectTransform.position = p0 + Vector3.up * (60f * t / 1.5f);
                y.color = new Color(1f, 0.9f, 0.3f, 1f - t / 1.5f);
                yield return null;
            }
            if (y) Destroy(y.gameObject);
        }

        RectTransform Kutu(Transform ust, string ad, Vector2 capa, Vector2 konum, Vector2 boyut)
        {
            var rt = (RectTransform)new GameObject(ad, typeof(RectTransform)).transform;
            rt.SetParent(ust, false);
            rt.anchorMin = rt.anchorMax = rt.pivot = capa;
            rt.anchoredPosition = konum;
            rt.sizeDelta = boyut;
            return rt;
        }

        Text Yazi(Transform ust, string ad, Vector2 capa, Vector2 konum, Vector2 boyut, int boy, TextAnchor hiza)
        {
            Text y = Kutu(ust, ad, capa, konum, boyut).gameObject.AddComponent<Text>();
            y.font = font; y.fontSize = boy; y.alignment = hiza;
            return y;
        }

        void OnDestroy()
        {
            if (tuval) Destroy(tuval.gameObject);
            if (Ornek != this) return;
            Ornek = null;
            Lazer.GirisKapali = false;   // menü kalmadı, girdi açılır
        }
    }
}
