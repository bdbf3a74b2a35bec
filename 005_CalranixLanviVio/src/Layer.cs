/*
 * Converts positions between world and pixel space with a per-layer projection vector. Pixel
 * coordinates are world coordinates multiplied component-wise by Projection, and world coordinates
 * are pixel coordinates divided by it. The two methods therefore invert each other as long as no
 * component is zero; a zero component makes the division yield infinity or NaN.
 */
#region

using Microsoft.Xna.Framework;

#endregion

namespace Calranix.LanviVio
{
    public class Layer
    {
        /// <summary>
        /// A projection of 1 on both axes makes both conversions return their input unchanged.
        /// </summary>
        private const int DEFAULTPROJECTION = 1;

        public Vector2 Projection;
        public bool Hidden;

        public Layer(float x, float y)
        {
            Projection = new Vector2(x, y);
            Hidden = false;
        }

        public Layer()
        {
            Projection = new Vector2(DEFAULTPROJECTION, DEFAULTPROJECTION);
            Hidden = false;
        }

        public Vector2 GetPixelCoordinates(Vector2 worldCoordinates)
        {
            // Example: Projection (0.5, 2) maps world (100, 40) to pixel (50, 80).
            return Vector2.Multiply(worldCoordinates, Projection);
        }

        public Vector2 GetWorldCoordinates(Vector2 pixelCoordinates)
        {
            return Vector2.Divide(pixelCoordinates, Projection);
        }
    }
}
