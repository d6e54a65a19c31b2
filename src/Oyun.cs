/*
 * Builds the tattoo-removal game and runs its rules. After the scene loads, Baslat creates a
 * single Oyun when a DeriBoyasi and "Oyun_Kamerasi" exist. Kur then finds the bones, frames the
 * camera, and adds the mask, laser, gift, UI and measurement components, plus OtoTest when
 * requested. Each Update reads the mask's ink ratio and moves through the Oyun, Onay, Bitti, Yeni
 * cycle, counting cleaned customers and raising Afis and Musteri events. It then sways the head
 * and spine and handles timed camera shots. Other components reach this object through Ornek.
 */
using System;
using UnityEngine;
using ObneRex;

namespace Dovme
{
    /// <summary>
    /// Oyun kuralları: müşteri durumu, beden tepkisi ve kamera planları.
    /// </summary>
    public class Oyun : MonoBehaviour
    {
        public static Oyun Ornek;
        public Camera Kamera { get; private set; }
        public DovmeMaske Maske { get; private set; }
        public Lazer AnaLazer { get; private set; }
        public Transform Kafa { get; private set; }

        public int TemizMusteri { get; private set; }
        const bool TEK_ACI = false;
        const float YAKINLIK = 1.3f;
        const float ODAK_EKRAN_Y = 0.54f;
        /// <summary>
        /// Approval starts below 0.02 ink but is cancelled only above 0.045, so small fluctuations
        /// around one value do not flip the state back and forth.
        /// </summary>
        const float TEMIZ_ESIK = 0.02f;
        const float BOZULMA_ESIK = 0.045f;
        /// <summary>
        /// Seconds of uninterrupted approval needed to declare the customer clean.
        /// </summary>
        const float ONAY_SURE = 4f;

        enum Durum { Oyun, Onay, Bitti, Yeni }
        Durum durum;
        float durumZaman;
        public float Onay { get; private set; }
        public bool Onayda => durum == Durum.Onay;
        public bool YeniTur => durum == Durum.Yeni;
        public bool Bitti => durum == Durum.Bitti;
        /// <summary>
        /// Highest ink milestone already announced, from 0 (more than 75% ink) to 3 (25% or less).
        /// </summary>
        int esikDurum;
        /// <summary>
        /// Starting at -9 keeps the 1.5-second firing guard in Plan inactive at startup.
        /// </summary>
        float sonAtes = -9f;

        public event Action<string, string, bool> Afis;          // başlık, alt, tertemiz mi
        public event Action<string> Musteri;                     // müşteri olayı
        public float SonGirdi { get; private set; }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Baslat()
        {
            // içerik derlenmeden açılmış sahneye oyun kurulmasın
            if (Ornek || !FindFirstObjectByType<DeriBoyasi>() || !GameObject.Find("Oyun_Kamerasi")) return;
            Application.runInBackground = true; // arka planda da açık kalsın
            new GameObject("Oyun").AddComponent<Oyun>().Kur();
        }

        void Kur()
        {
            Ornek = this;
            QualitySettings.vSyncCount = 1;
            Kamera = GameObject.Find("Oyun_Kamerasi").GetComponent<Camera>();
            // ana is captured before PlanOku, so a missing plan point falls back to the camera's
            // original pose. Poz is a struct, so yakin and genis keep that pose when ana is later
            // re-aimed.
            ana = new Poz { p = Kamera.transform.position, r = Kamera.transform.rotation, lens = Kamera.focalLength };
            yakin = PlanOku("Plan_Yakin", ana);
            genis = PlanOku("Plan_Genis", ana);
            DeriBoyasi db = FindFirstObjectByType<DeriBoyasi>();
            if (!db) { Debug.LogError("KK: DeriBoyasi yok (Kurulum çalıştırılmalı)"); return; }
            GameObject go = db.gameObject;

            Kafa = Bul(go.transform, "head");
            // If spine_03 is missing, spine_02 is used instead.
            govdeKemik = Bul(go.transform, "spine_03") ?? Bul(go.transform, "spine_02");
            if (Kafa) kafaR0 = Kafa.localRotation;
            if (govdeKemik) govdeR0 = govdeKemik.localRotation;

            AnaKameraYakinlastir();

            Maske = gameObject.AddComponent<DovmeMaske>();
            // If the mask fails to set up, Kur stops here. The laser and the other components are
            // then never added, and Update returns early because the mask is not ready.
            if (!Maske.Kur(db)) return;

            GameObject tabanca = GameObject.Find("Lazer_Tabanca");
            if (!tabanca) { Debug.LogError("KK: Lazer_Tabanca yok"); return; }
            AnaLazer = tabanca.AddComponent<Lazer>();
            AnaLazer.Kur(Kamera, Maske);

            gameObject.AddComponent<HediyeEylem>().Kur(this);
            gameObject.AddComponent<Arayuz>().Kur(this);
            gameObject.AddComponent<Olcum>();
            if (OtoTest.Istendi) gameObject.AddComponent<OtoTest>();
            SonGirdi = Time.time;
        }

        /// <summary>
        /// Ana kamerayı kafaya çevirip yakınlaştırır; odak ekran ortasından ODAK_EKRAN_Y'ye göre kaydırılır.
        /// </summary>
        void AnaKameraYakinlastir()
        {
            if (!Kafa) return;
            Vector3 odak = Kafa.position;
            // The zoom is 1.3 times the focal length from the scene.
            Kamera.focalLength = ana.lens * YAKINLIK;
            Quaternion bak = Quaternion.LookRotation(odak - ana.p, ana.r * Vector3.up);
            float yar = Mathf.Tan(Kamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            // The pitch places the head at 54% of the screen height. For example, with a 40°
            // vertical field of view, tan 20° is 0.364, 2 × 0.04 × 0.364 is 0.029, and atan gives
            // about 1.67°. Tilting down by that much about the camera's right axis moves the head
            // above the centre.
            float egim = Mathf.Atan(2 * (ODAK_EKRAN_Y - 0.5f) * yar) * Mathf.Rad2Deg;
            bak = Quaternion.AngleAxis(egim, bak * Vector3.right) * bak;
            ana = new Poz { p = ana.p, r = bak, lens = Kamera.focalLength };
            Kamera.transform.SetPositionAndRotation(ana.p, ana.r);
        }

        /// <summary>
        /// Searches depth-first, including k itself, and returns the first transform whose name
        /// matches.
        /// </summary>
        static Transform Bul(Transform k, string ad)
        {
            if (k.name == ad) return k;
            foreach (Transform t in k) { Transform b = Bul(t, ad); if (b) return b; }
            return null;
        }

        /// <summary>
        /// Sahnedeki plan noktasını okur. Bulunamazsa yedek.
        /// </summary>
        static Poz PlanOku(string ad, Poz yedek)
        {
            GameObject g = GameObject.Find(ad);
            if (!g) return yedek;
            PlanNoktasi pn = g.GetComponent<PlanNoktasi>();
            return new Poz
            {
                p = g.transform.position,
                r = g.transform.rotation,
                lens = pn ? pn.lens : yedek.lens,
            };
        }

        // ====== beden tepkisi ======
        Transform govdeKemik;
        Quaternion kafaR0, govdeR0;
        float irkilme, titreme, nefes, bostaSayac, kesmeSerbest;
        int bostaSira;
        public bool PlandaMi => planda;

        /// <summary>Son girdi zamanını günceller.</summary>
        public void Girdi() { SonGirdi = Time.time; }

        public void MusteriOlay(string tur) { Musteri?.Invoke(tur); }

        public void Olay(string tur)
        {
            // A flinch starts at full strength. A shiver of 2.2 is clamped to 1 in Beden, so it
            // stays at full strength for about 1.2 s and then fades over 1 s.
            if (tur == "aci") { irkilme = 1f; MusteriOlay("aci"); }
            else if (tur == "titre") titreme = 2.2f;
            else if (tur == "isindi") MusteriOlay("isindi");
        }

        void Update()
        {
            if (!Maske || !Maske.Hazir) return;
            if (AnaLazer && AnaLazer.Atesliyor) SonGirdi = Time.time;
            float o = Maske.Oran;
            durumZaman += Time.deltaTime;

            switch (durum)
            {
                case Durum.Oyun:
                    // The milestone comes from the ink ratio; for example, 0.4 gives 2. Only a
                    // higher milestone plays a sound and raises an event.
                    int d = o <= 0.25f ? 3 : o <= 0.5f ? 2 : o <= 0.75f ? 1 : 0;
                    if (d > esikDurum)
                    {
                        esikDurum = d;
                        Sesler.Cal(Sesler.Vin(), 0.45f, 1.3f);
                        MusteriOlay("esik" + d);
                    }
                    else if (d < esikDurum)
                    {
                        // mürekkep eşiğin payını aşacak kadar artınca eşik geri alınır
                        if (o > (esikDurum == 3 ? 0.35f : esikDurum == 2 ? 0.6f : 0.85f)) esikDurum = d;
                    }
                    if (o < TEMIZ_ESIK)
                    {
                        durum = Durum.Onay; durumZaman = 0f; Onay = 0f;
                        Sesler.Cal(Sesler.Cinlama(), 0.35f, 0.8f);
                    }
                    break;
                case Durum.Onay:
                    if (o > BOZULMA_ESIK)
                    {
                        durum = Durum.Oyun; Onay = 0f;
                        MusteriOlay("bozuldu");
                    }
                    else if (!HediyeEylem.Ornek || !HediyeEylem.Ornek.DovmeBasiliyor)
                    {
                        Onay = Mathf.Clamp01(Onay + Time.deltaTime / ONAY_SURE);
                        if (Onay >= 1f) Tertemiz();
                    }
                    break;
                case Durum.Bitti:
                    // For the first 1.6 s, the per-frame factors compound to 0.03 and 0.2 over
                    // every 1.5 s, whatever the frame rate.
                    if (durumZaman < 1.6f)
                        Maske.Carp(Maske.Merkez, 100f, Mathf.Pow(0.03f, Time.deltaTime / 1.5f),
                                   Mathf.Pow(0.2f, Time.deltaTime / 1.5f), 0f);
                    // The Bitti state lasts 4.5 s before the next customer starts.
                    if (durumZaman > 4.5f) { durum = Durum.Yeni; durumZaman = 0f; YeniMusteriBasla(); }
                    break;
                case Durum.Yeni:
                    // The new customer fades in over 1.6 s. When that ends, milestones and
                    // approval are reset so the next round starts fresh.
                    float t = Mathf.Clamp01(durumZaman / 1.6f);
                    Maske.YeniMusteri(t);
                    if (t >= 1f) { durum = Durum.Oyun; durumZaman = 0f; esikDurum = 0; Onay = 0f; }
                    break;
            }

            Beden();
            KameraPlani();
        }

        void Tertemiz()
        {
            durum = Durum.Bitti; durumZaman = 0f; Onay = 1f;
            TemizMusteri++;
            Afis?.Invoke("TERTEMİZ!", "cilt pırıl pırıl", true);
            Sesler.Cal(Sesler.Cinlama(), 0.9f, 1f);
            MusteriOlay("temiz");
            // The forced close-up shot ignores the firing and cut guards in Plan.
            Plan(YakinPlan(), 4.2f, true);
        }

        void YeniMusteriBasla()
        {
            HediyeEylem.Ornek?.Temizle();
            Plan(GenisPlan(), 3.2f, true);
            Afis?.Invoke("YENİ MÜŞTERİ", "dövmeler hazır", false);
            Sesler.Cal(Sesler.Vin(), 0.5f, 0.8f);
            MusteriOlay("yeni");
            // This call starts the new-customer transition at 0, and Update then moves it toward 1
            // each frame.
            Maske.YeniMusteri(0f);
        }

        /// <summary>Nefes, irkilme ve titreme kafa ve gövde kemiğine uygulanır.</summary>
        void Beden()
        {
            float dt = Time.deltaTime;
            nefes += dt;
            // The flinch decays in about 0.45 s and is squared, so it falls off quickly. The
            // shiver decays by 1 per second.
            irkilme = Mathf.MoveTowards(irkilme, 0f, dt * 2.2f);
            titreme = Mathf.MoveTowards(titreme, 0f, dt);
            float i = irkilme * irkilme, ti = Mathf.Clamp01(titreme);
            if (Kafa)
                Kafa.localRotation = kafaR0 * Quaternion.Euler(
                    Mathf.Sin(nefes * 0.9f) * 1.2f + i * -7f + Mathf.Sin(Time.time * 47f) * 1.6f * ti,
                    Mathf.Sin(nefes * 0.37f) * 2.5f + i * 9f * Mathf.Sin(Time.time * 18f),
                    Mathf.Sin(Time.time * 53f) * 1.4f * ti);
            if (govdeKemik)
                govdeKemik.localRotation = govdeR0 * Quaternion.Euler(
                    Mathf.Sin(nefes * 1.3f) * 0.6f + i * -2.5f + Mathf.Sin(Time.time * 41f) * 0.8f * ti,
                    0f, 0f);
        }

        // ====== kamera ======

        Poz ana, yakin, genis;
        float planBitis;
        bool planda, bosPlani;

        public Poz AnaPlan() => ana;
        public Poz YakinPlan() => yakin;
        public Poz GenisPlan() => genis;

        public void Plan(Poz poz, float sure, bool zorla = false)
        {
            // ateş edilirken plan kayınca hedef sessizce ıska yiyordu
            if (!zorla && !planda && (Time.time - sonAtes < 1.5f || Time.time < kesmeSerbest)) return;
            // A shot lasts at most 6 seconds.
            sure = Mathf.Min(sure, 6f);
            Kamera.transform.SetPositionAndRotation(poz.p, poz.r);
            Kamera.focalLength = poz.lens;
            planBitis = Time.time + sure;
            planda = true;
            bosPlani = false;
        }

        void KameraPlani()
        {
            // Firing or a running ceiling action counts as activity, which blocks the idle shot.
            bool atesle = (AnaLazer && AnaLazer.Atesliyor) || (HediyeEylem.Ornek && HediyeEylem.Ornek.TavanCalisiyor);
            if (AnaLazer && AnaLazer.Atesliyor) sonAtes = Time.time;
            // boşta planı girdi gelince biter
            if (planda && bosPlani && AnaLazer && AnaLazer.HamGirdi) planBitis = 0f;
            // When a shot ends, the camera returns to the main pose. Cuts are also blocked for 2.5
            // s.
            if (planda && Time.time >= planBitis)
            {
                planda = false;
                bosPlani = false;
                kesmeSerbest = Time.time + 2.5f;
                Kamera.transform.SetPositionAndRotation(ana.p, ana.r);
                Kamera.focalLength = ana.lens;
                bostaSayac = 0f;
            }
            // An idle shot needs 12 s without input and then 15 more seconds of counting, so the
            // first one comes about 27 s after the last input. Idle shots alternate wide and
            // close, starting with wide.
            if (!planda && !atesle && Time.time - SonGirdi > 12f)
            {
                // lazere girdi yoksa boşta sayacı işler
                if (!AnaLazer || !AnaLazer.HamGirdi)
                {
                    bostaSayac += Time.deltaTime;
                    if (bostaSayac <= 15f) return;
                    bostaSayac = 0f;
                    Plan(bostaSira++ % 2 == 0 ? genis : yakin, 4.5f, true);
                    bosPlani = true;
                    MusteriOlay("bosta");
                    return;
                }
            }
            // The idle counter restarts whenever the idle conditions are not met, so the 15
            // seconds must pass in one uninterrupted stretch.
            if (!planda) bostaSayac = 0f;
        }

        /// <summary>
        /// Ornek is cleared only if it still points to this object.
        /// </summary>
        void OnDestroy() { if (Ornek == this) Ornek = null; }

        public struct Poz { public Vector3 p; public Quaternion r; public float lens; }
    }

    public class PlanNoktasi : MonoBehaviour
    {
        public float lens = 30f;
    }
}
