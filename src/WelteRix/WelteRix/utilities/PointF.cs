/*
 * A mutable pair of float coordinates with public, unchecked x and y fields.
 */
namespace WelteRix.utilities
{
    public class PointF
    {
        public float x;
        public float y;

        public PointF(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
