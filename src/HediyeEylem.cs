/*
 * Turns incoming gift actions into animated tattoo-studio effects on a masked character: ink
 * tattoos pressed with a gun, sponge and ceiling-laser scrubbing, a cold-water pour, and extra
 * time added to a separate laser. Uygula checks an action, scales its repeat count by a per-action
 * strength and queues closures into one of four lanes. Update starts at most one coroutine per
 * lane at a time, so the lanes run side by side while the items in one lane run in order. Kur must
 * run before anything else, because it sets the shared Oyun reference, finds the tool objects and
 * builds the particles and sounds. Each pressed tattoo leaves an invisible marker whose label is
 * dropped once the mask reports that its ink has faded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using ObneRex;

namespace Dovme
{
    /// <summary>ObneRex hediyelerine göre Dovme aksiyonlarının tümünü gösteren sahne betiği.</summary>
    public class HediyeEylem : MonoBehaviour
    {
        /// <summary>
        /// Set in Kur and cleared in OnDestroy only while it still points at this instance, so a
        /// newer instance is not wiped by an older one being destroyed.
        /// </summary>
        public static HediyeEylem Ornek;

        /// <summary>ObneRex aksiyonu → sahnedeki eyleminin adı.</summary>
        public static readonly Dictionary<string, string> EYLEM = new Dictionary<string, string>
        {
            { "Isim", "Ad Dövmesi" }, { "Foto", "Foto Dövme" }, { "Ejderha", "Dev Ejderha" },
            { "Uc", "Güçlü Uç" }, { "Sunger", "Alkollü Sünger" }, { "TavanLazer", "Tavan Lazeri" },
            { "SogukSu", "Soğuk Su" },
        };

        /// <summary>ObneRex aksiyonunun karşılığını verir (yoksa null).</summary>
        public static string EylemAdi(string aksiyon)
            => aksiyon != null && EYLEM.TryGetValue(aksiyon, out string a) ? a : null;

        /// <summary>
        /// Seconds of laser time added per unit by GucluUc, before sureK and the cap of 4 units are
        /// applied.
        /// </summary>
        const float UC_SURE = 10f;
        /// <summary>
        /// Passed to Lazer.Ornek.Kilitle when the dragon tattoo starts.
        /// </summary>
        const float KILIT_SURE = 5f;  // Ejderha sırasında lazer bekler

        /// <summary>
        /// Assigned only in Kur; every property and coroutine below reads through it, so nothing
        /// here may run before Kur.
        /// </summary>
        Oyun oyun;
        DovmeMaske maske => oyun.Maske;
        Camera kam => oyun.Kamera;
        /// <summary>
        /// Tools are looked up by name under the "Aletler" object; any of them may be null, and
        /// each action quits early when its own tool is missing.
        /// </summary>
        Transform aletler, dovmeTabanca, sunger, tavanLazer, surahi, anaKamT;
        /// <summary>
        /// Lazily built camera pose used as the reference for framing, gun approach and surface
        /// orientation. It is a standalone object placed once from oyun.AnaPlan(), and it is built
        /// again only if the cached transform has been destroyed.
        /// </summary>
        Transform anaKam
        {
            get
            {
                if (!anaKamT)
                {
                    anaKamT = new GameObject("Ana_Kamera_Pozu").transform;
                    var p = oyun.AnaPlan();
                    anaKamT.SetPositionAndRotation(p.p, p.r);
                }
                return anaKamT;
            }
        }
        /// <summary>
        /// Values computed once in Kur: the gun's local pointing axis, its local up and the
        /// correction rotation, plus the resting poses that the sponge and the jug return to.
        /// </summary>
        Vector3 dtYerel, dtYukari, sungerP, surahiP;
        Quaternion dtEksen, sungerR, surahiR;
        Vector3 dtOlcek;
        ParticleSystem damla, buhar, kopuk;
        AudioSource vizilti;
        Font yazi, yedekYazi;
        Texture2D ejderha;
        /// <summary>
        /// Duration multiplier from KKAyar.Sure, overwritten by every Uygula call; only GucluUc
        /// reads it, and it does so within the same call.
        /// </summary>
        float sureK = 1f;

        /// <summary>
        /// One busy flag per lane, set and cleared by Calistir; Update starts a new item in a lane
        /// only while its flag is false.
        /// </summary>
        bool dovmeMesgul, sungerMesgul, tavanMesgul, suMesgul;
        /// <summary>
        /// Lanes hold factories rather than started coroutines, so nothing runs until Update
        /// dequeues the item and invokes it.
        /// </summary>
        readonly Queue<System.Func<IEnumerator>> dovmeSira = new Queue<System.Func<IEnumerator>>();
        readonly Queue<System.Func<IEnumerator>> sungerSira = new Queue<System.Func<IEnumerator>>();
        readonly Queue<System.Func<IEnumerator>> tavanSira = new Queue<System.Func<IEnumerator>>();
        readonly Queue<System.Func<IEnumerator>> suSira = new Queue<System.Func<IEnumerator>>();

        /// <summary>
        /// Read-only views of two lanes' busy flags for other components.
        /// </summary>
        public bool TavanCalisiyor => tavanMesgul;
        public bool DovmeBasiliyor => dovmeMesgul;

        /// <summary>
        /// Markers of pressed tattoos, polled by Update to drop their labels once the ink fades.
        /// </summary>
        readonly List<Basilan> basilanlar = new List<Basilan>();
        /// <summary>
        /// Counts down in Update so the ink check runs every 0.5 s instead of every frame.
        /// </summary>
        float etiketSayac;
        /// <summary>
        /// Positions of permanent tattoos, passed to TemizNokta so new tattoos avoid spots that are
        /// already used.
        /// </summary>
        readonly List<Vector3> doluYerler = new List<Vector3>();
        class Basilan
        {
            public GameObject yer;
            public Vector2 uv;
            public bool uvVar;
            /// <summary>
            /// Ink level at the first check (0 until then); later checks compare against it.
            /// </summary>
            public float ilk;
            public Arayuz.Etiket etiket;
            /// <summary>
            /// Time.time before which no ink checks are made, set 1.5 s after the press.
            /// </summary>
            public float sure;
            public string ad;   // ObneRex ismi (yeniden basılınca eski etiket kaldırılsın diye)
        }

        /// <summary>
        /// Must be called once before use: it registers the singleton, resolves the tools, measures
        /// the gun and creates the particle systems, the hum source, the fonts and the dragon
        /// texture.
        /// </summary>
        public void Kur(Oyun o)
        {
            Ornek = this;
            oyun = o;
            // If "Aletler" is missing, Bul receives null and every tool stays null.
            aletler = GameObject.Find("Aletler")?.transform;
            dovmeTabanca = Bul(aletler, "Dovme_Tabanca");
            sunger = Bul(aletler, "Sunger");
            tavanLazer = Bul(aletler, "Tavan_Lazer");
            surahi = Bul(aletler, "Su_Surahi");
            // Resting poses are stored so the sponge and the jug can be sent back exactly after
            // each action.
            if (sunger) { sungerP = sunger.position; sungerR = sunger.rotation; }
            if (surahi) { surahiP = surahi.position; surahiR = surahi.rotation; }

            // Dövme tabancasının ızgara gömmesini bir kez hesapla.
            if (dovmeTabanca)
            {
                // The gun is switched on while its parts are measured and hidden again right
                // after; TabancaGel shows it when it is needed.
                dovmeTabanca.gameObject.SetActive(true);
                dtOlcek = dovmeTabanca.localScale;
                var tup = Bul(dovmeTabanca, "DT_Tup");
                var arka = Bul(dovmeTabanca, "DT_Cerceve_Arka");
                // Tube centre in the gun's own space; its opposite direction becomes the axis that
                // should point along the approach direction.
                Vector3 gomme = dovmeTabanca.InverseTransformPoint(Merkez(tup));
                dtYerel = -gomme.normalized;  // gömme yönünün tersi
                // Back-frame direction flattened onto the plane perpendicular to that axis, giving
                // an up vector at right angles to it.
                dtYukari = Vector3.ProjectOnPlane(dovmeTabanca.InverseTransformPoint(Merkez(arka)), dtYerel).normalized;
                // Inverse of the look rotation built from those local axes; TabancaYerlestir
                // multiplies by it so that local dtYerel ends up along the world "ileri" and local
                // dtYukari along the world "yukari".
                dtEksen = Quaternion.Inverse(Quaternion.LookRotation(dtYerel, dtYukari));
                dovmeTabanca.gameObject.SetActive(false);
                // Kablo parçaları gizlenir.
                foreach (var r in dovmeTabanca.GetComponentsInChildren<Renderer>(true))
                    if (r.name.StartsWith("DT_Kablo")) r.enabled = false;
            }

            // Efekt sistemleri.
            var mat = Resources.Load<Material>("Parcacik");
            // The last two arguments are gravity and stretch: drops fall at full gravity and are
            // stretched along their velocity, steam rises slightly, foam sinks a little.
            damla = Parcacik("Su_Damla", mat, new Color(0.75f, 0.9f, 1f, 0.8f), 0.003f, 0.008f, 1f, true);
            buhar = Parcacik("Buhar", mat, new Color(0.9f, 0.92f, 0.95f, 0.35f), 0.02f, 0.05f, -0.05f, false);
            kopuk = Parcacik("Alkol_Kopuk", mat, new Color(1f, 1f, 1f, 0.9f), 0.004f, 0.01f, 0.2f, false);
            // A looping hum kept at volume 0 except while the needle is on the skin.
            vizilti = Sesler.Dongu(gameObject, Sesler.Vizilti());
            yazi = Resources.Load<Font>("Yazi/GreatVibes");
            yedekYazi = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            ejderha = Resources.Load<Texture2D>("Damgalar/ejderha");
        }

        /// <summary>
        /// Clear the static reference only if it still belongs to this instance.
        /// </summary>
        void OnDestroy() { if (Ornek == this) Ornek = null; }

        /// <summary>
        /// Depth-first search by exact name, starting with the given transform itself; returns the
        /// first match or null, and null input gives null.
        /// </summary>
        static Transform Bul(Transform k, string ad)
        {
            if (!k) return null;
            if (k.name == ad) return k;
            foreach (Transform c in k)
            {
                var b = Bul(c, ad);
                if (b) return b;
            }
            return null;
        }

        /// <summary>
        /// Uses the renderer's world bounds centre when there is a renderer, otherwise the
        /// transform position; a null transform gives the world origin.
        /// </summary>
        static Vector3 Merkez(Transform t)
        {
            if (!t) return Vector3.zero;
            var r = t.GetComponent<Renderer>();
            return r ? r.bounds.center : t.position;
        }

        /// <summary>
        /// Builds a particle system under this object that emits nothing by itself: emission and
        /// shape are off, so particles only appear through explicit Sac calls.
        /// </summary>
        ParticleSystem Parcacik(string ad, Material m, Color renk, float enAz, float enCok,
                                float yercekimi, bool uzun)
        {
            var go = new GameObject(ad);
            go.transform.SetParent(transform, false);
            var ps = go.AddComponent<ParticleSystem>();
            // Stops and clears any emission before the main module is configured.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.loop = false;
            main.playOnAwake = false;
            // World space lets emitted particles stay where they were spawned instead of following
            // this object.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startColor = renk;
            main.startSize = new ParticleSystem.MinMaxCurve(enAz, enCok);
            main.gravityModifier = yercekimi;
            main.maxParticles = 3000;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.6f, 1.2f);
            var em = ps.emission;
            // With emission disabled, the Play call below only keeps the system simulating the
            // particles that Emit adds.
            em.enabled = false;
            var sh = ps.shape;
            sh.enabled = false;
            var col = ps.colorOverLifetime;
            col.enabled = true;
            var grad = new Gradient();
            // Alpha stays full until 70% of a particle's life, then fades to zero.
            grad.SetKeys(
                new[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) },
                new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 0.7f), new GradientAlphaKey(0, 1) });
            col.color = grad;
            var rend = go.GetComponent<ParticleSystemRenderer>();
            rend.sharedMaterial = m;
            rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // Drops are drawn stretched along their velocity, like streaks.
            if (uzun)
            {
                rend.renderMode = ParticleSystemRenderMode.Stretch;
                rend.velocityScale = 0.03f;
                rend.lengthScale = 1.5f;
            }
            ps.Play();
            return ps;
        }

        /// <summary>
        /// Emits adet particles one by one, each jittered within 1 cm of p and with its velocity
        /// randomised by yayilma. When omur is given, each lifetime is omur times 0.7 to 1.2;
        /// otherwise the system's own 0.6 to 1.2 s start lifetime applies.
        /// </summary>
        static void Sac(ParticleSystem ps, Vector3 p, Vector3 hiz, float yayilma, int adet, float omur = -1)
        {
            var ep = new ParticleSystem.EmitParams();
            for (int i = 0; i < adet; i++)
            {
                ep.position = p + Random.insideUnitSphere * 0.01f;
                ep.velocity = hiz + Random.insideUnitSphere * yayilma;
                if (omur > 0) ep.startLifetime = omur * Random.Range(0.7f, 1.2f);
                ps.Emit(ep, 1);
            }
        }

        // ----------------------------------------------------------- sıraya al

        public bool Uygula(string aksiyon, int adet, string ad, string avatar)
        {
            // Returns false without queuing anything for unknown or null actions, a missing mask,
            // or a mask that is not ready.
            if (!EYLEM.ContainsKey(aksiyon ?? "") || !maske || !maske.Hazir) return false;
            // Counts are clamped to 1..999, so zero or negative counts still trigger one run.
            adet = Mathf.Clamp(adet, 1, 999);
            oyun.Girdi();   // yarışmacı kameraya el verdi
            // Strength k scales the count; sureK is only used by GucluUc, which runs right here
            // rather than from a lane.
            float k = KKAyar.Guc(aksiyon);   // eylem başına güç
            sureK = KKAyar.Sure(aksiyon);    // eylem başına süre
            // Tekrar sayısı adet ile gücün çarpımından bulunur.
            int n = Mathf.Max(1, Mathf.CeilToInt(adet * k - 0.001f));
            switch (aksiyon)
            {
                case "Isim":
                    // The repeat count n equals ceil(adet * k) with 0.001 subtracted so float
                    // error does not add an extra repeat. For example, adet 2 and k 1.5 give n 3,
                    // while adet 4 and k 1 give 3.999, so n is 4. Name tattoos are capped at 3 *
                    // ceil(k), so k 1.5 allows at most 6.
                    for (int i = 0; i < Mathf.Min(n, 3 * Mathf.CeilToInt(k)); i++)
                        dovmeSira.Enqueue(() => IsimDovmesi(ad, avatar));
                    break;
                case "Foto":
                    for (int i = 0; i < Mathf.Min(n, 3 * Mathf.CeilToInt(k)); i++)
                        dovmeSira.Enqueue(() => FotoDovme(ad, avatar));
                    break;
                case "Ejderha":
                    // The dragon is queued once, whatever the count.
                    dovmeSira.Enqueue(() => EjderhaKaplama(ad, avatar));
                    break;
                case "Uc":
                    // Not queued: the laser time is added immediately.
                    GucluUc(adet, ad, avatar);  // tavan lazeriyle aynı kuralla süreçli
                    break;
                case "Sunger":
                    // Sponge gets a single queued run carrying the pass count, capped at 4 *
                    // ceil(k); sn is a local so each lambda keeps its own value.
                    int sn = Mathf.Min(n, 4 * Mathf.CeilToInt(k));
                    sungerSira.Enqueue(() => Sunger(sn, ad, avatar));
                    break;
                case "TavanLazer":
                    // The ceiling laser and cold water are queued once per call, whatever the
                    // count.
                    tavanSira.Enqueue(() => TavanLazeri(ad, avatar));
                    break;
                case "SogukSu":
                    suSira.Enqueue(() => SogukSu(ad, avatar));
                    break;
            }
            return true;
        }

        /// <summary>
        /// Per frame: start the next item in each idle lane, then every 0.5 s check whether pressed
        /// tattoos have lost their ink.
        /// </summary>
        void Update()
        {
            // While the game is over or a new round is starting, no new items start; queued items
            // wait and running ones continue.
            bool durdu = oyun.Bitti || oyun.YeniTur;
            if (!durdu && !dovmeMesgul && dovmeSira.Count > 0)
                StartCoroutine(Calistir(dovmeSira.Dequeue(), b => dovmeMesgul = b));
            if (!durdu && !sungerMesgul && sungerSira.Count > 0)
                StartCoroutine(Calistir(sungerSira.Dequeue(), b => sungerMesgul = b));
            if (!durdu && !tavanMesgul && tavanSira.Count > 0)
                StartCoroutine(Calistir(tavanSira.Dequeue(), b => tavanMesgul = b));
            if (!durdu && !suMesgul && suSira.Count > 0)
                StartCoroutine(Calistir(suSira.Dequeue(), b => suMesgul = b));

            // Dövme etiketi, dövme murekkepten temizlenince (ya da silinince) kalkar.
            if ((etiketSayac -= Time.deltaTime) <= 0f)
            {
                // Walks backwards so that RemoveAt does not skip entries.
                etiketSayac = 0.5f;
                for (int i = basilanlar.Count - 1; i >= 0; i--)
                {
                    var b = basilanlar[i];
                    // Markers destroyed elsewhere (for example by Temizle) are dropped from the
                    // list.
                    if (!b.yer) { basilanlar.RemoveAt(i); continue; }
                    // Tattoos without a UV on the mask are never sampled, so their labels stay
                    // until Temizle; the rest wait 1.5 s after pressing.
                    if (!b.uvVar || Time.time < b.sure) continue;   // UV olmayan (tabanda) dövme
                    float m = maske.Murekkep(b.uv);
                    // The first reading becomes the baseline. Later the label goes once ink falls
                    // below 30% of it or below 0.04 absolute, or when the round ends. For example,
                    // a baseline of 0.8 drops the label below 0.24. A baseline reading of 0 is
                    // replaced by the next reading.
                    if (b.ilk <= 0) b.ilk = m;   // ilk görülen değer başlangıç
                    else if (m < b.ilk * 0.3f || m < 0.04f || oyun.YeniTur || oyun.Bitti)
                    {
                        b.etiket?.Birak(0.3f);
                        // Frees the spot for new tattoos; the stored position is the same value
                        // that Bas added.
                        doluYerler.Remove(b.yer.transform.position);
                        Destroy(b.yer, 0.5f);
                        basilanlar.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps a lane item so its busy flag is true for as long as the inner coroutine runs.
        /// </summary>
        IEnumerator Calistir(System.Func<IEnumerator> is_, System.Action<bool> mesgul)
        {
            mesgul(true);
            yield return StartCoroutine(is_());
            mesgul(false);
        }

        /// <summary>
        /// Speeds up items when a lane has a backlog: with 3 or more items still waiting, 1.6; with
        /// 1 or 2, 1.25; with none, 1. It is read after the current item has been dequeued, so it
        /// counts only what remains.
        /// </summary>
        float Hiz(Queue<System.Func<IEnumerator>> sira) => sira.Count >= 3 ? 1.6f : (sira.Count < 1 ? 1f : 1.25f);

        // ---------------------------------------------------------- ortak araçlar

        /// <summary>a'dan b'ye giderken yükselip b'de duran yay.</summary>
        static Vector3 Yay(Vector3 a, Vector3 b, float t, float yukseklik)
            => Vector3.Lerp(a, b, t) + Vector3.up * (4f * t * (1f - t) * yukseklik);

        /// <summary>
        /// Returns null when there is no Arayuz instance, which is why callers use ?. on the
        /// result.
        /// </summary>
        Arayuz.Etiket Etiket(Transform t, string ad, string avatar, float yukari, float sure = 30f)
            => Arayuz.Ornek ? Arayuz.Ornek.EtiketEkle(t, ad, avatar, yukari, sure) : null;

        /// <summary>Yüzeye teğet çerçeve: kameranın yukarısı yüzeye izdüşürülür.</summary>
        void Cerceve(Vector3 n, out Vector3 x, out Vector3 y)
        {
            // Takes the camera's up projected onto the surface plane as y. If the camera looks
            // straight along the normal, the projection is almost zero, so world forward is used
            // instead. x = n × y completes a right-handed tangent frame.
            y = Vector3.ProjectOnPlane(anaKam.up, n);
            if (y.sqrMagnitude < 0.0001f) y = Vector3.ProjectOnPlane(Vector3.forward, n);
            y.Normalize();
            x = Vector3.Cross(n, y).normalized;
        }

        /// <summary>
        /// Places the gun tip at p pushed out along the normal by temas.
        /// </summary>
        void TabancaYerlestir(Vector3 p, Vector3 n, float temas)
        {
            // Aim is 80% into the surface (-n) blended with 20% of the camera's view direction, so
            // the gun tilts slightly toward the viewer.
            var ileri = (-n * 0.8f + (p - anaKam.position).normalized * 0.2f).normalized;
            // Camera up with a little camera right gives the gun a slight roll, flattened so it
            // stays perpendicular to the aim.
            var yukari = Vector3.ProjectOnPlane(anaKam.up + anaKam.right * 0.4f, ileri).normalized;
            // dtEksen turns the model's measured axes into the forward and up used by
            // LookRotation.
            dovmeTabanca.rotation = Quaternion.LookRotation(ileri, yukari) * dtEksen;
            dovmeTabanca.position = p + n * temas;
        }

        /// <summary>
        /// A point in front of the camera (0.35 forward, 0.18 up) and to the right by 0.28 * sag;
        /// the gun enters from there and leaves toward a point slightly further right.
        /// </summary>
        Vector3 Giris(float sag) => anaKam.position + anaKam.forward * 0.35f + anaKam.right * (0.28f * sag) + anaKam.up * 0.18f;

        /// <summary>
        /// Shows the gun and eases it from the entry point to p over 0.7 s / hiz. It follows a 0.08
        /// arc that peaks halfway, while the surface offset shrinks from 6 cm to 4 mm.
        /// </summary>
        IEnumerator TabancaGel(Vector3 p, Vector3 n, float hiz)
        {
            dovmeTabanca.gameObject.SetActive(true);
            dovmeTabanca.localScale = dtOlcek;
            // Scale is reset each time, because the gun may have been deactivated at any scale.
            var bas = Giris(1f);
            float t = 0;
            while (t < 1)
            {
                // t may pass 1 on the last frame; the loop ends after that frame and Bas takes
                // over positioning.
                t += Time.deltaTime * hiz / 0.7f;
                float q = Mathf.SmoothStep(0, 1, t);
                // The 4q(1-q) term is 0 at both ends and 1 at q = 0.5, so the lift peaks at 8 cm
                // halfway.
                TabancaYerlestir(Vector3.Lerp(bas, p, q) + Vector3.up * (4f * q * (1f - q) * 0.08f),
                    n, Mathf.Lerp(0.06f, 0.004f, q));
                yield return null;
            }
        }

        /// <summary>
        /// Eases the gun from where it is to the exit point over 0.6 s / hiz, then hides it and
        /// mutes the hum.
        /// </summary>
        IEnumerator TabancaGit(float hiz)
        {
            var p0 = dovmeTabanca.position;
            // 1.2 puts the exit a little further right than the entry point.
            var hedef = Giris(1.2f);
            float t = 0;
            while (t < 1)
            {
                t += Time.deltaTime * hiz / 0.6f;
                dovmeTabanca.position = Vector3.Lerp(p0, hedef, Mathf.SmoothStep(0, 1, t));
                yield return null;
            }
            dovmeTabanca.gameObject.SetActive(false);
            vizilti.volume = 0;
        }

        // ------------------------------------------------------------- eylemler

        Vector3 KafaKonumu => oyun.Kafa ? oyun.Kafa.position : maske.Merkez + Vector3.up * 0.3f;

        /// <summary>
        /// Presses one tattoo: brings the gun in, draws a zigzag needle path across the stamp while
        /// calling maske.Damga with growing progress, then optionally leaves a marker with a
        /// long-lived label and sends the gun away.
        /// </summary>
        IEnumerator Bas(Texture resim, bool foto, DovmeMaske.Nokta yer, Vector2 boy, float derinlik,
                        float sure, float hiz, string ad, string avatar, bool kalici = true)
        {
            // The tangent frame fixes the tattoo's orientation: x runs along its width and y along
            // its height.
            Cerceve(yer.n, out Vector3 x, out Vector3 y);
            bool bitti = false;
            if (!dovmeTabanca) yield break;
            // The gun arrives at the left edge of the stamp, where the needle path starts at t =
            // 0.
            var basla = yer.p - x * (boy.x * 0.5f);
            // Aynı isim yeniden basılınca eski etiket kalmasın.
            foreach (var b in basilanlar)
                if (b.etiket != null && b.ad == ad) { b.etiket.Birak(0.3f); b.etiket = null; }
            // A temporary label follows the gun during pressing; the permanent one is created
            // later on the marker.
            var et = Etiket(dovmeTabanca, ad, avatar, 0.16f, 60);
            yield return TabancaGel(basla, yer.n, hiz);
            float t = 0;
            // The hum is audible only while the needle moves; TabancaGit sets it back to 0.
            vizilti.volume = 0.42f;
            oyun.Olay("aci");
            while (!bitti)
            {
                t += Time.deltaTime * hiz / sure;
                if (t >= 1) { t = 1; bitti = true; }
                // Number of zigzag cycles: one per 2 cm of width, at least 3. A 0.1 m wide stamp
                // gives 5, a 0.05 m one gives 3.
                float dalga = Mathf.Max(3, boy.x / 0.02f);
                // The tip moves from -0.5 to +0.5 of the width along x while swinging up and down
                // by 42% of the height.
                var tipNokta = yer.p + x * (boy.x * (t - 0.5f))
                    + y * (boy.y * 0.42f * Mathf.Sin(t * Mathf.PI * 2 * dalga));
                // Searches from 8 cm above the surface down along -n for up to 0.2 m against layer
                // mask 64 to snap the tip onto the collider; if nothing is hit, the unsnapped
                // point is used.
                bool raycastEtti = Physics.Raycast(tipNokta + yer.n * 0.08f, -yer.n, out RaycastHit rh, 0.2f, 64);
                var tip = raycastEtti ? rh.point : tipNokta;
                // İğne titremesi.
                TabancaYerlestir(tip, yer.n, 0.004f + Mathf.Abs(Mathf.Sin(Time.time * 120f)) * 0.0015f);
                // Progress runs 0.02 ahead of the needle; the stamp always stays centred on yer.p.
                maske.Damga(resim, yer.p, x, y, yer.n, boy, derinlik, foto, t + 0.02f, 1f);
                // Calls maske.Kizart at the needle tip each frame.
                maske.Kizart(tip, 0.02f, 0.6f);
                if (Random.value < Time.deltaTime * 10f)
                    Sac(buhar, tip, yer.n * 0.03f, 0.01f, 1, 0.8f);
                yield return null;
            }
            // One more Damga call after the loop with progress 1.1, above the 1.02 reached by the
            // last loop frame.
            maske.Damga(resim, yer.p, x, y, yer.n, boy, derinlik, foto, 1.1f, 1f);
            vizilti.volume = 0;
            et?.Birak(0.2f);
            if (kalici)
            {
                // Görünmez nokta dövmenin konumunu tutar (etiket buna göre).
                var go = new GameObject("Basilan_Dovme");
                go.transform.position = yer.p + yer.n * 0.01f;
                // Checks for this marker are held off for 1.5 s.
                var b = new Basilan { yer = go, sure = Time.time + 1.5f };
                // The UV lookup can fail; without a UV, Update never checks this tattoo's ink.
                b.uvVar = maske.UV(yer.p, yer.n, out b.uv);  // gövdede UV var, tabanda yok
                // Aynı isim yeniden basılınca önceki etiket kalkar.
                foreach (var eski in basilanlar)
                    if (eski.etiket != null && eski.ad == ad) { eski.etiket.Birak(0.3f); eski.etiket = null; }
                b.ad = ad;
                // Etiket dövmenin hemen üstünde durur.
                b.etiket = Etiket(go.transform, ad, avatar, boy.y * 0.6f + 0.02f, 9999f);
                basilanlar.Add(b);
                // Aynı anda en çok 4 etiket: eskileri kalkar.
                int aktif = 0;
                // Counting from the newest, the fifth label and every older one are released, so
                // at most 4 stay visible.
                for (int i = basilanlar.Count - 1; i >= 0; i--)
                    if (basilanlar[i].etiket != null && ++aktif > 4)
                    { basilanlar[i].etiket.Birak(0.3f); basilanlar[i].etiket = null; }
                // Aynı yere ikinci dövme basılmasın: kalıcı her noktayı dolu say.
                doluYerler.Add(go.transform.position);
            }
            yield return TabancaGit(hiz);
        }

        /// <summary>Boş yüzey yoksa zorla biraz murekkeple çakışma kabul edilebilir.</summary>
        bool TemizYer(float yaricap, out DovmeMaske.Nokta yer)
        {
            // First looks for a spot away from every pressed tattoo. If none is found, it tries
            // again with 60% of the radius and an empty list, so tattoos may overlap. For example,
            // a radius of 0.055 becomes 0.033 on the retry.
            if (maske.TemizNokta(kam, yaricap, KafaKonumu, doluYerler, out yer)) return true;
            // Neredeyse her yüzey murekkepli (damgalanmış karakter): üst üste basmak da olur.
            return maske.TemizNokta(kam, yaricap * 0.6f, KafaKonumu, new List<Vector3>(), out yer);
        }

        /// <summary>
        /// Renders the cleaned name into a render texture, finds a free spot and presses it; the
        /// texture is released on every path after it is made.
        /// </summary>
        IEnumerator IsimDovmesi(string ad, string avatar)
        {
            float hiz = Hiz(dovmeSira);
            // "?" stands in when cleaning leaves nothing.
            string metin = YaziDamga.Temizle(ad);
            if (metin.Length == 0) metin = "?";
            var rt = YaziDamga.Yaz(metin, yazi, yedekYazi, acikZemin: false, px: 160);
            if (!rt) yield break;
            // Width is 3.5 cm plus 1.2 cm per character, clamped to 7–15 cm. For example, 5
            // characters give 0.095, 1 character is raised to 0.07, and 10 or more are capped at
            // 0.15.
            float genislik = Mathf.Clamp(0.035f + metin.Length * 0.012f, 0.07f, 0.15f);
            // Height follows the rendered text's aspect ratio.
            var boy = new Vector2(genislik, genislik * rt.height / rt.width);
            // The search radius is a little over half the width.
            if (!TemizYer(genislik * 0.55f, out var yer)) { rt.Release(); Destroy(rt); yield break; }
            oyun.MusteriOlay("isim");
            Sesler.Cal(Sesler.Vin(), 0.4f, 1.3f);
            yield return Bas(rt, false, yer, boy, 0.035f, 2.2f, hiz, ad, avatar);
            Arayuz.Ornek?.Seri(yer.p, null, null, "YENİ DÖVME");
            // Released only after Bas finishes, because Damga reads the texture every frame.
            rt.Release(); Destroy(rt);
        }

        /// <summary>
        /// Requests the sender's avatar and presses it as an 8.5 cm square. If no image arrives in
        /// time, a single-letter stamp is pressed instead.
        /// </summary>
        IEnumerator FotoDovme(string ad, string avatar)
        {
            float hiz = Hiz(dovmeSira);
            // Avatar görseli istenir. Görsel gelmezse harf damgası basılır: aksiyon boşa gitmez.
            Texture2D foto = null;
            bool geldi = false;
            // Without a connection or an avatar id the wait is skipped at once.
            if (KKBaglanti.Ornek && !string.IsNullOrEmpty(avatar))
                KKBaglanti.Ornek.Avatar(new KKKisi { Avatar = avatar }, t => { foto = t; geldi = true; });
            else geldi = true;
            float bekle = 0;
            // Waits at most 4 s for the callback.
            while (!geldi && bekle < 4f) { bekle += Time.deltaTime; yield return null; }
            Texture resim = foto;
            RenderTexture harf = null;
            // Fallback: the first letter of the cleaned name in upper case, or "?", drawn with the
            // built-in font on a light background.
            if (!resim)
            {
                string m = YaziDamga.Temizle(ad);
                harf = YaziDamga.Yaz(m.Length > 0 ? m.Substring(0, 1).ToUpperInvariant() : "?",
                                      yedekYazi, yedekYazi, acikZemin: true, px: 256);
                resim = harf;
            }
            if (!resim) yield break;
            // The radius 0.051 is 60% of the 0.085 width used below.
            if (!TemizYer(0.051f, out var yer)) { if (harf) { harf.Release(); Destroy(harf); } yield break; }
            oyun.MusteriOlay("foto");
            float genislik = 0.085f;
            yield return Bas(resim, true, yer, new Vector2(genislik, genislik), 0.035f, 2.6f, hiz, ad, avatar);
            Arayuz.Ornek?.Seri(yer.p, null, null, "FOTO DÖVME");
            if (harf) { harf.Release(); Destroy(harf); }
        }

        /// <summary>
        /// Presses one large dragon stamp near the mask centre with a close-up camera shot; speed
        /// is capped at 1.25 and it does not check occupied spots.
        /// </summary>
        IEnumerator EjderhaKaplama(string ad, string avatar)
        {
            // Even with a long backlog the dragon runs at most 1.25× speed, not 1.6×.
            float hiz = Mathf.Min(Hiz(dovmeSira), 1.25f);
            if (!ejderha) yield break;
            var merkez = maske.Merkez + Vector3.up * 0.02f;
            DovmeMaske.Nokta yer = default;
            float en = float.MaxValue;
            // Picks the mask point nearest to 2 cm above the centre among points whose normal
            // faces the camera (dot above 0.3, about 72° or less).
            foreach (var d in maske.Noktalar)
            {
                float u = (d.p - merkez).sqrMagnitude;
                // Squared distances are enough for picking the nearest point.
                if (u < en && Vector3.Dot(d.n, (anaKam.position - d.p).normalized) > 0.3f)
                { en = u; yer = d; }
            }
            // No point facing the camera means no tattoo.
            if (en == float.MaxValue) yield break;
            // Normal, çevredeki noktaların ortalamasıyla yumuşatılır.
            var n = Vector3.zero;
            // Sums the normals of every point within 12 cm (compared squared) so the 34 cm stamp
            // follows the general surface rather than one point.
            foreach (var d in maske.Noktalar) if ((d.p - yer.p).sqrMagnitude < 0.12f * 0.12f) n += d.n;
            if (n.sqrMagnitude > 0.0001f) yer.n = n.normalized;
            float genislik = 0.34f;
            // Height follows the dragon texture's aspect ratio.
            var boy = new Vector2(genislik, genislik * ejderha.height / ejderha.width);
            // Calls Kilitle on the laser for KILIT_SURE seconds while the dragon is pressed.
            Lazer.Ornek?.Kilitle(KILIT_SURE);
            oyun.MusteriOlay("ejderha");
            // Switches to a close camera plan for 4.5 s.
            oyun.Plan(oyun.YakinPlan(), 4.5f, true);
            Sesler.Cal(Sesler.Vin(), 0.6f, 0.8f);
            // Depth 0.16 and 3.6 s, compared with 0.035 and 2.2–2.6 s for the smaller tattoos.
            yield return Bas(ejderha, false, yer, boy, 0.16f, 3.6f, hiz, ad, avatar);
            Arayuz.Ornek?.Seri(yer.p, null, null, "DEV EJDERHA");
        }

        /// <summary>
        /// Runs immediately, not from a lane, and only if a Lazer instance exists.
        /// </summary>
        void GucluUc(int adet, string ad, string avatar)
        {
            var l = Lazer.Ornek;
            if (!l) return;
            // Her birim ~10 sn eşdeğeri, en çok 4 birim.
            l.UcEkle(UC_SURE * sureK * Mathf.Min(adet, 4));
            Sesler.Cal(Sesler.Cinlama(), 0.45f, 1.5f);
            // The label lasts as long as the laser's remaining time, at least 3 s.
            Etiket(l.transform, ad, avatar, 0.14f, Mathf.Max(3f, l.UcKalan));
            oyun.MusteriOlay("uc");
        }

        /// <summary>
        /// Carries the sponge to each inked region, scrubs it, returns the sponge to rest and then
        /// shows how much ink was removed.
        /// </summary>
        IEnumerator Sunger(int adet, string ad, string avatar)
        {
            if (!sunger) yield break;
            float hiz = Hiz(sungerSira);
            // Oran is sampled before and after so the drop can be shown at the end.
            float once = maske.Oran;
            // MurekkepliBolgeler supplies the regions to visit.
            var bolgeler = maske.MurekkepliBolgeler(kam, 7, 0.09f, 0.08f);
            // If it returns none, a single point at the mask centre facing the camera is used, so
            // the sponge still moves.
            if (bolgeler.Count == 0)
                bolgeler.Add(new DovmeMaske.Nokta { p = maske.Merkez, n = (anaKam.position - maske.Merkez).normalized });
            var et = Etiket(sunger, ad, avatar, 0.07f, 60f);
            oyun.MusteriOlay("sunger");
            // Target ink factor for the whole pass: 0.7 per unit of count, so a count of 2 gives
            // 0.49 and 4 gives about 0.24.
            float carpan = Mathf.Pow(0.7f, adet);
            foreach (var b in bolgeler)
            {
                Cerceve(b.n, out Vector3 x, out _);
                // The sponge's up is turned onto the surface normal, starting from its resting
                // rotation.
                var tutma = Quaternion.FromToRotation(Vector3.up, b.n) * sungerR;
                var bas = sunger.position;
                var rBas = sunger.rotation;
                float t = 0;
                // Moves to 2 cm above the region over 0.45 s / hiz on a 6 cm arc.
                while (t < 1)
                {
                    t += Time.deltaTime * hiz / 0.45f;
                    float q = Mathf.SmoothStep(0, 1, t);
                    sunger.position = Yay(bas, b.p + b.n * 0.02f, q, 0.06f);
                    sunger.rotation = Quaternion.Slerp(rBas, tutma, q);
                    yield return null;
                }
                Sesler.Cal(Sesler.Silme(), 0.55f, 1f);
                t = 0;
                // Scrubs for 0.8 s / hiz, sweeping ±3.5 cm along x twice (sin of 4πt).
                while (t < 1)
                {
                    // dt is clamped so t lands exactly on 1, which makes the per-frame factors
                    // below multiply to exactly carpan over the scrub.
                    float dt = Mathf.Min(Time.deltaTime * hiz / 0.8f, 1 - t);
                    t += dt;
                    // The sweep point is snapped onto the collider the same way as the needle tip.
                    var nokta = b.p + x * (Mathf.Sin(t * Mathf.PI * 4) * 0.035f);
                    if (Physics.Raycast(nokta + b.n * 0.08f, -b.n, out RaycastHit rh, 0.2f, 64))
                        nokta = rh.point;
                    sunger.position = nokta + b.n * 0.012f;
                    // carpan^dt over dt values summing to 1 gives carpan. For example, with carpan
                    // 0.49 and four frames of 0.25, each c is about 0.837 and their product is
                    // 0.49. The same holds for the 0.3^dt argument.
                    float c = Mathf.Pow(carpan, dt);
                    maske.Carp(nokta, 0.085f, c, Mathf.Pow(0.3f, dt), 0.5f);
                    if (Random.value < Time.deltaTime * 30)
                        Sac(kopuk, nokta, b.n * 0.05f, 0.04f, 2, 0.6f);
                    yield return null;
                }
            }
            et?.Birak(0.3f);
            var son = sunger.position;
            var sr = sunger.rotation;
            float c2 = 0;
            // Returns to rest over 0.6 s / hiz on a 10 cm arc.
            while (c2 < 1)
            {
                c2 += Time.deltaTime * hiz / 0.6f;
                float q = Mathf.SmoothStep(0, 1, c2);
                sunger.position = Yay(son, sungerP, q, 0.1f);
                sunger.rotation = Quaternion.Slerp(sr, sungerR, q);
                yield return null;
            }
            // Snaps exactly to rest so the next run starts from the stored pose.
            sunger.SetPositionAndRotation(sungerP, sungerR);
            // Waits before the second reading.
            yield return new WaitForSeconds(0.35f);
            float azalma = once - maske.Oran;
            // A drop above 0.5% is shown as a whole-percent figure, at least 1. For example, 0.42
            // before and 0.30 after show "−%12".
            if (azalma > 0.005f) Arayuz.Ornek?.Seri(bolgeler[0].p, ad, avatar, "−%" + Mathf.Max(1, Mathf.RoundToInt(azalma * 100)));
        }

        /// <summary>
        /// Lowers the ceiling laser by animation, sweeps a beam over each inked region, then raises
        /// the laser again and reports the ink drop; this lane's timing does not use Hiz.
        /// </summary>
        IEnumerator TavanLazeri(string ad, string avatar)
        {
            if (!tavanLazer) yield break;
            var bas = Bul(tavanLazer, "TL_Bas");
            var mercek = Bul(tavanLazer, "TL_Mercek");
            // Inactive children are included so animations on hidden parts also play.
            var animler = tavanLazer.GetComponentsInChildren<Animation>(true);
            float once = maske.Oran;
            var et = Etiket(bas ? bas : tavanLazer, ad, avatar, 0.42f, 60f);
            oyun.MusteriOlay("tavan");
            // A wide shot while the rig comes down, then a close shot sized to the regions.
            oyun.Plan(oyun.GenisPlan(), 6f, true);
            Sesler.Cal(Sesler.Motor(), 0.7f, 1f);
            // Waits until the lowering animations finish.
            yield return Animler(animler, true);
            var bolgeler = maske.MurekkepliBolgeler(kam, 6, 0.07f, 0.08f);
            if (bolgeler.Count == 0)
                bolgeler.Add(new DovmeMaske.Nokta { p = maske.Merkez, n = (anaKam.position - maske.Merkez).normalized });
            // 2.5 s plus 0.5 s per region, roughly matching the 0.55 s each region takes below.
            oyun.Plan(oyun.YakinPlan(), 2.5f + bolgeler.Count * 0.5f, true);
            // Görsel ışın + ışık + tıslama
            var go = new GameObject("Tavan_Isini");
            var lr = go.AddComponent<LineRenderer>();
            lr.sharedMaterial = Resources.Load<Material>("Isin");
            lr.positionCount = 2;
            lr.useWorldSpace = true;
            lr.numCapVertices = 4;
            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            var lgo = new GameObject("Tavan_Isigi");
            var isik = lgo.AddComponent<Light>();
            isik.type = LightType.Point;
            isik.range = 0.6f;
            isik.color = new Color(1f, 0.3f, 0.35f);
            isik.intensity = 0;
            lgo.AddComponent<UniversalAdditionalLightData>();
            var ses = Sesler.Dongu(go, Sesler.Lazer());
            ses.pitch = 0.7f;
            var ses2 = Sesler.Dongu(go, Sesler.Cizirti());
            // The beam starts at the first region, so the first move has no travel.
            var nokta = bolgeler[0].p;
            foreach (var b in bolgeler)
            {
                float t = 0;
                // Each region starts from where the beam last hit.
                var bas0 = nokta;
                while (t < 1f)
                {
                    // Each region takes 0.55 s of real time; dt is clamped so t ends exactly at 1.
                    float dt = Mathf.Min(Time.deltaTime / 0.55f, 1 - t);
                    t += dt;
                    // The first 25% of the time moves the spot from the previous point to the
                    // region; after that it stays on it.
                    Vector3 hedef = t < 0.25f ? Vector3.Lerp(bas0, b.p, t / 0.25f) : b.p;
                    // Işın yaklaşık 2 cm'lik bir halka boyunca döner.
                    Cerceve(b.n, out Vector3 hx, out Vector3 hy);
                    // The ring radius grows from 0 at t 0.25 to the full 1.8 cm at t 0.5; cos and
                    // sin of 20t give about 3.2 turns per region.
                    hedef += (hx * Mathf.Cos(t * 20f) + hy * Mathf.Sin(t * 20f)) * 0.018f *
                        Mathf.Clamp01(t * 4f - 1f);
                    // Snaps the spot onto the collider, searching from 10 cm above over 0.25 m.
                    if (Physics.Raycast(hedef + b.n * 0.1f, -b.n, out RaycastHit rh, 0.25f, 64))
                        hedef = rh.point;
                    nokta = hedef;
                    // The beam starts from the lens centre, else the head, else the rig root.
                    var baslat = mercek ? Merkez(mercek) : (bas ? bas.position : tavanLazer.position);
                    float parlak = 0.8f + 0.2f * Mathf.Sin(Time.time * 50f);
                    lr.SetPosition(0, baslat);
                    lr.SetPosition(1, hedef);
                    lr.widthMultiplier = 0.018f * parlak;
                    lr.startColor = lr.endColor = new Color(1f, 0.25f, 0.3f) * (1.8f * parlak);
                    isik.transform.position = hedef + b.n * 0.05f;
                    isik.intensity = 0.08f * parlak;
                    // Carp and Kizart are called only after the approach phase.
                    if (t >= 0.25f)
                    {
                        // Only the last 75% of t reaches this branch, so the factors 0.3^(dt/0.75)
                        // multiply to 0.3 per region. For example, three frames with dt 0.25 give
                        // c ≈ 0.669 each and a product of 0.3.
                        float c = Mathf.Pow(0.3f, dt / 0.75f);
                        maske.Carp(b.p, 0.075f, c, 1f, 0.45f);
                        maske.Kizart(hedef, 0.06f, 0.9f);
                        if (Random.value < Time.deltaTime * 30f)
                            Sac(buhar, hedef, b.n * 0.06f + Vector3.up * 0.04f, 0.02f, 1, 1.2f);
                    }
                    ses.volume = 0.45f;
                    ses2.volume = 0.5f;
                    yield return null;
                }
                oyun.Olay("aci");
            }
            // The beam object also holds the two looping sounds, so destroying it ends them.
            Destroy(go);
            Destroy(lgo);
            et?.Birak(0.4f);
            yield return new WaitForSeconds(0.3f);
            // Same ink-drop report as the sponge, after a 0.3 s wait.
            float azalma = once - maske.Oran;
            if (azalma > 0.005f) Arayuz.Ornek?.Seri(bolgeler[0].p, ad, avatar, "−%" + Mathf.Max(1, Mathf.RoundToInt(azalma * 100)));
            Sesler.Cal(Sesler.Motor(), 0.6f, 1.1f);
            oyun.Plan(oyun.YakinPlan(), 2.4f, true);
            yield return Animler(animler, false);
        }

        /// <summary>
        /// Plays every clip whose name starts with "TL_" forward from 0 or backwards from its end,
        /// waits for the longest one, then freezes each clip on its final frame. With no such clips
        /// it waits only 0.05 s.
        /// </summary>
        static IEnumerator Animler(Animation[] animler, bool in_)
        {
            float uzun = 0;
            foreach (var a in animler)
            {
                // Clips are addressed by the default clip's name; other states are ignored.
                if (!a.clip || !a.clip.name.StartsWith("TL_")) continue;
                var st = a[a.clip.name];
                st.speed = in_ ? 1f : -1f;
                // Backwards playback starts from the end, so raising runs the lowering clip in
                // reverse.
                st.time = in_ ? 0 : st.length;
                st.wrapMode = WrapMode.ClampForever;
                a.Play(a.clip.name);
                uzun = Mathf.Max(uzun, st.length);
            }
            // A 0.05 s margin after the longest clip.
            yield return new WaitForSeconds(uzun + 0.05f);
            foreach (var a in animler)
            {
                if (!a.clip || !a.clip.name.StartsWith("TL_")) continue;
                var st = a[a.clip.name];
                // Speed 0 plus Sample holds the final pose under ClampForever rather than letting
                // the clip continue.
                st.time = in_ ? st.length : 0;
                st.speed = 0;
                a.Sample();
            }
        }

        /// <summary>
        /// Carries the jug over a point near the mask, tips it and pours drops for 1.3 s / hiz
        /// while cooling the laser, then returns the jug to rest.
        /// </summary>
        IEnumerator SogukSu(string ad, string avatar)
        {
            if (!surahi) yield break;
            float hiz = Hiz(suSira);
            // The target is 4 cm above and 8 cm right of the mask centre.
            Vector3 omuz = maske.Merkez + Vector3.up * 0.04f + anaKam.right * 0.08f;
            // Searches down from 40 cm above over 0.8 m to place the target on the collider; if
            // nothing is hit, the offset point is used.
            if (Physics.Raycast(omuz + Vector3.up * 0.4f, Vector3.down, out RaycastHit rh, 0.8f, 64))
                omuz = rh.point;
            // Sürahi hedefin üstüne ve biraz yana getirilir.
            Vector3 ust = omuz + Vector3.up * 0.3f + anaKam.right * 0.12f;
            // The label follows the jug for up to 60 s and is released once pouring ends.
            var et = Etiket(surahi, ad, avatar, 0.26f, 60f);
            float t = 0;
            while (t < 1)
            {
                t += Time.deltaTime * hiz / 0.6f;
                float q = Mathf.SmoothStep(0, 1, t);
                surahi.position = Yay(surahiP, ust, q, 0.15f);
                yield return null;
            }
            // Döndür ve boşalt
            Quaternion r0 = surahi.rotation;
            // Tips 105° around the camera's forward axis over 0.35 s / hiz.
            Quaternion r1 = Quaternion.AngleAxis(-105f, anaKam.forward) * r0;
            t = 0;
            while (t < 1)
            {
                t += Time.deltaTime * hiz / 0.35f;
                surahi.rotation = Quaternion.Slerp(r0, r1, Mathf.SmoothStep(0, 1, t));
                yield return null;
            }
            // Sogut is called once here and again on every pouring frame.
            Sesler.Cal(Sesler.Dokulme(), 0.8f, 1f);
            // MusteriOlay and Olay fire once, when pouring begins.
            Lazer.Ornek?.Sogut();
            oyun.MusteriOlay("soguk");
            oyun.Olay("titre");
            var rend = surahi.GetComponentInChildren<Renderer>();
            t = 0;
            while (t < 1)
            {
                t += Time.deltaTime * hiz / 1.3f;
                // Su kaynağı sürahinin hedefe bakan tarafına kayar.
                Vector3 kaynak = rend
                    ? rend.bounds.center + (omuz - rend.bounds.center).normalized * rend.bounds.extents.magnitude * 0.6f
                    : surahi.position;
                // Six drops per frame, each aimed at the target at 1.1 m/s.
                Sac(damla, kaynak + Random.insideUnitSphere * 0.01f,
                    (omuz - kaynak).normalized * 1.1f, 0.15f, 6, 0.9f);
                // The per-frame factor 0.05^(dt·hiz/1.3) multiplies to about 0.05 over the pour,
                // since t is advanced by the same amount.
                maske.KizariklikSondur(Mathf.Pow(0.05f, Time.deltaTime * hiz / 1.3f));
                Lazer.Ornek?.Sogut();
                yield return null;
            }
            Sesler.Cal(Sesler.Sicrama(), 0.6f, 1f);
            Sesler.Cal(Sesler.Soguma(), 0.5f, 1f);
            Sac(buhar, omuz, Vector3.up * 0.05f, 0.04f, 20, 1.4f);
            et?.Birak(0.3f);
            t = 0;
            // Goes back to rest from wherever the pour left the jug, over 0.7 s / hiz on a 10 cm
            // arc.
            Vector3 p1 = surahi.position;
            Quaternion rr = surahi.rotation;
            while (t < 1)
            {
                t += Time.deltaTime * hiz / 0.7f;
                float q = Mathf.SmoothStep(0, 1, t);
                surahi.position = Yay(p1, surahiP, q, 0.1f);
                surahi.rotation = Quaternion.Slerp(rr, surahiR, q);
                yield return null;
            }
            // Snaps exactly to the stored rest pose.
            surahi.SetPositionAndRotation(surahiP, surahiR);
        }

        /// <summary>
        /// Drops every tattoo label and marker and clears the occupied list. Queued and running
        /// actions are left as they are.
        /// </summary>
        public void Temizle()
        {
            foreach (var b in basilanlar)
            {
                b.etiket?.Birak(0.2f);
                if (b.yer) Destroy(b.yer, 0.3f);
            }
            // Clearing right away means Update stops checking markers whose delayed destroy has
            // not happened yet.
            basilanlar.Clear();
            doluYerler.Clear();
        }
    }
}
