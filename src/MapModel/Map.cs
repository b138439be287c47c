/*
 * Holds a loaded terrain map and answers terrain queries against it. Read parses a versioned text
 * stream into elevation, rough, forest and urban contours, road paths and labels. SetAreaName
 * loads a separate digit grid through the file opener given to the constructor. Queries take
 * Coordinate values, scale them into map units with ScaleI, and test them against the contour
 * lists. Height is the count of elevation contours enclosing a point, and line-of-sight blocking
 * is found by crossing a segment with contour edges. The static Intersection and Between helpers
 * share a static scratch point with the In* queries, so a returned intersection stays valid only
 * until the next such call.
 */
using System.Collections.Generic;
using System.IO;

using Clash;


namespace MapModel
{
  // A Map holds the entire displayed map.
  // The natural coordinate system for most of the Map is in basic areas.
  // Exceptions include locations of towns, etc., which are real values in kilometers.
  // ScaleI converts basic areas to kilometers.
  // IScale converts kilometers to basic areas.
  public class Map
  {
    // Primary constructor.
    public Map(FileOpener file_open)
    {
      // Kept for ReadAreas, which calls it with the area file path and treats a null reader as
      // failure.
      _file_open = file_open;

      // Clear puts every field into the empty state, so a new map reports zero size and has
      // identity scaling.
      Clear();
    }

    // It resets all values. 
    public void Clear()
    {
      // Version is set to the newest format the reader accepts; Read does the same after a
      // successful load.
      _version = XMapVersion;
      _width = _height = 0;
      // A scale of 1.0 makes ScaleI and IScale return their input unchanged until a map is read.
      _scale = 1.0;
      _map_name = _area_name = "";

      _lat[1, 0] = _lat[1, 1] = _lon[1, 0] = _lon[1, 1] = 0.0;
      _lat[0, 0] = _lat[0, 1] = _lon[0, 0] = _lon[0, 1] = 0.0;
      _area.Size(0, 0);

      _location.Clear();
      _elevation.Clear();
      _rough.Clear();
      _forest.Clear();
      _urban.Clear();
      _roads.Clear();
    }

    public string MapName
    {
      get
      {
        return _map_name;
      }
    }

    public string AreaName
    {
      get
      {
        return _area_name;
      }
    }

    /// <summary>
    /// Replaces the area name and loads the matching grid at once; Read also sets the name but does
    /// not load the grid.
    /// </summary>
    public void SetAreaName(string area_name)
    {
      _area_name = area_name;
      ReadAreas();
    }

    /// <summary>
    /// Reads the area grid from "Dat/" plus the area name. The file holds a version no newer than
    /// XAreaVersion, the column count, the row count, then one text line per row with one digit
    /// character per cell. Returns false on a missing file, a newer version or a bad header.
    /// </summary>
    private bool ReadAreas()
    {
      string area_name = "Dat/" + _area_name;
      using TextReader istr = _file_open(area_name);
      if (istr == null)
      {
        return false;
      }

      int version;
      if (!Clash.StreamIO.Read(istr, out version) || version > XAreaVersion)
      {
        return false;
      }

      int rows, cols;
      if (!Clash.StreamIO.Read(istr, out cols) || !Clash.StreamIO.Read(istr, out rows))
      {
        return false;
      }

      // Consumes the rest of the header line so the first ReadLine below returns the first row.
      istr.ReadLine();
      _area.Size(rows, cols);

      for (int i = 0; i < rows; i++)
      {
        string value = istr.ReadLine();
        for (int j = 0; j < cols; j++)
        {
          // Each character minus '0' becomes the cell value, so the row text "120" yields 1, 2 and
          // 0 for its three columns.
          _area[i, j] = (AreaValue)(value[j] - '0');
        }
      }

      return true;
    }

    /// <summary>
    /// Loads a map in text format versions up to XMapVersion. The stream holds a header with name,
    /// area name, width, height and scale, then the per-layer counts that exist for the file's
    /// version. These are followed by the four corner latitude/longitude pairs, the contours and
    /// roads, and finally labels until the stream ends.
    /// </summary>
    public bool Read(TextReader istr)
    {
      if (!Clash.StreamIO.Read(istr, out _version) || _version > XMapVersion)
      {
        return false;
      }

      // A map read replaces the one read before; the area grid is loaded apart and stays.
      _location.Clear();
      _elevation.Clear();
      _rough.Clear();
      _forest.Clear();
      _urban.Clear();
      _roads.Clear();

      // Finishes the version line so the names are read from their own lines.
      istr.ReadLine();
      _map_name = istr.ReadLine();
      _area_name = istr.ReadLine();

      if (!Clash.StreamIO.Read(istr, out _width) || !Clash.StreamIO.Read(istr, out _height) ||
        !Clash.StreamIO.Read(istr, out _scale))
      {
        return false;
      }

      // Counts absent in older versions stay zero, so those layers stay empty: a version 3 file
      // has elevation and rough contours but no forests, urban areas or roads.
      int elevations = 0, roughs = 0, forests = 0, urbans = 0, roads = 0;
      if (_version >= 2 && !Clash.StreamIO.Read(istr, out elevations))
      {
        return false;
      }

      if (_version >= 3 && !Clash.StreamIO.Read(istr, out roughs))
      {
        return false;
      }

      if (_version >= 4 && (!Clash.StreamIO.Read(istr, out forests) || !Clash.StreamIO.Read(istr, out urbans)))
      {
        return false;
      }

      if (_version >= 5 && !Clash.StreamIO.Read(istr, out roads))
      {
        return false;
      }

      // Each corner's latitude is followed by its longitude, with corners in the order [0,0],
      // [1,0], [0,1], [1,1].
      if (!Clash.StreamIO.Read(istr, out _lat[0, 0]) || !Clash.StreamIO.Read(istr, out _lon[0, 0]) ||
        !Clash.StreamIO.Read(istr, out _lat[1, 0]) || !Clash.StreamIO.Read(istr, out _lon[1, 0]) ||
        !Clash.StreamIO.Read(istr, out _lat[0, 1]) || !Clash.StreamIO.Read(istr, out _lon[0, 1]) ||
        !Clash.StreamIO.Read(istr, out _lat[1, 1]) || !Clash.StreamIO.Read(istr, out _lon[1, 1]))
      {
        return false;
      }

      while (elevations-- > 0)
      {
        Contour contour = new Contour();
        if (!contour.Read(istr))
        {
          return false;
        }

        _elevation.AddLast(contour);
      }

      while (roughs-- > 0)
      {
        Contour rough = new Contour();
        if (!rough.Read(istr))
        {
          return false;
        }

        _rough.AddLast(rough);
      }

      while (forests-- > 0)
      {
        Contour forest = new Contour();
        if (!forest.Read(istr))
        {
          return false;
        }

        _forest.AddLast(forest);
      }

      while (urbans-- > 0)
      {
        Contour urban = new Contour();
        if (!urban.Read(istr))
        {
          return false;
        }

        _urban.AddLast(urban);
      }

      while (roads-- > 0)
      {
        Path road = new Path();
        if (!road.Read(istr))
        {
          return false;
        }

        _roads.AddLast(road);
      }

      // Labels have no count. Reading stops at the first label that fails to parse, which is also
      // how end of stream is detected, so Read still returns true.
      while (true)
      {
        MapLabel label = new MapLabel();
        if (!label.Read(istr))
        {
          break;
        }

        _location.AddLast(label);
      }

      // After a successful load the map counts as the current format whatever version it was read
      // from.
      _version = XMapVersion;

      return true;
    }

    /// <summary>
    /// Multiplies by the map scale; IScale divides by it, so the two undo each other for any
    /// nonzero scale.
    /// </summary>
    public double ScaleI(double value)
    {
      return _scale * value;
    }

    public double IScale(double value)
    {
      return value / _scale;
    }

    /// <summary>
    /// The base map does no snapping: it leaves coor unchanged and returns false, and derived maps
    /// may override it.
    /// </summary>
    public virtual bool Quantum(ref Coordinate coor, double quant)
    {
      return false;
    }

    public int Width
    {
      get
      {
        return _width;
      }
    }

    public int Height
    {
      get
      {
        return _height;
      }
    }

    /// <summary>
    /// Converts a Coordinate to map units with ScaleI before counting enclosing elevation contours.
    /// </summary>
    public int HeightTerrain(Coordinate coor)
    {
      double x = ScaleI(coor.X);
      double y = ScaleI(coor.Y);

      return HeightTerrain(new MapCoor(x, y));
    }

    /// <summary>
    /// Height is the number of elevation contours that contain the point. A point inside three
    /// nested contours has height 3, and a point outside all of them has height 0.
    /// </summary>
    public int HeightTerrain(MapCoor coor)
    {
      int height = 0;

      foreach (Contour contour in this.Elevation)
      {
        if (contour.Inside(coor))
        {
          height++;
        }
      }

      return height;
    }

    /// <summary>
    /// Gives the level a contour stands for: the count of contours containing its first vertex plus
    /// one, or 0 for a contour with no vertices.
    /// </summary>
    public int HeightTerrain(Contour contour)
    {
      LinkedListNode<MapCoor> first = contour.First;
      if (first == null)
      {
        return 0;
      }
      else
      {
        return HeightTerrain(first.Value) + 1;
      }
    }

    public AreaValue Area(Coordinate coor)
    {
      // Each grid cell spans two scaled units per axis, so a scaled x of 7.4 gives column 3;
      // positions beyond the loaded grid give XNoArea.
      int x = (int)(ScaleI(coor.X) / 2);
      int y = (int)(ScaleI(coor.Y) / 2);

      if (x >= _area.ColDim || y >= _area.RowDim)
      {
        return AreaValue.XNoArea;
      }

      // The grid is indexed row first, so y selects the row and x the column.
      return _area[y, x];
    }

    public bool InRough(Coordinate coor)
    {
      // Coordinates are truncated to whole map units and written into the shared static point,
      // which also backs the result of Intersection.
      int x = (int)ScaleI(coor.X);
      int y = (int)ScaleI(coor.Y);
      _in_coor.Set(x, y);

      // Returns at the first rough contour containing the point; an empty list gives false.
      foreach (Contour rough in _rough)
      {
        if (rough.Inside(_in_coor))
        {
          return true;
        }
      }

      return false;
    }

    public bool InForest(Coordinate coor)
    {
      int x = (int)ScaleI(coor.X);
      int y = (int)ScaleI(coor.Y);
      _in_coor.Set(x, y);

      // Same test as InRough against the forest list, using the same shared static point.
      foreach (Contour forest in _forest)
      {
        if (forest.Inside(_in_coor))
        {
          return true;
        }
      }

      return false;
    }

    public bool InUrban(Coordinate coor)
    {
      int x = (int)ScaleI(coor.X);
      int y = (int)ScaleI(coor.Y);
      _in_coor.Set(x, y);

      foreach (Contour urban in _urban)
      {
        if (urban.Inside(_in_coor))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Line of sight between two positions is blocked when any elevation contour's outline crosses
    /// the segment joining them, under the rules in Intersects.
    /// </summary>
    public bool InShadow(Coordinate coor0, Coordinate coor1)
    {
      foreach (Contour contour in _elevation)
      {
        if (Intersects(coor0, coor1, contour))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Scales both ends into map units, truncating to whole units. The far end goes in the static
    /// _out_coor, which Intersection never overwrites because it returns _in_coor.
    /// </summary>
    private bool Intersects(Coordinate coor0, Coordinate coor1, Contour contour)
    {
      int x0 = (int)ScaleI(coor0.X);
      int y0 = (int)ScaleI(coor0.Y);
      MapCoor from = new MapCoor(x0, y0);
      int x1 = (int)ScaleI(coor1.X);
      int y1 = (int)ScaleI(coor1.Y);
      _out_coor.Set(x1, y1);

      return Intersects(from, _out_coor, contour);
    }

    private bool Intersects(MapCoor coor0, MapCoor coor1, Contour contour)
    {
      // A contour can block only if it stands higher than both ends, so the test ends early when
      // either end is already above the contour's level.
      int min_height = HeightTerrain(contour);
      if (HeightTerrain(coor0) > min_height || HeightTerrain(coor1) > min_height)
      {
        return false;
      }

      if (HeightTerrain(coor0) > min_height && HeightTerrain(coor1) > min_height)
      {
        return false;
      }

      if (contour.Inside(coor0) || contour.Inside(coor1))
      {
        return false;
      }

      // Edges are walked as a closed polygon: the first pair is last vertex to first vertex, then
      // each consecutive pair, so an n-vertex contour gives n edges.
      LinkedListNode<MapCoor> last = contour.Last;
      if (last == null)
      {
        return false;
      }

      MapCoor lcoor = last.Value;

      foreach (MapCoor rcoor in contour)
      {
        MapCoor intersection = Intersection(coor0, coor1, lcoor, rcoor);
        // The crossing point must lie within the bounding boxes of both the contour edge and the
        // sight segment.
        if (Between(lcoor, intersection, rcoor) && Between(coor0, intersection, coor1))
        {
          return true;
        }

        lcoor = rcoor;
      }

      return false;
    }

    /// <summary>
    /// Setters replace the list object itself, and the terrain queries read the field, so a
    /// replaced list takes effect at once.
    /// </summary>
    public System.Collections.Generic.LinkedList<Contour> Elevation
    {
      get
      {
        return _elevation;
      }
      set
      {
        _elevation = value;
      }
    }

    public System.Collections.Generic.LinkedList<Contour> Rough
    {
      get
      {
        return _rough;
      }
      set
      {
        _rough = value;
      }
    }

    public System.Collections.Generic.LinkedList<Contour> Forest
    {
      get
      {
        return _forest;
      }
      set
      {
        _forest = value;
      }
    }

    public System.Collections.Generic.LinkedList<Contour> Urban
    {
      get
      {
        return _urban;
      }
      set
      {
        _urban = value;
      }
    }

    public System.Collections.Generic.LinkedList<MapLabel> Location
    {
      get
      {
        return _location;
      }
      set
      {
        _location = value;
      }
    }

    public System.Collections.Generic.LinkedList<Path> Roads
    {
      get
      {
        return _roads;
      }
      set
      {
        _roads = value;
      }
    }

    /// <summary>
    /// Finds where the line through p1 and p2 meets the line through q1 and q2, truncated to whole
    /// units. Vertical lines are handled apart, and overlapping collinear segments return a shared
    /// endpoint. (-1,-1) marks collinear disjoint or parallel cases. Most results are the shared
    /// static _in_coor, so copy the values before the next call to this method or to the In*
    /// queries.
    /// </summary>
    public static MapCoor Intersection(MapCoor p1, MapCoor p2, MapCoor q1, MapCoor q2)
    {
      if (p1.X == p2.X && q1.X == q2.X)
      {
        if (p1.X == q1.X)
        {
          if (Between(q1, p1, q2))
          {
            return p1;
          }

          if (Between(q1, p2, q2))
          {
            return p2;
          }

          if (Between(p1, q1, p2))
          {
            return q1;
          }

          if (Between(p1, q2, p2))
          {
            return q2;
          }

          _in_coor.Set(-1, -1);
          return _in_coor; // Colinear and disjoint.
        }
      }
      else

      if (p1.X == p2.X)
      {
        // p is vertical, so q's line is evaluated at x = p1.X.
        double yinter = (q1.Y - q2.Y) / (q1.X - q2.X) * (p1.X - q1.X) + q1.Y; 
        _in_coor.Set(p1.X, (int)yinter);
        return _in_coor;
      }
      else

      if (q1.X == q2.X)
      {
        double yinter = (p1.Y - p2.Y) / (p1.X - p2.X) * (q1.X - p1.X) + p1.Y; 
        _in_coor.Set(q1.X, (int)yinter);
        return _in_coor;
      }

      double slope1 = (p1.Y - p2.Y) / (p1.X - p2.X);
      double slope2 = (q1.Y - q2.Y) / (q1.X - q2.X);

      // Equal slopes mean parallel lines. They are the same line only if q1 lies on p's line after
      // rounding, and then an endpoint lying within the other segment's box is returned.
      if (slope1 == slope2)
      {
        if (q1.Y == (int)(slope1 * (q1.X - p1.X) + p1.Y + 0.5))
        {
          if (Between(q1, p1, q2))
          {
            return p1;
          }

          if (Between(q1, p2, q2))
          {
            return p2;
          }

          if (Between(p1, q1, p2))
          {
            return q1;
          }

          if (Between(p1, q2, p2))
          {
            return q2;
          }
        }
      }
      else
      {
        double xinter, yinter;

        // Both branches solve the same pair of line equations; they differ in which line y is
        // evaluated on, the one with the smaller absolute slope. For p from (0,0) to (4,4) and q
        // from (0,4) to (4,0), slopes 1 and -1 give x = 4 / 2 = 2 and y = 2.
        if (System.Math.Abs(slope2) < System.Math.Abs(slope1))
        {
          xinter = (slope2 * q1.X - slope1 * p1.X + p1.Y - q1.Y) / (slope2 - slope1);
          yinter = slope2 * (xinter - q1.X) + q1.Y;
          _in_coor.Set((int)xinter, (int)yinter);
          return _in_coor;
        }

        xinter = (slope1 * p1.X - slope2 * q1.X + q1.Y - p1.Y) / (slope1 - slope2);
        yinter = slope1 * (xinter - p1.X) + p1.Y;
        _in_coor.Set((int)xinter, (int)yinter);
        return _in_coor;
      }

      _in_coor.Set(-1, -1);
      return _in_coor;
    }

    /// <summary>
    /// Inclusive bounding-box test on truncated bounds: it checks only that inter falls in the
    /// rectangle spanned by the two ends, not that it lies on the segment between them.
    /// </summary>
    public static bool Between(MapCoor coor0, MapCoor inter, MapCoor coor1)
    {
      int x0 = (int)System.Math.Min(coor0.X, coor1.X);
      int x1 = (int)System.Math.Max(coor0.X, coor1.X);
      int y0 = (int)System.Math.Min(coor0.Y, coor1.Y);
      int y1 = (int)System.Math.Max(coor0.Y, coor1.Y);

      return (x0 <= inter.X && inter.X <= x1 && y0 <= inter.Y && inter.Y <= y1);
    }

    /// <summary>
    /// Newest map and area file versions accepted; files with a higher version are rejected.
    /// </summary>
    private const int XMapVersion = 5;
    private const int XAreaVersion = 1;
    protected FileOpener _file_open;

    private int _version;
    private int _width, _height;
    private double _scale;
    private string _map_name, _area_name;
    /// <summary>
    /// Latitude and longitude of the four map corners, indexed by the two corner indices as read in
    /// Read.
    /// </summary>
    private double[,] _lat = new double[2, 2];
    private double[,] _lon = new double[2, 2];
    /// <summary>
    /// Grid sized by ReadAreas; Clear makes it zero by zero, so Area returns XNoArea for every
    /// nonnegative position.
    /// </summary>
    private Clash.Matrix<AreaValue> _area = new Matrix<AreaValue>(0, 0);
    private LinkedList<Contour> _elevation = new System.Collections.Generic.LinkedList<Contour>();
    private LinkedList<Contour> _rough = new System.Collections.Generic.LinkedList<Contour>();
    private LinkedList<Contour> _forest = new System.Collections.Generic.LinkedList<Contour>();
    private LinkedList<Contour> _urban = new System.Collections.Generic.LinkedList<Contour>();
    private LinkedList<MapLabel> _location = new System.Collections.Generic.LinkedList<MapLabel>();
    private LinkedList<Path> _roads = new System.Collections.Generic.LinkedList<Path>();

    /// <summary>
    /// Scratch points shared by all Map instances; results that return them are overwritten by
    /// later calls.
    /// </summary>
    static MapCoor _in_coor = new MapCoor();
    static MapCoor _out_coor = new MapCoor();
  }
}
