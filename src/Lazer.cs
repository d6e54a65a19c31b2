/*
 * Drives a handheld laser that aims at a surface, erases a DovmeMaske and animates its own
 * effects. Each frame Update reads a screen point and trigger from touch, keyboard, mouse or the
 * OtoTest driver through ImlecAl, raycasts onto layer 6 and eases the gun toward a pose aimed into
 * the hit surface. Once the gun has settled and heat, lock and mask readiness allow, it erases and
 * scorches the mask along the path between successive hits and raises heat that forces a cooldown
 * at 1. It also drives the beam, light, particles, sounds, status ring and a sagging cable. Update
 * relies on the camera, mask, axes and effect objects that Kur sets up, so Kur has to be called
 * first.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Dovme
{
    /// <summary>
    /// El lazeri. Dokunma, fare ya da klavye ile hedeflenir. Ates ederken tabanca
    /// yuzeye dogru dondurulur ve isin mercekten cikar. Namlu dogrultusu modelin
    /// parcalarindan (arka kapak, kabza dibi, mercek) kurulumda bir kez hesaplanir;
    /// model hangi eksenle yazilmis olursa olsun buna bagimli degildir. Lazer
    /// yalnizca maskeyi degistirir.
    /// </summary>
    public class Lazer : MonoBehaviour
    {
        /// <summary>
        /// Set in Kur and cleared in OnDestroy, but only if it still points at this instance.
        /// </summary>
        public static Lazer Ornek;
        /// <summary>
        /// While true, ImlecAl reports no cursor, so the laser neither aims nor fires.
        /// </summary>
        public static bool GirisKapali;

        /// <summary>
        /// Seconds of continuous firing that raise Isi from 0 to 1 and trigger overheating.
        /// </summary>
        private const float ISINMA_SURE = 6.5f;
        /// <summary>
        /// Length of the overheat lockout; during it Isi moves toward 0.35 at 1/SOGUMA_SURE per
        /// second.
        /// </summary>
        private const float SOGUMA_SURE = 2f;
        /// <summary>
        /// Heat lost per second when not firing and not overheated, so full heat drains in 3.5 s.
        /// </summary>
        private const float SOGUMA_HIZI = 1f / 3.5f;
        /// <summary>
        /// Base erase radius in world units, enlarged by the power-up and by the low-ink bonus in
        /// Update.
        /// </summary>
        private const float YARICAP = 0.025f;
        /// <summary>
        /// Base erase amount per second, split evenly over the interpolation substeps in Update.
        /// </summary>
        private const float SILME_HIZI = 0.9f;

        private Camera kam;
        private DovmeMaske maske;

        // Yerel geometri (tabanca parcalarinin merkezlerinden okunur)
        private Vector3 namluYerel, altYerel, mercekYerel;
        /// <summary>
        /// Undoes the model's own barrel/grip frame, so LookRotation(dir, up) * eksenTers puts the
        /// model barrel along dir and its grip opposite up.
        /// </summary>
        private Quaternion eksenTers;   // LookRotation(namlu, -alt)^-1
        /// <summary>
        /// Rest pose captured in Kur; the gun eases back to it whenever there is no contact.
        /// </summary>
        private Vector3 bekleP;
        private Quaternion bekleR;
        /// <summary>
        /// Scale captured in Kur; its x component scales the cable radius.
        /// </summary>
        private Vector3 olcek;
        private Transform mercekT, kabzaDipT;

        // Durum halkasi
        private Renderer halka;
        private MaterialPropertyBlock halkaMpb;

        // Tetik
        private Animation tetik;
        /// <summary>
        /// Fire state of the previous frame; the trigger animation plays only on a false-to-true
        /// change.
        /// </summary>
        private bool oncekiAtes;

        // Ara noktalari doldurmak icin onceki ates noktasi
        private Vector3 sonNokta;
        /// <summary>
        /// Cleared on every non-firing frame so a new stroke is not joined to the end of the
        /// previous one.
        /// </summary>
        private bool sonVar;

        // Klavye/fareden sanal imlec; uzaktan kumanda (OtoTest) ayni yolu kullanir.
        private Vector2 sanalImlec, sonFare;
        /// <summary>
        /// True while arrow/WASD keys steer the virtual cursor; a mouse move of more than 2 px
        /// clears it.
        /// </summary>
        private bool klavye;
        private bool sanalTetik;
        /// <summary>
        /// Grows while firing; at 2.2 it fires the "aci" event and resets, otherwise it decays at
        /// 0.5 per second.
        /// </summary>
        private float aciBirikim;

        /// <summary>
        /// Heat in 0..1; firing adds to it, idling drains it.
        /// </summary>
        public float Isi { get; private set; }
        /// <summary>
        /// The timer properties compare Time.time with absolute end times; -1 means already
        /// expired.
        /// </summary>
        public bool AsiriIsindi => Time.time < sogumaBitis;
        public bool Kilitli => Time.time < kilitBitis;
        public bool UcAktif => Time.time < ucBitis;
        public float UcKalan => Mathf.Max(0, ucBitis - Time.time);
        private float sogumaBitis = -1, kilitBitis = -1, ucBitis = -1;
        public bool Atesliyor { get; private set; }
        /// <summary>Bu karede gecerli bir imlecle ates tusu/dokunmasi basili mi (isinmis ya da kilitliyken de).</summary>
        public bool HamGirdi { get; private set; }
        /// <summary>
        /// True only when there is input and the ray hit layer 6; Nokta and Normal keep their last
        /// values otherwise.
        /// </summary>
        public bool Temas { get; private set; }
        public Vector3 Nokta { get; private set; }
        public Vector3 Normal { get; private set; }

        /// <summary>
        /// Stores camera and mask, captures the rest pose, derives barrel, grip and lens positions
        /// from named child parts, then creates effects and cable and collects the renderers hidden
        /// on the plan screen.
        /// </summary>
        public void Kur(Camera c, DovmeMaske m)
        {
            Ornek = this;
            kam = c; maske = m;
            olcek = transform.localScale;
            bekleP = transform.position;
            bekleR = transform.rotation;
            var kapak = Bul("LT_Arka_Kapak");
            var kb = Bul("LT_Kabza_Dip");
            var mc = Bul("LT_Lens");
            kabzaDipT = kb; mercekT = mc;
            Vector3 kapakYerel = transform.InverseTransformPoint(Merkez(kapak));
            // The rear cover's centre sits behind the origin, so the direction from it through the
            // origin is the barrel.
            namluYerel = (-kapakYerel).normalized;                            // namlu: kapagin tersi
            // The grip direction has its barrel component removed so it is perpendicular to the
            // barrel, as LookRotation's up vector needs.
            altYerel = Vector3.ProjectOnPlane(transform.InverseTransformPoint(Merkez(kb)), namluYerel).normalized;
            mercekYerel = transform.InverseTransformPoint(Merkez(mc));
            // LookRotation(namluYerel, -altYerel) is the local rotation whose forward is the
            // barrel and up is away from the grip; its inverse is applied after each aiming
            // rotation in Update.
            eksenTers = Quaternion.Inverse(Quaternion.LookRotation(namluYerel, -altYerel));
            var halkaT = Bul("LT_Durum_Halkasi");
            if (halkaT) halka = halkaT.GetComponent<Renderer>();
            halkaMpb = new MaterialPropertyBlock();
            var tetikT = Bul("LT_Tetik_Kok");
            if (tetikT) tetik = tetikT.GetComponent<Animation>();
            // The virtual cursor starts at the horizontal centre, 60% of the way up the screen.
            sanalImlec = new Vector2(Screen.width * 0.5f, Screen.height * 0.6f);
            // Baseline for the mouse-move check, so the first read is not treated as movement.
            sonFare = Mouse.current != null ? Mouse.current.position.ReadValue() : Vector2.zero;
            EfektKur();
            KabloKur();
            // Planda gizlenecek govde ve kablo renderer'lari toplanir.
            var govde = new System.Collections.Generic.List<Renderer>();
            // Runs after KabloKur, which has already disabled the model's static cable, so that
            // renderer is not collected and later re-enabled.
            foreach (var r in GetComponentsInChildren<Renderer>())
                if (r.enabled) govde.Add(r);
            // The cable, beam and effects are siblings under the parent, not children, so only the
            // cable is added explicitly.
            if (kabloKok) govde.Add(kabloKok.GetComponent<Renderer>());
            govdeRend = govde.ToArray();
        }

        /// <summary>Plan ekraninda lazerin govdesi ve kablosu gizlenir.</summary>
        private Renderer[] govdeRend;
        private bool gizli;
        /// <summary>
        /// Acts only on a change of state; showing again re-enables every collected renderer,
        /// skipping destroyed ones.
        /// </summary>
        private void Gizle(bool g)
        {
            if (g == gizli || govdeRend == null) return;
            gizli = g;
            foreach (var r in govdeRend) if (r) r.enabled = !g;
        }

        private Transform Bul(string ad) => Bul(transform, ad);
        /// <summary>
        /// Depth-first search by exact name, the root included; returns the first match or null.
        /// </summary>
        private static Transform Bul(Transform k, string ad)
        {
            if (k.name == ad) return k;
            foreach (Transform c in k) { var b = Bul(c, ad); if (b) return b; }
            return null;
        }

        /// <summary>
        /// Uses the renderer's world bounds centre when there is one, else the transform position;
        /// a missing transform gives the origin.
        /// </summary>
        private static Vector3 Merkez(Transform t)
        {
            if (!t) return Vector3.zero;
            var r = t.GetComponent<Renderer>();
            return r ? r.bounds.center : t.position;
        }

        // ------------------------------------------------------------------ isin & efektler
        private LineRenderer isin;
        private Light isik;
        private ParticleSystem duman, kivilcim, toz;
        // Sesler: her biri kendi AudioSource'unda dongude, ates ederken acilir.
        private AudioSource sesLazer, sesCizirti;

        /// <summary>
        /// Creates beam, light and particle objects under the gun's parent, so they do not inherit
        /// the gun's motion; the beam starts disabled and takes world-space endpoints each frame.
        /// </summary>
        private void EfektKur()
        {
            var mat = Resources.Load<Material>("Isin");
            var o = new GameObject("Lazer_Isini");
            o.transform.SetParent(transform.parent, false);
            isin = o.AddComponent<LineRenderer>();
            isin.sharedMaterial = mat;
            isin.positionCount = 2;
            isin.useWorldSpace = true;
            isin.widthMultiplier = 0.006f;
            isin.numCapVertices = 4;
            isin.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            isin.receiveShadows = false;
            isin.enabled = false;

            var ol = new GameObject("Lazer_Isigi");
            ol.transform.SetParent(transform.parent, false);
            isik = ol.AddComponent<Light>();
            isik.type = LightType.Point;
            isik.range = 0.35f; isik.intensity = 0f;
            isik.color = new Color(0.35f, 1f, 0.6f);
            isik.shadows = LightShadows.None;
            ol.AddComponent<UnityEngine.Rendering.Universal.UniversalAdditionalLightData>();

            var pmat = Resources.Load<Material>("Parcacik");
            // Duman: zamanla buyuyen soluk bulut.
            duman = Parcacik("Lazer_Duman", pmat, new Color(0.82f, 0.82f, 0.86f, 0.35f), 0.012f, 0.03f, -0.03f, 1.2f, 2.2f);
            var sov = duman.sizeOverLifetime;
            sov.enabled = true;
            // Smoke particles grow from 0.6 to 2.2 times their start size over their life.
            sov.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0, 0.6f, 1, 2.2f));
            // Kivilcim ve yanan murekkep tozu.
            kivilcim = Parcacik("Lazer_Kivilcim", mat, new Color(0.6f, 1f, 0.75f, 1f), 0.002f, 0.0045f, 0.6f, 0.15f, 0.35f);
            toz = Parcacik("Murekkep_Tozu", pmat, new Color(0.05f, 0.05f, 0.07f, 0.8f), 0.002f, 0.004f, 0.25f, 0.4f, 0.8f);
            sesLazer = Sesler.Dongu(gameObject, Sesler.Lazer());
            sesCizirti = Sesler.Dongu(gameObject, Sesler.Cizirti());
        }

        /// <summary>
        /// Builds an emitter with zero emission rate and no shape, so particles appear only through
        /// Sac; world simulation space keeps emitted particles in place as the gun moves.
        /// </summary>
        private ParticleSystem Parcacik(string ad, Material m, Color renk, float enAz, float enCok,
                                        float yercekimi, float omurA, float omurB)
        {
            var o = new GameObject(ad);
            o.transform.SetParent(transform.parent, false);
            var ps = o.AddComponent<ParticleSystem>();
            // The system is stopped and cleared while its modules are configured, then started at
            // the end so emitted particles simulate.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var mm = ps.main;
            mm.loop = true;
            mm.playOnAwake = false;
            mm.simulationSpace = ParticleSystemSimulationSpace.World;
            mm.startColor = renk;
            mm.startSize = new ParticleSystem.MinMaxCurve(enAz, enCok);
            mm.gravityModifier = yercekimi;
            mm.maxParticles = 800;
            mm.startLifetime = new ParticleSystem.MinMaxCurve(omurA, omurB);
            mm.startSpeed = 0f;
            var em = ps.emission; em.rateOverTime = 0;
            var sh = ps.shape; sh.enabled = false;
            var col = ps.colorOverLifetime;
            col.enabled = true;
            var g = new Gradient();
            g.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                      new[] { new GradientAlphaKey(0, 0f), new GradientAlphaKey(1, 0.12f), new GradientAlphaKey(0, 1f) });
            col.color = g;
            var pr = o.GetComponent<ParticleSystemRenderer>();
            pr.sharedMaterial = m;
            pr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            ps.Play();
            return ps;
        }

        /// <summary>
        /// Emits adet particles one at a time, each offset up to 4 mm from p and with velocity
        /// jitter up to yayilma; adet 0 emits nothing.
        /// </summary>
        private static void Sac(ParticleSystem ps, Vector3 p, Vector3 hiz, float yayilma, int adet)
        {
            var ep = new ParticleSystem.EmitParams();
            for (int i = 0; i < adet; i++)
            {
                ep.position = p + Random.insideUnitSphere * 0.004f;
                ep.velocity = hiz + Random.insideUnitSphere * yayilma;
                ps.Emit(ep, 1);
            }
        }

        // ---------------------------------------------------------------- kablo
        //  Cihazin on panelinden tabancanin kabza dibine uzanan, her karede yeniden
        //  kurulan boru seklinde kablo.
        private Mesh kabloAg;
        private Transform kabloKok;
        private Vector3 kabloBas;
        /// <summary>
        /// 32 segments along the cable and 8 around it; rings and columns get one extra vertex so
        /// the seam can carry u = 1.
        /// </summary>
        private const int KABLO_BOY = 32, KABLO_CEVRE = 8;
        /// <summary>
        /// Vertex and normal buffers allocated once in KabloKur and rewritten each frame by
        /// KabloCiz.
        /// </summary>
        private Vector3[] kv, kn;

        /// <summary>
        /// Kablo agini kurar: baslangic cihazin on panelinin alt kismi, malzeme
        /// modeldeki LT_Kablo'dan alinir. Ucgenler ve uv bir kez yazilir.
        /// </summary>
        private void KabloKur()
        {
            var k = Bul("LT_Kablo");
            Material mat = null;
            if (k)
            {
                var r = k.GetComponent<Renderer>();
                if (r)
                {
                    mat = r.sharedMaterial;
                    // Modeldeki duragan kablo gizlenir.
                    r.enabled = false;
                }
            }
            var cih = GameObject.Find("Lazer_Cihaz");
            var kaynak = cih ? Bul(cih.transform, "LC_On_Panel") : null;
            // An early return leaves kabloAg null, which makes KabloCiz do nothing.
            if (!kaynak || !mat || !kabzaDipT) return; // kablosuz model: önceki görünüm korunur
            var kr = kaynak.GetComponent<Renderer>();
            // Starts the cable 55% of the half-height below the front panel's centre, then shifts
            // it 1 cm horizontally toward the mask.
            kabloBas = kr.bounds.center - Vector3.up * (kr.bounds.extents.y * .55f);
            Vector3 hedef = maske ? maske.Merkez : transform.position;
            Vector3 yon = Vector3.ProjectOnPlane(hedef - kabloBas, Vector3.up).normalized;
            kabloBas += yon * 0.01f;
            var ko = new GameObject("Lazer_Kablosu"); ko.transform.SetParent(transform.parent, false);
            kabloKok = ko.transform;
            kabloAg = new Mesh { name = "Kablo" };
            kabloAg.MarkDynamic();
            ko.AddComponent<MeshFilter>().sharedMesh = kabloAg;
            var mr = ko.AddComponent<MeshRenderer>(); mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;

            // (32+1) × (8+1) = 297 vertices.
            kv = new Vector3[(KABLO_BOY + 1) * (KABLO_CEVRE + 1)];
            kn = new Vector3[kv.Length];
            var uv = new Vector2[kv.Length];
            // Two triangles per quad: 32 × 8 × 6 = 1536 indices.
            var tri = new int[KABLO_BOY * KABLO_CEVRE * 6];
            int i = 0;
            for (int h = 0; h < KABLO_BOY; h++)
                for (int c = 0; c < KABLO_CEVRE; c++)
                {
                    // a is on ring h and b is the same column on the next ring; for h=1, c=2:
                    // a=11, b=20.
                    int a = h * (KABLO_CEVRE + 1) + c, b = a + KABLO_CEVRE + 1;
                    tri[i++] = a; tri[i++] = b; tri[i++] = a + 1;
                    tri[i++] = a + 1; tri[i++] = b; tri[i++] = b + 1;
                }
            for (int h = 0; h <= KABLO_BOY; h++)
                for (int c = 0; c <= KABLO_CEVRE; c++)
                    uv[h * (KABLO_CEVRE + 1) + c] = new Vector2(c / (float)KABLO_CEVRE, h * 2f);
            // Vertices go in before triangles so every index refers to an existing vertex;
            // positions stay zero until the first KabloCiz.
            kabloAg.vertices = kv; kabloAg.uv = uv; kabloAg.triangles = tri;
        }

        /// <summary>
        /// Rebuilds every ring along a cubic Bezier from kabloBas to the grip bottom, giving each
        /// ring a circle of vertices around the curve's tangent.
        /// </summary>
        private void KabloCiz()
        {
            if (!kabloAg) return;
            Vector3 uc = Merkez(kabzaDipT);
            Vector3 b = kabloBas, e = uc;
            float uz = Vector3.Distance(b, e);
            // Asagi sarkan kubik Bezier egrisi.
            Vector3 c1 = b + Vector3.ProjectOnPlane(e - b, Vector3.up).normalized * (uz * 0.25f) - Vector3.up * (uz * 0.35f);
            // Second control point leaves the grip along the gun's current down axis by 20% of the
            // length and drops 30%.
            Vector3 c2 = e + transform.rotation * altYerel * (uz * 0.2f) - Vector3.up * (uz * 0.3f);
            float yaricap = 0.0045f * olcek.x;
            Vector3 onceki = Vector3.zero;
            for (int h = 0; h <= KABLO_BOY; h++)
            {
                float t = h / (float)KABLO_BOY, t1 = 1 - t;
                Vector3 nokta = t1 * t1 * t1 * b + 3 * t1 * t1 * t * c1 + 3 * t1 * t * t * c2 + t * t * t * e;
                // Tangent from the Bezier derivative; a zero-length tangent falls back to the
                // previous ring's direction.
                Vector3 yon = (3 * t1 * t1 * (c1 - b) + 6 * t1 * t * (c2 - c1) + 3 * t * t * (e - c2)).normalized;
                if (yon.sqrMagnitude < 1e-6f) yon = onceki;
                onceki = yon;
                // Side vector uses world up, or world right when the tangent is within about 18°
                // of vertical, so the cross product does not vanish.
                Vector3 n1 = Vector3.Cross(yon, Mathf.Abs(Vector3.Dot(yon, Vector3.up)) > .95f ? Vector3.right : Vector3.up).normalized;
                Vector3 n2 = Vector3.Cross(yon, n1);
                for (int c = 0; c <= KABLO_CEVRE; c++)
                {
                    float aci = c / (float)KABLO_CEVRE * Mathf.PI * 2;
                    Vector3 d = n1 * Mathf.Cos(aci) + n2 * Mathf.Sin(aci);
                    // Columns 0 and 8 land on the same position, closing the tube at the uv seam.
                    kv[h * (KABLO_CEVRE + 1) + c] = nokta + d * yaricap;
                    kn[h * (KABLO_CEVRE + 1) + c] = d;
                }
            }
            kabloAg.vertices = kv; kabloAg.normals = kn;
            // Bounds are recomputed because the vertices moved; stale bounds could get the cable
            // culled.
            kabloAg.RecalculateBounds();
        }

        // ---------------------------------------------------------------- imlec & tetik

        private bool ImlecAl(out Vector2 ekran, out bool tetikBasili)
        {
            ekran = default; tetikBasili = false;
            if (GirisKapali) return false;
            if (OtoTest.Etkin) { ekran = sanalImlec; tetikBasili = sanalTetik; return true; }
            float dt = Time.unscaledDeltaTime;
            var klv = Keyboard.current;
            var fare = Mouse.current;
            var dokunma = Touchscreen.current;
            if (dokunma != null && dokunma.primaryTouch.press.isPressed)
            {
                ekran = dokunma.primaryTouch.position.ReadValue();
                klavye = false;
                sanalImlec = ekran;
                tetikBasili = true;
                return true;
            }
            if (klv != null)
            {
                Vector2 yon = Vector2.zero;
                if (klv.aKey.isPressed || klv.leftArrowKey.isPressed) yon.x -= 1;
                if (klv.dKey.isPressed || klv.rightArrowKey.isPressed) yon.x += 1;
                if (klv.wKey.isPressed || klv.upArrowKey.isPressed) yon.y += 1;
                if (klv.sKey.isPressed || klv.downArrowKey.isPressed) yon.y -= 1;
                if (yon != Vector2.zero)
                {
                    // On switching to keyboard, steering starts from the current mouse position.
                    if (!klavye && fare != null) sanalImlec = fare.position.ReadValue();
                    klavye = true;
                    // Speed is 0.28 screen heights per second; on a 1080 px tall screen that is
                    // about 302 px/s.
                    sanalImlec += yon.normalized * Screen.height * 0.28f * dt;
                    sanalImlec.x = Mathf.Clamp(sanalImlec.x, 0, Screen.width);
                    sanalImlec.y = Mathf.Clamp(sanalImlec.y, 0, Screen.height);
                }
                if (klv.spaceKey.isPressed) tetikBasili = true;
            }
            if (fare != null)
            {
                var f = fare.position.ReadValue();
                // A move of more than 2 px (squared distance 4) hands control back to the mouse.
                if ((f - sonFare).sqrMagnitude > 4f) { klavye = false; sanalImlec = f; }
                sonFare = f;
                if (fare.leftButton.isPressed) tetikBasili = true;
                // In mouse mode the cursor is usable only while the application window has focus.
                if (!klavye) { ekran = f; return Application.isFocused; }
            }
            ekran = sanalImlec;
            // Reaching here means keyboard mode or no mouse; the virtual cursor is usable only
            // while klavye is set.
            return klavye;
        }

        /// <summary>Uzaktan kumanda (OtoTest) icin sanal imleci ve tetigi ayarlar.</summary>
        public void Sanal(Vector2 p, bool ates) { sanalImlec = p; sanalTetik = ates; }

        /// <summary>
        /// Extends the lock only; a shorter request never cuts an existing lock.
        /// </summary>
        public void Kilitle(float sn) => kilitBitis = Mathf.Max(kilitBitis, Time.time + sn);
        /// <summary>Uc gucunu verilen sure kadar uzatir; en fazla simdiden 40 sn sonrasina kadar.</summary>
        public void UcEkle(float sn) => ucBitis = Mathf.Min(Mathf.Max(ucBitis, Time.time) + sn, Time.time + 40f);
        /// <summary>
        /// Clears heat and ends any overheat lockout at once.
        /// </summary>
        public void Sogut() { Isi = 0; sogumaBitis = -1; }

        /// <summary>
        /// The order matters: input, aim, heat, erase, effects, ring, then cable, each using values
        /// set earlier in the same frame.
        /// </summary>
        private void Update()
        {
            float dt = Time.deltaTime;
            bool girdi = ImlecAl(out var ekran, out bool klikBasili);
            // Recorded before the plan-screen override, so it reflects the raw press.
            HamGirdi = girdi && klikBasili;
            // Plan ekranindayken girdi yok sayilir ve lazer gizlenir.
            bool planda = Oyun.Ornek && Oyun.Ornek.PlandaMi;
            if (planda) girdi = false;
            // Snaps to the rest pose once on entering the plan screen, before Gizle sets gizli.
            if (planda && !gizli) transform.SetPositionAndRotation(bekleP, bekleR);
            Gizle(planda);

            RaycastHit hit = default;
            // Hits only layer 6 within 5 m, ignoring triggers.
            Temas = girdi && Physics.Raycast(kam.ScreenPointToRay(ekran), out hit, 5f,
                                             1 << 6, QueryTriggerInteraction.Ignore);

            // Pozisyon + rotasyon
            Vector3 hedefP; Quaternion hedefR;
            if (Temas)
            {
                Nokta = hit.point; Normal = hit.normal;
                // Namlu yuzey normaline ve biraz da kameradan hedefe dogru bakar
                Vector3 hedefeY = (hit.point - kam.transform.position).normalized;
                // Barrel aims 70% into the surface and 30% along the camera's view of the point.
                Vector3 namluHedef = (-hit.normal * 0.7f + hedefeY * 0.3f).normalized;
                // Kabza yonu icin kameraya gore egik bir referans; namluya paralelse yalnizca kameranin asagisi kullanilir.
                Vector3 yuk = Vector3.ProjectOnPlane(-kam.transform.up * 0.8f + kam.transform.right * 0.55f, namluHedef);
                if (yuk.sqrMagnitude < 1e-4f) yuk = Vector3.ProjectOnPlane(-kam.transform.up, namluHedef);
                // The target rotation has forward along namluHedef and up opposite yuk; eksenTers
                // maps the model's barrel and grip onto these.
                hedefR = Quaternion.LookRotation(namluHedef, -yuk.normalized) * eksenTers;
                // Sits 6 mm above the surface along the normal.
                hedefP = hit.point + hit.normal * 0.006f;
            }
            else { hedefP = bekleP; hedefR = bekleR; }
            // Frame-rate independent easing; at 60 fps h ≈ 0.28 with contact (rate 20) and ≈ 0.08
            // when returning (rate 5).
            float h = 1f - Mathf.Exp(-(Temas ? 20f : 5f) * dt);
            transform.position = Vector3.Lerp(transform.position, hedefP, h);
            transform.rotation = Quaternion.Slerp(transform.rotation, hedefR, h);

            // Isinma / sogutma
            if (AsiriIsindi) Isi = Mathf.MoveTowards(Isi, 0.35f, dt / SOGUMA_SURE);
            // Ates, lazer hedefe gercekten oturmadan baslamaz
            bool ates = Temas && klikBasili && !AsiriIsindi && !Kilitli && maske && maske.Hazir
                        && (transform.position - hedefP).sqrMagnitude < 0.0009f;
            if (ates)
            {
                Isi += dt / ISINMA_SURE;
                if (Isi >= 1f)
                {
                    // Reaching full heat clamps Isi, starts the 2 s lockout and cancels firing for
                    // this frame.
                    Isi = 1f; sogumaBitis = Time.time + SOGUMA_SURE; ates = false;
                    Sesler.Cal(Sesler.Bip(), 0.6f); Oyun.Ornek?.Olay("isindi");
                }
            }
            else if (!AsiriIsindi) Isi = Mathf.Max(0, Isi - dt * SOGUMA_HIZI);
            if (ates && !oncekiAtes && tetik && tetik.clip) tetik.Play();
            Atesliyor = ates;

            // Silme
            float yogunluk = 0f;   // ates noktasindaki murekkep yogunlugu
            if (ates)
            {
                bool uc = UcAktif;
                // Kalan murekkep %20'nin altina inince firca buyur ve hizlanir
                float yak = Mathf.Clamp01((0.2f - maske.Oran) / 0.2f);
                float boy = YARICAP * (uc ? 1.45f : 1f) * (1f + 0.4f * yak);
                float hiz = SILME_HIZI * (uc ? 2.0f : 1f) * (1f + 1.2f * yak);
                Vector3 nokta = hit.point;
                if (sonVar)
                {
                    // Substeps are spaced at 40% of the radius, clamped to 1..16; moving 0.05 with
                    // boy 0.025 gives a 0.01 step and 5 substeps.
                    int adim = Mathf.Clamp(Mathf.CeilToInt(Vector3.Distance(sonNokta, nokta) / (boy * 0.4f)), 1, 16);
                    for (int i = 1; i <= adim; i++)
                        maske.Sil(Vector3.Lerp(sonNokta, nokta, (float)i / adim), boy, hiz * dt / adim, 0.55f);
                }
                else maske.Sil(nokta, boy, hiz * dt, 0.55f);
                // Isiyan ama henuz silinmemis cizgi yanarak kararir
                maske.Kizart(nokta, boy * 1.5f, 0.85f);
                sonNokta = nokta; sonVar = true;
                // Ink at the hit texture coordinate drives the pain build-up, the crackle volume
                // and the ink dust.
                yogunluk = maske.Murekkep(hit.textureCoord);
                // At zero ink this adds 0.25 per second, so 8.8 s to reach 2.2; at ink 1 it takes
                // 1.76 s.
                aciBirikim += dt * (0.25f + yogunluk);
                if (aciBirikim > 2.2f) { aciBirikim = 0; Oyun.Ornek?.Olay("aci"); }
            }
            else { sonVar = false; aciBirikim = Mathf.Max(0, aciBirikim - dt * 0.5f); }
            oncekiAtes = ates;

            // Isin & efekt
            var agiz = transform.TransformPoint(mercekYerel);
            if (ates)
            {
                isin.enabled = true;
                isin.SetPosition(0, agiz);
                isin.SetPosition(1, hit.point);
                // The product of two sines lies in -1..1, so darbe flickers between 0.5 and 1.
                float darbe = 0.75f + 0.25f * Mathf.Sin(Time.time * 60f) * Mathf.Sin(Time.time * 23f);
                Color renk = UcAktif ? new Color(1f, 0.85f, 0.3f) : new Color(0.35f, 1f, 0.6f);
                isin.startColor = isin.endColor = renk * (1.6f * darbe);
                isin.widthMultiplier = (UcAktif ? 0.009f : 0.006f) * darbe;
                isik.transform.position = hit.point + hit.normal * 0.05f;
                isik.color = renk;
                isik.intensity = 0.035f * darbe;
                // Emits one puff when a random draw falls under dt × 26, about 26 puffs per second
                // while dt stays below 1/26.
                Sac(duman, hit.point + hit.normal * 0.005f, hit.normal * 0.05f + Vector3.up * 0.03f, 0.015f, Random.value < dt * 26f ? 1 : 0);
                Sac(kivilcim, hit.point, hit.normal * 0.25f, 0.25f, Random.value < dt * 40f ? 1 : 0);
                if (yogunluk > 0.12f)
                    Sac(toz, hit.point, hit.normal * 0.12f, 0.12f, Random.value < dt * 60f * yogunluk ? 2 : 0);
            }
            else
            {
                isin.enabled = false;
                // The light fades out at 8 intensity units per second instead of switching off.
                isik.intensity = Mathf.MoveTowards(isik.intensity, 0, dt * 8f);
            }
            // Sesler: ates surerken acilir, birakinca hizla soner. Cizirti
            // murekkebin yogun oldugu yerde daha yuksek.
            sesLazer.volume = Mathf.MoveTowards(sesLazer.volume, ates ? 0.32f : 0, dt * 4f);
            sesLazer.pitch = UcAktif ? 1.12f : 1f;   // uc gucunde ses tizlesir
            sesCizirti.volume = Mathf.MoveTowards(sesCizirti.volume,
                ates ? 0.12f + 0.45f * Mathf.Clamp01(yogunluk * 1.5f) : 0, dt * 5f);

            // Durum halkasi: kilitli/asiri isinmisken kirmizi yanip soner, uc gucunde sari yanar,
            // aksi halde isiya gore mavi/yesilden turuncuya gecer
            if (halka)
            {
                Color ren;
                // Blinks at 4 Hz, lit for half of each cycle.
                bool yanip = Mathf.Repeat(Time.time * 4f, 1f) < 0.5f;
                if (Kilitli || AsiriIsindi) ren = yanip ? new Color(4f, 0.25f, 0.15f) : new Color(0.6f, 0.05f, 0.03f);
                else if (UcAktif) ren = new Color(3.5f, 2.4f, 0.6f);   // uc gucu
                else ren = Color.Lerp(ates ? new Color(0.8f, 3.5f, 1.6f) : new Color(0.4f, 2.2f, 2.6f),
                                          new Color(4f, 1.2f, 0.2f), Mathf.SmoothStep(0f, 1f, (Isi - 0.5f) * 2f));
                // The property block changes the emission for this renderer only, leaving the
                // shared material untouched.
                halka.GetPropertyBlock(halkaMpb);
                halkaMpb.SetColor("_EmissionColor", ren);
                halka.SetPropertyBlock(halkaMpb);
            }
            // The cable is rebuilt last so it ends at the grip's position after this frame's
            // movement.
            KabloCiz();
        }

        private void OnDestroy() { if (Ornek == this) Ornek = null; }
    }
}
