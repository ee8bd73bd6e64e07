/*
 * Value-type rectangle with a position, a size and two remainder flags. Lists return copies of it,
 * so a changed element must be written back into the list.
 */
namespace QuareTro.Models
{
    public struct Rect
    {
        public double X;
        public double Y;
        public double Width;
        public double Height;
        public bool IsShelfRemainder;
        public bool IsTopRemainder;

        /// <summary>
        /// Both remainder flags default to false when they are left out.
        /// </summary>
        public Rect(double x, double y, double w, double h, bool isShelfRemainder = false, bool isTopRemainder = false)
        {
            X = x;
            Y = y;
            Width = w;
            Height = h;
            IsShelfRemainder = isShelfRemainder;
            IsTopRemainder = isTopRemainder;
        }
    }
}
