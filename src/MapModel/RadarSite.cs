/*
 * Holds one radar site: position, side, nominal range, optional anti-aircraft weapon, readiness
 * levels and a bit set of state flags. Effective detection and weapon range come from scaling the
 * nominal figures by Effect, the lowest of the status, command and electrical percentages, and any
 * of several disabling flags cut it to zero. A second flag word keeps a snapshot of the flags, set
 * on read or on request, that is queried apart from the live flags. Sites are read from and
 * written to one text line each, and FlagDesc builds the parenthesised label shown next to a site.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Clash;

namespace MapModel
{

  public class RadarSite
  {

    private const string MsgOnShip      = "On Ship";
    private const string MsgUnknown     = "Unknown";
    private const string MsgELINT       = "ELINT";
    private const string MsgMobile      = "Mobile";
    private const string MsgOTH         = "OTH";
    private const string MsgVHF         = "VHF";
    private const string MsgPower       = "Power";

    /// <summary>
    /// Each flag is a distinct bit, so a site can carry any combination of them in one uint.
    /// </summary>
    public const uint XRadarSuppressed  = 0x00001;
    public const uint XRadarReconned    = 0x00002;
    public const uint XRadarOnShip      = 0x00004;
    public const uint XRadarUnknown     = 0x00008;
    public const uint XRadarIsVisible   = 0x00010;
    public const uint XRadarIsRadar     = 0x00020;
    public const uint XRadarELINT       = 0x00040;
    public const uint XRadarIsGCI       = 0x00080;
    public const uint XRadarIsELINT     = 0x00100;
    public const uint XRadarIsCYDIS1    = 0x00200;
    public const uint XRadarIsCyberPod  = 0x00400;
    public const uint XRadarRadiation   = 0x00800;
    public const uint XRadarIsCYPRB     = 0x01000;
    public const uint XRadarIsCYREC     = 0x02000;
    public const uint XRadarIsCYDEF     = 0x04000;
    public const uint XRadarEMPulse     = 0x08000;
    public const uint XRadarOff         = 0x10000;
    public const uint XRadarIsCYSPO     = 0x20000;
    public const uint XRadarPhantom     = 0x40000;
    public const uint XRadarIsMobile    = 0x80000;
    public const uint XRadarChemical    = 0x100000;
    public const uint XRadarHasBeenSeen = 0x200000;
    public const uint XRadarOTH         = 0x400000;
    public const uint XRadarDetected    = 0x800000;
    public const uint XRadarEMDamage    = 0x1000000;
    public const uint XRadarVHF         = 0x2000000;
    public const uint XRadarBackupPower = 0x4000000;
    public const uint XRadarClassified  = 0x8000000;

    /// <summary>
    /// Composite masks group several bits so a single HasFlag call can test for any member of the
    /// group.
    /// </summary>
    public const uint XRadarIsCYDIS     = XRadarIsCYDIS1;
    public const uint XRadarIsCYATT     = (XRadarIsCYDIS | XRadarIsCYPRB | XRadarIsCYREC | XRadarIsCYSPO);
    public const uint VisibilityMask    = XRadarIsVisible | XRadarIsRadar;

    /// <summary>
    /// Direction starts at -1 and electrical at 100; neither has a constructor parameter.
    /// </summary>
    public RadarSite (String name = "", SideValue side = SideValue.XNoSide,
                      double x_coor = 0, double y_coor = 0, double range = 0,
                      Ordnance aaa_weapon = null, int status = 100,
                      uint flags = 0, int command = 100, double factor = 1) {
      this._name       = name;
      this._side       = side;
      this._coor       = Coordinate.Set(x_coor, y_coor);
      this._range      = range;
      this._aaa_weapon = aaa_weapon;
      this._status     = status;
      this._command    = command;
      this._flags      = flags;
      this._factor     = factor;
      this._direction  = -1;
      this._electrical = 100;
    } 

    public string Name  {
      get { return this._name; }
      set { this._name = value; }
    } 

    public SideValue Side  {
      get { return this._side; }
      set { this._side = value; }
    } 

    public Coordinate Coor  {
      get { return this._coor; }
      set { this._coor = value; }
    } 

    /// <summary>
    /// XRadarOff zeroes the range outright; otherwise the range scales by Effect as a percentage.
    /// E.g. range 200 with status 80, command 100, electrical 60 gives 200*60/100 = 120.
    /// </summary>
    public double Range () {
      if (this.HasFlag(XRadarOff)) return 0;
      return this._range * this.Effect() / 100;
    } 

    public Ordnance AAAWeapon  {
      get { return this._aaa_weapon; }
      set { this._aaa_weapon = value; }
    } 

    /// <summary>
    /// No weapon gives 0; the weapon's MaxRange is scaled by Effect alone, so XRadarOff does not
    /// affect this value.
    /// </summary>
    public double AAARange () {
      if (this._aaa_weapon == null) return 0;
      return this._aaa_weapon.MaxRange * this.Effect() / 100;
    } 

    public int Status  {
      get { return this._status; }
      set { this._status = value; }
    } 

    public double Factor  {
      get { return this._factor; }
      set { this._factor = value; }
    } 

    public int Command  {
      get { return this._command; }
      set { this._command = value; }
    } 

    public int Electrical  {
      get { return this._electrical; }
      set { this._electrical = value; }
    } 

    public double Direction  {
      get { return this._direction; }
      set { this._direction = value; }
    } 

    /// <summary>
    /// Readings are treated as percentages, with 100 meaning full effect, which is why Range and
    /// AAARange divide by 100.
    /// </summary>
    public int Effect () {
      // radar site is effectively off
      if (this.HasFlag(XRadarChemical | XRadarEMPulse | XRadarRadiation | XRadarIsCYDIS)) return 0;

      // overall effect is minimum of status, command, and electrical readings
      int eff = this._status;
      if (this._command < eff) eff = this._command;
      if (this._electrical < eff) eff = this._electrical;
      return eff;
    } 

    /// <summary>
    /// True when any bit of the given mask is set, not all of them, so a mask of several flags asks
    /// "any of these".
    /// </summary>
    public bool HasFlag (uint flag) {
      return ((this._flags & flag) != 0);
    }

    /// <summary>
    /// Tests the snapshot taken by SetFlagsTS or Read, not the live flags changed since by AddFlag
    /// or DelFlag.
    /// </summary>
    public bool HasFlagTS (uint flag) {
      return ((this._flagsTS & flag) != 0);
    }

    public uint Flags  {
      get { return this._flags; }
      set { this._flags = value; }
    } 

    public void AddFlag (uint flag) {
      this._flags |= flag;
    }

    public void DelFlag (uint flag) {
      this._flags &= ~flag;
    }

    public void SetFlagsTS () {
      this._flagsTS = this._flags;
    }

    public List<Coordinate> False  {
      get { return this._false; }
      set { this._false = value; }
    } 

    /// <summary>
    /// Fields in order: side, coordinate, range, weapon notation, status, flags, then command
    /// (version 9 or later), factor (23 or later) and direction (42 or later), with 100, 1 and -1
    /// used when a field is absent. Whatever remains on the line is the name, so names may hold
    /// spaces. Electrical and the False list are not stored and keep their current values.
    /// </summary>
    public bool Read (TextReader istr, List<Ordnance> ordnance, int version) {
      int  side;
      string  aaa_notation;
      if (!StreamIO.Read(istr, out side)) return false;
      if (!this._coor.Read(istr)) return false;
      if (!StreamIO.Read(istr, out this._range)) return false;
      if (!StreamIO.Read(istr, out aaa_notation)) return false;
      if (!StreamIO.Read(istr, out this._status)) return false;
      if (!StreamIO.Read(istr, out this._flags)) return false;
      this._flagsTS = this._flags;
      this._command = 100;
      if (version >= 9 && !StreamIO.Read(istr, out this._command )) return false;
      this._factor = 1;
      if (version >= 23 && !StreamIO.Read(istr, out this._factor )) return false;
      this._direction = -1;
      if (version >= 42 && !StreamIO.Read(istr, out this._direction )) return false;
      // Drops the single space that separates the numbers from the name, so the name does not
      // start with it.
      if (istr.Peek() == ' ') istr.Read();
      this._name = istr.ReadLine();
      this._side = (SideValue) side;
      // The weapon is matched by its notation against the supplied ordnance list.
      this._aaa_weapon = Ordnance.ToOrdnance(aaa_notation, ordnance);
      return true;
    } 

    /// <summary>
    /// Always writes the newest layout, with command, factor and direction present, so a file
    /// written here reads back at version 42 or later.
    /// </summary>
    public bool Write (TextWriter ostr) {
      ostr.Write((int) this._side);
      ostr.Write(' ');
      this._coor.Write(ostr);
      ostr.Write(' ');
      ostr.Write(this._range);
      ostr.Write(' ');
      // A missing weapon is written as the word None, keeping the field count fixed for Read.
      if (this._aaa_weapon == null) ostr.Write("None");
      else ostr.Write(this._aaa_weapon.Notation);
      ostr.Write(' ');
      ostr.Write(this._status);
      ostr.Write(' ');
      ostr.Write(this._flags);
      ostr.Write(' ');
      ostr.Write(this._command);
      ostr.Write(' ');
      ostr.Write(this._factor);
      ostr.Write(' ');
      ostr.Write(this._direction);
      // The separator is only written before a non-empty name; Read's optional space skip accepts
      // both forms.
      if (this._name.Length > 0) ostr.Write(' ');
      ostr.WriteLine(this._name);
      return true;
    } 

    /// <summary>
    /// Returns an empty string when none of the descriptive flags apply; backup power is left out
    /// when is_fow is true. E.g. a site on a ship with OTH gives " (On Ship, OTH)".
    /// </summary>
    public static string FlagDesc (RadarSite radar_site, bool is_fow = false) {
      if (!radar_site.HasFlag(XRadarOnShip | XRadarUnknown | XRadarELINT |
                              XRadarIsMobile | XRadarOTH | XRadarVHF ) &&
          (!radar_site.HasFlag(XRadarBackupPower) || is_fow )) return "";
      _builder.Clear();
      bool  any = false;
      _builder.Append(" (");
      if (radar_site.HasFlag(XRadarOnShip)) {
        _builder.Append(MsgOnShip);
        any = true;
      }
      if (radar_site.HasFlag(XRadarUnknown)) {
        if (any) _builder.Append(", ");
        _builder.Append(MsgUnknown);
        any = true;
      }
      if (radar_site.HasFlag(XRadarELINT)) {
        if (any) _builder.Append(", ");
        _builder.Append(MsgELINT);
        any = true;
      }
      if (radar_site.HasFlag(XRadarIsMobile)) {
        if (any) _builder.Append(", ");
        _builder.Append(MsgMobile);
        any = true;
      }
      if (radar_site.HasFlag(XRadarOTH)) {
        if (any) _builder.Append(", ");
        _builder.Append(MsgOTH);
        any = true;
      }
      if (radar_site.HasFlag(XRadarVHF)) {
        if (any) _builder.Append(", ");
        _builder.Append(MsgVHF);
        any = true;
      }
      if (radar_site.HasFlag(XRadarBackupPower) && !is_fow) {
        if (any) _builder.Append(", ");
        _builder.Append(MsgPower);
        any = true;
      }
      _builder.Append(")");
      return _builder.ToString();
    } 

    private string            _name;
    private SideValue         _side;
    private Coordinate        _coor;
    private Ordnance          _aaa_weapon;
    private double            _range;
    private double            _factor;
    private int               _status;
    private int               _command;
    private int               _electrical;
    private uint              _flags;
    private uint              _flagsTS;
    private double            _direction;
    private List<Coordinate>  _false = new List<Coordinate>();

    /// <summary>
    /// One static builder is reused and cleared by every FlagDesc call, so the string is only valid
    /// once ToString has copied it.
    /// </summary>
    private static StringBuilder  _builder = new StringBuilder();
  } 

}
