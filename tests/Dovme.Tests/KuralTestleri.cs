/*
 * Checks the rules behind the features: threshold hysteresis and approval bounds, laser heat, lock
 * and tip limits, brush falloff, stamp geometry, region and free-spot search, setup failures, gift
 * mapping and defaults, label lifetimes and reconnection. Most tests stamp or erase directly on
 * Maske at the point On with outward normal Dis and sample back with MurekkepIn. MetinTestleri
 * needs no scene and tests JSON parsing and name cleaning on their own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dovme;
using ObneRex;
using UnityEngine;
using Xunit;

/// <summary>İşlerin dayandığı kurallar, dallar ve hata yolları.</summary>
public class KuralTestleri : Sahneli
{
    /// <summary>
    /// A point on the front of the skin and its outward normal, used together for stamping and
    /// sampling.
    /// </summary>
    static readonly Vector3 On = new Vector3(0f, 1.62f, -0.22f), Dis = -Vector3.forward;

    /// <summary>
    /// A 4×4 all-white texture; stamping it gives full ink wherever it lands.
    /// </summary>
    static Texture2D Beyaz()
    {
        var t = new Texture2D(4, 4);
        t.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray());
        return t;
    }

    [Fact]
    public void Esikler_PayAsilincaGeriAlinir_OnayYuzde2deBaslarYuzde45teBozulur()
    {
        var olaylar = new List<string>();
        Oyun.Musteri += olaylar.Add;
        // 0.75 fires esik1; 0.84 does not re-arm it, so 0.74 stays silent; 0.86 re-arms, so the
        // next 0.75 fires again, giving two events in all.
        foreach (float o in new[] { 0.76f, 0.75f, 0.84f, 0.74f, 0.86f, 0.75f }) { Oran(o); Kare(1); }
        Assert.Equal(new[] { "esik1", "esik1" }, olaylar);
        // Approval starts only below 0.02 (0.021 no, 0.019 yes), holds at 0.044 and breaks at
        // 0.046.
        Oran(0.021f); Kare(1);
        Assert.False(Oyun.Onayda);
        Oran(0.019f); Kare(1);
        Oran(0.044f); Kare(1);
        Assert.True(Oyun.Onayda);
        Oran(0.046f); Kare(1);
        Assert.False(Oyun.Onayda);
    }

    [Fact]
    public void Isi_AteslerkenArtar_BirakincaSogur_KilitKisalmaz_UcEnCok40Saniye()
    {
        Atesle(Murekkepli().p);
        // 3.4 s of firing brings heat to about 0.5, consistent with J2 overheating near 6.8 s.
        Sure(3.4f);
        Assert.InRange(Lazer.Isi, 0.45f, 0.55f);
        Sahne.Girdi("sol birak");
        // After release, 1.75 s cools it back to 0.05 or less.
        Sure(1.75f);
        Assert.InRange(Lazer.Isi, 0f, 0.05f);
        Lazer.Kilitle(5f);
        // The later, shorter lock must not cut the 5 s lock, which is still active after 3 s.
        Lazer.Kilitle(1f);
        Sure(3f);
        Assert.True(Lazer.Kilitli);
        Lazer.UcEkle(30f);
        // Two 30 s additions are capped at 40 s.
        Lazer.UcEkle(30f);
        Assert.Equal(40f, Lazer.UcKalan, 2);
    }

    [Fact]
    public void Firca_SertlikIcindeTam_DisaDogruDogrusalAzalir()
    {
        Maske.Damga(Beyaz(), On, Vector3.right, Vector3.up, Dis, new Vector2(0.2f, 0.2f), 0.05f, false, 1f, 1f);
        // Erases radius 0.04, strength 0.6, hardness 0.5: full strength out to 0.02, so the centre
        // drops to 1 − 0.6 = 0.4.
        Maske.Sil(On, 0.04f, 0.6f, 0.5f);
        Assert.Equal(0.4f, MurekkepIn(On, Dis), 3);
        // At 0.03, halfway through the linear falloff, strength is about 0.3 and ink about 0.7;
        // the range allows for texel sampling.
        Assert.InRange(MurekkepIn(On + Vector3.up * 0.03f, Dis), 0.62f, 0.78f);
        // At 0.05 the point is outside the brush and keeps full ink.
        Assert.Equal(1f, MurekkepIn(On + Vector3.up * 0.05f, Dis));
    }

    [Fact]
    public void Damga_SoldanSagaAcilir_YalnizOnYuzeVeDerinlikIcineBasar()
    {
        // With progress 0.5 the stamp is open only on its left half, so 4 cm left is inked and 4
        // cm right is not.
        Maske.Damga(Beyaz(), On, Vector3.right, Vector3.up, Dis, new Vector2(0.36f, 0.1f), 0.02f, false, 0.5f, 1f);
        Assert.Equal(1f, MurekkepIn(On - Vector3.right * 0.04f, Dis));
        Assert.Equal(0f, MurekkepIn(On + Vector3.right * 0.04f, Dis));
        var yan = new Vector3(-0.15f, 1.62f, -0.161f);   // yüzey düzlemden 6 cm geride
        // The side point lies 6 cm behind the stamp plane, beyond the 0.02 depth, so it stays
        // clean.
        Assert.Equal(0f, MurekkepIn(yan, yan.normalized));
        Maske.Damga(Beyaz(), On, Vector3.right, Vector3.up, Dis, new Vector2(0.1f, 0.1f), 1f, false, 1f, 1f);
        // Even with depth 1 the back of the head, facing forward, gets no ink, so only faces
        // turned toward Dis are stamped.
        Assert.Equal(0f, MurekkepIn(new Vector3(0f, 1.62f, 0.22f), Vector3.forward));
    }

    [Fact]
    public void MurekkepliBolgeler_EnMurekkepliOnce_BirbirindenUzak()
    {
        // Erasing one full region partly makes sure the list also contains a region below full
        // ink.
        Maske.Sil(Murekkepli().p, 0.06f, 0.9f, 0f);
        // Up to 20 regions, at least 0.03 apart and with ink of at least 0.2.
        var l = Maske.MurekkepliBolgeler(Oyun.Kamera, 20, 0.03f, 0.2f);
        Assert.InRange(l.Count, 3, 20);
        var m = l.Select(b => MurekkepIn(b.p, b.n)).ToList();
        Assert.Equal(m.OrderByDescending(x => x), m);
        // Sorted by ink, highest first; the first is full and the last is the half-erased spot.
        Assert.True(m[0] > 0.99f && m.Last() < 0.99f && m.Last() > 0.2f);
        Assert.All(l, a => Assert.All(l.Where(b => !b.Equals(a)), b => Assert.True((a.p - b.p).magnitude >= 0.03f)));
    }

    [Fact]
    public void TemizNokta_MurekkepVeDoluYerdenUzak_YerKalmazsaBulunmaz()
    {
        var kam = Oyun.Kamera;
        Assert.True(Maske.TemizNokta(kam, 0.05f, Oyun.Kafa.position, new List<Vector3>(), out var a));
        Assert.True(Maske.TemizNokta(kam, 0.05f, Oyun.Kafa.position, new List<Vector3> { a.p }, out var b));
        Assert.True((b.p - a.p).magnitude >= 0.05f);
        // The found spot also keeps 0.05 from every region with ink of 0.02 or more.
        Assert.All(Maske.MurekkepliBolgeler(kam, 999, 0f, 0.02f), m => Assert.True((m.p - b.p).magnitude >= 0.05f));
        // A 1×1 stamp with depth 1 inks the whole front, leaving no free spot.
        Maske.Damga(Beyaz(), On, Vector3.right, Vector3.up, Dis, new Vector2(1f, 1f), 1f, false, 1f, 1f);
        Assert.False(Maske.TemizNokta(kam, 0.05f, Oyun.Kafa.position, new List<Vector3>(), out _));
    }

    [Fact]
    public void Kur_DeriAgiYaDaDovmeResmiYoksaHataylaDuser()
    {
        var hata = new StringWriter();
        var eski = Console.Error;
        Console.SetError(hata);
        try
        {
            var db = new GameObject("Bos").AddComponent<DeriBoyasi>();
            Assert.False(new GameObject("M1").AddComponent<DovmeMaske>().Kur(db));
            // The skin is taken from the scene's own DeriBoyasi, so this second Kur fails for a
            // reason other than missing skin.
            db.deri = UnityEngine.Object.FindFirstObjectByType<DeriBoyasi>().deri;
            Assert.False(new GameObject("M2").AddComponent<DovmeMaske>().Kur(db));
        }
        finally { Console.SetError(eski); }
        // Each failure writes exactly one line starting with "KK: " to standard error, captured
        // above and restored in finally.
        Assert.Equal(2, hata.ToString().Split('\n').Count(s => s.StartsWith("KK: ")));
    }

    [Fact]
    public void HediyeEslemesi_OtoTestHediyeleriYediEylemeUlasir_BilinmeyenEslenmez_VarsayilanGucVeSure1()
    {
        string[] sira = { "Rose", "Finger Heart", "Rosa", "Perfume", "TikTok", "Hand Hearts", "Corgi", "Doughnut", "Confetti" };
        // The nine gift names together reach every key of EYLEM and nothing else.
        Assert.Equal(HediyeEylem.EYLEM.Keys.OrderBy(k => k), sira.Select(KKAyar.Aksiyon).Distinct().OrderBy(k => k));
        Assert.Null(KKAyar.Aksiyon("Bilinmeyen Hediye"));
        // Null action is rejected rather than thrown on.
        Assert.False(HediyeEylem.Ornek.Uygula(null, 1, "a", ""));
        Assert.Equal(2f, KKAyar.Guc("Sunger"));
        Assert.Equal(1f, KKAyar.Guc("Isim"));
        Assert.Equal(1.5f, KKAyar.Sure("Uc"));
        Assert.Equal(1f, KKAyar.Sure("Foto"));
    }

    [Fact]
    public void Olay_EksikAlanlarVarsayilanKalir_HediyeYineIslenir()
    {
        var o = KKOlay.Coz("{\"Tur\":\"gift\",\"HediyeAd\":\"Rose\"}");
        // Missing fields keep their defaults: count 0, name null.
        Assert.Equal(0, o.Adet);
        Assert.Null(o.Kisi.Ad);
        Arayuz.Ornek.TestOlay(o);
        Kare(1);
        Assert.True(HediyeEylem.Ornek.DovmeBasiliyor);
        // The log shows "?" for the missing name and the action the gift maps to.
        Assert.Contains("KK olay: gift | Rose | ? | Isim", Cikti.ToString());
    }

    [Fact]
    public void Isim_TemizlenipBosKalirsaSoruIsaretiBasilir()
    {
        float once = Maske.Oran;
        // "!!!" cleans to an empty name, yet a tattoo is still stamped.
        HediyeEylem.Ornek.Uygula("Isim", 1, "!!!", "");
        Assert.True(Bekle(() => Yazilar().Contains("YENİ DÖVME"), 6f));
        Assert.True(Maske.Oran > once + 0.02f);
    }

    [Fact]
    public void Etiket_SuresiBitinceYaDaBirakilincaKalkar()
    {
        // Birak(0.2) removes the 60 s label after 0.2 s; the other leaves on its own 1 s lifetime.
        Arayuz.Ornek.EtiketEkle(Oyun.Kafa, "uzun", "", 0.1f, 60f).Birak(0.2f);
        Arayuz.Ornek.EtiketEkle(Oyun.Kafa, "kisa", "", 0.1f, 1f);
        Kare(1);
        Assert.Contains("uzun", Yazilar());
        Sure(0.4f);
        Assert.DoesNotContain("uzun", Yazilar());
        Assert.Contains("kisa", Yazilar());
        Sure(1.2f);
        Assert.DoesNotContain("kisa", Yazilar());
    }

    [Fact]
    public void Baglanti_SunucuDusunceOyunSurer_SunucuDonunceYenidenBaglanir()
    {
        var s = new ObneRexSunucu.Sunucu(8765, ".");
        s.Baslat();
        Assert.True(Bekle(() => KKBaglanti.Ornek.Bagli, 5f, true));
        s.Durdur();
        // A dropped server must show as disconnected within 2 s, and a new server on the same port
        // must be reconnected within 5 s.
        Assert.True(Bekle(() => !KKBaglanti.Ornek.Bagli, 2f, true));
        s = new ObneRexSunucu.Sunucu(8765, ".");
        s.Baslat();
        try { Assert.True(Bekle(() => KKBaglanti.Ornek.Bagli, 5f, true)); }
        finally { s.Durdur(); }
    }
}

/// <summary>Sahnesiz kurallar: JSON okuma ve ad temizleme.</summary>
public class MetinTestleri
{
    [Fact]
    public void KKJson_KacisSayiIcIceDegerlerVeSondakiMetin_YarimMetinHataVerir()
    {
        // Leading spaces and trailing text are ignored, a repeated key keeps its last value, and
        // all numbers come back as double.
        var d = KKJson.D(KKJson.Oku(" {\"a\":\"x\\\"\\u00e7\\n\",\"b\":[1.5e2,-2,true,false,null],\"c\":{},\"a\":\"son\"} fazlası"));
        Assert.Equal("son", d["a"]);
        Assert.Equal(new object[] { 150.0, -2.0, true, false, null }, KKJson.L(d["b"]));
        Assert.Empty(KKJson.D(d["c"]));
        Assert.Equal("x\"ç\n", KKJson.Oku("\"x\\\"\\u00e7\\n\""));
        // Input cut off inside an object throws.
        Assert.ThrowsAny<Exception>(() => KKJson.Oku("{\"a\":"));
    }

    [Fact]
    public void YaziDamga_Temizle_IsaretleriAtar_On4KaraktereKeser()
    {
        Assert.Equal("", YaziDamga.Temizle(null));
        Assert.Equal("ali_01.x", YaziDamga.Temizle(" @@ali_01.x!#"));
        // Only letters, digits, underscore and dot are kept; the expected result here is 13
        // letters.
        Assert.Equal("abcdefghijklm", YaziDamga.Temizle("abcdefghijklm nop"));
        Assert.Equal("", YaziDamga.Temizle("!?!"));
    }
}
