/*
 * Cleans a short user-entered label and renders it as black glyphs into a new mipmapped
 * RenderTexture with Unity's immediate-mode GL. Yaz asks the primary font for each character at
 * size px and falls back to the second font one character at a time. It measures the run, sizes
 * the texture with a margin, draws one quad per glyph, restores the previous render target and
 * then builds mips.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dovme
{
    public static class YaziDamga
    {
        public static string Temizle(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            var sb = new System.Text.StringBuilder();
            string ham = s.Trim().TrimStart('@');
            for (int i = 0; i < ham.Length; i++)
            {
                char c = ham[i];
                if (char.IsLetterOrDigit(c) || c == '.' || c == '_' || c == ' ') sb.Append(c);
                if (sb.Length >= 14) break;
            }
            // The final Trim drops spaces kept at either end, so the result may be shorter than
            // 14.
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Returns null for empty text or when neither font has any of its characters; otherwise it
        /// creates a new texture on each call.
        /// </summary>
        public static RenderTexture Yaz(string metin, Font f, Font yedek, bool acikZemin,
                                        int px = 160)
        {
            if (string.IsNullOrEmpty(metin)) return null;
            // A missing or destroyed primary font, tested with Unity's object bool, switches to
            // the fallback.
            if (!f) f = yedek;
            // Glyphs must be requested into the font atlas before GetCharacterInfo can return
            // them.
            f.RequestCharactersInTexture(metin, px);
            if (yedek && yedek != f) yedek.RequestCharactersInTexture(metin, px);

            float yer = 0f, ust = 0f, ast = 0f;
            var glif = new List<(Font fnt, CharacterInfo c)>();
            foreach (char ch in metin)
            {
                Font use = f;
                if (!f.GetCharacterInfo(ch, out CharacterInfo ci, px))
                {
                    // A character found in neither font is neither measured nor drawn.
                    if (!yedek || !yedek.GetCharacterInfo(ch, out ci, px)) continue;
                    use = yedek;
                }
                glif.Add((use, ci));
                yer += ci.advance;
                ust = Mathf.Max(ust, ci.maxY);
                // ust and ast start at 0, so the baseline always lies within the measured height.
                ast = Mathf.Min(ast, ci.minY);
            }
            if (glif.Count == 0 || yer <= 0) return null;

            // The margin is a quarter of px. For px=160, yer=300, ust=120 and ast=-30, that gives
            // pay=40, w=380 and h=230; with acikZemin both become 380.
            float pay = px * 0.25f;
            int w = Mathf.CeilToInt(yer + pay * 2);
            int h = Mathf.CeilToInt((ust - ast) + pay * 2);
            if (acikZemin) w = h = Mathf.Max(w, h);          // kare → plan üretimi için

            var rt = new RenderTexture(w, h, 0, RenderTextureFormat.ARGB32,
                                       RenderTextureReadWrite.Linear);
            rt.name = "Yazi_Damga"; rt.wrapMode = TextureWrapMode.Clamp; rt.useMipMap = true;
            rt.autoGenerateMips = false; rt.filterMode = FilterMode.Trilinear; rt.Create();

            var onceki = RenderTexture.active;
            RenderTexture.active = rt;
            GL.Clear(true, true, acikZemin ? Color.white : new Color(0, 0, 0, 0));
            GL.PushMatrix(); GL.LoadPixelMatrix(0, w, 0, h);
            // Centres the run. With the numbers above on a 380 square, y0=(380-150)/2+30=145 is
            // the baseline.
            float x = (w - yer) * 0.5f, y0 = (h - (ust - ast)) * 0.5f - ast;
            Font bag = null;
            foreach (var (fnt, c) in glif)
            {
                // Each font has its own material, so a new quad batch starts only when the font
                // changes.
                if (fnt != bag) { if (bag) GL.End(); fnt.material.SetPass(0); GL.Begin(GL.QUADS); bag = fnt; }
                GL.Color(Color.black);
                float x0 = x + c.minX, x1 = x + c.maxX, y1 = y0 + c.minY, y2 = y0 + c.maxY;
                GL.TexCoord(c.uvBottomLeft);  GL.Vertex3(x0, y1, 0);
                GL.TexCoord(c.uvTopLeft);     GL.Vertex3(x0, y2, 0);
                GL.TexCoord(c.uvTopRight);    GL.Vertex3(x1, y2, 0);
                GL.TexCoord(c.uvBottomRight); GL.Vertex3(x1, y1, 0);
                x += c.advance;
            }
            if (bag) GL.End();
            GL.PopMatrix();
            // Restores the earlier target so that later rendering is not sent into this texture.
            RenderTexture.active = onceki;
            rt.GenerateMips();            // mip'li: en küçük LOD'da bile temiz marka
            return rt;
        }
    }
}
