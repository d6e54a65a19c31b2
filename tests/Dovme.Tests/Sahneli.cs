/*
 * Builds a fresh scene for every test: it redirects Console.Out into Cikti, clears the engine,
 * builds and starts the scene and runs one frame. The engine, the scene singletons and Console are
 * shared by all tests, so the assembly attribute turns off parallel runs. The helpers move time in
 * fixed 1/60 s frames and feed the mouse and buttons through Sahne.Girdi.
 */
using System;
using System.Linq;
using Dovme;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Her test için Sahne'yi kurar, yükleme yöntemlerini çağırır ve bir kare çalıştırır.</summary>
public abstract class Sahneli : IDisposable
{
    protected Oyun Oyun => Oyun.Ornek;
    protected DovmeMaske Maske => Oyun.Maske;
    protected Lazer Lazer => Oyun.AnaLazer;
    protected readonly System.IO.StringWriter Cikti = new System.IO.StringWriter();
    /// <summary>
    /// Read during field initialisation, before the constructor redirects output, so Dispose can
    /// restore the real writer.
    /// </summary>
    readonly System.IO.TextWriter eskiCikti = Console.Out;

    protected Sahneli()
    {
        Console.SetOut(Cikti);
        Motor.Bosalt();
        Sahne.Kur();
        Motor.Baslat();
        Kare(1);
    }

    public void Dispose() { Motor.Bosalt(); Console.SetOut(eskiCikti); }

    protected static void Kare(int n) { for (int i = 0; i < n; i++) Motor.Adim(1f / 60f); }
    /// <summary>
    /// Rounds up: 4.1 s becomes 246 frames.
    /// </summary>
    protected static void Sure(float sn) => Kare(Mathf.CeilToInt(sn * 60f));

    /// <summary>Koşul sağlanana ya da süre dolana dek kare çalıştırır (gerçek zamanda bekleyerek).</summary>
    protected static bool Bekle(Func<bool> kosul, float sn, bool gercek = false)
    {
        // At most sn × 60 frames, checking before each frame and once more after the last.
        for (float t = 0; t < sn; t += 1f / 60f)
        {
            if (kosul()) return true;
            // The 16 ms sleep gives background network work real time between frames.
            if (gercek) System.Threading.Thread.Sleep(16);
            Kare(1);
        }
        return kosul();
    }

    /// <summary>Menüyü kapatır, fareyi dünya noktasının ekran yerine koyar ve sol tuşu basar.</summary>
    protected void Atesle(Vector3 p)
    {
        Arayuz.Ornek.TestHazir();
        Fare(p);
        Sahne.Girdi("sol bas");
    }

    protected void Fare(Vector3 p)
    {
        var e = Oyun.Kamera.WorldToScreenPoint(p);
        // Invariant formatting keeps a dot as the decimal separator whatever the current culture.
        Sahne.Girdi(FormattableString.Invariant($"fare {e.x} {e.y}"));
    }

    /// <summary>Tüm mürekkebi oyunun kendi fırçasıyla hedef orana getirir.</summary>
    protected void Oran(float hedef) => Maske.Carp(Maske.Merkez, 100f, hedef / Maske.Oran, 1f, 1f);

    protected float MurekkepIn(Vector3 p, Vector3 n) { Maske.UV(p, n, out var uv); return Maske.Murekkep(uv); }

    /// <summary>
    /// Picks one of the three most inked regions, at least 6 cm apart and with ink of 0.5 or more.
    /// </summary>
    protected DovmeMaske.Nokta Murekkepli(int i = 0) => Maske.MurekkepliBolgeler(Oyun.Kamera, 3, 0.06f, 0.5f)[i];

    protected static string[] Yazilar()
        => UnityEngine.Object.FindObjectsByType<UnityEngine.UI.Text>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
            .Select(t => t.text).ToArray();

    /// <summary>
    /// Twice the arccos of the absolute dot product; Abs treats q and −q as the same rotation, and
    /// Min keeps rounding from pushing the argument above 1.
    /// </summary>
    protected static float Aci(Quaternion a, Quaternion b)
        => 2f * Mathf.Rad2Deg * (float)Math.Acos(Math.Min(1f, Math.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w)));
}
