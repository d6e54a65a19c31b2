/*
 * Runs a scripted, unattended session when the process is started with -otomatik: Oyun adds this
 * component, Start reads the options and starts Akis. Akis waits for the mask, sends chat, like
 * and gift events through Arayuz, saves numbered screenshots at each stage, and quits once a
 * customer is cleaned or the time limit runs out. Sil steers the laser with a virtual cursor, and
 * Video can record frames, both as parallel coroutines. Akis switches off firing in Sil through
 * silmeAcik, and Arayuzsuz pauses Video's frame count through kapakKaresi.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace Dovme
{
    /// <summary>
    /// Testlik. Sanal hediyelerle akışı oynatır, her durakta görüntü alır.
    /// Komut satırı: -otomatik <klasör> [-sure 150] [-video 8] [-hediyesiz] [-kapak]
    /// </summary>
    public class OtoTest : MonoBehaviour
    {
        string klasor;
        public static bool Etkin { get; private set; }
        /// <summary>
        /// The check only asks whether the token appears anywhere among the arguments; a value
        /// after it is not required.
        /// </summary>
        public static bool Istendi
        {
            get
            {
                string[] a = Environment.GetCommandLineArgs();
                return Array.IndexOf(a, "-otomatik") >= 0;
            }
        }
        /// <summary>
        /// Returns the token that follows the flag, or vars if the flag is absent, is the last
        /// token, or is followed by a token starting with "-". For example, "-sure -video 8" gives
        /// "150" for -sure, and a negative number after a flag is read as another flag.
        /// </summary>
        static string Arg(string ad, string vars)
        {
            string[] a = Environment.GetCommandLineArgs();
            int i = Array.IndexOf(a, ad);
            return i < 0 || i + 1 >= a.Length || a[i + 1].StartsWith("-") ? vars : a[i + 1];
        }

        void Start()
        {
            Etkin = true;
            klasor = Arg("-otomatik", Path.Combine(Application.persistentDataPath, "otomatik"));
            // Parsing uses the invariant culture, so "150.5" is read the same under any locale; if
            // parsing fails, TryParse writes 0 into sure.
            float.TryParse(Arg("-sure", "150"), System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out sure);
            Directory.CreateDirectory(klasor);
            StartCoroutine(Akis());
        }

        /// <summary>Sabit kare hızıyla her kareyi JPEG olarak yazar.</summary>
        IEnumerator Video(float saniye)
        {
            string kl = Path.Combine(klasor, "video");
            Directory.CreateDirectory(kl);
            // A fixed capture rate makes game time advance exactly 1/30 s per rendered frame,
            // whatever the real speed, so the saved frames play back at 30 fps; for example, 8
            // seconds gives 240 frames.
            Time.captureFramerate = 30;
            int kareler = Mathf.RoundToInt(saniye * 30f);
            for (int i = 0; i < kareler; i++)
            {
                yield return new WaitForEndOfFrame();
                // Decrementing i keeps the file numbers contiguous and stops frames taken with the
                // UI hidden from counting toward the total.
                if (kapakKaresi) { i--; continue; } // arayüzsüz çekim sürerken kare sayılmaz
                Texture2D g = ScreenCapture.CaptureScreenshotAsTexture();
                File.WriteAllBytes(Path.Combine(kl, $"v_{i:0000}.jpg"), g.EncodeToJPG(93));
                Destroy(g);
            }
            // Setting the rate back to 0 returns game time to real time.
            Time.captureFramerate = 0;
            Debug.Log("KK otomatik: video bitti " + kareler + " kare");
        }

        bool kapakKaresi;
        IEnumerator Arayuzsuz(string ad, int buyut)
        {
            // Waiting one frame lets the UI-visible screenshot that Cek requested this frame be
            // taken before the canvases are switched off, because StartCoroutine runs this body up
            // to its first yield at once.
            yield return null;
            // arayüz gizlenip görüntü çekilir
            Canvas[] tuvaller = FindObjectsByType<Canvas>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            foreach (Canvas c in tuvaller) c.enabled = false;
            kapakKaresi = true; // video kareleri bu arada yazılmasın
            yield return new WaitForEndOfFrame();
            Texture2D g = ScreenCapture.CaptureScreenshotAsTexture(buyut);
            File.WriteAllBytes(Path.Combine(klasor, "K_" + ad + ".png"), g.EncodeToPNG());
            Destroy(g);
            // The check skips canvases destroyed while the capture was pending.
            foreach (Canvas c in tuvaller) if (c) c.enabled = true;
            // The flag is cleared one frame later, so Video also skips the frame in which the
            // canvases come back.
            yield return null;
            kapakKaresi = false;
        }

        void Cek(string ad)
        {
            string dosya = Path.Combine(klasor, ad + ".png");
            // An unparsable -buyut leaves 0, which the clamp raises to 1; the scale is kept within
            // 1 to 4.
            int.TryParse(Arg("-buyut", "1"), out int buyut);
            ScreenCapture.CaptureScreenshot(dosya, Mathf.Clamp(buyut, 1, 4));
            // -kapak verilirse arayüzsüz çekim de alınır
            if (Array.IndexOf(Environment.GetCommandLineArgs(), "-kapak") >= 0)
                StartCoroutine(Arayuzsuz(ad, Mathf.Clamp(buyut, 1, 4)));
            Debug.Log("KK otomatik: görüntü " + dosya);
        }

        void Log(string s)
        {
            Oyun o = Oyun.Ornek;
            Lazer l = o ? o.AnaLazer : null;
            // A value of -1 in the log means the game, mask or laser object does not exist.
            Debug.Log($"KK otomatik [{Time.time:0.0}] {s} · mürekkep {(o && o.Maske ? o.Maske.Oran : -1f):0.000} · temiz {(o ? o.TemizMusteri : -1)} · ısı {(l ? l.Isi : -1f):0.00} · fps {Olcum.SonFps:0.0}");
        }

        /// <summary>
        /// Every gift is worth one coin; the viewer id is the lowercased name, so "Emre_34" gets
        /// the id "emre_34".
        /// </summary>
        static ObneRex.KKOlay Hediye(string ad, string kisi, int adet = 1)
        {
            return new ObneRex.KKOlay { Tur = "gift", HediyeAd = ad, Adet = adet, Jeton = 1,
                Kisi = new ObneRex.KKKisi { Id = kisi.ToLowerInvariant(), Ad = kisi, Avatar = "" } };
        }

        float sure = 150f;
        bool silmeAcik = true;

        IEnumerator Akis()
        {
            Oyun oyun = Oyun.Ornek;
            yield return new WaitForSeconds(2f);
            Cek("00_menu");
            yield return new WaitForSeconds(0.5f);
            Arayuz.Ornek.TestHazir();
            float t0 = Time.time;
            while (!oyun.Maske.Hazir && Time.time - t0 < 20f) yield return null;
            if (!oyun.Maske.Hazir) { Debug.LogError("KK otomatik: maske hazır olmadı"); Application.Quit(1); yield break; }
            yield return new WaitForSeconds(1f);
            Cek("01_baslangic");
            Log("başladı");
            StartCoroutine(Sil(oyun));
            // Video recording starts only when -video parses to a positive number of seconds.
            if (float.TryParse(Arg("-video", "0"), System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out float vs) && vs > 0f)
                StartCoroutine(Video(vs));

            // hediyeler sırayla
            Arayuz.Ornek.TestOlay(new ObneRex.KKOlay { Tur = "chat", Metin = "katıl", Kisi = new ObneRex.KKKisi { Id = "aylin", Ad = "aylin" } });
            Arayuz.Ornek.TestOlay(new ObneRex.KKOlay { Tur = "like", Adet = 15, Kisi = new ObneRex.KKKisi { Id = "x", Ad = "x" } });
            string[] sira =
            {
                "Rose", "Finger Heart", "Rosa", "Perfume", "TikTok",
                "Hand Hearts", "Corgi", "Doughnut", "Confetti", "Bilinmeyen Hediye"
            };
            string[] kisi = { "zeynep.yt", "Emre_34", "Kaan", "Mert06", "Elif", "Burak", "Ceren", "Selin", "Deniz", "Ece" };
            bool hediyesiz = Array.IndexOf(Environment.GetCommandLineArgs(), "-hediyesiz") >= 0;
            // With -hediyesiz the loop runs zero times. Otherwise each gift takes 5 seconds: the
            // shot comes 1.6 s after the event and is named 10+i plus the gift name without
            // spaces, for example "11_FingerHeart". Perfume is sent with a count of 3.
            for (int i = 0; i < (hediyesiz ? 0 : sira.Length); i++)
            {
                Arayuz.Ornek.TestOlay(Hediye(sira[i], kisi[i], sira[i] == "Perfume" ? 3 : 1));
                Log("eylem " + sira[i]);
                yield return new WaitForSeconds(1.6f);
                Cek(string.Format("{0:00}_{1}", 10 + i, sira[i].Replace(" ", "")));
                yield return new WaitForSeconds(3.4f);
            }

            // silme, süre dolana ya da müşteri temizlenene kadar
            float bas = Time.time;
            // sure bounds only this erasing phase, counted from the end of the gift sequence.
            while (Time.time - bas < sure && oyun.TemizMusteri == 0)
            {
                // While approval is pending, the loop takes one shot and then waits for the state
                // to leave Onay, either by completing or by ink returning.
                if (oyun.Onayda)
                {
                    Cek("30_onay");
                    Log("onay");
                    while (oyun.Onayda) yield return null;
                }
                yield return new WaitForSeconds(2f);
                // Because each step is 2 s, the whole-second remainder falls below 2 about once in
                // every 20-second window, so "siliniyor" is logged roughly every 20 s.
                if ((int)(Time.time - bas) % 20 < 2) Log("siliniyor");
            }

            if (oyun.TemizMusteri > 0)
            {
                yield return new WaitForSeconds(1.2f);
                Cek("40_tertemiz");
                Log("tertemiz");
                // silme durur
                silmeAcik = false;
                float t = Time.time;
                while (oyun.Bitti && Time.time - t < 10f) yield return null;
                yield return new WaitForSeconds(0.9f);
                Cek("41_yeni_musteri");
                yield return new WaitForSeconds(2f);
                Cek("42_yeni_tur");
            }
            else
            {
                Cek("40_sure_bitti");
                Log("süre bitti, müşteri temizlenemedi");
            }
            Log("son");
            yield return new WaitForSeconds(0.5f);
            Application.Quit();
        }

        /// <summary>Merkezden başlayıp mürekkepli bölgelere gider; aynı hedefte takılırsa onu bırakıp başkasını seçer.</summary>
        IEnumerator Sil(Oyun oyun)
        {
            Lazer lz = oyun.AnaLazer;
            DovmeMaske m = oyun.Maske;
            Camera kam = oyun.Kamera;
            // Screen coordinates start at the bottom left, so the cursor starts at the horizontal
            // centre and 60% of the way up.
            Vector2 imlec = new Vector2(Screen.width * 0.5f, Screen.height * 0.6f);
            Vector3 hedef = m.Merkez;
            // hedefYas starts above 1.2 so a target is picked on the first frame.
            float hedefYas = 99f, aci = 0f, ayniHedef = 0f;
            float atesSure = 0f;
            // silinemeyen bölgeler tabu listesine girer
            var tabu = new System.Collections.Generic.List<(Vector3 p, float s)>();
            while (true)
            {
                float dt = Time.deltaTime;
                hedefYas += dt;
                if (hedefYas > 1.2f)
                {
                    hedefYas = 0f;
                    // Expired taboo entries are removed before picking, so a skipped spot becomes
                    // a candidate again after 25 s.
                    tabu.RemoveAll(t => Time.time > t.s);
                    // tabuda olmayan ilk mürekkepli bölge seçilir
                    Vector3 eski = hedef;
                    foreach (DovmeMaske.Nokta n in m.MurekkepliBolgeler(kam, 8, 0.04f, 0.02f))
                    {
                        // 0.0016 is 0.04 squared, so any region within 0.04 world units of a taboo
                        // point is skipped.
                        if (tabu.Exists(t => (t.p - n.p).sqrMagnitude < 0.0016f)) continue;
                        hedef = n.p;
                        break;
                    }
                    // 0.0009 is 0.03 squared. Each re-pick that lands within 0.03 of the previous
                    // target adds 1.2 s, so the fourth such pick in a row (4.8 > 4.5) puts the
                    // target in the taboo list for 25 s.
                    ayniHedef = (hedef - eski).sqrMagnitude < 0.0009f ? ayniHedef + 1.2f : 0f;
                    if (ayniHedef > 4.5f)
                    {
                        tabu.Add((hedef, Time.time + 25f));
                        m.UV(hedef, (kam.transform.position - hedef).normalized, out Vector2 uvt);
                        Debug.Log($"KK otomatik: silinemeyen nokta bırakıldı {hedef} · okunan {m.Murekkep(uvt):0.00} · uv {uvt} · lazer temas {lz.Temas} · isabet uzaklığı {(lz.Nokta - hedef).magnitude:0.000} · ateş {atesSure:0.0}/{ayniHedef:0.0} sn");
                        ayniHedef = 0f;
                        atesSure = 0f;
                    }
                }
                aci += dt * 5f;
                // The cursor circles the target at 5 rad/s, with a radius that swings between 0.2%
                // and 1% of the screen height so the aim is not perfectly still.
                Vector2 sapma = new Vector2(Mathf.Cos(aci), Mathf.Sin(aci)) * Screen.height * (0.002f + 0.008f * Mathf.Abs(Mathf.Sin(aci * 0.23f)));
                Vector2 ekran = (Vector2)kam.WorldToScreenPoint(hedef) + sapma;
                // The cursor moves at most half the screen height per second.
                imlec = Vector2.MoveTowards(imlec, ekran, Screen.height * 0.5f * dt); // insan hızı, ışınlanma değil
                // The trigger is pressed only when the cursor is within 3% of the screen height
                // from the target and erasing is allowed. The laser must also not be overheated or
                // locked, and the game must not be in a new-customer transition.
                bool parmak = silmeAcik && !lz.AsiriIsindi && !lz.Kilitli
                              && (imlec - ekran).magnitude < Screen.height * 0.03f
                              && !oyun.YeniTur;
                lz.Sanal(imlec, parmak);
                // atesSure collects firing time toward the current target and is only reported in
                // the abandoned-spot log.
                if (lz.Atesliyor) atesSure += dt;
                yield return null;
            }
        }
    }
}
