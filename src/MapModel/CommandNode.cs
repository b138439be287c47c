/*
 * Holds a named command node: side, position, an optional AAA weapon, condition values, damage
 * parameters, flags and a list of links to other elements. Effect turns the condition values into
 * a single figure that scales AAARange. SetFlagsTS copies the current flags into a second word,
 * and HasFlagTS tests that copy, so callers can compare current flags with those saved at the end
 * of a time step. Read and Write use one line of fields ending with the name, then a line of
 * links. Read fills fields from older versions with defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Clash;

namespace MapModel {
  public class CommandNode {
    // Messages.
    private const string MsgUnknown = "Unknown";
    private const string MsgHard = "Hard";
    private const string MsgPower = "Power";

    // Flag bits.
    public const uint XNodeSuppressed = 0x00000001;
    public const uint XNodeReconned = 0x00000002;
    public const uint XNodeIsHard = 0x00000004;
    public const uint XNodeUnknown = 0x00000008;
    public const uint XNodeIsVisible = 0x00000010;
    public const uint XNodeIsRadar = 0x00000020;
    public const uint XNodeIsSearched = 0x00000040;
    public const uint XNodeIsCYDIS1 = 0x00000080;
    public const uint XNodeIsCYDIS2 = 0x00000100;
    public const uint XNodeIsCYDIS4 = 0x00000200;
    public const uint XNodeIsCyberPod = 0x00000400;
    public const uint XNodeRadiation = 0x00000800;
    public const uint XNodeIsCYPRB = 0x00001000;
    public const uint XNodeIsCYREC = 0x00002000;
    public const uint XNodeIsCYDEF = 0x00004000;
    public const uint XNodeEMPulse = 0x00008000;
    public const uint XNodeIsCYSPO = 0x00010000;
    public const uint XNodePhantom = 0x00020000;
    public const uint XNodeIsMobile = 0x00040000;
    public const uint XNodeChemical = 0x00080000;
    public const uint XNodeHasBeenSeen = 0x00100000;
    public const uint XNodeDetected = 0x00200000;
    public const uint XNodeEMDamage = 0x00400000;
    public const uint XNodeBackupPower = 0x00800000;
    public const uint XNodeClassified = 0x01000000;
    // Cyber effect flag masks.
    public const uint XNodeIsCYDIS = XNodeIsCYDIS1 | XNodeIsCYDIS2 | XNodeIsCYDIS4;
    public const uint XNodeIsCYATT = XNodeIsCYDIS | XNodeIsCYPRB | XNodeIsCYREC |
                                     XNodeIsCYSPO;

    // Members.
    private string _name;
    private SideValue _side;
    private Coordinate _coor;
    private Ordnance _aaa_weapon;
    private int _status;
    private int _command;
    private int _electrical;
    private double _factor; // Proportion.
    private double _collateral; // Collateral damage in m^2.
    private double _direction; // Guns direction in Radians.
    private uint _flags;
    /// <summary>
    /// Written only by SetFlagsTS and Read. A constructed node therefore starts with 0 here until
    /// one of them runs.
    /// </summary>
    private uint _flagsTS; // Flags at the end of the as needed time step.
    /// <summary>
    /// The full constructor replaces this list with the caller's list object, so both then refer to
    /// the same list.
    /// </summary>
    private List<NodeLink> _links = new List<NodeLink>();

    // Probabilities of being in other locations when not present.
    private List<Coordinate> _false = new List<Coordinate>();

    /// <summary>
    /// Name and coordinate are not assigned here. They keep their default values until Read or the
    /// setters fill them.
    /// </summary>
    public CommandNode()
    {
      _side = SideValue.XNoSide;
      _aaa_weapon = null;
      _status = 100;
      _command = 100;
      _factor = 1.0;
      _direction = -1.0;
      _collateral = 0.0;
      _flags = 0;
      _electrical = 100; // Calculated.
    }
    /// <summary>
    /// The links argument is kept as the same list instance, so later edits through Links also
    /// change the caller's list. _flagsTS is not taken from flags and stays 0 until SetFlagsTS or
    /// Read.
    /// </summary>
    public CommandNode(string name, SideValue side, double x_coor, double y_coor,
                       Ordnance aaa_weapon, int status,
                       List<NodeLink> links, uint flags, int command,
                       double factor, double collateral)
    {
      _name = name;
      _coor = Coordinate.Set(x_coor, y_coor);
      _links = links;
      _side = side;
      _aaa_weapon = aaa_weapon;
      _status = status;
      _command = command;
      _factor = factor;
      _collateral = collateral;
      _flags = flags;
      _direction = -1.0;
      // Environmental factors.
      _electrical = 100; // Calculated.
    }

    #region Properties
    public string Name { get { return _name; } set { _name = value; } }

    public SideValue Side { get { return _side; } set { _side = value; } }

    public Coordinate Coor { get { return _coor; } set { _coor = value; } }
    
    public Ordnance AAAWeapon { get { return _aaa_weapon; } set { _aaa_weapon = value; } }
    /// <summary>
    /// Returns 0 without an AAA weapon. Otherwise it scales MaxRange by Effect; for example, 5000
    /// with Effect 60 gives 3000.
    /// </summary>
    public double AAARange() { return _aaa_weapon == null ? 0.0 : _aaa_weapon.MaxRange * Effect() / 100.0; }

    public int Status { get { return _status; } set { _status = value; } }
    
    public int Command { get { return _command; } set { _command = value; } }
    
    public int Electrical { get { return _electrical; } set { _electrical = value; } }
 
    public double Factor { get { return _factor; } set { _factor = value; } }
    public double Collateral { get { return _collateral; } set { _collateral = value; } }
    public double Direction { get { return _direction; } set { _direction = value; } }
    // Effectiveness.
    public int Effect() {
      // Any one of these bits forces Effect to 0. Suppression, hardness and the other flags have
      // no effect here.
      const uint bad = XNodeIsCYDIS1 | XNodeRadiation | XNodeEMPulse |
                       XNodeChemical;
      if (HasFlag(bad))
        return 0;
      // The minimum of the three values. For example, status 70, command 50 and electrical 100
      // give 50.
      int effect = _status; // Condition provides baseline effect.
      if (_command < effect) // Command status.
        effect = _command;
      if (_electrical < effect) // Electrical effect std::min.
        effect = _electrical;
      return effect;
    }

    public List<NodeLink> Links { get { return _links; } set { _links = value; } }

    public uint Flags { get { return _flags; } set { _flags = value; } }
    public bool HasFlag(uint flag) { return (_flags & flag) != 0; }
    /// <summary>
    /// Tests the copy saved by SetFlagsTS, not the current flags.
    /// </summary>
    public bool HasFlagTS(uint flag) { return (_flagsTS & flag) != 0; }
    public void AddFlag(uint flag) { _flags |= flag; }
    public void DelFlag(uint flag) { _flags &= ~flag; }
    // Set flags at end of time step.
    public void SetFlagsTS() { _flagsTS = _flags; }
    // Location of phantom.
    public List<Coordinate> False { get { return _false; } set { _false = value; } }

      #endregion Properties

      #region I/O
      public bool Read(TextReader istr, List<Ordnance> ordnance, int version) {
      // The old links are cleared first. If the read fails partway, the list holds only the links
      // read so far.
      _links.Clear();
      int side, num_links;
      string aaa_notation;
      if (!StreamIO.Read(istr, out side)
      ||  !_coor.Read(istr)
      ||  !StreamIO.Read(istr, out aaa_notation)
      ||  !StreamIO.Read(istr, out _status)
      ||  !StreamIO.Read(istr, out _command))
        return false;
      // The stream order is fixed: factor, collateral, direction, flags. Each is read only when
      // the version has reached its threshold (15, 38, 42, 18), and otherwise takes the default
      // set just before it.
      _factor = 1.0;
      if (version >= 15 && !StreamIO.Read(istr, out _factor))
        return false;
      _collateral = 0.0;
      if (version >= 38 && !StreamIO.Read(istr, out _collateral))
        return false;
      _direction = -1.0;
      if (version >= 42 && !StreamIO.Read(istr, out _direction))
        return false;
      _flags = 0;
      if (version >= 18 && !StreamIO.Read(istr, out _flags)) {
        return false;
      }
      // Makes HasFlagTS agree with HasFlag right after loading.
      _flagsTS = _flags;
      if (!StreamIO.Read(istr, out num_links)) {
        return false;
      }
      // Skips the one separator character after the link count. The name is then the rest of the
      // line and may contain spaces.
      istr.Read(); // Advance to node name.
      _name = istr.ReadLine();
      _side = (SideValue)side;
      // An unresolved AAA notation leaves the weapon null without failing the read.
      _aaa_weapon = Ordnance.ToOrdnance(aaa_notation, ordnance);
      // Reads exactly num_links links. A count of zero or less reads none, because the
      // post-decrement test fails at once.
      for (; num_links-- > 0;) {
        NodeLink value = new NodeLink(LinkTypeValue.XNoLinkType,
                                      LinkToValue.XNoLinkTo, -1);
        if (!value.Read(istr, version)) {
          return false;
        }
        // A link read without a type is stored as a command link, so IsCommand will match it.
        if (value.LinkType == LinkTypeValue.XNoLinkType)
          value.LinkType = LinkTypeValue.XCommandLink;
        _links.Add(value);
      }
      return true;
    }

    /// <summary>
    /// Every optional field is written, so the output reads back the same only with version 42 or
    /// later.
    /// </summary>
    public bool Write(TextWriter ostr) {
      ostr.Write((int)_side);
      ostr.Write(' ');
      _coor.Write(ostr);
      ostr.Write(' ');
      // A missing AAA weapon is written as the word None so the field is never empty.
      if (_aaa_weapon == null)
        ostr.Write("None");
      else
        ostr.Write(_aaa_weapon.Notation);
      ostr.Write(' ');
      ostr.Write(_status);
      ostr.Write(' ');
      ostr.Write(_command);
      ostr.Write(' ');
      ostr.Write(_factor);
      ostr.Write(' ');
      ostr.Write(_collateral);
      ostr.Write(' ');
      ostr.Write(_direction);
      ostr.Write(' ');
      ostr.Write(_flags);
      ostr.Write(' ');
      ostr.Write(_links.Count);
      ostr.Write(' ');
      ostr.WriteLine(_name);

      // The second line is always written: three spaces, then each link preceded by one space,
      // then a line end.
      ostr.Write("   ");
      foreach (NodeLink value in _links) {
        ostr.Write(' ');
        if (!value.Write(ostr)) {
          return false;
        }
      }
      ostr.WriteLine();
      return true;
    }
#endregion

    /// <summary>
    /// True as soon as any link is a command link to the given target kind and index. An empty link
    /// list gives false.
    /// </summary>
    public static bool IsCommand(CommandNode command_node, LinkToValue value,  int index) {
      foreach (NodeLink link in command_node.Links) {
        if (link.LinkType == LinkTypeValue.XCommandLink &&
            link.LinkTo == value && link.Index == index)
          return true;
      }
      return false;
    }

    // Text representation of the flags.
    public static string FlagDesc(CommandNode command_node, bool is_fow = false) {
      // Conditional display on visible nodes.
      if (!command_node.HasFlag(XNodeIsHard | XNodeUnknown) && (!command_node.HasFlag(CommandNode.XNodeBackupPower) || is_fow))
        return "";
      // Returns early when the node is neither Hard nor Unknown and the power label would be
      // hidden, that is, BackupPower is clear or is_fow is true. For example, Unknown with is_fow
      // gives " (Unknown)", but BackupPower alone with is_fow gives "".
      _builder.Clear();
      // Tracks whether a label has already been added, so that ", " goes only between labels. For
      // example, Hard and BackupPower without fog give " (Hard, Power)".
      bool any = false;
      _builder.Append(" (");
      if (command_node.HasFlag(XNodeIsHard)) { // Distinction between Y and N.
        _builder.Append(MsgHard);
        any = true;
      }
      if (command_node.HasFlag(XNodeUnknown)) {
        if (any) _builder.Append(", ");
        _builder.Append(MsgUnknown);
        any = true;
      }
      if (command_node.HasFlag(XNodeBackupPower) && !is_fow) {
        if (any) _builder.Append(", ");
        _builder.Append(MsgPower);
        any = true;
      }
      _builder.Append(")");
      return _builder.ToString();
    }

    /// <summary>
    /// One builder is shared by all calls and cleared at the start of each.
    /// </summary>
    private static StringBuilder _builder = new StringBuilder();
  } // End class.
}
