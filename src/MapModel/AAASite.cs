/*
 * Holds one anti-aircraft site: its side, position, weapon, three condition values and a word of
 * flag bits. Effect takes the lowest of the condition values, or 0 when certain flags are set.
 * Range uses that value as a percentage of the weapon's maximum range. Read and Write use the same
 * space-separated field order on a text stream, and Read looks up the weapon notation in a
 * caller-supplied ordnance list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Clash;

namespace MapModel {
  public class AAASite {
    private const string MsgPower = "Power";

    // Flag bits.
    public const uint XAAASuppressed = 0x00000001;
    public const uint XAAASpotted = 0x00000002;
    public const uint XAAAReconned = 0x00000004;
    public const uint XAAAIsCYDIS1 = 0x00000008;
    public const uint XAAARadiation = 0x00000010;
    public const uint XAAAIsCYPRB = 0x00000020;
    public const uint XAAAIsCYREC = 0x00000040;
    public const uint XAAAIsCYDEF = 0x00000080;
    public const uint XAAAEMPulse = 0x00000100;
    public const uint XAAAIsCYSPO = 0x00000200;
    public const uint XAAAChemical = 0x00000400;
    public const uint XAAAEMDamage = 0x00000800;
    public const uint XAAABackupPower = 0x00001000;
    /// <summary>
    /// An alias for the single bit XAAAIsCYDIS1, so testing it is the same as testing that one bit.
    /// </summary>
    public const uint XAAAIsCYDIS = XAAAIsCYDIS1;
    /// <summary>
    /// A mask of four bits. HasFlag(XAAAIsCYATT) is true when any one of them is set.
    /// </summary>
    public const uint XAAAIsCYATT = XAAAIsCYDIS1 | XAAAIsCYPRB | XAAAIsCYREC | XAAAIsCYSPO;

    // Members.
    private SideValue _side;
    private Coordinate _coor;
    private Ordnance _weapon;
    private int _status;
    private int _command;
    private int _electrical;
    private uint _flags;

    /// <summary>
    /// Electrical is not a parameter and always starts at 100. Flags are stored exactly as passed.
    /// </summary>
    public AAASite(SideValue side = SideValue.XNoSide,
                   double x_coor = 0.0,
                   double y_coor = 0.0,
                   Ordnance weapon = null,
                   int status = 100,
                   uint flags = 0,
                   int command = 100) {
      _side = side;
      _coor = new Coordinate(x_coor, y_coor);
      _weapon = weapon;
      _status = status;
      _command = command;
      _flags = flags;
      _electrical = 100;
    }

    #region Properties
    public SideValue Side { get { return _side; } set { _side = value; } }

    public Coordinate Coor { get { return _coor; } set { _coor = value; } }

    public Ordnance Weapon { get { return _weapon; } set { _weapon = value; } }
    /// <summary>
    /// Scales the weapon's maximum range by Effect as a percentage. For example, MaxRange 8000 with
    /// Effect 75 gives 8000 * 75 / 100 = 6000. A site without a weapon has range 0.
    /// </summary>
    public double Range() { return _weapon == null ? 0.0 : _weapon.MaxRange * Effect() / 100.0; }

    public int Status { get { return _status; } set { _status = value; } }

    public int Command { get { return _command; } set { _command = value; } }

    public int Electrical { get { return _electrical; } set { _electrical = value; } }
   
    // Effectiveness.
    public int Effect() {
      // Any one bit of this mask zeroes effectiveness, whatever the condition values are.
      // Suppression is not in the mask, so it does not lower Effect.
      const uint bad = XAAAIsCYDIS1 | XAAARadiation | XAAAEMPulse | XAAAChemical;
      if (HasFlag(bad))
        return 0;
      // The result is the minimum of status, command and electrical. For example, 90, 100 and 40
      // give 40.
      int effect = _status; // Condition provides baseline effect.
      if (_command < effect) // Command status.
        effect = _command;
      if (_electrical < effect) // Local electrical health.
        effect = _electrical;
      return effect;
    }

    /// <summary>
    /// True when any bit of the argument is set, not only when all of them are.
    /// </summary>
    public bool HasFlag(uint flag) { return (_flags & flag) != 0; }
    private uint Flags { get { return _flags; } set { _flags = value; } }
    public void AddFlag(uint flag) { _flags |= flag; }
    public void DelFlag(uint flag) { _flags &= ~flag; }
    public bool HasRadar() {
      // Suppression removes radar here even though it leaves Effect unchanged. The weapon's
      // UsesRadar decides first, and any set bit of this mask then overrides it.
      const uint bad = XAAASuppressed | XAAAIsCYDIS1 | XAAARadiation |
                       XAAAEMPulse | XAAAChemical;
      return _weapon.UsesRadar() && !HasFlag(bad);
    }
    #endregion Properties

    #region I/O
    /// <summary>
    /// Reads side, coordinate, weapon notation, status and flags in that order. Command follows
    /// only from version 9; earlier files default it to 100. Electrical is never read. Fields are
    /// overwritten as they are read, so a failure partway leaves the earlier ones changed.
    /// </summary>
    public bool Read(TextReader istr, List<Ordnance> ordnance, int version) {
      int side;
      string weapon_notation;
      if (!StreamIO.Read(istr, out side)
      ||  !_coor.Read(istr)
      ||  !StreamIO.Read(istr, out weapon_notation)
      ||  !StreamIO.Read(istr, out _status)
      ||  !StreamIO.Read(istr, out _flags))
        return false;
      _command = 100;
      if (version >= 9 && !StreamIO.Read(istr, out _command))
        return false;
      _side = (SideValue)side;
      // A notation that does not resolve in the ordnance list makes the whole read return false.
      _weapon = Ordnance.ToOrdnance(weapon_notation, ordnance);
      if (_weapon == null) {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Command is written every time, so the output matches Read only for versions 9 and above.
    /// Electrical is not written.
    /// </summary>
    public bool Write(TextWriter ostr) {
      ostr.Write((int)_side);
      ostr.Write(' ');
      _coor.Write(ostr);
      ostr.Write(' ');
      ostr.Write(_weapon.Notation);
      ostr.Write(' ');
      ostr.Write(_status);
      ostr.Write(' ');
      ostr.Write(_flags);
      ostr.Write(' ');
      ostr.Write(_command);
      return true;
    }
    #endregion I/O

    // Text representation of the flags.
    public static string FlagDesc(AAASite aaa_site, bool is_fow = false) {
      // Conditional display on visible sites.
      if (!aaa_site.HasFlag(XAAABackupPower) || is_fow)
        return "";
      // Reached only when the BackupPower bit is set and is_fow is false, so the result is always
      // " (Power)". Every other case returned an empty string above.
      _builder.Clear();
      _builder.Append(" (");
      if (aaa_site.HasFlag(XAAABackupPower) && !is_fow)
        _builder.Append(MsgPower);
      _builder.Append(")");
      return _builder.ToString();
    }

    /// <summary>
    /// One builder shared by every call; each call clears it before use.
    /// </summary>
    private static StringBuilder _builder = new StringBuilder();

  } // End class.
}
