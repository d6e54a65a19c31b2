// Unity'nin yerine geçen kütüphane (stand-in): kamera izdüşümü, ağlar, ışın atışı, gerçek pikselli
// dokular, GL dörtgenleri, kaynaklar ve ekran görüntüsü. Hiçbir şey ekrana çizilmez.
using System;
using System.IO;
using System.Linq;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    /// <summary>
    /// Camera maps between world and screen with a pinhole model, using tan(fieldOfView/2) as the
    /// half-height and stretching the width by the aspect ratio of Screen. A Mesh keeps its bounds
    /// in step with its triangles, Renderer.bounds carries the eight corners of those bounds into
    /// world space, and Physics.Raycast tests every triangle of each enabled MeshCollider on the
    /// given layers. Textures hold real pixels, starting from the bottom row, so GL quads, Clear,
    /// ReadPixels, image loading and PNG or JPG encoding all work on the same arrays, and
    /// RenderTexture.active picks the target.
    /// </summary>
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        /// <summary>24 mm sensör yüksekliğiyle: fov = 2·atan(12 / odak).</summary>
        public float focalLength
        {
            get => 12f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            set => fieldOfView = 2f * Mathf.Atan(12f / value) * Mathf.Rad2Deg;
        }
        float Yari => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        float En => (float)Screen.width / Screen.height;

        public Ray ScreenPointToRay(Vector3 p)
        {
            var d = new Vector3((p.x / Screen.width * 2f - 1f) * Yari * En, (p.y / Screen.height * 2f - 1f) * Yari, 1f);
            // The ray starts at the camera position, whereas Unity starts it on the near clip
            // plane.
            return new Ray(transform.position, transform.rotation * d);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3((l.x / l.z / (Yari * En) + 1f) * 0.5f * Screen.width,
                               (l.y / l.z / Yari + 1f) * 0.5f * Screen.height, l.z);
        }
    }

    public class Mesh : Object
    {
        int[] ucgen = new int[0];
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; }
        public Vector2[] uv { get; set; }
        /// <summary>Üçgenler atanınca sınırlar yeniden hesaplanır.</summary>
        public int[] triangles { get => ucgen; set { ucgen = value; RecalculateBounds(); } }
        public Bounds bounds { get; private set; }
        public void MarkDynamic() { }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            Vector3 a = vertices[0], b = a;
            foreach (var v in vertices)
            {
                a = new Vector3(Mathf.Min(a.x, v.x), Mathf.Min(a.y, v.y), Mathf.Min(a.z, v.z));
                b = new Vector3(Mathf.Max(b.x, v.x), Mathf.Max(b.y, v.y), Mathf.Max(b.z, v.z));
            }
            bounds = new Bounds((a + b) * 0.5f, b - a);
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        MaterialPropertyBlock blok;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; }

        /// <summary>Ağın sınırlarının dünya uzayındaki eksen hizalı kutusu.</summary>
        public Bounds bounds
        {
            get
            {
                var m = GetComponent<MeshFilter>()?.sharedMesh;
                if (!m) return new Bounds(transform.position, Vector3.zero);
                Bounds y = m.bounds;
                var k = Enumerable.Range(0, 8).Select(i => transform.TransformPoint(y.center + Vector3.Scale(y.extents,
                    new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)))).ToArray();
                var a = new Vector3(k.Min(v => v.x), k.Min(v => v.y), k.Min(v => v.z));
                var b = new Vector3(k.Max(v => v.x), k.Max(v => v.y), k.Max(v => v.z));
                return new Bounds((a + b) * 0.5f, b - a);
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock b) { b.degerler.Clear(); if (blok != null) foreach (var d in blok.degerler) b.degerler[d.Key] = d.Value; }
        public void SetPropertyBlock(MaterialPropertyBlock b) { blok = new MaterialPropertyBlock(); foreach (var d in b.degerler) blok.degerler[d.Key] = d.Value; }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] noktalar = new Vector3[0];
        public int positionCount { get => noktalar.Length; set => Array.Resize(ref noktalar, value); }
        public bool useWorldSpace { get; set; }
        public float widthMultiplier { get; set; }
        public int numCapVertices { get; set; }
        public Color startColor { get; set; }
        public Color endColor { get; set; }
        public void SetPosition(int i, Vector3 p) => noktalar[i] = p;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Vector2 textureCoord { get; set; }
    }

    public static class Physics
    {
        public static bool Raycast(Ray r, out RaycastHit hit, float uzaklik, int katman, QueryTriggerInteraction q)
            => Raycast(r.origin, r.direction, out hit, uzaklik, katman);

        /// <summary>Katmandaki MeshCollider üçgenlerine; en yakın ön yüz isabeti, UV ağırlık merkeziyle.</summary>
        public static bool Raycast(Vector3 o, Vector3 d, out RaycastHit hit, float uzaklik, int katman)
        {
            hit = default;
            d = d.normalized;
            bool var = false;
            foreach (var mc in Object.FindObjectsByType<MeshCollider>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            {
                var m = mc.sharedMesh;
                if (!mc.enabled || !m || (katman & (1 << mc.gameObject.layer)) == 0) continue;
                Transform t = mc.transform;
                Vector3[] v = m.vertices; int[] tr = m.triangles; Vector2[] uv = m.uv;
                // yerel uzaydaki ışın; d dünya birimi olduğundan mesafe dünya biriminde kalır
                Vector3 lo = t.InverseTransformPoint(o), ld = t.InverseTransformPoint(o + d) - lo;
                for (int i = 0; i + 2 < tr.Length; i += 3)
                {
                    Vector3 a = v[tr[i]], e1 = v[tr[i + 1]] - a, e2 = v[tr[i + 2]] - a;
                    Vector3 p = Vector3.Cross(ld, e2);
                    float det = Vector3.Dot(e1, p);
                    if (Mathf.Abs(det) < 1e-12f) continue;
                    Vector3 s = lo - a, q = Vector3.Cross(s, e1);
                    float u = Vector3.Dot(s, p) / det, w = Vector3.Dot(ld, q) / det, mesafe = Vector3.Dot(e2, q) / det;
                    if (u < 0 || w < 0 || u + w > 1 || mesafe < 0 || mesafe >= uzaklik) continue;
                    Vector3 wa = t.TransformPoint(a);
                    Vector3 n = Vector3.Cross(t.TransformPoint(a + e1) - wa, t.TransformPoint(a + e2) - wa).normalized;
                    if (Vector3.Dot(n, d) >= 0) continue;   // arka yüz
                    uzaklik = mesafe; var = true;
                    hit = new RaycastHit { point = o + d * mesafe, normal = n, distance = mesafe };
                    if (uv != null && uv.Length == v.Length)
                        hit.textureCoord = uv[tr[i]] * (1 - u - w) + uv[tr[i + 1]] * u + uv[tr[i + 2]] * w;
                }
            }
            return var;
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader, even an unknown one, whereas Unity's Shader.Find returns
        /// null when no shader has that name.
        /// </summary>
        public static Shader Find(string ad) => new Shader { name = ad };
    }

    public class Material : Object
    {
        public Material(Shader s) { name = s ? s.name : ""; }
        public bool SetPass(int gecis) => true;
    }

    public class MaterialPropertyBlock
    {
        internal readonly System.Collections.Generic.Dictionary<string, object> degerler = new System.Collections.Generic.Dictionary<string, object>();
        public void SetColor(string ad, Color c) => degerler[ad] = c;
        public void SetTexture(string ad, Texture t) => degerler[ad] = t;
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum RenderTextureFormat { ARGB32 }
    public enum RenderTextureReadWrite { Default, Linear }

    /// <summary>Pikseller satır satır, alt satırdan başlayarak tutulur.</summary>
    public class Texture : Object
    {
        internal Color[] piksel = new Color[0];
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }

        protected void Boyutla(int w, int h) { width = w; height = h; piksel = new Color[w * h]; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int w, int h) { Boyutla(w, h); }
        public Texture2D(int w, int h, TextureFormat f, bool mip) { Boyutla(w, h); }

        public Color GetPixel(int x, int y) => piksel[Sinir(y, height) * width + Sinir(x, width)];
        public void SetPixel(int x, int y, Color c) => piksel[y * width + x] = c;
        public void SetPixels(Color[] c) => Array.Copy(c, piksel, piksel.Length);
        public void Apply() { }

        int Sinir(int i, int n) => wrapMode == TextureWrapMode.Repeat ? ((i % n) + n) % n : Mathf.Clamp(i, 0, n - 1);

        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * width - 0.5f, y = v * height - 0.5f;
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            return Color.Lerp(Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx),
                              Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx), fy);
        }

        /// <summary>Etkin RenderTexture'dan okur; etkin doku yoksa ekrandan (boş) okur.</summary>
        public void ReadPixels(Rect r, int hx, int hy)
        {
            var k = RenderTexture.active;
            for (int y = 0; y < (int)r.height; y++)
                for (int x = 0; x < (int)r.width; x++)
                {
                    int sx = (int)r.x + x, sy = (int)r.y + y, dx = hx + x, dy = hy + y;
                    if (dx < 0 || dy < 0 || dx >= width || dy >= height) continue;
                    piksel[dy * width + dx] = k && sx < k.width && sy < k.height ? k.piksel[sy * k.width + sx] : new Color(0, 0, 0, 1);
                }
        }

        public bool LoadImage(byte[] veri)
        {
            ImageResult g;
            try { g = ImageResult.FromMemory(veri, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            Boyutla(g.Width, g.Height);
            for (int i = 0; i < piksel.Length; i++)
            {
                int x = i % width, y = height - 1 - i / width, k = (y * width + x) * 4;
                piksel[i] = new Color(g.Data[k] / 255f, g.Data[k + 1] / 255f, g.Data[k + 2] / 255f, g.Data[k + 3] / 255f);
            }
            return true;
        }

        byte[] Baytlar()
        {
            var b = new byte[piksel.Length * 4];
            for (int i = 0; i < piksel.Length; i++)
            {
                Color c = piksel[(height - 1 - i / width) * width + i % width];
                b[i * 4] = (byte)(Mathf.Clamp01(c.r) * 255 + 0.5f); b[i * 4 + 1] = (byte)(Mathf.Clamp01(c.g) * 255 + 0.5f);
                b[i * 4 + 2] = (byte)(Mathf.Clamp01(c.b) * 255 + 0.5f); b[i * 4 + 3] = (byte)(Mathf.Clamp01(c.a) * 255 + 0.5f);
            }
            return b;
        }

        public byte[] EncodeToPNG()
        {
            using var m = new MemoryStream();
            new ImageWriter().WritePng(Baytlar(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, m);
            return m.ToArray();
        }

        public byte[] EncodeToJPG(int kalite)
        {
            using var m = new MemoryStream();
            new ImageWriter().WriteJpg(Baytlar(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, m, kalite);
            return m.ToArray();
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTexture(int w, int h, int derinlik, RenderTextureFormat f, RenderTextureReadWrite rw) { Boyutla(w, h); }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
        /// <summary>
        /// Create always succeeds and Release keeps the pixels, whereas in Unity Release frees the
        /// texture's memory.
        /// </summary>
        public bool Create() => true;
        public void Release() { }
        public void GenerateMips() { }
    }

    /// <summary>Etkin RenderTexture'a çizer: Clear doldurur, dörtgenler GL.Color ile dolar (doku örneklenmez).</summary>
    public static class GL
    {
        public const int QUADS = 7;
        static readonly System.Collections.Generic.List<Vector3> kose = new System.Collections.Generic.List<Vector3>();
        static Color renk = UnityEngine.Color.white;

        public static void Clear(bool derinlik, bool renkTemizle, Color c) { if (RenderTexture.active) Array.Fill(RenderTexture.active.piksel, c); }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        /// <summary>Köşeler zaten piksel biriminde verilir.</summary>
        public static void LoadPixelMatrix(float sol, float sag, float alt, float ust) { }
        public static void Begin(int tur) => kose.Clear();
        public static void End() => kose.Clear();
        public static void Color(Color c) => renk = c;
        public static void TexCoord(Vector3 t) { }

        /// <summary>
        /// The primitive mode is ignored: every group of four vertices fills its rounded
        /// axis-aligned bounding box, clipped to the target, whatever its shape, whereas Unity
        /// draws the actual quads, or lines for the line modes. For example, corners with x from
        /// 10.4 to 20.6 fill columns 10 to 20.
        /// </summary>
        public static void Vertex3(float x, float y, float z)
        {
            kose.Add(new Vector3(x, y, z));
            var rt = RenderTexture.active;
            if (kose.Count < 4) return;
            if (rt)
            {
                int x0 = Mathf.Max(0, Mathf.RoundToInt(kose.Min(k => k.x))), x1 = Mathf.Min(rt.width, Mathf.RoundToInt(kose.Max(k => k.x)));
                int y0 = Mathf.Max(0, Mathf.RoundToInt(kose.Min(k => k.y))), y1 = Mathf.Min(rt.height, Mathf.RoundToInt(kose.Max(k => k.y)));
                for (int py = y0; py < y1; py++)
                    for (int px = x0; px < x1; px++) rt.piksel[py * rt.width + px] = renk;
            }
            kose.Clear();
        }
    }

    public struct CharacterInfo
    {
        public int advance, minX, maxX, minY, maxY;
        public Vector2 uvBottomLeft, uvTopLeft, uvTopRight, uvBottomRight;
    }

    /// <summary>Yerleşik yazı tipi: her karakter sabit ilerlemeli düz bir kutu.</summary>
    public class Font : Object
    {
        public Material material { get; } = new Material(null);
        public void RequestCharactersInTexture(string s, int boy) { }

        public bool GetCharacterInfo(char c, out CharacterInfo ci, int boy)
        {
            // The uv corners stay zero, while Unity fills them with the glyph's place in the font
            // atlas.
            ci = new CharacterInfo { advance = Mathf.RoundToInt(boy * 0.6f), minX = Mathf.RoundToInt(boy * 0.06f),
                maxX = Mathf.RoundToInt(boy * 0.54f), minY = 0, maxY = Mathf.RoundToInt(boy * 0.7f) };
            return true;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string s) { text = s; }
        public string text { get; }
    }

    /// <summary>Programın yanındaki Resources/ klasöründen: .png → Texture2D, .json/.txt → TextAsset; yoksa null.</summary>
    public static class Resources
    {
        public static T Load<T>(string yol) where T : Object
        {
            string k = Path.Combine(AppContext.BaseDirectory, "Resources", yol);
            Object o = null;
            if (typeof(T) == typeof(Texture2D) && File.Exists(k + ".png"))
            {
                var t = new Texture2D(2, 2);
                if (t.LoadImage(File.ReadAllBytes(k + ".png"))) o = t;
            }
            if (typeof(T) == typeof(TextAsset))
                foreach (var u in new[] { ".json", ".txt" })
                    if (o == null && File.Exists(k + u)) o = new TextAsset(File.ReadAllText(k + u));
            if (o != null) o.name = Path.GetFileName(yol);
            return o as T;
        }

        public static T GetBuiltinResource<T>(string ad) where T : Object
            => typeof(T) == typeof(Font) ? new Font { name = ad } as T : null;
    }

    /// <summary>Çizim olmadığından ekran görüntüsü ekran boyutunda × büyütme kadar boş bir resimdir.</summary>
    public static class ScreenCapture
    {
        /// <summary>
        /// The file is written at once, whereas Unity captures the screen at the end of the frame
        /// and writes the file after that.
        /// </summary>
        public static void CaptureScreenshot(string dosya, int buyut = 1)
            => File.WriteAllBytes(dosya, CaptureScreenshotAsTexture(buyut).EncodeToPNG());

        public static Texture2D CaptureScreenshotAsTexture(int buyut = 1)
        {
            var t = new Texture2D(Screen.width * buyut, Screen.height * buyut);
            t.ReadPixels(new Rect(0, 0, t.width, t.height), 0, 0);
            return t;
        }
    }

    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public LightType type { get; set; }
        public float range { get; set; }
        public float intensity { get; set; }
        public Color color { get; set; }
        public LightShadows shadows { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalAdditionalLightData : Behaviour { }
}
