// Unity oynatıcısının oyun sahnesini yüklemesinin yerine geçen ev sahibi (stand-in). Motor sahnesi
// yazılmaz: kodun adıyla aradığı nesneler burada düz şekillerle kurulur, yükleme yöntemleri çağrılır
// ve Application.Quit'e kadar gerçek zamanda saniyede 60 kare çalışılır. Standart girdideki her satır
// aygıtları ayarlar: "fare X Y", "sol bas|birak", "tus space|a|d|w|s|left|right|up|down bas|birak",
// "dokun X Y", "dokun birak".
using System.Collections.Concurrent;
using System.Threading;
using Dovme;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Kur builds the scene before Motor starts: fresh Mouse, Keyboard and Touchscreen devices, the
/// camera, two PlanNoktasi points aimed with LookRotation, the customer with its skin mesh and
/// bones, and the tool objects, whose boxes all share one cached unit-cube mesh. Silindir and
/// Dovmeler use the same R, ALT and UST, so tattoo shapes placed in metres of arc and height land
/// on the matching UVs of the skin cylinder. Standard input is read on a background thread into a
/// concurrent queue, and the callback passed to Motor.Calistir drains that queue through Girdi, so
/// input lines reach the devices only inside that callback. Girdi drops lines of fewer than two
/// words, but a number that cannot be parsed makes float.Parse throw.
/// </summary>
public static class Sahne
{
    static int Main()
    {
        Kur();
        var satirlar = new ConcurrentQueue<string>();
        new Thread(() => { string s; while ((s = System.Console.ReadLine()) != null) satirlar.Enqueue(s); }) { IsBackground = true }.Start();
        Motor.Baslat();
        return Motor.Calistir(() => { while (satirlar.TryDequeue(out var s)) Girdi(s); });
    }

    /// <summary>Bir girdi satırını aygıtlara uygular.</summary>
    public static void Girdi(string satir)
    {
        var k = satir.Trim().Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        if (k.Length < 2) return;
        float Sayi(int i) => float.Parse(k[i], System.Globalization.CultureInfo.InvariantCulture);
        var dokunma = Touchscreen.current.primaryTouch;
        if (k[0] == "fare" && k.Length == 3) Mouse.current.position.Deger = new Vector2(Sayi(1), Sayi(2));
        else if (k[0] == "sol") Mouse.current.leftButton.isPressed = k[1] == "bas";
        else if (k[0] == "tus" && k.Length == 3) Keyboard.current.Tus(k[1]).isPressed = k[2] == "bas";
        else if (k[0] == "dokun" && k.Length == 3) { dokunma.position.Deger = new Vector2(Sayi(1), Sayi(2)); dokunma.press.isPressed = true; }
        else if (k[0] == "dokun") dokunma.press.isPressed = false;
    }

    /// <summary>
    /// Müşteri (deri silindiri 6. katmanda, spine_03 ve head kemikleri, kodla boyanmış dövmeler),
    /// kamera ve plan noktaları, lazer tabancası ve cihazı, aletler.
    /// </summary>
    public static void Kur()
    {
        Mouse.current = new Mouse(); Keyboard.current = new Keyboard(); Touchscreen.current = new Touchscreen();
        Mouse.current.position.Deger = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);

        var kam = new GameObject("Oyun_Kamerasi").AddComponent<Camera>();
        kam.transform.position = new Vector3(0f, 1.5f, -1f);
        kam.focalLength = 20f;
        Plan("Plan_Yakin", new Vector3(0.12f, 1.42f, -0.62f), new Vector3(0f, 1.36f, -0.22f), 35f);
        Plan("Plan_Genis", new Vector3(-0.7f, 1.7f, -1.7f), new Vector3(0f, 1.4f, 0f), 18f);

        var musteri = new GameObject("Musteri");
        var deri = new GameObject("Deri");
        deri.transform.SetParent(musteri.transform, false);
        deri.layer = 6;
        deri.AddComponent<MeshFilter>().sharedMesh = Silindir(R, ALT, UST, 96, 16);
        var db = musteri.AddComponent<DeriBoyasi>();
        db.deri = deri.AddComponent<MeshRenderer>();
        db.dovme = Dovmeler();
        var omurga = new GameObject("spine_03").transform;
        omurga.SetParent(musteri.transform, false);
        omurga.localPosition = new Vector3(0f, 1.4f, 0f);
        var kafa = new GameObject("head").transform;
        kafa.SetParent(omurga, false);
        kafa.localPosition = new Vector3(0f, 0.22f, -0.12f);

        var lazer = new GameObject("Lazer_Tabanca").transform;
        lazer.position = new Vector3(0.32f, 1.25f, -0.55f);
        Kutu("LT_Arka_Kapak", lazer, new Vector3(0f, 0f, -0.06f), new Vector3(0.03f, 0.03f, 0.01f));
        Kutu("LT_Kabza_Dip", lazer, new Vector3(0f, -0.06f, -0.03f), new Vector3(0.02f, 0.01f, 0.02f));
        Kutu("LT_Lens", lazer, new Vector3(0f, 0f, 0.06f), new Vector3(0.015f, 0.015f, 0.005f));
        Kutu("LT_Durum_Halkasi", lazer, new Vector3(0f, 0.02f, -0.02f), new Vector3(0.02f, 0.004f, 0.02f));
        var tetik = Kutu("LT_Tetik_Kok", lazer, new Vector3(0f, -0.025f, 0f), new Vector3(0.005f, 0.015f, 0.005f)).AddComponent<Animation>();
        tetik.clip = Klip("Tetik_Cek", 0.15f);
        Kutu("LT_Kablo", lazer, new Vector3(0f, -0.07f, -0.03f), new Vector3(0.008f, 0.02f, 0.008f))
            .GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        var cihaz = new GameObject("Lazer_Cihaz").transform;
        Kutu("LC_On_Panel", cihaz, new Vector3(0.5f, 0.95f, -0.3f), new Vector3(0.2f, 0.12f, 0.02f));

        var aletler = new GameObject("Aletler").transform;
        var dt = new GameObject("Dovme_Tabanca").transform;
        dt.SetParent(aletler, false);
        dt.localPosition = new Vector3(-0.35f, 1.05f, -0.45f);
        Kutu("DT_Tup", dt, new Vector3(0f, 0f, -0.05f), new Vector3(0.015f, 0.015f, 0.05f));
        Kutu("DT_Cerceve_Arka", dt, new Vector3(0f, 0.03f, -0.02f), new Vector3(0.03f, 0.02f, 0.01f));
        Kutu("DT_Kablo_1", dt, new Vector3(0f, -0.02f, -0.08f), new Vector3(0.006f, 0.006f, 0.04f));
        Kutu("Sunger", aletler, new Vector3(-0.42f, 0.98f, -0.3f), new Vector3(0.08f, 0.04f, 0.05f));
        var tavan = Kutu("Tavan_Lazer", aletler, new Vector3(0f, 2.1f, -0.25f), new Vector3(0.1f, 0.05f, 0.1f));
        var bas = Kutu("TL_Bas", tavan.transform, new Vector3(0f, -0.05f, 0f), new Vector3(0.06f, 0.05f, 0.06f));
        Kutu("TL_Mercek", bas.transform, new Vector3(0f, -0.03f, 0f), new Vector3(0.02f, 0.005f, 0.02f));
        tavan.AddComponent<Animation>().clip = Klip("TL_Indir", 1.2f);
        Kutu("Su_Surahi", aletler, new Vector3(0.42f, 0.98f, -0.3f), new Vector3(0.07f, 0.14f, 0.07f));
    }

    const float R = 0.22f, ALT = 1.0f, UST = 1.8f;

    static void Plan(string ad, Vector3 p, Vector3 hedef, float lens)
    {
        var g = new GameObject(ad);
        g.transform.SetPositionAndRotation(p, Quaternion.LookRotation(hedef - p));
        g.AddComponent<PlanNoktasi>().lens = lens;
    }

    static AnimationClip Klip(string ad, float uzunluk)
    {
        var k = new AnimationClip { name = ad };
        k.SetCurve("", typeof(Transform), "localPosition.y", AnimationCurve.Linear(0f, 0f, uzunluk, 1f));
        return k;
    }

    static Mesh kup;

    /// <summary>Yerel konumunda, boyut ölçeğinde düz bir kutu (birim küp ağı).</summary>
    static GameObject Kutu(string ad, Transform ust, Vector3 yerel, Vector3 boyut)
    {
        if (!kup)
        {
            var v = new Vector3[8];
            for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
            kup = new Mesh { vertices = v, triangles = new[] { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5, 0, 1, 5, 0, 5, 4, 2, 6, 7, 2, 7, 3 } };
        }
        var g = new GameObject(ad);
        g.transform.SetParent(ust, false);
        g.transform.localPosition = yerel;
        g.transform.localScale = boyut;
        g.AddComponent<MeshFilter>().sharedMesh = kup;
        g.AddComponent<MeshRenderer>();
        return g;
    }

    /// <summary>
    /// Dikey silindir: u çevre boyunca (u = 0.5 kameraya, -z'ye bakar), v yükseklik boyunca; dışa
    /// bakan normaller, dışarıdan saat yönünde üçgenler.
    /// </summary>
    static Mesh Silindir(float r, float alt, float ust, int dilim, int kat)
    {
        var v = new Vector3[(dilim + 1) * (kat + 1)];
        var n = new Vector3[v.Length];
        var uv = new Vector2[v.Length];
        for (int j = 0; j <= kat; j++)
            for (int i = 0; i <= dilim; i++)
            {
                float a = 2f * Mathf.PI * i / dilim;
                int k = j * (dilim + 1) + i;
                n[k] = new Vector3(-Mathf.Sin(a), 0f, Mathf.Cos(a));
                v[k] = n[k] * r + Vector3.up * Mathf.Lerp(alt, ust, (float)j / kat);
                uv[k] = new Vector2((float)i / dilim, (float)j / kat);
            }
        var t = new int[dilim * kat * 6];
        int s = 0;
        for (int j = 0; j < kat; j++)
            for (int i = 0; i < dilim; i++)
            {
                int a = j * (dilim + 1) + i, b = a + 1, c = a + dilim + 1, d = c + 1;
                t[s++] = a; t[s++] = c; t[s++] = d;
                t[s++] = a; t[s++] = d; t[s++] = b;
            }
        return new Mesh { vertices = v, normals = n, uv = uv, triangles = t };
    }

    /// <summary>
    /// Müşterinin dövmeleri derinin UV'sinde, kameraya bakan yüzde düz dolu şekiller: bir daire, bir
    /// dikdörtgen, bir üçgen. Konumlar metre cinsinden (çevre boyunca yay, yükseklik).
    /// </summary>
    static Texture2D Dovmeler()
    {
        const int B = 256;
        var t = new Texture2D(B, B);
        var renk = new Color(0.1f, 0.12f, 0.3f, 1f);
        for (int y = 0; y < B; y++)
            for (int x = 0; x < B; x++)
            {
                float s = ((x + 0.5f) / B - 0.5f) * 2f * Mathf.PI * R, h = Mathf.Lerp(ALT, UST, (y + 0.5f) / B);
                bool daire = new Vector2(s + 0.045f, h - 1.40f).sqrMagnitude < 0.032f * 0.032f;
                bool dortgen = Mathf.Abs(s - 0.05f) < 0.035f && Mathf.Abs(h - 1.32f) < 0.0125f;
                bool ucgen = h > 1.28f && h < 1.32f && Mathf.Abs(s + 0.06f) < (1.32f - h) * 0.6f;
                t.SetPixel(x, y, daire || dortgen || ucgen ? renk : new Color(0f, 0f, 0f, 0f));
            }
        t.Apply();
        return t;
    }
}
