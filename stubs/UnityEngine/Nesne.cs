// Unity'nin yerine geçen kütüphane (stand-in): nesne modeli, hiyerarşi, MonoBehaviour çağrıları,
// eşyordamlar, zaman ve uygulama. Motor sınıfı ev sahibinin (Sahne, testler) kareleri ilerlettiği yerdir.
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Tur = System.Type;

namespace UnityEngine
{
    public class Object
    {
        internal bool yok;
        public virtual string name { get; set; } = "";

        /// <summary>Yok edilmiş nesne null'a eşittir ve false sayılır.</summary>
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.yok;
        public static bool operator ==(Object a, Object b)
        {
            bool av = a, bv = b;
            return av && bv ? ReferenceEquals(a, b) : av == bv;
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object b ? this == b : o == null && !this;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        public static void Destroy(Object o, float t = 0f) { if (o) Motor.silinecek.Add((o, Time.time + t)); }
        /// <summary>
        /// The body is empty, unlike Unity, which marks the object to survive scene loads;
        /// Motor.Bosalt still destroys it here.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }

        public static T FindFirstObjectByType<T>() where T : Object
            => FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).FirstOrDefault();

        /// <summary>
        /// The sort mode is ignored, so InstanceID gives no ordering, unlike Unity. Results follow
        /// the order in which objects and components were added.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive inaktif, FindObjectsSortMode sira) where T : Object
            => Motor.nesneler.Where(g => g && (inaktif == FindObjectsInactive.Include || g.activeInHierarchy))
                .SelectMany(g => g.parcalar.OfType<T>()).Where(c => c).ToArray();

        internal virtual void YokEt() { yok = true; }
    }

    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> parcalar = new List<Component>();
        bool aktif = true;
        public Transform transform { get; }
        public int layer { get; set; }

        public GameObject(string ad = "New Game Object", params Tur[] turler)
        {
            name = ad;
            transform = turler.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            parcalar.Add(transform);
            Motor.nesneler.Add(this);
            foreach (var t in turler) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public bool activeSelf => aktif;
        public bool activeInHierarchy => aktif && (!transform.parent || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes: no OnEnable or OnDisable is called, unlike Unity.
        /// </summary>
        public void SetActive(bool a) { aktif = a; }

        public static GameObject Find(string ad)
            => Motor.nesneler.FirstOrDefault(g => g && g.name == ad && g.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Tur t)
        {
            var c = (Component)System.Activator.CreateInstance(t, true);
            c.gameObject = this;
            parcalar.Add(c);
            if (c is ParticleSystem) AddComponent<ParticleSystemRenderer>();
            // Awake runs at once even when the object is inactive, unlike Unity, which waits until
            // the object becomes active.
            if (c is MonoBehaviour mb) Motor.Ekle(mb);
            return c;
        }

        public T GetComponent<T>() => parcalar.Where(c => c).OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => parcalar.Where(c => c).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool inaktif = false) => GetComponentsInChildren<T>(inaktif).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool inaktif = false)
        {
            var l = new List<T>();
            Topla(transform, inaktif, l);
            return l.ToArray();
        }

        static void Topla<T>(Transform t, bool inaktif, List<T> l)
        {
            if (!inaktif && !t.gameObject.activeInHierarchy) return;
            l.AddRange(t.gameObject.GetComponents<T>());
            foreach (Transform c in t) Topla(c, inaktif, l);
        }

        internal override void YokEt()
        {
            foreach (Transform c in transform) c.gameObject.YokEt();
            foreach (var c in parcalar.ToArray()) c.YokEt();
            transform.SetParent(null, false);
            Motor.nesneler.Remove(this);
            base.YokEt();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool inaktif = false) => gameObject.GetComponentInChildren<T>(inaktif);
        public T[] GetComponentsInChildren<T>(bool inaktif = false) => gameObject.GetComponentsInChildren<T>(inaktif);

        internal override void YokEt()
        {
            if (yok) return;
            base.YokEt();
            if (this is MonoBehaviour mb) mb.Cagir("OnDestroy");
            gameObject.parcalar.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain flag: setting it calls no OnEnable or OnDisable, unlike Unity.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class Transform : Component, IEnumerable
    {
        Transform ust;
        readonly List<Transform> cocuklar = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => ust; set => SetParent(value, true); }

        /// <summary>
        /// With dunyaKalsin true, only world position and rotation are kept. localScale is left
        /// unchanged, unlike Unity, which also adjusts it to keep the world scale.
        /// </summary>
        public void SetParent(Transform p, bool dunyaKalsin = true)
        {
            Vector3 pos = position; Quaternion rot = rotation;
            ust?.cocuklar.Remove(this);
            ust = p;
            p?.cocuklar.Add(this);
            if (dunyaKalsin) { position = pos; rotation = rot; }
        }

        public Vector3 position
        {
            get => ust ? ust.TransformPoint(localPosition) : localPosition;
            set => localPosition = ust ? ust.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => ust ? ust.rotation * localRotation : localRotation;
            set => localRotation = ust ? Quaternion.Inverse(ust.rotation) * value : value;
        }

        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 forward => rotation * Vector3.forward;

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localPosition + localRotation * Vector3.Scale(localScale, p);
            return ust ? ust.TransformPoint(v) : v;
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (ust) p = ust.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        public IEnumerator GetEnumerator() => cocuklar.ToArray().GetEnumerator();
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Tur, string), MethodInfo> yontemler = new Dictionary<(Tur, string), MethodInfo>();
        internal bool basladi;

        /// <summary>Unity gibi Awake/Start/Update/LateUpdate/OnDestroy adıyla bulunup çağrılır.</summary>
        internal void Cagir(string ad)
        {
            var k = (GetType(), ad);
            if (!yontemler.TryGetValue(k, out var m))
            {
                for (var t = GetType(); m == null && t != null; t = t.BaseType)
                    m = t.GetMethod(ad, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Tur.EmptyTypes, null);
                yontemler[k] = m;
            }
            m?.Invoke(this, null);
        }

        public Coroutine StartCoroutine(IEnumerator e)
        {
            var c = new Coroutine { sahip = this };
            c.yigin.Push(e);
            Motor.Ilerlet(c);
            if (!c.bitti) Motor.rutinler.Add(c);
            return c;
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float sure; public WaitForSeconds(float s) { sure = s; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> yigin = new Stack<IEnumerator>();
        internal MonoBehaviour sahip;
        internal bool bitti, kareSonu;
        internal float bekle;
        internal int kare;
        internal Coroutine beklenen;
    }

    [System.AttributeUsage(System.AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : System.Attribute
    {
        public RuntimeInitializeLoadType loadType;
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType t = RuntimeInitializeLoadType.AfterSceneLoad) { loadType = t; }
    }
    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static int captureFramerate { get; set; }
    }

    public static class Application
    {
        /// <summary>
        /// Always true, unlike Unity, where it follows window focus.
        /// </summary>
        public static bool isFocused => true;
        public static bool runInBackground { get; set; }
        public static string persistentDataPath => System.IO.Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Dovme");
        /// <summary>Kare bitince döngü durur; kod çıkış kodu olur.</summary>
        public static void Quit(int kod = 0) { Motor.Cikis ??= kod; }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen size is fixed and follows no window, unlike Unity.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
    }

    public static class QualitySettings { public static int vSyncCount { get; set; } }

    public static class Debug
    {
        public static void Log(object o) => System.Console.WriteLine(o);
        public static void LogWarning(object o) => System.Console.WriteLine("Uyarı: " + o);
        public static void LogError(object o) => System.Console.Error.WriteLine(o);
    }

    /// <summary>
    /// Ev sahibine dönük motor: yükleme yöntemlerini çağırır, kareleri ilerletir, her şeyi boşaltır.
    /// </summary>
    public static class Motor
    {
        internal static readonly List<GameObject> nesneler = new List<GameObject>();
        internal static readonly List<MonoBehaviour> davranislar = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> rutinler = new List<Coroutine>();
        internal static readonly List<(Object o, float t)> silinecek = new List<(Object, float)>();
        static int kare;
        public static int? Cikis { get; internal set; }

        internal static void Ekle(MonoBehaviour mb) { davranislar.Add(mb); mb.Cagir("Awake"); }

        /// <summary>[RuntimeInitializeOnLoadMethod] ile işaretli yöntemleri çağırır (önce BeforeSceneLoad).</summary>
        public static void Baslat()
        {
            var l = System.AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine"))
                .SelectMany(a => a.GetTypes()).SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>())).Where(x => x.a != null)
                .OrderBy(x => x.a.loadType == RuntimeInitializeLoadType.BeforeSceneLoad ? 0 : 1).ToList();
            foreach (var (m, _) in l) m.Invoke(null, null);
        }

        /// <summary>Bir kare: Start, Update, eşyordamlar, LateUpdate, kare sonu, silmeler.</summary>
        public static void Adim(float dt)
        {
            if (Time.captureFramerate > 0) dt = 1f / Time.captureFramerate;
            kare++;
            Time.deltaTime = Time.unscaledDeltaTime = dt;
            Time.time += dt;
            var calisan = davranislar.Where(m => m && m.enabled && m.gameObject.activeInHierarchy).ToList();
            foreach (var m in calisan) if (!m.basladi && m) { m.basladi = true; m.Cagir("Start"); }
            foreach (var m in calisan) if (m && m.enabled) m.Cagir("Update");
            // Coroutines keep stepping while their owner's object is inactive and end only when
            // the owner is destroyed, unlike Unity, which stops them when the GameObject is
            // deactivated.
            foreach (var c in rutinler.ToArray())
            {
                if (c.bitti || c.kareSonu || c.kare == kare) continue;
                if (c.beklenen != null ? c.beklenen.bitti : Time.time >= c.bekle) { c.beklenen = null; Ilerlet(c); }
            }
            foreach (var m in calisan) if (m && m.enabled) m.Cagir("LateUpdate");
            foreach (var c in rutinler.Where(c => c.kareSonu).ToArray()) { c.kareSonu = false; Ilerlet(c); }
            rutinler.RemoveAll(c => c.bitti || !c.sahip);
            foreach (var s in silinecek.Where(s => s.t <= Time.time).ToArray()) { silinecek.Remove(s); if (s.o) s.o.YokEt(); }
            davranislar.RemoveAll(m => !m);
        }

        internal static void Ilerlet(Coroutine c)
        {
            c.kare = kare;
            while (c.yigin.Count > 0)
            {
                if (!c.sahip) break;
                var e = c.yigin.Peek();
                if (!e.MoveNext()) { c.yigin.Pop(); continue; }
                switch (e.Current)
                {
                    case IEnumerator ic: c.yigin.Push(ic); continue;
                    case Coroutine k: if (k.bitti) continue; c.beklenen = k; return;
                    case WaitForSeconds w: c.bekle = Time.time + w.sure; return;
                    case WaitForEndOfFrame _: c.kareSonu = true; return;
                    default: c.bekle = 0; return;
                }
            }
            c.bitti = true;
        }

        /// <summary>Application.Quit çağrılana dek gerçek zamanda saniyede 60 kare; çıkış kodunu döner.</summary>
        public static int Calistir(System.Action kareBasi = null)
        {
            var sa = Stopwatch.StartNew();
            double son = 0;
            while (Cikis == null)
            {
                kareBasi?.Invoke();
                double simdi = sa.Elapsed.TotalSeconds;
                if (Time.captureFramerate <= 0 && simdi < son + 1 / 60.0)
                {
                    System.Threading.Thread.Sleep(System.TimeSpan.FromSeconds(son + 1 / 60.0 - simdi));
                    simdi = sa.Elapsed.TotalSeconds;
                }
                Adim((float)System.Math.Min(simdi - son, 1 / 3.0));
                son = simdi;
            }
            return Cikis.Value;
        }

        /// <summary>Tüm nesneleri yok eder, zamanı ve çıkışı sıfırlar (testler arası).</summary>
        public static void Bosalt()
        {
            foreach (var g in nesneler.ToArray()) if (g && !g.transform.parent) g.YokEt();
            nesneler.Clear(); davranislar.Clear(); rutinler.Clear(); silinecek.Clear();
            Time.time = 0; Time.captureFramerate = 0; kare = 0; Cikis = null;
            RenderTexture.active = null;
        }
    }
}
