/*
 * ToHSV and ToRGB convert between this form and Color, carrying alpha through unchanged. ToRGB
 * keeps only hue's fractional part, so hues outside 0..1 wrap round.
 */
using UnityEngine;

/// <summary>
/// A colour as hue, saturation and value (each 0..1) with alpha
/// </summary>
public struct HSVColor {
    public float h;
    public float s;
    public float v;
    public float a;

    public HSVColor(float h, float s, float v, float a) {
        this.h = h;
        this.s = s;
        this.v = v;
        this.a = a;
    }

    public static HSVColor ToHSV(Color color) {
        float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
        float min = Mathf.Min(color.r, Mathf.Min(color.g, color.b));
        float delta = max - min;

        float hue = 0;
        // A grey has delta 0, which leaves both hue and saturation at 0.
        if (delta > 0) {
            if (max == color.r) {
                hue = (color.g - color.b) / delta;
            } else if (max == color.g) {
                hue = 2 + (color.b - color.r) / delta;
            } else {
                hue = 4 + (color.r - color.g) / delta;
            }
            // The sectors put red at 0, green at 2 and blue at 4 before scaling to 0..1. Pure blue
            // gives 4/6 ≈ 0.667, and a negative red-side hue wraps up by one.
            hue /= 6;
            if (hue < 0) {
                hue += 1;
            }
        }

        return new HSVColor(hue, max > 0 ? delta / max : 0, max, color.a);
    }

    public Color ToRGB() {
        // i is the sector and f is the fraction into it. For example, h = 0.25 gives sector 1.5, i
        // = 1 and f = 0.5, so case 1 returns (q, v, p).
        float sector = (h - Mathf.Floor(h)) * 6;
        int i = (int)Mathf.Floor(sector);
        float f = sector - i;
        float p = v * (1 - s);
        float q = v * (1 - s * f);
        float t = v * (1 - s * (1 - f));

        switch (i % 6) {
            case 0: return new Color(v, t, p, a);
            case 1: return new Color(q, v, p, a);
            case 2: return new Color(p, v, t, a);
            case 3: return new Color(p, q, v, a);
            case 4: return new Color(t, p, v, a);
            default: return new Color(v, p, q, a);
        }
    }
}
