/*
 * Runs each gameplay feature once through the live scene that Sahneli builds for every test, then
 * checks the state of Oyun, Maske and Lazer, the text on screen and the event names raised through
 * Oyun.Musteri. The base constructor runs its setup frame before this class's constructor
 * subscribes, so events from that first frame are not captured. Seconds passed to Sure become 60
 * fps frames, and Bekle polls a condition frame by frame, with real sleeps where a network server
 * must make progress.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dovme;
using ObneRex;
using UnityEngine;
using Xunit;

/// <summary>Her iş için bir kısa test, oyunun kendi yolundan.</summary>
public class IsTestleri : Sahneli
{
    /// <summary>
    /// Event names in the order they fire; J3 compares the whole list, so only events raised during
    /// the test body may land here.
    /// </summary>
    readonly List<string> olaylar = new List<string>();
    /// <summary>
    /// Keeps only the first argument of the latest Afis call; the other two are dropped.
    /// </summary>
    string afis;

    public IsTestleri()
    {
        Oyun.Musteri += olaylar.Add;
        Oyun.Afis += (b, a, t) => afis = b;
    }

    [Fact]
    public void J1_SahneYuklenince_OyunMaskeLazerEylemVeArayuzKurulur()
    {
        Assert.True(Maske.Hazir);
        Assert.True(Lazer && HediyeEylem.Ornek && Arayuz.Ornek);
        // Expected focal length is 20 × 1.3 = 26, checked to two decimals.
        Assert.Equal(20f * 1.3f, Oyun.Kamera.focalLength, 2);
        // Screen y runs upward here, so 0.54 puts the head slightly above the middle of the
        // screen.
        Assert.Equal(0.54f, Oyun.Kamera.WorldToScreenPoint(Oyun.Kafa.position).y / Screen.height, 2);
    }

    [Fact]
    public void J2_Lazer_IsinAltindaSiler_AsiriIsinir_SoguyunceYineAtesler()
    {
        var h = Murekkepli();
        Atesle(h.p);
        // Sure(1f) is 60 frames of holding the button over the inked point, enough to bring its
        // ink below half.
        Sure(1f);
        Assert.True(Lazer.Atesliyor);
        Assert.True(MurekkepIn(h.p, h.n) < 0.5f);
        // After 1 + 5.8 = 6.8 s of continuous firing the laser must have overheated and raised
        // "isindi".
        Sure(5.8f);
        Assert.True(Lazer.AsiriIsindi);
        Assert.Contains("isindi", olaylar);
        float oran = Maske.Oran;
        // While overheated the button is still held, yet the ink ratio may not change at all for
        // 1.6 s.
        Sure(1.6f);
        Assert.Equal(oran, Maske.Oran);
        // By 2.1 s after overheating the laser has cooled and fires again without a new press.
        Sure(0.5f);
        Assert.True(Lazer.Atesliyor);
    }

    [Fact]
    public void J3_Tur_EsiklerOnayTertemizVeYeniMusteri()
    {
        // Each step down through 0.7, 0.45 and 0.2 raises exactly one threshold event, in that
        // order.
        foreach (float o in new[] { 0.7f, 0.45f, 0.2f }) { Oran(o); Kare(1); }
        Assert.Equal(new[] { "esik1", "esik2", "esik3" }, olaylar);
        // A ratio of 0.01 enters approval; raising it to 0.05 leaves approval and raises
        // "bozuldu".
        Oran(0.01f); Kare(1);
        Assert.True(Oyun.Onayda);
        Oran(0.05f); Kare(1);
        Assert.False(Oyun.Onayda);
        Assert.Contains("bozuldu", olaylar);
        // Holding 0.01 for 4.1 s finishes the customer, counted in TemizMusteri; 4.6 s later the
        // next customer is announced, and 1.7 s after that the mask is full again.
        Oran(0.01f); Sure(4.1f);
        Assert.Equal("TERTEMİZ!", afis);
        Assert.Equal(1, Oyun.TemizMusteri);
        Sure(4.6f);
        Assert.Equal("YENİ MÜŞTERİ", afis);
        Sure(1.7f);
        Assert.Equal(1f, Maske.Oran, 3);
    }

    [Fact]
    public void J4_BostaPlan_GirdisizBeklemedenSonraGelir_GirdiyleAnaPozaDonulur()
    {
        Vector3 ana = Oyun.Kamera.transform.position;
        // 27.2 s with no input must switch the camera to an idle shot away from its home position.
        Sure(27.2f);
        Assert.True(Oyun.PlandaMi);
        Assert.Contains("bosta", olaylar);
        Assert.NotEqual(ana, Oyun.Kamera.transform.position);
        // Any press ends the idle shot and puts the camera back at exactly the home position
        // within two frames.
        Atesle(Maske.Merkez);
        Kare(2);
        Assert.False(Oyun.PlandaMi);
        Assert.Equal(ana, Oyun.Kamera.transform.position);
    }

    [Fact]
    public void J5_AciIleKafaIrkilir()
    {
        Quaternion once = Oyun.Kafa.localRotation;
        Oyun.Olay("aci");
        Kare(3);
        Assert.Contains("aci", olaylar);
        // Aci gives the rotation in degrees; the flinch must turn the head by more than 3°.
        Assert.True(Aci(once, Oyun.Kafa.localRotation) > 3f);
    }

    [Fact]
    public void J6_Isim_IzleyicininTemizAdiEtiketiyleBasilir()
    {
        float once = Maske.Oran;
        // Uygula returns true when the action starts; the label carries the passed text unchanged,
        // symbols included.
        Assert.True(HediyeEylem.Ornek.Uygula("Isim", 1, "@zeynep.yt!", ""));
        Sure(0.5f);
        Assert.Contains("@zeynep.yt!", Yazilar());
        Assert.True(Bekle(() => Yazilar().Contains("YENİ DÖVME"), 6f));
        // The stamped name must add more than 0.1 to the ink ratio.
        Assert.True(Maske.Oran > once + 0.1f);
    }

    [Fact]
    public void J7_Foto_ResimGelmezseAdinIlkHarfiBasilir()
    {
        float once = Maske.Oran;
        // The empty last argument gives no picture, so the ink added stays between 0.1 and 0.6,
        // unlike the full black image in J14.
        HediyeEylem.Ornek.Uygula("Foto", 1, "kaan", "");
        Assert.True(Bekle(() => Yazilar().Contains("FOTO DÖVME"), 6f));
        Assert.Contains("foto", olaylar);
        Assert.InRange(Maske.Oran - once, 0.1f, 0.6f);
    }

    [Fact]
    public void J8_Ejderha_MerkezeBasilir_LazerKilitlenir_YakinPlan()
    {
        HediyeEylem.Ornek.Uygula("Ejderha", 1, "kaan", "");
        Kare(2);
        // Within two frames of the gift the laser is locked and the camera is in a planned shot.
        Assert.True(Lazer.Kilitli);
        Assert.True(Oyun.PlandaMi);
        Assert.True(Bekle(() => Yazilar().Contains("DEV EJDERHA"), 8f));
        // A ratio above 2 shows that the ink ratio is not capped at 1.
        Assert.True(Maske.Oran > 2f);
        Assert.True(MurekkepIn(Maske.Merkez, (Oyun.Kamera.transform.position - Maske.Merkez).normalized) > 0.9f);
    }

    [Fact]
    public void J9_GucluUc_SuresiEklenir_DahaHizliSiler()
    {
        // The button pressed here stays held for the rest of the test; only the mouse position
        // changes later.
        Atesle(Murekkepli(0).p);
        Sure(0.4f);
        float o = Maske.Oran;
        Sure(0.3f);
        // Ink removed in 0.3 s after a 0.4 s warm-up, measured with the plain tip.
        float yavas = o - Maske.Oran;
        HediyeEylem.Ornek.Uygula("Uc", 1, "mert", "");
        // The strong tip lasts 10 × KKAyar.Sure("Uc") seconds; with the 1.5 checked in
        // KuralTestleri that is 15 s.
        Assert.Equal(10f * KKAyar.Sure("Uc"), Lazer.UcKalan, 1);
        // A second inked region is used so the faster removal is measured on fresh ink, and must
        // exceed 1.5 times the plain rate.
        Fare(Murekkepli(1).p);
        Sure(0.4f);
        o = Maske.Oran;
        Sure(0.3f);
        Assert.True(o - Maske.Oran > yavas * 1.5f);
    }

    [Fact]
    public void J10_Sunger_GectigiYerdeMurekkepAzalir()
    {
        float once = Maske.Oran;
        HediyeEylem.Ornek.Uygula("Sunger", 1, "elif", "");
        // Both actions report their result as a label starting with the viewer name and a minus
        // percentage, and must remove over 30 % of the ink.
        Assert.True(Bekle(() => Yazilar().Any(t => t.StartsWith("elif: −%")), 15f));
        Assert.True(Maske.Oran < once * 0.7f);
    }

    [Fact]
    public void J11_TavanLazer_MurekkepliBolgeleriSiler()
    {
        float once = Maske.Oran;
        HediyeEylem.Ornek.Uygula("TavanLazer", 1, "burak", "");
        Assert.True(Bekle(() => Yazilar().Any(t => t.StartsWith("burak: −%")), 10f));
        Assert.True(Maske.Oran < once * 0.7f);
    }

    [Fact]
    public void J12_SogukSu_LazeriSogutur_MusteriTitrer()
    {
        Atesle(Murekkepli().p);
        Sure(2f);
        Sahne.Girdi("sol birak");
        // Two seconds of firing leaves heat above 0.1 after release, so the later zero is caused
        // by the cold water.
        Assert.True(Lazer.Isi > 0.1f);
        HediyeEylem.Ornek.Uygula("SogukSu", 1, "ceren", "");
        Assert.True(Bekle(() => olaylar.Contains("soguk"), 3f));
        Assert.Equal(0f, Lazer.Isi);
        Quaternion once = Oyun.Kafa.localRotation;
        Kare(1);
        // The shiver must turn the head more than 1° within a single frame.
        Assert.True(Aci(once, Oyun.Kafa.localRotation) > 1f);
    }

    [Fact]
    public void J13_DovmeEtiketi_MurekkebiSilininceKalkar_YeniMusteriHepsiniTemizler()
    {
        HediyeEylem.Ornek.Uygula("Isim", 1, "ali", "");
        HediyeEylem.Ornek.Uygula("Foto", 1, "veli", "");
        Assert.True(Bekle(() => Yazilar().Contains("FOTO DÖVME"), 12f));
        Assert.Contains("ali", Yazilar());
        Assert.Contains("veli", Yazilar());
        // ilk dövmenin mürekkebi silinince yalnızca onun etiketi kalkar
        Maske.Carp(GameObject.Find("Basilan_Dovme").transform.position, 0.03f, 0f, 1f, 1f);
        Sure(1.2f);
        // After 1.2 s exactly one of the two name labels is left.
        Assert.Single(Yazilar(), t => t == "ali" || t == "veli");
        // Temizle must drop every tattoo label within half a second.
        HediyeEylem.Ornek.Temizle();
        Sure(0.5f);
        Assert.DoesNotContain("ali", Yazilar());
        Assert.DoesNotContain("veli", Yazilar());
    }

    [Fact]
    public void J14_J15_CanliOlaylar_HediyeEylemiCalisir_FotoAvatariBasilir()
    {
        // An 8×8 fully black PNG is written to a temp folder that the local server serves on port
        // 8765.
        string klasor = Directory.CreateTempSubdirectory().FullName;
        var siyah = new Texture2D(8, 8);
        siyah.SetPixels(Enumerable.Repeat(new Color(0f, 0f, 0f, 1f), 64).ToArray());
        File.WriteAllBytes(Path.Combine(klasor, "a.png"), siyah.EncodeToPNG());
        var sunucu = new ObneRexSunucu.Sunucu(8765, klasor);
        sunucu.Baslat();
        try
        {
            // Real-time waiting lets the background connection to the server actually complete
            // between frames.
            Assert.True(Bekle(() => KKBaglanti.Ornek.Bagli, 5f, true));
            sunucu.Gonder("{\"Tur\":\"gift\",\"HediyeAd\":\"Bilinmeyen Hediye\",\"Kisi\":{\"Ad\":\"ece\"}}");
            // A gift name with no mapping is logged as unmapped and starts no tattoo.
            Assert.True(Bekle(() => Cikti.ToString().Contains("KK olay: gift | Bilinmeyen Hediye | ece | eşlenmemiş"), 3f, true));
            Kare(2);
            Assert.False(HediyeEylem.Ornek.DovmeBasiliyor);
            float once = Maske.Oran;
            // The avatar URL points at the black PNG served above, so the photo tattoo uses that
            // image instead of a letter.
            sunucu.Gonder("{\"Tur\":\"gift\",\"HediyeAd\":\"Finger Heart\",\"Adet\":1,\"Kisi\":{\"Ad\":\"emre\",\"Avatar\":\"http://127.0.0.1:8765/avatar/a.png\"}}");
            Assert.True(Bekle(() => Yazilar().Contains("FOTO DÖVME"), 10f, true));
            Assert.True(Maske.Oran - once > 0.8f);   // harf değil, dolu siyah resim
        }
        finally { sunucu.Durdur(); }
    }

    [Fact]
    public void J16_Arayuz_MenuLazeriTutar_GostergeMurekkebiIzler()
    {
        // The opening menu blocks laser input until the first left press, which closes it.
        Assert.True(Lazer.GirisKapali);
        Sahne.Girdi("sol bas");
        Kare(1);
        Assert.False(Lazer.GirisKapali);
        Oran(0.5f);
        Kare(1);
        // The gauge shows the ink ratio as a whole percentage, 0.5 giving "Mürekkep %50".
        Assert.Contains(Yazilar(), t => t.Contains("Mürekkep %50"));
        Oran(0.01f);
        Sure(4.1f);
        Assert.Contains("TERTEMİZ!", Yazilar());
        // The finish banner stays on screen for under 3.1 s.
        Sure(3.1f);
        Assert.DoesNotContain("TERTEMİZ!", Yazilar());
    }

    [Fact]
    public void J17_EsikOlayindaSesCalinir()
    {
        Oran(0.7f);
        Kare(1);
        // Crossing 0.7 must play the clip KK_vin on one of the AudioSources attached to KK_Sesler.
        Assert.Contains(GameObject.Find("KK_Sesler").GetComponents<AudioSource>(), a => a.isPlaying && a.clip.name == "KK_vin");
    }

    [Fact]
    public void J18_Olcum_DortSaniyedeBirSatirYazar()
    {
        // After 4.1 s the measurement line has been written to Console.Out, captured in Cikti;
        // fixed 1/60 s steps make it report exactly 60.0 fps, and full ink gives 1.000.
        Sure(4.1f);
        Assert.Contains("KK ölçüm: fps 60.0", Cikti.ToString());
        Assert.Contains("ekran 1280x720, mürekkep 1.000", Cikti.ToString());
    }

    [Fact]
    public void J19_OtomatikOynatma_TemizlerGoruntuleriYazarVeCikar()
    {
        string klasor = Directory.CreateTempSubdirectory().FullName;
        // Runs the scene as its own dotnet process in automatic mode, writing screenshots into the
        // temp folder.
        var bilgi = new System.Diagnostics.ProcessStartInfo("dotnet", "Sahne.dll -otomatik " + klasor + " -hediyesiz -sure 60 -kapak")
            { WorkingDirectory = System.AppContext.BaseDirectory, RedirectStandardOutput = true };
        using var p = System.Diagnostics.Process.Start(bilgi);
        // Standard output is drained before waiting, since a full redirected pipe would stall the
        // child and the wait would time out.
        p.StandardOutput.ReadToEnd();
        // Gives the run two minutes, then requires exit code 0 and every listed screenshot.
        Assert.True(p.WaitForExit(120000));
        Assert.Equal(0, p.ExitCode);
        foreach (var f in new[] { "00_menu", "01_baslangic", "40_tertemiz", "41_yeni_musteri", "42_yeni_tur", "K_40_tertemiz" })
            Assert.True(File.Exists(Path.Combine(klasor, f + ".png")), f);
    }
}
