/*
 * Models a square obstruction on the map, centred on _coor with half-width _size. Inside tests a
 * point against the square, and Intersects tests a segment through the static ObsBlocked. Cloud
 * builds on this class with its own default size.
 */
using System;
using Clash;

namespace MapModel
{
	public class Obstruction
	{
        private double _size;
        protected Coordinate _coor;
        
        public Obstruction(double size = 0)
		{
            _coor = new Coordinate(0,0);
            _size = size;
        }

        public Obstruction(Coordinate coor, double size)
		{
            _coor = coor;
            _size = size;
        }

        public Coordinate Coor
        {
            get {return _coor;}
            set {_coor = value;}
        }

        /// <summary>
        /// Edges count as inside: with centre (10,10) and size 2, the point (12,8) is inside and
        /// (12.1,10) is not.
        /// </summary>
        public bool Inside(Coordinate coor)
        {
            return (Math.Abs(coor.X - _coor.X) <= _size && Math.Abs(coor.Y - _coor.Y) <= _size);
        }

        public bool Intersects(Coordinate from, Coordinate to)
        {
            return ObsBlocked(from,to,_coor,_size);
        }

        /// <summary>
        /// First rejects segments wholly beyond one side of the box. It then accepts those whose
        /// ends both lie in the box's x-band or y-band, which settles vertical and horizontal
        /// segments before any division. The rest are tested where the line meets the two box edges
        /// across its main direction. Example: box at (0,0), delta 1, from (-3,-2) to (3,2): slope
        /// 2/3, and at x=-1 the line gives y=-2/3, inside [-1,1], so the segment is blocked.
        /// </summary>
        static public bool ObsBlocked(Coordinate from, Coordinate to, Coordinate coor, double delta)
        {
            double x1 = coor.X - delta;
            double x2 = coor.X + delta;
            double y1 = coor.Y - delta;
            double y2 = coor.Y + delta;

            if (from.X < x1 && to.X < x1) {
                return false;
            }
            if (from.X > x2 && to.X > x2) {
                return false;
            }
            if (from.Y < y1 && to.Y < y1) {
                return false;
            }
            if (from.Y > y2 && to.Y > y2) {
                return false;
            }
            if (Math.Abs(coor.X - from.X) <= delta && Math.Abs(coor.X - to.X) <= delta) {
                return true;
            }
            if (Math.Abs(coor.Y - from.Y) <= delta && Math.Abs(coor.Y - to.Y) <= delta) {
                return true;
            }
            double slope = (to.Y - from.Y) / (to.X - from.X);
            if (Math.Abs(slope) <= 1.0) {
                double y = slope * (x1 - from.X) + from.Y;
                if (y >= y1 && y <= y2) {
                    return true;
                }
                y = slope * (x2 - from.X) + from.Y;
                if (y >= y1 && y <= y2) {
                    return true;
                }
            }
            else {
                slope = (to.X - from.X)/(to.Y - from.Y);
                double x = slope * (y1 - from.Y) + from.X;
                if (x >= x1 && x <= x2) {
                    return true;
                }
                x = slope * (y2 - from.Y) + from.X;
                if (x >= x1 && x <= x2) {
                    return true;
                }
            }
            return false;
        }
	}
}
