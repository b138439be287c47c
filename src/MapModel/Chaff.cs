namespace MapModel {
    using System;
    using System.IO;

    using Clash;

    /// <summary>
    /// A chaff cloud with a centre, a time, an owning side and a seen state. Its area is a square
    /// of half-width ChaffDist around the centre.
    /// </summary>
    public class Chaff {
        /// <summary>
        /// Half the side length of the chaff square, in map coordinate units.
        /// </summary>
        public const double ChaffDist = 1.0;

        private Coordinate _coor;
        private double _time;
        private SideValue _side;
        private bool _is_seen;

        public Chaff(double x_coor = 0.0, double y_coor = 0.0,
                    double time = 0.0, SideValue side = SideValue.XNoSide,
                    bool is_seen = false) {
            _coor = new Coordinate(x_coor, y_coor);
            _time = time;
            _side = side;
            _is_seen = is_seen;
        }
        // Coordinate
        public Coordinate Coor {
            get { return _coor; }
            set { _coor = value; }
        }
        // Time
        public double Time {
            get { return _time; }
            set { _time = value; }
        }
        // Side
        public SideValue Side {
            get { return _side; }
            set { _side = value; }
        }
        // Is seen?
        public bool IsSeen {
            get { return _is_seen; }
            set { _is_seen = value; }
        }
        // Read
        public bool Read(TextReader istr) {
            int is_seen, side;
            if (!_coor.Read(istr) || !StreamIO.Read(istr, out _time) ||
                    !StreamIO.Read(istr, out side) ||
                    !StreamIO.Read(istr, out is_seen)) {
                return false;
            }
            _side = (SideValue) side;
            _is_seen = (is_seen != 0);
            return true;
        }
        // Write
        public void Write(TextWriter ostr) {
            _coor.Write(ostr);
            ostr.Write(' ');
            ostr.Write(_time);
            ostr.Write(' ');
            ostr.Write((int) _side);
            ostr.Write(' ');
            ostr.Write(_is_seen ? 1 : 0);
        }
        // Is a Coordinate Inside this Chaff Range?
        public bool Inside(Coordinate coor) {
            // Edges are inclusive. A point exactly ChaffDist away on both axes, at a corner,
            // counts as inside.
            if (Math.Abs(coor.X - _coor.X) > ChaffDist) {
                return false;
            }
            if (Math.Abs(coor.Y - _coor.Y) > ChaffDist) {
                    return false;
            }
            return true;
        }
        // Does Line Intersect Chaff Range?
        public bool Intersects(Coordinate from, Coordinate to) {
            double fx = from.X, fy = from.Y;
            double tx = to.X, ty = to.Y;
            double cx = _coor.X, cy = _coor.Y;

            // Reject segments that lie wholly to one side of the square, whether left, right,
            // below or above.
            if ((fx < (cx - ChaffDist)) && (tx < (cx - ChaffDist))) {
                return false;
            }

            if ((fx > (cx + ChaffDist)) && (tx > (cx + ChaffDist))) {
                return false;
            }

            if ((fy < (cy - ChaffDist)) && (ty < (cy - ChaffDist))) {
                return false;
            }

            if ((fy > (cy + ChaffDist)) && (ty > (cy + ChaffDist))) {
                return false;
            }
            // We've already done virtually all the early exits.
            //
            // Horizontal test
            if ((Math.Abs(cx - fx) <= ChaffDist) &&
                    (Math.Abs(cx - tx) <= ChaffDist)) {
                return true;
            }
            // Vertical test
            if ((Math.Abs(cy - fy) <= ChaffDist) &&
                    (Math.Abs(cy - ty) <= ChaffDist)) {
                return true;
            }
            // If the line is closer to being horizontal, then compute the
            // intersections with the vertical lines defining the chaff region.
            // If one of the intersections is within the horizontal line the of
            // the chaff region we have an intersection. If the line is closer
            // to being vertical, were can work instead with the inverse of the
            // slope, computing the intersection with the horizontal in the
            // chaff region.
            double slope = (ty - fy)/(tx - fx);
            // For shallow lines, test where the line meets the square's left and right edges.
            // Steeper lines use the inverse slope against the top and bottom edges instead, which
            // keeps the divisor away from zero.
            if (Math.Abs(slope) <= 1.0) {
                // Compute the intersection 
                double y_ints = slope*(cx - ChaffDist - fx) + fy;
                if (y_ints >= (cy - ChaffDist) && y_ints <= (cy + ChaffDist)) {
                    return true;
                }
                // Compute the intersection with the positive (+) ChaffDist
                // distant vertical
                y_ints = slope*(cx + ChaffDist - fx) + fy;
                if (y_ints >= (cy - ChaffDist) && y_ints <= (cy + ChaffDist)) {
                    return true;
                }
            }
            else {
                slope = (tx - fx)/(ty - fy);
                double x_ints = slope*(cy - ChaffDist - fy) + fx;
                if (x_ints >= (cx - ChaffDist) && x_ints <= (cx + ChaffDist)) {
                    return true;
                }
                x_ints = slope*(cy + ChaffDist - fy) + fx;
                if (x_ints >= (cx - ChaffDist) && x_ints <= (cx + ChaffDist)) {
                    return true;
                }
            }
            return false;
        }
    }
}
