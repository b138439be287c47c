/*
 * Text label placed at a map point with a size, alignment and type. Each label is stored on one
 * line as x, y, size, alignment, type and then the text to the end of the line. Closest scans a
 * label list for the entry nearest a point.
 */
using System.Collections.Generic;
using System.IO;

namespace MapModel
{
  // For displaying strings on the map.
  public class MapLabel
  {
    public const int XNumMapLabelSize = 4;

    public MapLabel()
    {
      _loc = new MapCoor(0.0, 0.0);
      _size = 0;
      _align = AlignValue.XLeftAlign;
      _type = LabelType.XPlainLabel;
      _value = "";
    }

    public MapLabel(double xloc, double yloc, int size, AlignValue align, string value, LabelType type)
    {
      _loc = new MapCoor(xloc, yloc);
      _size = size;
      _align = align;
      _type = type;
      _value = value;
    }

    public double XLoc
    {
      get
      {
        return _loc.X;
      }
    }

    public double YLoc
    {
      get
      {
        return _loc.Y;
      }
    }

    public MapCoor Loc
    {
      get
      {
        return _loc;
      }
    }

    public int Size
    {
      get
      {
        return _size;
      }
    }

    public AlignValue Alignment
    {
      get
      {
        return _align;
      }
    }

    public LabelType Type
    {
      get
      {
        return _type;
      }
    }

    public string Value
    {
      get
      {
        return _value;
      }
    }

    /// <summary>
    /// Replaces _loc with a new object, so a MapCoor obtained earlier through Loc keeps the old
    /// values.
    /// </summary>
    public void MoveTo(int xloc, int yloc)
    {
      _loc = new MapCoor(xloc, yloc);
    }

    /// <summary>
    /// Reads fields in the order Write emits them. Enum values are cast from their stored integers
    /// without range checks.
    /// </summary>
    public bool Read(TextReader istr)
    {
      if (!_loc.Read(istr))
      {
        return false;
      }

      int align, type;

      if (!Clash.StreamIO.Read(istr, out _size))
      {
        return false;
      }

      if (!Clash.StreamIO.Read(istr, out align))
      {
        return false;
      }

      if (!Clash.StreamIO.Read(istr, out type))
      {
        return false;
      }

      _align = (AlignValue)align;
      _type = (LabelType)type;

      // Drops the single separator Write places before the text, so the text keeps any inner or
      // leading spaces beyond that one.
      istr.Read(); // Discard blank.
      _value = istr.ReadLine();

      return true;
    }

    public bool Write(TextWriter ostr)
    {
      _loc.Write(ostr);
      ostr.Write(' ');
      ostr.Write(_size);
      ostr.Write(' ');
      ostr.Write((int)_align);
      ostr.Write(' ');
      ostr.Write((int)_type);
      ostr.Write(' ');
      ostr.WriteLine(_value);

      return true;
    }

    /// <summary>
    /// Uses city-block distance from MapCoor.Distance. Ties keep the earlier node because only a
    /// strictly smaller distance replaces it, and an empty list returns null. This instance's own
    /// fields are not used.
    /// </summary>
    public LinkedListNode<MapLabel> Closest(
      LinkedList<MapLabel> list,
      double xloc,
      double yloc)
    {
      LinkedListNode<MapLabel> closest = null;
      double distance = 0.0;
      MapCoor coor = new MapCoor(xloc, yloc);

      for (LinkedListNode<MapLabel> current = list.First; current != null; current = current.Next)
      {
        double cur_dist = MapCoor.Distance(current.Value.Loc, coor);

        if (closest == null || cur_dist < distance)
        {
          closest = current;
          distance = cur_dist;
        }
      }

      return closest;
    }

    private MapCoor _loc;
    private int _size;
    private AlignValue _align;
    private LabelType _type;
    private string _value;
  }
}
