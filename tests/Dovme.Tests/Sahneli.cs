using Dovme;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Her test için Sahne'yi kurar, yükleme yöntemlerini çağırır ve bir kare çalıştırır.</summary>
public abstract class Sahneli : System.IDisposable
{
    protected Oyun Oyun => Oyun.Ornek;
    protected DovmeMaske Maske => Oyun.Maske;
    protected Lazer Lazer => Oyun.AnaLazer;

    protected Sahneli()
    {
        Motor.Bosalt();
        Sahne.Kur();
        Motor.Baslat();
        Kare(1);
    }

    public void Dispose() => Motor.Bosalt();

    protected static void Kare(int n) { for (int i = 0; i < n; i++) Motor.Adim(1f / 60f); }
    protected static void Sure(float sn) => Kare(Mathf.CeilToInt(sn * 60f));

    /// <summary>Menüyü kapatır, fareyi dünya noktasının ekran yerine koyar ve sol tuşu basar.</summary>
    protected void Atesle(Vector3 p)
    {
        Arayuz.Ornek.TestHazir();
        var e = Oyun.Kamera.WorldToScreenPoint(p);
        Sahne.Girdi(System.FormattableString.Invariant($"fare {e.x} {e.y}"));
        Sahne.Girdi("sol bas");
    }
}
