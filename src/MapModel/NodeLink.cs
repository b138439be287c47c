/*
 * Reference from one item to another by link type, target kind and index, read and written as
 * whitespace-separated integers.
 */
using System.IO;

namespace MapModel
{
  public class NodeLink
  {
    public NodeLink(
      LinkTypeValue link_type = LinkTypeValue.XNoLinkType, 
      LinkToValue link_to = LinkToValue.XNoLinkTo, 
      int index= -1)
    {
      _link_type = link_type;
      _link_to = link_to;
      _index = index;
    }

    public LinkTypeValue LinkType
    {
      get
      {
        return _link_type;
      }

      set
      {
        _link_type = value;
      }
    }

    public LinkToValue LinkTo
    {
      get
      {
        return _link_to;
      }

      set
      {
        _link_to = value;
      }
    }

    public int Index
    {
      get
      {
        return _index;
      }

      set
      {
        _index = value;
      }
    }

    /// <summary>
    /// The link type field exists only from format version 56; older data yields XNoLinkType and
    /// starts directly with the target kind.
    /// </summary>
    public bool Read(TextReader istr, int version)
    {
      _link_type = LinkTypeValue.XNoLinkType;

      if (version >= 56)
      {
        int link_type;

        if (!Clash.StreamIO.Read(istr, out link_type))
        {
          return false;
        }

        _link_type = (LinkTypeValue)link_type;
      }

      int link_to;

      if (!Clash.StreamIO.Read(istr, out link_to) || !Clash.StreamIO.Read(istr, out _index))
      {
        return false;
      }

      _link_to = (LinkToValue)link_to;
      // Indexes are 1-based in text and 0-based in memory: a stored 3 becomes 2, and Write adds
      // the one back, so the default -1 is written as 0.
      _index--;

      return true;
    }

    public bool Write(TextWriter ostr)
    {
      ostr.Write((int)_link_type);
      ostr.Write(' ');
      ostr.Write((int)_link_to);
      ostr.Write(' ');
      ostr.Write(_index + 1);

      return true;
    }

    private LinkTypeValue _link_type;
    private LinkToValue _link_to;
    private int _index;
  }
}
