/*
 * Computes the outline of a union of circles as a list of arcs. For each circle, IArcs collects
 * its intersection points with the other circles that lie inside no third circle, then
 * PointsToArcs orders them by angle about the circle's centre and pairs them into arcs. A circle
 * with no such points becomes one whole-circle arc unless its centre lies in a circle at least as
 * large. The static point list and point are scratch storage reused for every circle, so the
 * static methods share state between calls.
 */
using System.Collections.Generic;
using System.Linq;

using Android.Graphics;

namespace MapView
{
    /// <summary>
    /// One piece of a circle between two boundary points; for a whole circle, IArcs gives equal
    /// Start and End at the circle's rightmost point.
    /// </summary>
    public class Ark
    {
        // member data

        private Circle _basis;

        private Point  _start;

        private Point  _end;

        public Ark(Circle basis, Point start, Point end)
        {
            _basis=basis;

            _start=start;

            _end=end;
        }

        public Circle Basis
        {
            get
            {
                return _basis;
            }

            set
            {
                _basis = value;
            }
        }

        public Point Start
        {
            get
            {
                return _start;
            }

            set
            {
                _start = value;
            }
        }

        public Point End
        {
            get
            {
                return _end;
            }

            set
            {
                _end = value;
            }
        }

        // statics

        private static LinkedList<Point> _points=new LinkedList<Point>();

        private static Point _point;

        /// <summary>
        /// The rightmost point (angle 0) decides the pairing. If it lies outside all other circles,
        /// the arc crossing angle 0 joins the smallest- and largest-angle points, and the rest are
        /// paired from the largest angle downward. E.g. points at 30, 100, 200 and 300 degrees give
        /// (30,300) and (200,100) when it is outside, or (300,200) and (100,30) when it is inside.
        /// </summary>
        private static void PointsToArcs(Circle circle, List<Circle> circles, LinkedList<Point> points, List<Ark> arcs)
        {
            Point center=circle.Center;

            _point.Set(center.X+circle.Radius,center.Y);

            if(!Inside(_point,circles,circle,circle))
            {
                Point start=FirstPoint(points,circle);

                Point stop=LastPoint(points,circle);

                Ark ark=new Ark(circle,start,stop);

                arcs.Add(ark);
            }

            while(points.Count!=0)
            {
                Point from=LastPoint(points,circle);

                Point to=LastPoint(points,circle);

                Ark arc=new Ark(circle,from,to);

                arcs.Add(arc);
            }
        }

        /// <summary>
        /// Removes and returns the point with the smallest angle per Before; an empty list stays
        /// unchanged and the scratch point set to (0,0) is returned.
        /// </summary>
        private static Point FirstPoint(LinkedList<Point> points, Circle circle)
        {
            LinkedListNode<Point> first=null;

            for(LinkedListNode<Point> item=points.First; item!=null; item=item.Next)
            {
                Point point=item.Value;

                if(first==null||Before(point,first.Value,circle))
                    first=item;
            }

            _point.Set(0,0);

            if(first!=null)
            {
                _point=first.Value;

                points.Remove(first);
            }

            return _point;
        }

        /// <summary>
        /// Mirror of FirstPoint that removes and returns the point with the largest angle.
        /// </summary>
        private static Point LastPoint(LinkedList<Point> points, Circle circle)
        {
            LinkedListNode<Point> last=null;

            for(LinkedListNode<Point> item=points.First; item!=null; item=item.Next)
            {
                Point point=item.Value;

                if(last==null||Before(last.Value,point,circle))
                    last=item;
            }

            _point.Set(0,0);

            if(last!=null)
            {
                _point=last.Value;

                points.Remove(last);
            }

            return _point;
        }

        /// <summary>
        /// True when point0's angle about the centre is smaller than point1's, with angles running
        /// from the positive x axis toward positive y over 0 to 360 degrees. Quadrants rank
        /// x&gt;=0,y&gt;=0 first, then x&lt;=0,y&gt;=0, then x&lt;=0,y&lt;=0, then x&gt;=0,y&lt;=0.
        /// Within one quadrant, the cross-multiplied test y0*x1&lt;y1*x0 compares slopes without
        /// division. E.g. about (0,0), (1,1) is before (-1,1).
        /// </summary>
        private static bool Before(Point point0, Point point1, Circle circle)
        {
            Point center=circle.Center;

            double x0=point0.X-center.X;
            double y0=point0.Y-center.Y;

            double x1=point1.X-center.X;
            double y1=point1.Y-center.Y;

            if(x0>=0&&y0>=0)
            {
                return x1>=0&&y1>=0?(y0*x1<y1*x0):true;
            }
            else
            if(x0<=0&&y0>=0)
            {
                if(x1>=0&&y1>=0)
                    return false;

                return x1<=0&&y1>=0? (y0*x1<y1*x0):true;
            }
            else
            if(x0<=0&&y0<=0)
            {
                if(x1>=0&&y1>=0)
                    return false;

                if(x1<=0&&y1>=0)
                    return false;

                return x1<=0&&y1<=0? (y0*x1<y1*x0):true;
            }
            else
            {
                return x1>=0&&y1<=0? (y0*x1<y1*x0):false;
            }
        }

        /// <summary>
        /// Adds both intersection points of circle0 with each other circle, skipping a point that
        /// lies inside a third circle, since such a point is covered by the union.
        /// </summary>
        private static void IPoints(Circle circle0, List<Circle> circles, LinkedList<Point> points)
        {
            foreach(Circle circle1 in circles)
                if(circle0!=circle1)
                {
                    Point point0=new Point();

                    Point point1=new Point();

                    if(Circle.Intersects(circle0,circle1,ref point0,ref point1))
                    {
                        if(!Inside(point0,circles, circle0,circle1))
                            points.AddLast(point0);

                        if(!Inside(point1,circles,circle0,circle1))
                            points.AddLast(point1);
                    }
                }
        }

        /// <summary>
        /// The two circles that produced the point are left out of the test; PointsToArcs passes
        /// the same circle twice so that only that one is left out.
        /// </summary>
        private static bool Inside(Point point, List<Circle> circles, Circle circle0, Circle circle1)
        {
            foreach(Circle circle in circles)
                if(circle!=circle0&&circle!=circle1&&circle.Inside(point))
                    return true;

            return false;
        }

        /// <summary>
        /// True when the centre lies in another circle at least as large; of identical circles the
        /// first is kept.
        /// </summary>
        private static bool Inside(List<Circle> circles, Circle circle0)
        {
            Point center0=circle0.Center;

            foreach(Circle circle1 in circles)
                if(circle1!=circle0&&circle1.Inside(center0))
                {
                    // E.g. two identical circles at indexes 2 and 5: the one at 5 finds the one at
                    // 2 earlier in the list and is dropped, while the one at 2 is kept.
                    if(circle0.Radius<circle1.Radius||circle0.Radius==circle1.Radius&&
                       (!circle1.Center.Equals(center0)||circles.IndexOf(circle1)<circles.IndexOf(circle0)))
                        return true;
                }

            return false;
        }

        /// <summary>
        /// Rebuilds the arcs from scratch; the list passed in is cleared first.
        /// </summary>
        public static void IArcs(List<Circle> circles,   List<Ark> arcs)
        {
            arcs.Clear();

            foreach(Circle circle in circles)
            {
                _points.Clear();

                IPoints(circle,circles,_points);

                if(_points.Count!=0)
                {
                    PointsToArcs(circle,circles,_points,arcs);
                }
                else
                if(!Inside(circles,circle))
                {
                    Point center=circle.Center;

                    // With no boundary points, the whole circle is one arc whose Start and End are
                    // the same rightmost point.
                    _point.Set(center.X+circle.Radius,center.Y);

                    Ark arc=new Ark(circle,_point,_point);

                    arcs.Add(arc);
                }
            }
        }
    }
}
