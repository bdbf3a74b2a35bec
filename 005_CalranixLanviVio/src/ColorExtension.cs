/*
 * Extension methods on the XNA Color: two channel-wise multiply blends that treat color2 as a 0 to
 * 1 tint per channel, and a check for equal RGB channels.
 */
using Microsoft.Xna.Framework;
using ConvertColor = Microsoft.Xna.Framework.Color;

namespace Calranix.LanviVio
{
    public static class ColorExtension
    {
        /// <summary>
        /// Multiplies each channel, alpha included, by color2's channel over 255 and truncates. R
        /// 200 with tint R 128 gives (byte)(200 * 0.50196) = 100.
        /// </summary>
        public static ConvertColor Shade(this ConvertColor color1, ConvertColor color2)
        {
            // White color does not shade color - it returns color1 instead
            if (color2 != ConvertColor.White)
            {
                ConvertColor result = new ConvertColor();
                result.R = (byte)(color1.R * (color2.R / 255.0f));
                result.G = (byte)(color1.G * (color2.G / 255.0f));
                result.B = (byte)(color1.B * (color2.B / 255.0f));
                result.A = (byte)(color1.A * (color2.A / 255.0f));
                return result;
            }
            else
            {
                return color1;
            }
        }

        /// <summary>
        /// Uses the same RGB multiply as Shade, but the result's alpha is set to 255 whatever the
        /// inputs hold. A white tint still returns color1 unchanged, including its alpha.
        /// </summary>
        public static ConvertColor ShadeColor(this ConvertColor color1, ConvertColor color2)
        {
            // White color does not shade color - it returns color1 instead
            if (color2 != ConvertColor.White)
            {
                ConvertColor result = new ConvertColor();
                result.R = (byte)(color1.R * (color2.R / 255.0f));
                result.G = (byte)(color1.G * (color2.G / 255.0f));
                result.B = (byte)(color1.B * (color2.B / 255.0f));
                result.A = 255;
                return result;
            }
            else
            {
                return color1;
            }
        }

        /// <summary>
        /// True only when R, G and B are all equal. Alpha is not compared.
        /// </summary>
        public static bool IsGreyscale(this ConvertColor color)
        {
            if (color.R != color.G)
            {
                return false;
            }
            else if (color.R != color.B)
            {
                return false;
            }
            else if (color.G != color.B)
            {
                return false;
            }

            return true;
        }
    }
}
