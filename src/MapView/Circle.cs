using System;

namespace MapView
{
    /// <summary>
    /// Circle in map miles. A class, so circles are told apart by reference.
    /// </summary>
    public class Circle
    {
        // member data

        private Point  _center;

        private double _radius;

        public Circle(Point center, double radius)
        {
            _center=center;

            _radius=radius;
        }

        public Point Center
        {
            get
            {
                return _center;
            }
        }

        public double Radius
        {
            get
            {
                return _radius;
            }
        }

        /// <summary>
        /// True when the point lies strictly inside; a point on the rim is outside.
        /// </summary>
        public bool Inside(Point point)
        {
            double dx=point.X-_center.X;
            double dy=point.Y-_center.Y;

            return dx*dx+dy*dy<_radius*_radius;
        }

        // statics

        /// <summary>
        /// True when the rims cross in two points, which are returned in point0 and point1;
        /// circles that only touch, lie apart or lie one inside the other give false.
        /// </summary>
        public static bool Intersects(Circle circle0, Circle circle1, ref Point point0, ref Point point1)
        {
            double x0=circle0.Center.X;
            double y0=circle0.Center.Y;
            double r0=circle0.Radius;

            double dx=circle1.Center.X-x0;
            double dy=circle1.Center.Y-y0;
            double r1=circle1.Radius;

            double d=Math.Sqrt(dx*dx+dy*dy);

            if(d>=r0+r1||d<=Math.Abs(r0-r1))
                return false;

            // a: distance from centre 0 to the chord through both crossings; h: half the chord.
            double a=(r0*r0-r1*r1+d*d)/(2*d);
            double h=Math.Sqrt(r0*r0-a*a);

            double xm=x0+a*dx/d;
            double ym=y0+a*dy/d;

            point0.Set(xm+h*dy/d,ym-h*dx/d);

            point1.Set(xm-h*dy/d,ym+h*dx/d);

            return true;
        }
    }
}
