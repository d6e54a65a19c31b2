using Dovme;
using UnityEngine;
using Xunit;

/// <summary>Her iş için bir kısa test, oyunun kendi yolundan.</summary>
public class IsTestleri : Sahneli
{
    [Fact]
    public void J1_SahneYuklenince_OyunMaskeLazerEylemVeArayuzKurulur()
    {
        Assert.True(Maske.Hazir);
        Assert.True(Lazer && HediyeEylem.Ornek && Arayuz.Ornek);
        Assert.Equal(20f * 1.3f, Oyun.Kamera.focalLength, 2);
        Assert.Equal(0.54f, Oyun.Kamera.WorldToScreenPoint(Oyun.Kafa.position).y / Screen.height, 2);
    }
}
