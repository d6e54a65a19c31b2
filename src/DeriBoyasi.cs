using UnityEngine;

namespace Dovme
{
    /// <summary>
    /// Müşterinin derisi. Sahne kurar: deri renderer'ı ve müşterinin dövme resmi (derinin UV'sinde,
    /// alfa = mürekkep).
    /// </summary>
    public class DeriBoyasi : MonoBehaviour
    {
        public Renderer deri;
        public Texture2D dovme;
    }
}
