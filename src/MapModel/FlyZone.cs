/*
 * Models no-fly zones on the map as a side, a point value and a zone value, with circle and
 * polygon shapes that answer containment, center and shift queries and read or write themselves as
 * space-separated text. The base class holds the shared fields and its Read and Write handle them
 * first; each subclass calls the base and then appends its own geometry. The static Inside picks,
 * from a list of zones, the best-scoring one that contains a point.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Clash;

namespace MapModel
{

  public class FlyZone
  {

    public const int  XNumZone = 4;

    /// <summary>
    /// Every argument has a default, so a bare construction gives no side, zero points and
    /// XNoFlyZone, the same state Clear restores.
    /// </summary>
    public FlyZone (SideValue side = SideValue.XNoSide, int points = 0,
                    ZoneValue value = ZoneValue.XNoFlyZone) {
      this._side   = side;
      this._points = points;
      this._value  = value;
    }

    public virtual void Clear () {
      this._side   = SideValue.XNoSide;
      this._points = 0;
      this._value  = ZoneValue.XNoFlyZone;
    }

    public SideValue Side  {
      get { return this._side; }
      set { this._side = value; }
    } 

    public int Points  {
      get { return this._points; }
      set { this._points = value; }
    } 

    public ZoneValue Value  {
      get { return this._value; }
      set { this._value = value; }
    } 

    /// <summary>
    /// The base shape is empty: no center, contains nothing and Shift does nothing; only the
    /// subclasses give these meaning.
    /// </summary>
    public virtual Coordinate Center () {
      return Coordinate.Invalid;
    } 

    public virtual bool Inside (Coordinate coor) {
      return false;
    } 

    public virtual bool IsCircle () {
      return false;
    } 

    public virtual void Shift (double xshift, double yshift) {
    } 

    /// <summary>
    /// Fields come in the order side, points, value; the value field exists only in version 23 or
    /// later, and older input leaves it as 0 cast to ZoneValue. Clear runs first, so a failed read
    /// leaves the zone cleared or partly filled and returns false.
    /// </summary>
    public virtual bool Read (TextReader istr, int version) {
      this.Clear();
      int  side;
      if (!StreamIO.Read(istr, out side)) return false;
      if (!StreamIO.Read(istr, out this._points)) return false;
      int  value = 0;
      if (version >= 23 && !StreamIO.Read(istr, out value )) return false;
      this._value = (ZoneValue) value;
      this._side = (SideValue) side;
      return true;
    } 

    /// <summary>
    /// Writes the newest layout, with the value field always present, and no trailing separator so
    /// subclasses add their own.
    /// </summary>
    public virtual bool Write (TextWriter ostr) {
      ostr.Write((int) this._side);
      ostr.Write(' ');
      ostr.Write(this._points);
      ostr.Write(' ');
      ostr.Write((int) this._value);
      return true;
    } 

    /// <summary>
    /// Among zones whose side matches (XNoSide matches every zone), returns the containing zone
    /// with the most Points, or null if none contains the point. The strict greater-than keeps the
    /// earliest zone on a tie; e.g. zones A(5 points) and B(5 points) both containing the point
    /// give A.
    /// </summary>
    public static FlyZone Inside (List<FlyZone> list, Coordinate coor,
                                  SideValue side) {
      int  pnt_max = -1;
      FlyZone  result = null;
      foreach (FlyZone fzone in list) {
        if (side == SideValue.XNoSide || side == fzone.Side) {
          if (fzone.Inside(coor) && fzone.Points > pnt_max) {
            pnt_max = fzone.Points;
            result = fzone;
          }
        }
      }
      return result;
    } 

    private SideValue  _side;
    private int        _points;
    private ZoneValue  _value;

  } // class FlyZone


  public class CircleFZ : FlyZone
  {

    /// <summary>
    /// The parameterless form exists for reading from a stream, which then fills center and radius.
    /// </summary>
    public CircleFZ () : base() {
      this._center = Coordinate.Set(0, 0);
      this._radius = 0;
    } 

    public CircleFZ (SideValue side, int points, Coordinate center,
                     double radius) : base (side, points,
                                          ZoneValue.XNoFlyZone) {
      this._center = center;
      this._radius = radius;
    } 

    public override Coordinate Center () {
      return this._center;
    } 

    public double Radius () {
      return this._radius;
    } 

    /// <summary>
    /// The boundary counts as inside because the distance test uses less-or-equal.
    /// </summary>
    public override bool Inside (Coordinate coor) {
      return Coordinate.Range(coor, this._center) <= this._radius;
    } 

    public override bool IsCircle () {
      return true;
    } 

    public override void Shift (double xshift, double yshift) {
      double new_xcor = this._center.X + xshift;
      double new_ycor = this._center.Y + yshift;
      this._center = Coordinate.Set(new_xcor, new_ycor);
    } 

    /// <summary>
    /// Text layout is the base fields followed by center and radius.
    /// </summary>
    public override bool Read (TextReader istr, int version) {
      if (!base.Read(istr, version)) return false;
      if (!this._center.Read(istr)) return false;
      if (!StreamIO.Read(istr, out this._radius)) return false;
      return true;
    } 

    public override bool Write (TextWriter ostr) {
      if (!base.Write(ostr)) return false;
      ostr.Write(' ');
      this._center.Write(ostr);
      ostr.Write(' ');
      ostr.Write(this._radius);
      return true;
    } 

    private Coordinate  _center;
    private double      _radius;

  } // class CircleFZ


  public class PolygonFZ : FlyZone
  {

    public PolygonFZ () : base() {

    } 

    /// <summary>
    /// The caller's list is stored, not copied, and Complete may append to it, so the caller sees
    /// the closing vertex too.
    /// </summary>
    public PolygonFZ (SideValue side, int points,
                      List<Coordinate> vertices) : base (side, points,
                                            ZoneValue.XNoFlyZone) {
      this._vertices = vertices;
      this.Complete();
    } 

    public override void Clear () {
      base.Clear ();
      this._vertices.Clear();
    } 

    /// <summary>
    /// Closes the ring by appending the first vertex when it differs from the last; Center and
    /// Inside rely on a closed ring. Lists of zero or one vertex are left as they are.
    /// </summary>
    public void Complete () {
      int  n = this._vertices.Count;
      if (n > 1) {
        try  {
          Coordinate  first = this._vertices[0];
          Coordinate  last  = this._vertices[n - 1];
          if (first != last) this._vertices.Add(first);
        } catch {}
      }
    } 

    public List<Coordinate>  Vertices () {
      return this._vertices;
    } 

    /// <summary>
    /// Averages all vertices except the last, which on a closed ring repeats the first. E.g.
    /// (0,0),(2,0),(2,2),(0,2),(0,0) gives n=5 and the mean of the first four, (1,1).
    /// </summary>
    public override Coordinate Center () {
      int  n = this._vertices.Count;
      if (n <= 1) return Coordinate.Invalid;
      double  sum_x = 0;
      double  sum_y = 0;
      int  i = 0;
      foreach (Coordinate element in this._vertices) {
        if (i + 1 == n) break;
        sum_x += element.X;
        sum_y += element.Y;
        i++;
      }
      sum_x /= (n - 1);
      sum_y /= (n - 1);
      return Coordinate.Set(sum_x, sum_y);
    } 

    /// <summary>
    /// Counts crossings of a ray cast from the point toward increasing X; an odd count means
    /// inside. Starting from the last vertex makes the first edge last-to-first, which is
    /// zero-length on a closed ring and skipped by the equal-Y test. An empty list fails the index
    /// and returns false.
    /// </summary>
    public override bool Inside (Coordinate coor) {
      int  cross = 0;
      int  n = this._vertices.Count;
      Coordinate orig;
      try  {
        orig = this._vertices[n - 1];
      } catch {return false;}
      foreach (Coordinate term in this._vertices) {
        // Horizontal edges are skipped, and the half-open Y test counts a vertex shared by two
        // edges once. E.g. point (1,1) in the square above crosses only the edge at X=2, giving 1
        // and inside.
        if ((coor.Y > Math.Min(orig.Y, term.Y)) &&
          (coor.Y <= Math.Max(orig.Y, term.Y)) && (coor.X <=
          Math.Max(orig.X, term.X)) && (orig.Y != term.Y)) {
          double  xint = ((coor.Y - orig.Y) * (term.X - orig.X) /
                                  (term.Y - orig.Y)) + orig.X;
          if ((orig.X == term.X) || (coor.X <= xint)) cross++;
        }
        orig = term;
      }
      return ((cross % 2) == 1);
    } 

    public void Append (Coordinate coor) {
      this._vertices.Add(coor);
    } 

    public override void Shift (double xshift, double yshift) {
      try  {
        for (int i = 0; i < this._vertices.Count; i++) {
          Coordinate coor = this._vertices[i];
          double  new_xcor = coor.X + xshift;
          double  new_ycor = coor.Y + yshift;
          this._vertices[i] = Coordinate.Set(new_xcor, new_ycor);
        }
      } catch {}
    } 

    /// <summary>
    /// Reads a vertex count followed by that many coordinates, replacing any vertices held; the
    /// list is taken as written, without calling Complete.
    /// </summary>
    public override bool Read (TextReader istr, int version) {
      if (!base.Read(istr, version)) return false;
      this._vertices.Clear();
      int  n;
      if (!StreamIO.Read(istr, out n)) return false;
      while (n-- > 0) {
        Coordinate coor = new Coordinate();
        if (!coor.Read(istr)) return false;
        this._vertices.Add(coor);
      }
      return true;
    } 

    public override bool Write (TextWriter ostr) {
      base.Write(ostr);
      ostr.Write(' ');
      ostr.Write(this._vertices.Count);
      int  n = 0;
      foreach (Coordinate element in this._vertices) {
        // Starts an indented new line before every 24th vertex to keep long polygons readable.
        if (++n % 24 == 0) ostr.Write("\n    ");
        ostr.Write(' ');
        element.Write(ostr);
      }
      return true;
    } 

    private List<Coordinate>  _vertices = new List<Coordinate>();

  } // class PolygonFZ

} // namespace MapModel;
