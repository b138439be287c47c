/*
 * Represents an air base with a position, a side, separate damage levels for runway, ramp and
 * buildings, a bit set of state flags and a list of supply inventory. Status and Effect combine
 * the damage levels with command and electrical levels into a percentage-like figure that scales
 * Range and AAARange. Update counts down the take-off timer and, unless radiation or chemical
 * flags are set, repairs damage from construction supplies. Read and Write share one
 * space-separated line layout, followed by an inventory line only when XBaseInventory is set. Read
 * accepts older layouts according to a version number.
 */
using System;
using System.IO;
using System.Collections.Generic;

using System.Text;
using Clash;

namespace MapModel {
public class AirBase {
/// <summary>
/// Fuel and medical care default to -1, which TotalMedicalCare treats as "none". Direction starts
/// at -1 and electrical at 100, and the constructor cannot set either.
/// </summary>
public AirBase(string name = "", string id = "X", SideValue side =
    SideValue.XNoSide, double x_coor = 0, double y_coor = 0, int capacity
    = 0, double range = 0, Ordnance aaa_weapon = null, int runway = 100,
    int ramp = 100, int buildings = 100, double take_off = 0, uint flags
    = 0, double fuel = -1, int passengers = 0, int medical_care = -1,
    int command = 100) {
  _name = name;
  _id = id;
  _side = side;
  _coor = new Coordinate(x_coor, y_coor);
  _runway = runway;
  _ramp = ramp;
  _buildings = buildings;
  _capacity = capacity;
  _range = range;
  _aaa_weapon = aaa_weapon;
  _take_off = take_off;
  _flags = flags;
  _fuel = fuel;
  _command = command;
  _passengers = passengers;
  _medical_care = medical_care;
  _direction = -1;
  _electrical = 100;
}
public string Name {
  get { return _name; }
  set { _name = value; }
}
public string Id {
  get { return _id; }
  set { _id = value; }
}
public SideValue Side {
  get { return _side; }
  set { _side = value; }
}
public Coordinate Coor {
  get { return _coor; }
  set { _coor = value; }
}
/// <summary>
/// Each level is truncated to int before averaging, and the division also truncates. For example,
/// levels of 100, 50 and 25 sum to 175, giving 175 / 3 = 58.
/// </summary>
public int Status() {
  return ((int) _runway + (int) _ramp + (int) _buildings) / 3;
}
public double MaxStatus() {
  return Math.Max(_runway, Math.Max(_ramp, _buildings));
}
public void SetStatus(int status) {
  _runway = _ramp = _buildings = status;
}
public double Runway {
  get { return _runway; }
  set { _runway = value; }
}
public double Ramp {
  get { return _ramp; }
  set { _ramp = value; }
}
public double Buildings {
  get { return _buildings; }
  set { _buildings = value; }
}
public int Command {
  get { return _command; }
  set { _command = value; }
}
public int Electrical {
  get { return _electrical; }
  set { _electrical = value; }
}
/// <summary>
/// Returns the lowest of Status, command and electrical, or 0 if any of the four disabling flags is
/// set. For example, a Status of 58 with command 100 and electrical 40 gives 40.
/// </summary>
public int Effect() {
  if ((_flags & (XBaseIsCYDIS1 | XBaseRadiation | XBaseEMPulse | XBaseChemical)) != 0)
    return 0;
  else {
    int effect = Status();
    if (_command < effect)
      effect = _command;
    if (_electrical < effect)
      effect = _electrical;
    return effect;
  }
}
/// <summary>
/// Only the truncated runway level and command are compared here; electrical level and flags are
/// ignored, unlike in Effect.
/// </summary>
public int RunwayEffect() {
  int effect = (int) _runway;
  if (effect >= _command)
    return _command;
  else
    return effect;
}
public int Capacity {
  get { return _capacity; }
  set { _capacity = value; }
}
public int Passengers {
  get { return _passengers; }
  set { _passengers = value; }
}
public int MedicalCare {
  get { return _medical_care; }
  set { _medical_care = value; }
}
/// <summary>
/// A stored value of -1 is returned unchanged, and supplies are not added to it. Otherwise each
/// medical-care item adds its count times its Delay rounded half up; three items with Delay 2.6 add
/// 3 * 3 = 9.
/// </summary>
public int TotalMedicalCare() {
  int mc = MedicalCare;
  if (mc == -1)
    return -1;
  else {
    foreach (Inventory elt in _supply) {
      int n = elt.Number;
      Ordnance ord = elt.Weapon;
      if (ord.HasFlag(Ordnance.XMedicalCare))
        mc += n * (int) (ord.Delay + .5);
    }
    return mc;
  }
}
/// <summary>
/// Sums count times rounded Delay over construction items only, and is 0 when the supply list is
/// empty. UpdateConstruction feeds this total into the repair rate.
/// </summary>
public int TotalConstruction() {
  int construction = 0;
  foreach (Inventory elt in _supply) {
    int n = elt.Number;
    Ordnance ord = elt.Weapon;
    if (ord.HasFlag(Ordnance.XConstruction))
      construction += n * (int) (ord.Delay + .5);
  }
  return construction;
}
/// <summary>
/// Scales the stored range by the Effect percentage. For example, a range of 200 at Effect 40 gives
/// 80, and any disabling flag gives 0.
/// </summary>
public double Range() {
  return _range * Effect() / 100;
}
public void SetRange(double range) {
  _range = range;
}
public Ordnance AAAWeapon {
  get { return _aaa_weapon; }
  set { _aaa_weapon = value; }
}
public double AAARange() {
  if (_aaa_weapon == null)
    return 0.0;
  else
    return _aaa_weapon.MaxRange * Effect() / 100.0;
}
public uint Flags {
  get { return _flags; }
  set { _flags = value; }
}
public bool HasFlag(uint flag) {
  return (_flags & flag) != 0;
}
/// <summary>
/// Tests the snapshot taken by SetFlagsTS or by Read, not the current flags, so changes made after
/// the snapshot do not show here.
/// </summary>
public bool HasFlagTS(uint flag) {
  return (_flagsTS & flag) != 0;
}                       
public void AddFlag(uint flag) {
  _flags |= flag;
}
public void DelFlag(uint flag) {
  _flags &= ~flag;
}
public void SetFlagsTS() {
  _flagsTS = _flags;
}
public double TakeOff {
  get { return _take_off; }
  set { _take_off = value; }
}
public LinkedList<Inventory> Supply() {
  return _supply;
}
/// <summary>
/// Keeps XBaseInventory in step with whether the list is non-empty. Write and Read use that flag to
/// decide whether an inventory line exists, so the list and the flag must not disagree.
/// </summary>
public void SetSupply(LinkedList<Inventory> supply) {
  _supply = supply;
  if (_supply.Count == 0)
    DelFlag(XBaseInventory);
  else
    AddFlag(XBaseInventory);
}
public double Fuel {
  get { return _fuel; }
  set { _fuel = value; }
}
const string MsgCarrier = "Carrier";
const string MsgUnknown = "Unknown";
const string MsgSupply = "Supply";
const string MsgHard = "Hard";
const string MsgEvacuation = "Evacuation";
const string MsgPower = "Power";
public bool IsLandable() {
  return _runway > 0 && !HasFlag(XBaseRadiation | XBaseIsCYDIS2);
}
public double Direction {
  get { return _direction; }
  set { _direction = value; }
}
/// <summary>
/// The take-off timer always counts down, but repair is skipped while radiation or chemical
/// contamination is flagged.
/// </summary>
public void Update(double delta, double size) {
  UpdateTakeOff(delta);
  if ((_flags & (XBaseRadiation | XBaseChemical)) == 0)
    UpdateConstruction(delta, size);
}
void UpdateTakeOff(double delta) {
  _take_off -= delta;
  if (_take_off < 0)
    _take_off = 0;
}
/// <summary>
/// Adds the same increment to all three levels, each capped at 100. With construction 10, delta 360
/// and size 10, the increment is 100 * 10 * 360 / 36000 = 10 points.
/// </summary>
void UpdateConstruction(double delta, double size) {
  double construction = TotalConstruction();
  double inc = 100 * construction * delta / (3600 * size);
  _runway += inc;
  if (_runway > 100)
    _runway = 100;
  _ramp += inc;
  if (_ramp > 100)
    _ramp = 100;
  _buildings += inc;
  if (_buildings > 100)
    _buildings = 100;
}
public List<Coordinate> False {
  get { return _false; }
}
// Read/Write
public bool Read(TextReader istr, List<Ordnance> ordnance, int version) {
// Clearing first stops a second Read on the same object from appending to the old inventory.
_supply.Clear();
if (!_coor.Read(istr))
  return false;
string ordnance_notation;
if (!StreamIO.Read(istr, out ordnance_notation))
  return false;
int side;
if (!StreamIO.Read(istr, out side))
  return false;
if (!StreamIO.Read(istr, out _capacity))
  return false;
if (!StreamIO.Read(istr, out _range))
  return false;
_aaa_weapon = Ordnance.ToOrdnance(ordnance_notation, ordnance);
if (version >= 10) {
  if (!StreamIO.Read(istr, out _runway) ||
      !StreamIO.Read(istr, out _ramp) ||
      !StreamIO.Read(istr, out _buildings))
    return false;
} else {
  int status;
  if (!StreamIO.Read(istr, out status))
    return false;
  _runway = _ramp = _buildings = status;
}
if (!StreamIO.Read(istr, out _take_off) ||
    !StreamIO.Read(istr, out _flags))
  return false;
// The flag snapshot is reset to the loaded flags, so HasFlagTS matches HasFlag right after
// loading.
_flagsTS = _flags;
_command = 100;
if (version >= 9 &&
    !StreamIO.Read(istr, out _command))
  return false;
_fuel = -1;
if (version >= 8 &&
    !StreamIO.Read(istr, out _fuel))
  return false;
if (version >= 29 &&
    !StreamIO.Read(istr, out _passengers))
  return false;
if (version >= 30 &&
    !StreamIO.Read(istr, out _medical_care))
  return false;
_direction = -1;
if (version >= 37 &&
    !StreamIO.Read(istr, out _direction))
  return false;
if (version >= 4 &&
    !StreamIO.Read(istr, out _id))
  return false;
// Consumes the single space that Write puts before the name, so the name is the rest of the line
// and may contain spaces.
istr.Read();
_name = istr.ReadLine();
_side = (SideValue) side;
if (HasFlag(XBaseInventory)) {
  // The inventory line is parsed item by item until Inventory.Read fails, which ends the list.
  StringReader line = new StringReader(istr.ReadLine());
  while (true) {
    Inventory inventory = new Inventory(0, null);
    if (!inventory.Read(line, ordnance))
      break;
    _supply.AddLast(inventory);
  }
}
return true;
}
/// <summary>
/// Always writes the newest layout with every versioned field, so output reads back correctly only
/// with a version of at least 37. It always returns true.
/// </summary>
public bool Write(TextWriter ostr) {
_coor.Write(ostr);
ostr.Write(' ');
if (_aaa_weapon == null)
  ostr.Write("None");
else
  ostr.Write(_aaa_weapon.Notation);
ostr.Write(' ');
ostr.Write((int) _side);
ostr.Write(' ');
ostr.Write(_capacity);
ostr.Write(' ');
ostr.Write(_range);
ostr.Write(' ');
ostr.Write(_runway);
ostr.Write(' ');
ostr.Write(_ramp);
ostr.Write(' ');
ostr.Write(_buildings);
ostr.Write(' ');
ostr.Write(_take_off);
ostr.Write(' ');
ostr.Write(_flags);
ostr.Write(' ');
ostr.Write(_command);
ostr.Write(' ');
ostr.Write(_fuel);
ostr.Write(' ');
ostr.Write(_passengers);
ostr.Write(' ');
ostr.Write(_medical_care);
ostr.Write(' ');
ostr.Write(_direction);
ostr.Write(' ');
ostr.Write(_id);
ostr.Write(' ');
ostr.WriteLine(_name);
// The inventory line starts with three spaces, and each item is preceded by one more space.
if (HasFlag(XBaseInventory)) {
  ostr.Write("   ");
  foreach (Inventory elt in _supply) {
    ostr.Write(' ');
    elt.Write(ostr);
  }
  ostr.WriteLine();
}
return true;
}  
// Util
public static bool CanTakeOffLand(AirBase air_base) {
  return air_base.TakeOff <= 0 &&
    !air_base.HasFlag(XBaseIsCYDIS2 | XBaseRadiation | XBaseChemical);
}
/// <summary>
/// Returns an empty string when no label would be produced. With is_fow set, the Supply and Power
/// labels are hidden, so those flags alone also yield "". For example, Carrier plus Inventory gives
/// " (Carrier, Supply)", or " (Carrier)" with is_fow set.
/// </summary>
public static string FlagDesc(AirBase air_base, bool is_fow = false) {
  if ((air_base.Flags & (XBaseCarrier | XBaseIsHard | XBaseIsUnknown |
        XBaseIsEvacuation)) == 0 &&
      ((air_base.Flags & (XBaseInventory | XBaseBackupPower)) == 0 ||
       is_fow))
    return "";
  else {
    // The builder is static and reused by every call, so it must be cleared before each use.
    _builder.Clear();
    bool begun = false;
    _builder.Append(" (");
    if (air_base.HasFlag(XBaseCarrier)) {
      _builder.Append(MsgCarrier);
      begun = true;
    }
    if (air_base.HasFlag(XBaseInventory) && !is_fow) {
      if (begun)
        _builder.Append(", ");
      _builder.Append(MsgSupply);
      begun = true;
    }
    if (air_base.HasFlag(XBaseIsHard)) {
      if (begun)
        _builder.Append(", ");
      _builder.Append(MsgHard);
      begun = true;
    }
    if (air_base.HasFlag(XBaseIsEvacuation)) {
      if (begun)
        _builder.Append(", ");
      _builder.Append(MsgEvacuation);
      begun = true;
    }
    if (air_base.HasFlag(XBaseIsUnknown)) {
      if (begun)
        _builder.Append(", ");
      _builder.Append(MsgUnknown);
      begun = true;
    }
    if (air_base.HasFlag(XBaseBackupPower) && !is_fow) {
      if (begun)
        _builder.Append(", ");
      _builder.Append(MsgPower);
      begun = true;
    }
    _builder.Append(")");
    return _builder.ToString();
  }
}
static StringBuilder _builder = new StringBuilder();
// Members
string _name;
string _id;
SideValue _side;
Coordinate _coor;
double _runway;
double _ramp;
double _buildings;
int _command;
int _electrical;
int _capacity;
int _passengers;
int _medical_care;
double _range;
Ordnance _aaa_weapon;
uint _flags;
/// <summary>
/// Holds a copy of _flags taken by SetFlagsTS or Read, and is read only through HasFlagTS.
/// </summary>
uint _flagsTS;
double _take_off;
LinkedList<Inventory> _supply = new LinkedList<Inventory>();
double _fuel;
double _direction;
List<Coordinate> _false = new List<Coordinate>();
// Constants
public const uint XBaseSuppressed = 1 << 0;
public const uint XBaseCarrier = 1 << 1;
public const uint XBaseReconned = 1 << 2;
public const uint XBaseInventory = 1 << 3;
public const uint XBaseIsHard = 1 << 4;
public const uint XBaseIsEvacuation = 1 << 5;
public const uint XBaseIsCYDIS1 = 1 << 6;
public const uint XBaseIsCYDIS2 = 1 << 7;
public const uint XBaseIsCYDIS4 = 1 << 8;
public const uint XBaseIsUnknown = 1 << 9;
public const uint XBaseIsVisible = 1 << 10;
public const uint XBaseIsRadar = 1 << 11;
public const uint XBaseRadiation = 1 << 12;
public const uint XBaseIsCYPRB = 1 << 13;
public const uint XBaseIsCYREC = 1 << 14;
public const uint XBaseIsCYDEF = 1 << 15;
public const uint XBaseEMPulse =  1 << 16;
public const uint XBaseUnderAttack = 1 << 17;
public const uint XBaseIsCYSPO = 1 << 18;                                
public const uint XBasePhantom = 1 << 19;
public const uint XBaseChemical = 1 << 20;
public const uint XBaseHasBeenSeen = 1 << 21;
public const uint XBaseEMDamage = 1 << 22;
public const uint XBaseBackupPower = 1 << 23;
public const uint XBaseDetected = 1 << 24;
public const uint XBaseClassified = 1 << 25;
/// <summary>
/// Combined masks for testing several flags in one HasFlag call.
/// </summary>
public const uint XBaseIsCYDIS = XBaseIsCYDIS1 | XBaseIsCYDIS2;
public const uint XBaseIsCYATT = XBaseIsCYDIS | XBaseIsCYPRB |
  XBaseIsCYREC | XBaseIsCYSPO;
public const uint SpottedFlagMask = XBaseIsVisible | XBaseIsRadar;
}
}
