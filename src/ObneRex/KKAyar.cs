using System.Collections.Generic;
using Dovme;
using UnityEngine;

namespace ObneRex
{
    /// <summary>Resources/KKAyar.json ayarları: servis adresi, hediye → aksiyon, aksiyon başına güç ve süre.</summary>
    public static class KKAyar
    {
        static string adres;
        static Dictionary<string, string> hediyeler;
        static readonly Dictionary<string, float> guc = new Dictionary<string, float>();
        static readonly Dictionary<string, float> sure = new Dictionary<string, float>();

        /// <summary>ObneRex servisinin WebSocket adresi.</summary>
        public static string Adres { get { Yukle(); return adres; } }

        /// <summary>Hediye adı → aksiyon.</summary>
        public static IReadOnlyDictionary<string, string> Hediyeler { get { Yukle(); return hediyeler; } }

        /// <summary>Hediyenin aksiyonu (eşlenmemişse null).</summary>
        public static string Aksiyon(string hediye)
            => hediye != null && Hediyeler.TryGetValue(hediye, out string a) ? a : null;

        /// <summary>Aksiyonun gücü (yoksa 1).</summary>
        public static float Guc(string aksiyon) { Yukle(); return Bul(guc, aksiyon); }

        /// <summary>Aksiyonun süre çarpanı (yoksa 1).</summary>
        public static float Sure(string aksiyon) { Yukle(); return Bul(sure, aksiyon); }

        static float Bul(Dictionary<string, float> d, string aksiyon)
            => aksiyon != null && d.TryGetValue(aksiyon, out float v) ? v : 1f;

        // Dosya bir kez okunur; yoksa ayarlar boş kalır.
        static void Yukle()
        {
            if (hediyeler != null) return;
            hediyeler = new Dictionary<string, string>();
            TextAsset dosya = Resources.Load<TextAsset>("KKAyar");
            if (dosya == null) { Debug.LogError("KK: KKAyar yok"); return; }
            var d = KKJson.D(KKJson.Oku(dosya.text));
            if (d.TryGetValue("Adres", out object a)) adres = a as string;
            if (d.TryGetValue("Hediyeler", out object h))
                foreach (var kv in KKJson.D(h)) hediyeler[kv.Key] = kv.Value as string;
            foreach (var (ad, tablo) in new[] { ("Guc", guc), ("Sure", sure) })
                if (d.TryGetValue(ad, out object t))
                    foreach (var kv in KKJson.D(t)) tablo[kv.Key] = KKJson.F(kv.Value);
        }
    }
}
