/*
 * Holds a missile site: its main weapon, current and maximum missile counts, an optional AAA
 * weapon, condition values, timing and movement values, links and an inject text. It keeps three
 * separate bit words: the main flags, whose top byte holds the AI sector, the extra xflags, and
 * the auto behaviour bits. Effect scales both MaxRange and AAARange, and HasRadar chooses its test
 * by whether the main weapon IsSAM. Read and Write use one line of fields ending with the name,
 * then a link line only when links exist, then an inject line only when XXSMHasInject is set.
 * SetInject keeps that flag in step with the text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using Clash;

namespace MapModel
{
  public class SMSite
  {
    // Messages.
    private const string MsgHard = "Hard";
    private const string MsgShip = "Ship";
    private const string MsgSubmarine = "Submarine";
    private const string MsgMobile = "Mobile";
    private const string MsgVHF = "VHF";
    private const string MsgPower = "Power";

    // Site flag bits.
    public const uint XSMInactive = 0x00000001;
    public const uint XSMSpotted = 0x00000002;
    public const uint XSMSuppressed = 0x00000004;
    public const uint XSMOtherControl = 0x00000008;
    public const uint XSMRadarOut = 0x00000010;
    public const uint XSMAIDormant = 0x00000020;
    public const uint XSMReconned = 0x00000040;
    public const uint XSMIsHard = 0x00000080;
    public const uint XSMIsCYDIS1 = 0x00000100;
    public const uint XSMIsCYDIS2 = 0x00000200;
    public const uint XSMOnShip = 0x00000400;
    public const uint XSMIsCyberPod = 0x00000800;
    public const uint XSMRadiation = 0x00001000;
    public const uint XSMOnSub = 0x00002000;
    public const uint XSMIsCYPRB = 0x00004000;
    public const uint XSMIsCYREC = 0x00008000;
    public const uint XSMIsCYDEF = 0x00010000;
    public const uint XSMIsMobile = 0x00020000;
    public const uint XSMHasBeenSeen = 0x00040000;
    public const uint XSMEMPulse = 0x00080000;
    public const uint XSMNotThere = 0x00100000;
    public const uint XSMDisappeared = 0x00200000;
    public const uint XSMIsCYSPO = 0x00400000;
    public const uint XSMPhantom = 0x00800000;
    /// <summary>
    /// The top 8 bits hold a number from 0 to 255, not a flag. AddFlag and DelFlag with other bits
    /// leave it alone, but the Flags setter replaces it.
    /// </summary>
    public const uint XSMAISector = 0xFF000000;
    // Additional site flag bits.
    public const uint XXSMChemical = 0x00000001;
    public const uint XXSMHasInject = 0x00000002;
    public const uint XXSMDetected = 0x00000004;
    public const uint XXSMEMDamage = 0x00000008;
    public const uint XXSMVHF = 0x00000010;
    public const uint XXSMBackupPower = 0x00000020;
    public const uint XXSMClassified = 0x00000040;
    // Cyber effect flags.
    public const uint XSMIsCYDIS = XSMIsCYDIS1 | XSMIsCYDIS2;
    /// <summary>
    /// A mask; HasFlag(XSMIsCYATT) is true when any one of the two disable bits or the other three
    /// bits is set.
    /// </summary>
    public const uint XSMIsCYATT = XSMIsCYDIS | XSMIsCYPRB | XSMIsCYREC | XSMIsCYSPO;
    // Sites with these bits emit nothing to detect.
    public const uint VisibilityMask = XSMInactive | XSMRadarOut;

    // Auto flag bits.
    public const uint XSMAutoFire = 0x00000001;

    // Members.
    private string _name;
    private SideValue _side;
    private Ordnance _weapon;
    private Coordinate _coor;
    private int _number;
    private int _max_number; // Maximum number of missiles.
    private Ordnance _aaa_weapon;
    private int _status;
    private int _size;
    private int _command;
    private int _electrical;
    private double _delay;
    private double _factor; // Proportions per side.
    private double _direction; // Gun direction in Radians.
    private uint _flags;
    private uint _flagsTS; // Flags at the start of the turn or last time step.
    private uint _xflags;
    private uint _auto; // Automated behavior.
    private Coordinate _delta; // Paths of mobile sites.
    private double _appear_start; // Start time to emerge from fog of war.
    private double _appear_end; // End time of appearance from fog of war.
    private double _duration;  // Duration in seconds of an appearance or attack.
    /// <summary>
    /// Null until SetInject or Read assigns it. Read assigns it only when XXSMHasInject is set.
    /// </summary>
    private string _inject;
    private List<NodeLink> _links = new List<NodeLink>();

    // Probabilities of being in other locations when not present.
    private List<Coordinate> _false = new List<Coordinate>();

    /// <summary>
    /// The number argument sets both the current and the maximum missile count. Delay starts at 0,
    /// direction at -1, the delta at (0, 0) and _flagsTS at 0.
    /// </summary>
    public SMSite(string name = "",
                  SideValue side = SideValue.XNoSide,
                  Ordnance weapon = null,
                  double x_coor = 0.0,
                  double y_coor = 0.0,
                  int number = 0,
                  Ordnance aaa_weapon = null,
                  int status = 100,
                  int size = 0,
                  uint flags = 0,
                  uint xflags = 0,
                  uint lauto = 0,
                  int command = 100,
                  double factor = 1.0,
                  double appear_start = 0.0,
                  double appear_end = 0.0,
                  double duration = 0.0)
    {
      _name = name;
      _side = side;
      _weapon = weapon;
      _coor = new Coordinate(x_coor, y_coor);
      _number = _max_number = number;
      _aaa_weapon = aaa_weapon;
      _status = status;
      _size = size;
      _command = command;
      _flags = flags;
      _xflags = xflags;
      _auto = lauto;
      _delay = 0.0;
      _factor = factor;
      _direction = -1.0;
      _delta = new Coordinate(0.0, 0.0);
      _appear_start = appear_start;
      _appear_end = appear_end;
      _duration = duration;
      // Environmental factors.
      _electrical = 100; // Calculated.
    }

    #region Properties
    public string Name { get { return _name; } set { _name = value; } }

    public SideValue Side { get { return _side; } set { _side = value; } }

    public Ordnance Weapon { get { return _weapon; } set { _weapon = value; } }
    // Predicates.
    public bool IsSAM() { return _weapon.IsSAM(); }

    public Coordinate Coor { get { return _coor; } set { _coor = value; } }

    public int Number { get { return _number; } set { _number = value; } }
    // Maximum number of missiles.
    public int MaxNumber { get { return _max_number; } set { _max_number = value; } }

    public Ordnance AAAWeapon { get { return _aaa_weapon; } set { _aaa_weapon = value; } }
    /// <summary>
    /// Returns 0 without an AAA weapon; otherwise the AAA MaxRange times Effect over 100.
    /// </summary>
    public double AAARange() { return _aaa_weapon == null ? 0.0 : _aaa_weapon.MaxRange * Effect() / 100.0; }

    public int Status { get { return _status; } set { _status = value; } }
    
    public int Size { get { return _size; } set { _size = value; } }

    public int Command { get { return _command; } set { _command = value; } }

    public int Electrical { get { return _electrical; } set { _electrical = value; } }
   
    // Effectiveness.
    public int Effect() {
      // Chemical is an xflag, so it is checked apart from this mask below. Any one of these bits
      // or Chemical zeroes Effect.
      const uint bad = XSMIsCYDIS1 | XSMRadiation | XSMEMPulse;
      if (HasFlag(bad) || HasXFlag(XXSMChemical))
        return 0;
      // The minimum of the three values. For example, status 100, command 80 and electrical 60
      // give 60.
      int effect = _status; // Condition provides baseline effect.
      if (_command < effect) // Command.
        effect = _command;
      if (_electrical < effect) // Local electrical, calculated by condition object.
        effect = _electrical;
      return effect;
    }

    public bool HasFlag(uint flag) { return (_flags & flag) != 0; }
    public void AddFlag(uint flag) { _flags |= flag; }
    public void DelFlag(uint flag) { _flags &= ~flag; }
    // Prior time step flags.
    public bool HasFlagTS(uint flag) { return (_flagsTS & flag) != 0; }

    public uint Flags { get { return _flags; } set { _flags = value; } }

    /// <summary>
    /// True when any bit of the argument is set in the xflags word.
    /// </summary>
    public bool HasXFlag(uint xflag) { return (_xflags & xflag) != 0; }
    public void AddXFlag(uint xflag) { _xflags |= xflag; }
    public void DelXFlag(uint xflag) { _xflags &= ~xflag; }
    public uint XFlags() { return _xflags; }
    public void SetXFlags(uint xflags) { _xflags = xflags; }
    // Set flags at beginning of time step.
    public void SetFlagsTS() { _flagsTS = _flags; }

    public bool HasAuto(uint lauto) { return (_auto & lauto) != 0; }
    public void AddAuto(uint lauto) { _auto |= lauto; }
    public void DelAuto(uint lauto) { _auto &= ~lauto; }
    public uint Auto { get { return _auto; } set { _auto = value; } }
    // Maximum Range in this Weapon.
    public double MaxRange() {
      // Only the maximum range is scaled by Effect. For example, MaxRange 40000 with Effect 50
      // gives 20000, while MinRange stays unscaled.
      return _weapon == null ? 0.0 : _weapon.MaxRange * Effect() / 100.0;
    }
    public double MinRange() {
      return _weapon == null ? 0.0 : _weapon.MinRange;
    }
    // Has radar. Site is not tottaly neutralized.
    public bool HasRadar() {
      // For a SAM weapon, radar is lost through this mask or the Chemical xflag; suppression does
      // not count.
      const uint bad1 = XSMInactive | XSMRadarOut | XSMIsCYDIS1 |
                       XSMRadiation | XSMEMPulse;
      const uint bad2 = XSMSuppressed;
      
      // A non-SAM site has radar only through an AAA weapon that uses radar, and only while it is
      // not suppressed. So a suppressed SAM site keeps radar, and a suppressed non-SAM site loses
      // it.
      return IsSAM() ? !HasFlag(bad1) && !HasXFlag(XXSMChemical) :
                       _aaa_weapon != null && _aaa_weapon.UsesRadar() &&
                       !HasFlag(bad2);
    }

    // AI sector, stored in the top 8 bits of the flags.
    public int AISector { get { return (int)((_flags & XSMAISector) >> 24); }
      // Clears the top byte, then ORs in the value shifted left by 24. For example, 3 sets
      // 0x03000000 and the getter returns 3 again. Bits above the low 8 of the value are shifted
      // out of the 32-bit word.
      set { _flags = (_flags & ~XSMAISector) | ((uint)value << 24); } }

    public double Delay { get { return _delay; } set { _delay = value; } }
    public double Direction { get { return _direction; } set { _direction = value; } }
    public double Factor { get { return _factor; } set { _factor = value; } }
    public double AppearStart { get { return _appear_start; } set { _appear_start = value; } }
    public double AppearEnd { get { return _appear_end; } set { _appear_end = value; } }
    public double Duration { get { return _duration; } set { _duration = value; } }
    public Coordinate Delta { get { return _delta; } set { _delta = value; } }
    public List<NodeLink> Links { get { return _links; } set { _links = value; } }
    public List<Coordinate> False { get { return _false; } set { _false = value; } }

    public string Inject { get { return _inject; } }
    /// <summary>
    /// An empty string clears XXSMHasInject, so Write then omits the inject line and Read does not
    /// expect one.
    /// </summary>
    public void SetInject(string inject) {
      _inject = inject;
      if (inject != "")
        AddXFlag(XXSMHasInject);
      else
        DelXFlag(XXSMHasInject);
    }
    #endregion

    #region I/O
    /// <summary>
    /// The size argument is used only for files before version 46, which do not store a size. The
    /// fields are read in one fixed order, each optional one gated by its own version threshold.
    /// </summary>
    public bool Read(TextReader istr, int size, List<Ordnance> ordnance, int version)
    {
      // The old links are cleared first. A failure partway leaves only the links read so far.
      _links.Clear();
      int side;
      string weapon_notation;
      if (!StreamIO.Read(istr, out side)
      ||  !StreamIO.Read(istr, out weapon_notation))
        return false;
      if (!_coor.Read(istr))
        return false;
      if (!StreamIO.Read(istr, out _number))
        return false;
      // Before version 16 the maximum equals the current count read just above.
      _max_number = _number;
      if (version >= 16 && !StreamIO.Read(istr, out _max_number))
        return false;
      string aaa_notation;
      if (!StreamIO.Read(istr, out aaa_notation)
      ||  !StreamIO.Read(istr, out _status))
        return false;
      // Terrain mask.
      _size = size;
      if (version >= 46 && !StreamIO.Read(istr, out _size))
        return false;
      if (!StreamIO.Read(istr, out _flags)
      ||  !StreamIO.Read(istr, out _auto))
        return false;
      // Makes HasFlagTS agree with HasFlag right after loading.
      _flagsTS = _flags;
      _xflags = 0;
      if (version >= 45 && !StreamIO.Read(istr, out _xflags))
        return false;
      _command = 100;
      if (version >= 9 &&  !StreamIO.Read(istr, out _command))
        return false;
      _delay = 0.0;
      if (version >= 13 && !StreamIO.Read(istr, out _delay))
        return false;
      _factor = 1.0;
      if (version >= 15 && !StreamIO.Read(istr, out _factor))
        return false;
      _direction = -1.0;
      if (version >= 28 && !StreamIO.Read(istr, out _direction))
        return false;
      int num_links = 0;
      if (version >= 32 && !StreamIO.Read(istr, out num_links))
        return false;
      // All three default to 0. Version 39 adds start, duration and delta together, and version 44
      // adds the end time after them.
      _appear_start = _appear_end = _duration = 0.0;
      if (version >= 39) {
        if (!StreamIO.Read(istr, out _appear_start) ||
            !StreamIO.Read(istr, out _duration) ||
            !_delta.Read(istr))
          return false;
      }
      if (version >= 44 && !StreamIO.Read(istr, out _appear_end))
        return false;
      // Name.
      if (istr.Peek() == ' ') istr.Read(); // Read by StreamIO.Read for version>=16.
      // The name is the rest of the line, spaces included. An empty line gives an empty name.
      _name = istr.ReadLine();
      _side = (SideValue)side;
      // Both weapons are looked up only after the name line is read. A failure here leaves the
      // stream already past that line.
      _weapon = Ordnance.ToOrdnance(weapon_notation, ordnance);
      _aaa_weapon = Ordnance.ToOrdnance(aaa_notation, ordnance);
      // The main weapon must resolve, while a null AAA weapon is accepted.
      if (_weapon == null)
        return false;
      // Reads exactly num_links links. The count stays 0 for files before version 32, so none are
      // read.
      for (; num_links-- > 0;) {
        NodeLink value = new NodeLink(LinkTypeValue.XNoLinkType,
                                      LinkToValue.XNoLinkTo, -1);
        if (!value.Read(istr, version)) {
          return false;
        }
        // A link read without a type is stored as a command link.
        if (value.LinkType == LinkTypeValue.XNoLinkType)
          value.LinkType = LinkTypeValue.XCommandLink;
        _links.Add(value);
      }
      // Inject, SOF and Cyber attack messages, after the location list.
      if (HasXFlag(XXSMHasInject))
        _inject = istr.ReadLine();
      return true;
    }

    /// <summary>
    /// Writes every field in the order Read expects, including all optional ones, so the output
    /// reads back fully only at version 46 or later.
    /// </summary>
    public bool Write(TextWriter ostr) {
      ostr.Write((int)_side);
      ostr.Write(' ');
      ostr.Write(_weapon.Notation);
      ostr.Write(' ');
      _coor.Write(ostr);
      ostr.Write(' ');
      ostr.Write(_number);
      ostr.Write(' ');
      ostr.Write(_max_number);
      ostr.Write(' ');
      if (_aaa_weapon == null)
        ostr.Write("None");
      else
        ostr.Write(_aaa_weapon.Notation);
      // Taken once so the count on the first line matches the decision to write the link line
      // below.
      int num_links = _links.Count;
      ostr.Write(' ');
      ostr.Write(_status);
      ostr.Write(' ');
      ostr.Write(_size);
      ostr.Write(' ');
      ostr.Write(_flags);
      ostr.Write(' ');
      ostr.Write(_auto);
      ostr.Write(' ');
      ostr.Write(_xflags);
      ostr.Write(' ');
      ostr.Write(_command);
      ostr.Write(' ');
      ostr.Write(_delay);
      ostr.Write(' ');
      ostr.Write(_factor);
      ostr.Write(' ');
      ostr.Write(_direction);
      ostr.Write(' ');
      ostr.Write(num_links);
      ostr.Write(' ');
      ostr.Write(_appear_start);
      ostr.Write(' ');
      ostr.Write(_duration);
      ostr.Write(' ');
      _delta.Write(ostr);
      ostr.Write(' ');
      ostr.Write(_appear_end);
      // Name.
      if (_name != "")
        ostr.Write(' ');
      // The separating space is written only before a non-empty name. Read removes at most one
      // leading space, so an empty name stays empty.
      ostr.WriteLine(_name);
      // Any links.
      if (num_links != 0) {
        // The link line is written only when links exist, which matches Read reading exactly
        // num_links entries.
        ostr.Write("   ");
        foreach (NodeLink value in _links) {
          ostr.Write(' ');
          if (!value.Write(ostr)) {
            return false;
          }
        }
        ostr.WriteLine();
      }
      // Inject, SOF and Cyber attack messages, after the location list.
      if (HasXFlag(XXSMHasInject))
        ostr.WriteLine(_inject);
      return true;
    }
    #endregion I/O

    // Text representation of the flags.
    public static string FlagDesc(SMSite sm_site, bool is_fow = false) {
      // Conditional display on visible sites.
      const uint bad = XSMIsHard | XSMOnShip | XSMOnSub | XSMIsMobile;
      // Returns an empty string when none of the hard, ship, submarine or mobile flags and no VHF
      // xflag is set, and power is hidden because BackupPower is clear or is_fow is true.
      if (!sm_site.HasFlag(bad) && !sm_site.HasXFlag(XXSMVHF) &&
          (!sm_site.HasXFlag(XXSMBackupPower) || is_fow))
        return "";
      _builder.Clear();
      // Marks whether a separator is needed, so labels appear in a fixed order joined by ", ". For
      // example, OnShip with VHF gives " (Ship, VHF)".
      bool any = false;
      _builder.Append(" (");
      if (sm_site.HasFlag(XSMIsHard)) {
        _builder.Append(MsgHard);
        any = true;
      }
      if (sm_site.HasFlag(XSMOnShip)) {
        if (any) _builder.Append(", ");
        _builder.Append(MsgShip);
        any = true;
      }
      if (sm_site.HasFlag(XSMOnSub)) {
        if (any) _builder.Append(", ");
        _builder.Append(MsgSubmarine);
        any = true;
      }
      if (sm_site.HasFlag(XSMIsMobile)) {
        if (any) _builder.Append(", ");
        _builder.Append(MsgMobile);
        any = true;
      }
      if (sm_site.HasXFlag(XXSMVHF)) {
        if (any) _builder.Append(", ");
        _builder.Append(MsgVHF);
        any = true;
      }
      if (sm_site.HasXFlag(XXSMBackupPower) && !is_fow) {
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
