/*
 * Mutable 2-D point with double components that reads and writes itself as two space-separated
 * numbers and measures city-block distance.
 */
using System.IO;

using System;

namespace MapModel
{
  public class MapCoor
  {
    // Primary constructor.
    public MapCoor(double x = 0.0, double y = 0.0)
    {
      _x = x;
      _y = y;
    }

    public double X
    {
      get
      {
        return _x;
      }
      set
      {
        _x = value;
      }
    }

    public double Y
    {
      get
      {
        return _y;
      }
      set
      {
        _y = value;
      }
    }

    public void Set(double x, double y)
    {
      _x = x;
      _y = y;
    }

    /// <summary>
    /// Components are read straight into the fields, so a failed second read leaves _x already
    /// changed.
    /// </summary>
    public bool Read(TextReader istr)
    {
      if (!Clash.StreamIO.Read(istr, out _x) || !Clash.StreamIO.Read(istr, out _y))
      {
        return false;
      }

      return true;
    }

    public bool Write(TextWriter ostr)
    {
      ostr.Write(_x);
      ostr.Write(' ');
      ostr.Write(_y);

      return true;
    }

    /// <summary>
    /// Sum of absolute axis differences, not straight-line length: (0,0) to (3,4) gives 7, not 5.
    /// </summary>
    public static double Distance(MapCoor coor0, MapCoor coor1)
    {
      return Math.Abs(coor0.X - coor1.X) + Math.Abs(coor0.Y - coor1.Y);               
    }

    private double _x, _y;
  }
}
