using System.Collections.Generic;
using Dovme;

namespace ObneRex
{
    /// <summary>Olayı gönderen izleyici.</summary>
    public class KKKisi
    {
        public string Id, Ad;
        /// <summary>Profil resminin adresi (URL).</summary>
        public string Avatar;
    }

    /// <summary>ObneRex'ten gelen tek olay: hediye, sohbet ya da beğeni.</summary>
    public class KKOlay
    {
        /// <summary>"gift", "chat" ya da "like".</summary>
        public string Tur, HediyeAd, Metin;
        public int Adet;
        public int Jeton;
        public KKKisi Kisi;

        /// <summary>
        /// Tek bir JSON nesnesini okur; olmayan alanlar varsayılan kalır, Kisi yoksa boş kişi.
        /// Bozuk metin istisna atar.
        /// </summary>
        public static KKOlay Coz(string json)
        {
            var d = KKJson.D(KKJson.Oku(json));
            var k = d.TryGetValue("Kisi", out object ko) && ko != null ? KKJson.D(ko) : new Dictionary<string, object>();
            return new KKOlay
            {
                Tur = Yazi(d, "Tur"), HediyeAd = Yazi(d, "HediyeAd"), Metin = Yazi(d, "Metin"),
                Adet = Sayi(d, "Adet"), Jeton = Sayi(d, "Jeton"),
                Kisi = new KKKisi { Id = Yazi(k, "Id"), Ad = Yazi(k, "Ad"), Avatar = Yazi(k, "Avatar") },
            };
        }

        static string Yazi(Dictionary<string, object> d, string ad)
            => d.TryGetValue(ad, out object o) ? o as string : null;

        static int Sayi(Dictionary<string, object> d, string ad)
            => d.TryGetValue(ad, out object o) && o != null ? (int)KKJson.F(o) : 0;
    }
}
