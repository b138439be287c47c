/*
 * Models unit types (planes, copters, satellites, cyber, ships and land units) and their weapon
 * loadouts, read from and written to a whitespace-separated text format. Aircraft.Read parses one
 * header line of attributes, then a given number of loadout lines, each split into Load entries by
 * calling Load.Read until it fails. ReadAircraftDat reads an optional leading version number and
 * then records until one fails to parse, summing their checksums. WriteAircraftDat writes version
 * 5 and then every record. Weapon names that cannot be matched to the ordnance list are collected
 * in the static Load.XMissingLoads string, which all Load instances share.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace MapModel
{
	public class Load
	{
		/// <summary>
		/// Load flag bits; in the text format ShouldDrop is written as a '*' prefix on the weapon
		/// name and ReduceStealth as a '!' prefix.
		/// </summary>
		public const uint XLoadShouldDrop = 1U;
		public const uint XLoadReduceStealth = 2U;
		/// <summary>
		/// Shared by every Load: Load.Read appends each unresolved weapon name here, separated by
		/// ", ".
		/// </summary>
		public static string XMissingLoads = "";

		private int _number;
		private Ordnance _weapon;
		private uint _flags;

		public Load(int number = 0, uint flags = 0U, Ordnance weapon = null)
		{
			_number = number;
			_flags = flags;
			_weapon = weapon;
		}
		public int Number
		{
			get {
				return _number;
			}
		}
		public Ordnance Weapon
		{
			get {
				return _weapon;
			}
		}
		public bool HasFlag(uint flag)
		{
			return (_flags & flag) != 0;
		}
		/// <summary>
		/// Reads a count and then one token from the same reader. A leading '!' sets ReduceStealth
		/// and a '*' after it sets ShouldDrop and clears ReduceStealth, so "!*X" ends up with only
		/// ShouldDrop. Example: "2 *X" gives number 2, ShouldDrop and weapon X. A false return also
		/// marks the end of a loadout line for Aircraft.Read.
		/// </summary>
		public bool Read(TextReader istr, List<Ordnance> ordnance)
		{
			string buffer;
			if (!Clash.StreamIO.Read(istr, out _number) || !Clash.StreamIO.Read(istr, out buffer))
				return false;
			// Flags are rebuilt from this token's prefixes alone, so a reused Load keeps nothing
			// from an earlier read.
			_flags = 0;
			if (buffer[0] == '!') {
				_flags |= Load.XLoadReduceStealth;
				buffer = buffer.Substring(1, buffer.Length - 1);
			}
			if (buffer[0] == '*') {
				_flags |= Load.XLoadShouldDrop;
				// '*' takes priority over '!'; a load read from text never carries both bits.
				_flags &= ~Load.XLoadReduceStealth;
				buffer = buffer.Substring(1, buffer.Length - 1);
			}
			_weapon = Ordnance.ToOrdnance(buffer, ordnance);
			// Example: if names A and then B are missing, XMissingLoads becomes "A, B". The load
			// is rejected, and in Aircraft.Read this also ends the current loadout line.
			if (_weapon == null) {
				if (XMissingLoads != "") {
					XMissingLoads += ", ";
				}
				XMissingLoads += buffer;
				return false;
			}
			return true;
		}
		/// <summary>
		/// Writes "number [!][*]notation" with no separator after it; Aircraft.Write puts the space
		/// before each load. The weapon must be set.
		/// </summary>
		public bool Write(TextWriter ostr)
		{
			ostr.Write(_number);
			ostr.Write(' ');
			if (HasFlag(Load.XLoadReduceStealth))
				ostr.Write('!');
			if (HasFlag(Load.XLoadShouldDrop))
				ostr.Write('*');
			ostr.Write(_weapon.Notation);
			return true;
		}
		/// <summary>
		/// Adds the count, the weapon's checksum and the raw flag bits with uint wraparound.
		/// Example: 2 loads, weapon sum 100 and ShouldDrop (1) give 103.
		/// </summary>
		public uint CheckSum()
		{
			return (uint)_number + _weapon.CheckSum() + _flags;
		}
		/// <summary>
		/// Display form: '*' comes before '!', the reverse of the prefix order Write uses; LoadDesc
		/// uses this for text output.
		/// </summary>
		public static string FlagString(Load load)
		{
			string buffer = "";
			if (load.HasFlag(Load.XLoadShouldDrop))
				buffer += "*";
			if (load.HasFlag(Load.XLoadReduceStealth))
				buffer += "!";
			return buffer;
		}
	}

	/// <summary>
	/// One unit-type record: notation, class, flag bitmask, performance numbers and alternative
	/// loadouts. The predicates below derive roles from the class and flags.
	/// </summary>
	public class Aircraft
	{
		/// <summary>
		/// Layout written by WriteAircraftDat; Read also accepts older versions and skips the
		/// fields they lack.
		/// </summary>
		const int XNewVersion = 5;
		const string MsgLgPlane = "Lg Plane";
		const string MsgSmPlane = "Sm Plane";
		const string MsgLgCopter = "Lg Copter";
		const string MsgSmCopter = "Sm Copter";
		const string MsgSatellite = "Satellite";
		const string MsgCyber = "Cyber";
		const string MsgShip = "Ship";
		const string MsgFoot = "Foot";
		const string MsgWheeled = "Wheeled";
		const string MsgTracked = "Tracked";
		const string MsgUnknown = "Unknown";

		/// <summary>
		/// Single-bit flags from 2^0 to 2^29, 30 in all, which matches XNumAirFlag; test them with
		/// HasFlag, which is true if any bit of the mask is set.
		/// </summary>
		public const uint XProp = 1U;
		public const uint XCarrier = 2U;
		public const uint XVTOL = 4U;
		public const uint XAirRefuel = 8U;
		public const uint XHasRWR = 16U;
		public const uint XTanker = 32U;
		public const uint XLowCeiling = 64U;
		public const uint XHighCeiling = 128U;
		public const uint XRecon = 256U;
		public const uint XCanStrafe = 512U;
		public const uint XGroundRadar = 1024U;
		public const uint XCanWater = 2048U;
		public const uint XHasTFR = 4096U;
		public const uint XBombingRadar = 8192U;
		public const uint XELINT = 16384U;
		public const uint XHasDoppler = 32768U;
		public const uint XUnmanned = 65536U;
		public const uint XTailRadar = 131072U;
		public const uint XFuelUsable = 262144U;
		public const uint XIsASW = 524288U;
		public const uint XNoControl = 1048576U;
		public const uint XMissile = 2097152U;
		public const uint XCarryOutsized = 4194304U;
		public const uint XBoomRecep = 8388608U;
		public const uint XProbeDrogue = 16777216U;
		public const uint XCOMJAM = 33554432U;
		public const uint XHard = 67108864U;
		public const uint XIndirect = 134217728U;
		public const uint XHQ = 268435456U;
		public const uint XUseWingThrust = 536870912U;

		public const int XNumAirFlag = 30;
		public const int XNumberClasses = 10;
		/// <summary>
		/// Combined masks over the flag bits above.
		/// </summary>
		public const uint XAirFlags = 7408583U;
		public const uint XAARFlags = 25428008U;
		public const uint XRadarFlags = 34272272U;
		public const uint XLandFlags = 469762048U;

		private string _notation;
		private uint _flags;
		private AircraftClass _class;
		private double _cruise_speed;
		private double _maximum_speed;
		private double _fuel;
		private double _max_range;
		private double _min_range;
		private double _stealth;
		private double _secondary;
		private double _sec_angle;
		private double _radar;
		private double _rad_angle;
		private double _capacity;
		private Int32 _pax;
		private double _dogfight;
		private double _vulnerable;
		private double _aaa_param;
		private double _ecm;
		private double _points;
		private Int32 _aircrafts;
		private Int32 _helicopters;
		private Int32 _cannon;
		/// <summary>
		/// Each inner list is one alternative loadout, read from one line of the file; Read clears
		/// the list and fills it again.
		/// </summary>
		private List<List<Load>> _loads = new List<List<Load>>();
		/// <summary>
		/// Typed as Object and not touched by Read, Write or CheckSum.
		/// </summary>
		private Object _picture;
		private Object _outline;

		public string Notation
		{
			get {
				return _notation;
			}
			set {
				_notation = value;
			}
		}
		public uint Flags
		{
			get {
				return _flags;
			}
			set {
				_flags = value;
			}
		}
		public bool HasFlag(uint flag)
		{
			return (_flags & flag) != 0;
		}
		public AircraftClass Class
		{
			get {
				return _class;
			}
			set {
				_class = value;
			}
		}
		public double CruiseSpeed
		{
			get {
				return _cruise_speed;
			}
		}
		public double MaximumSpeed
		{
			get {
				return _maximum_speed;
			}
		}
		public double Fuel
		{
			get {
				return _fuel;
			}
			set {
				_fuel = value;
			}
		}
		public double MaxRange
		{
			get {
				return _max_range;
			}
			set {
				_max_range = value;
			}
		}
		public double MinRange
		{
			get {
				return _min_range;
			}
			set {
				_min_range = value;
			}
		}
		public double Stealth
		{
			get {
				return _stealth;
			}
			set {
				_stealth = value;
			}
		}
		public double Secondary
		{
			get {
				return _secondary;
			}
			set {
				_secondary = value;
			}
		}
		public double SecAngle
		{
			get {
				return _sec_angle;
			}
			set {
				_sec_angle = value;
			}
		}
		public double Radar
		{
			get {
				return _radar;
			}
			set {
				_radar = value;
			}
		}
		public double RadAngle
		{
			get {
				return _rad_angle;
			}
			set {
				_rad_angle = value;
			}
		}
		public double Capacity
		{
			get {
				return _capacity;
			}
			set {
				_capacity = value;
			}
		}
		public Int32 Pax
		{
			get {
				return _pax;
			}
			set {
				_pax = value;
			}
		}
		public double Dogfight
		{
			get {
				return _dogfight;
			}
			set {
				_dogfight = value;
			}
		}
		public double Vulnerable
		{
			get {
				return _vulnerable;
			}
			set {
				_vulnerable = value;
			}
		}
		public double AAAParam
		{
			get {
				return _aaa_param;
			}
			set {
				_aaa_param = value;
			}
		}
		public double ECM
		{
			get {
				return _ecm;
			}
			set {
				_ecm = value;
			}
		}
		public double Points
		{
			get {
				return _points;
			}
			set {
				_points = value;
			}
		}
		public Int32 Aircrafts
		{
			get {
				return _aircrafts;
			}
			set {
				_aircrafts = value;
			}
		}
		public Int32 Helicopters
		{
			get {
				return _helicopters;
			}
			set {
				_helicopters = value;
			}
		}
		public Int32 Cannon
		{
			get {
				return _cannon;
			}
			set {
				_cannon = value;
			}
		}
		public List<List<Load>> Loads
		{
			get {
				return _loads;
			}
			set {
				_loads = value;
			}
		}
		public Object Picture
		{
			get {
				return _picture;
			}
			set {
				_picture = value;
			}
		}
		public Object Outline
		{
			get {
				return _outline;
			}
			set {
				_outline = value;
			}
		}

		/// <summary>
		/// Keeps the rule maximum &gt;= cruise by raising the maximum. Example: maximum 400, new
		/// cruise 500, so the maximum becomes 500.
		/// </summary>
		public void SetCruiseSpeed(double cruise_speed)
		{
			_cruise_speed = cruise_speed;
			if (_maximum_speed < _cruise_speed)
				_maximum_speed = _cruise_speed;
		}
		/// <summary>
		/// Clamps up to cruise: setting 300 while cruise is 450 stores 450. Read assigns both
		/// fields directly and bypasses this check.
		/// </summary>
		public void SetMaximumSpeed(double maximum_speed)
		{
			_maximum_speed = maximum_speed;
			if (_maximum_speed < _cruise_speed)
				_maximum_speed = _cruise_speed;
		}
		/// <summary>
		/// True if any loadout contains an air-to-air weapon; with no loadouts it is false.
		/// </summary>
		public bool HasTrackingRadar()
		{
			foreach (var list in _loads) {
				if (HasAirToAir(list))
					return true;
			}
			return false;
		}
		/// <summary>
		/// Field order in the header is notation, class number, flags, max speed, cruise speed,
		/// fuel, max/min range, stealth, ECM, secondary, its angle, radar, its angle, capacity,
		/// then the version-gated counts, then dogfight, vulnerable, AAA, points and the loadout
		/// count. It returns false at the first failed field, leaving earlier fields already
		/// overwritten.
		/// </summary>
		public bool Read(TextReader istr, List<Ordnance> ordnance, Int32 version)
		{
			string notation;
			Int32 atype;
			if (!Clash.StreamIO.Read(istr, out notation))
				return false;
			if (!Clash.StreamIO.Read(istr, out atype))
				return false;
			if (!Clash.StreamIO.Read(istr, out _flags))
				return false;
			if (!Clash.StreamIO.Read(istr, out _maximum_speed))
				return false;
			if (!Clash.StreamIO.Read(istr, out _cruise_speed))
				return false;
			if (!Clash.StreamIO.Read(istr, out _fuel))
				return false;
			if (!Clash.StreamIO.Read(istr, out _max_range))
				return false;
			if (!Clash.StreamIO.Read(istr, out _min_range))
				return false;
			if (!Clash.StreamIO.Read(istr, out _stealth))
				return false;
			if (!Clash.StreamIO.Read(istr, out _ecm))
				return false;
			if (!Clash.StreamIO.Read(istr, out _secondary))
				return false;
			if (!Clash.StreamIO.Read(istr, out _sec_angle))
				return false;
			if (!Clash.StreamIO.Read(istr, out _radar))
				return false;
			if (!Clash.StreamIO.Read(istr, out _rad_angle))
				return false;
			if (!Clash.StreamIO.Read(istr, out _capacity))
				return false;
			// Pax is present from version 2, the aircraft and helicopter counts from 3, and cannon
			// from 5. Absent fields keep their current values, which are 0 on a new Aircraft.
			if (version >= 2) {
				if (!Clash.StreamIO.Read(istr, out _pax))
					return false;
			}
			if (version >= 3) {
				if (!Clash.StreamIO.Read(istr, out _aircrafts))
					return false;
				if (!Clash.StreamIO.Read(istr, out _helicopters))
					return false;
			}
			if (version >= 5) {
				if (!Clash.StreamIO.Read(istr, out _cannon))
					return false;
			}
			if (!Clash.StreamIO.Read(istr, out _dogfight))
				return false;
			if (!Clash.StreamIO.Read(istr, out _vulnerable))
				return false;
			if (!Clash.StreamIO.Read(istr, out _aaa_param))
				return false;
			if (!Clash.StreamIO.Read(istr, out _points))
				return false;
			Int32 loads;
			if (!Clash.StreamIO.Read(istr, out loads))
				return false;
			// The number is cast without a range check; ClassName reports values outside the known
			// classes as "Unknown".
			_class = (AircraftClass)atype;
			// Capacity before version 4 is scaled up by 100, e.g. 2.5 becomes 250; Write stores
			// the scaled value, so rereading it as version 5 leaves it unchanged.
			if (version < 4)
				_capacity *= 100.0;
			// Discards the rest of the header line so the loadouts start on the next line.
			istr.ReadLine();
			_notation = notation;
			_loads.Clear();
			// Each of the next `loads` lines is one loadout. Loads are taken until Load.Read
			// fails, so an unknown weapon drops itself and every load after it on that line.
			while (loads-- > 0) {
				var list = new List<Load>();
				var line = new StringReader(istr.ReadLine());
				while (true) {
					Load load = new Load();
					if (!load.Read(line, ordnance))
						break;
					list.Add(load);
				}
				_loads.Add(list);
			}
			// Copters never keep the VTOL bit, even if the file sets it.
			if (this.IsCopter())
				_flags &= ~XVTOL;
			return true;
		}
		/// <summary>
		/// Always writes the newest layout, including every version-gated field. The header line
		/// ends with the loadout count, followed by one line per loadout that starts with three
		/// spaces and has a space before each load.
		/// </summary>
		public bool Write(TextWriter ostr)
		{
			ostr.Write(_notation);
			ostr.Write(' ');
			ostr.Write((int)_class);
			ostr.Write(' ');
			ostr.Write(_flags);
			ostr.Write(' ');
			ostr.Write(_maximum_speed);
			ostr.Write(' ');
			ostr.Write(_cruise_speed);
			ostr.Write(' ');
			ostr.Write(_fuel);
			ostr.Write(' ');
			ostr.Write(_max_range);
			ostr.Write(' ');
			ostr.Write(_min_range);
			ostr.Write(' ');
			ostr.Write(_stealth);
			ostr.Write(' ');
			ostr.Write(_ecm);
			ostr.Write(' ');
			ostr.Write(_secondary);
			ostr.Write(' ');
			ostr.Write(_sec_angle);
			ostr.Write(' ');
			ostr.Write(_radar);
			ostr.Write(' ');
			ostr.Write(_rad_angle);
			ostr.Write(' ');
			ostr.Write(_capacity);
			ostr.Write(' ');
			ostr.Write(_pax);
			ostr.Write(' ');
			ostr.Write(_aircrafts);
			ostr.Write(' ');
			ostr.Write(_helicopters);
			ostr.Write(' ');
			ostr.Write(_cannon);
			ostr.Write(' ');
			ostr.Write(_dogfight);
			ostr.Write(' ');
			ostr.Write(_vulnerable);
			ostr.Write(' ');
			ostr.Write(_aaa_param);
			ostr.Write(' ');
			ostr.Write(_points);
			ostr.Write(' ');
			ostr.Write(_loads.Count);
			ostr.WriteLine();
			foreach (var list in _loads) {
				ostr.Write("   ");
				foreach (var load in list) {
					ostr.Write(' ');
					load.Write(ostr);
				}
				ostr.WriteLine();
			}
			return true;
		}
		/// <summary>
		/// Satellites are fixed at cruise speed, surface units can stop (0), and everything else
		/// has a floor of 75% of cruise, e.g. cruise 400 gives 300.
		/// </summary>
		public double MinimumSpeed()
		{
			if (this.IsSatellite())
				return _cruise_speed;
			if (this.IsSurface())
				return 0.0;
			return 0.75 * _cruise_speed;
		}
		/// <summary>
		/// With XMachSpeed as M: if the maximum is below M it returns the maximum; if cruise is at
		/// or above M it returns cruise; otherwise it returns the midpoint (cruise + M) / 2.
		/// </summary>
		public double MilitarySpeed()
		{
			if (_maximum_speed < Misc.XMachSpeed)
				return _maximum_speed;
			if (_cruise_speed >= Misc.XMachSpeed)
				return _cruise_speed;
			return (_cruise_speed + Misc.XMachSpeed) / 2.0;
		}
		public bool IsLand()
		{
			switch (_class) {
			case AircraftClass.XFoot:
			case AircraftClass.XWheeled:
			case AircraftClass.XTracked:
				return true;
			default:
				return false;
			}
		}
		public bool IsRescue()
		{
			// Needs some carrying capacity as well as being a copter or water-capable.
			return (this.IsCopter() || this.HasFlag(XCanWater)) && this.Capacity > 0;
		}
		public bool CanNOE()
		{
			// The combined mask passes if either Missile or TFR is set.
			return this.IsCopter() || this.HasFlag(XMissile | XHasTFR);
		}
		public double Attack()
		{
			// With UseWingThrust the stored dogfight value is converted through Misc.WingLoading;
			// Defend does the same for vulnerability through Misc.ThrustWeight.
			if (this.HasFlag(Aircraft.XUseWingThrust))
				return Misc.WingLoading(_dogfight);
			return _dogfight;
		}
		public double Defend()
		{
			if (this.HasFlag(Aircraft.XUseWingThrust))
				return Misc.ThrustWeight(_vulnerable);
			return _vulnerable;
		}
		/// <summary>
		/// A nonzero secondary value counts as jamming unless one of the specialised role flags
		/// claims it. The predicates below each require a nonzero secondary plus their own flag,
		/// and IsCOMJAM covers the COMJAM case that this one excludes.
		/// </summary>
		public bool IsJamming()
		{
			return _secondary != 0.0 && !this.HasFlag(XCOMJAM | XIsASW | XTailRadar | XELINT | XGroundRadar);
		}
		public bool IsGround()
		{
			return _secondary != 0.0 && this.HasFlag(XGroundRadar);
		}
		public bool IsELINT()
		{
			return _secondary != 0.0 && this.HasFlag(XELINT);
		}
		public bool IsASW()
		{
			return _secondary != 0.0 && this.HasFlag(XIsASW);
		}
		public bool IsTail()
		{
			return _secondary != 0.0 && this.HasFlag(XTailRadar);
		}
		public bool IsCOMJAM()
		{
			return _secondary != 0.0 && this.HasFlag(XCOMJAM);
		}
		public bool IsAircraft()
		{
			// Depends on the enum's numeric order: every class value up to and including XSmCopter
			// counts as an aircraft.
			return _class <= AircraftClass.XSmCopter;
		}
		public bool IsCopter()
		{
			return _class == AircraftClass.XLgCopter || _class == AircraftClass.XSmCopter;
		}
		public bool IsSatellite()
		{
			return _class == AircraftClass.XSatellite;
		}
		public bool IsCyber()
		{
			return (_class == AircraftClass.XCyber);
		}
		public bool IsShip()
		{
			return _class == AircraftClass.XShip;
		}
		public bool IsSurface()
		{
			return IsShip() || IsLand();
		}
		public bool IsCarrier()
		{
			return _class == AircraftClass.XShip && this.HasFlag(XCarrier);
		}
		public bool IsSubmarine()
		{
			// A submarine is a ship with the LowCeiling bit, so that bit means something different
			// for ships.
			return _class == AircraftClass.XShip && this.HasFlag(XLowCeiling);
		}
		/// <summary>
		/// Sums the character codes of the notation, the flags, the class and numeric fields
		/// truncated to uint, with wraparound. Some fields are scaled first to keep fractions, e.g.
		/// stealth 0.25 adds 25 and points 1.5 adds 15. Cannon is not included, and loadouts are
		/// added through Load.CheckSum.
		/// </summary>
		public UInt32 CheckSum()
		{
			uint sum = 0;
			string notation = _notation;
			for (int i = 0; i < notation.Length; ++i)
				sum += notation[i];
			sum += this._flags;
			sum += (uint)_class;
			sum += (uint)this._cruise_speed;
			sum += (uint)this._maximum_speed;
			sum += (uint)this._fuel;
			sum += (uint)this._max_range;
			sum += (uint)this._min_range;
			sum += (uint)(100.0 * this._stealth);
			sum += (uint)this._secondary;
			sum += (uint)this._sec_angle;
			sum += (uint)this._radar;
			sum += (uint)this._rad_angle;
			sum += (uint)this._capacity;
			sum += (uint)this._pax;
			sum += (uint)this._aircrafts;
			sum += (uint)this._helicopters;
			sum += (uint)(100.0 * this._dogfight);
			sum += (uint)(100.0 * this._vulnerable);
			sum += (uint)(100.0 * this._aaa_param);
			sum += (uint)(100.0 * this._ecm);
			sum += (uint)(10.0 * this._points);
			foreach (var list in this._loads) {
				foreach (var load in list)
					sum += load.CheckSum();
			}
			return sum;
		}
		/// <summary>
		/// One letter per set flag, in a fixed order that differs from bit order; case matters
		/// (e.g. "H" high ceiling, "h" hard). Returns an empty string when no flags are set.
		/// </summary>
		public static string FlagDesc(Aircraft aircraft)
		{
			StringBuilder buffer = new StringBuilder();
			if (aircraft.HasFlag(Aircraft.XLowCeiling))
				buffer.Append("L");
			if (aircraft.HasFlag(Aircraft.XHighCeiling))
				buffer.Append("H");
			if (aircraft.HasFlag(Aircraft.XProp))
				buffer.Append("P");
			if (aircraft.HasFlag(Aircraft.XCarrier))
				buffer.Append("C");
			if (aircraft.HasFlag(Aircraft.XVTOL))
				buffer.Append("V");
			if (aircraft.HasFlag(Aircraft.XHasRWR))
				buffer.Append("R");
			if (aircraft.HasFlag(Aircraft.XRecon))
				buffer.Append("E");
			if (aircraft.HasFlag(Aircraft.XCanStrafe))
				buffer.Append("S");
			if (aircraft.HasFlag(Aircraft.XGroundRadar))
				buffer.Append("G");
			if (aircraft.HasFlag(Aircraft.XCanWater))
				buffer.Append("W");
			if (aircraft.HasFlag(Aircraft.XHasTFR)) {
				buffer.Append("A");
			}
			if (aircraft.HasFlag(Aircraft.XBombingRadar)) {
				buffer.Append("B");
			}
			if (aircraft.HasFlag(Aircraft.XELINT)) {
				buffer.Append("I");
			}
			if (aircraft.HasFlag(Aircraft.XHasDoppler)) {
				buffer.Append("D");
			}
			if (aircraft.HasFlag(Aircraft.XUnmanned)) {
				buffer.Append("U");
			}
			if (aircraft.HasFlag(Aircraft.XTailRadar)) {
				buffer.Append("T");
			}
			if (aircraft.HasFlag(Aircraft.XIsASW)) {
				buffer.Append("M");
			}
			if (aircraft.HasFlag(Aircraft.XNoControl)) {
				buffer.Append("O");
			}
			if (aircraft.HasFlag(Aircraft.XMissile)) {
				buffer.Append("N");
			}
			if (aircraft.HasFlag(Aircraft.XCarryOutsized)) {
				buffer.Append("Z");
			}
			if (aircraft.HasFlag(Aircraft.XTanker))
				buffer.Append("t");
			if (aircraft.HasFlag(Aircraft.XAirRefuel))
				buffer.Append("f");
			if (aircraft.HasFlag(Aircraft.XFuelUsable))
				buffer.Append("u");
			if (aircraft.HasFlag(Aircraft.XBoomRecep))
				buffer.Append("b");
			if (aircraft.HasFlag(Aircraft.XProbeDrogue))
				buffer.Append("p");
			if (aircraft.HasFlag(Aircraft.XCOMJAM))
				buffer.Append("J");
			if (aircraft.HasFlag(Aircraft.XHard))
				buffer.Append("h");
			if (aircraft.HasFlag(Aircraft.XIndirect))
				buffer.Append("i");
			if (aircraft.HasFlag(Aircraft.XHQ))
				buffer.Append("q");
			if (aircraft.HasFlag(Aircraft.XUseWingThrust))
				buffer.Append("F");
			return buffer.ToString();
		}
		/// <summary>
		/// Example: loads (2, ShouldDrop, X) and (1, none, Y) give "[2 *X, 1 Y] ", with a trailing
		/// space; an empty list gives "[] ". Every load needs a weapon.
		/// </summary>
		public static string LoadDesc(List<Load> loads)
		{
			StringBuilder buffer = new StringBuilder();
			buffer.Append("[");
			for (int i = 0; i < loads.Count; ++i) {
				Load load = loads[i];
				if (i > 0)
					buffer.Append(", ");
				Ordnance weapon = load.Weapon;
				buffer.Append(load.Number);
				buffer.Append(' ');
				buffer.Append(Load.FlagString(load));
				buffer.Append(weapon.Notation);
			}
			buffer.Append("] ");
			return buffer.ToString();
		}
		/// <summary>
		/// Same output as Load.FlagString: '*' then '!'.
		/// </summary>
		public static string FlagString(Load load)
		{
			string buffer = "";
			if (load.HasFlag(Load.XLoadShouldDrop))
				buffer += "*";
			if (load.HasFlag(Load.XLoadReduceStealth))
				buffer += "!";
			return buffer;
		}
		/// <summary>
		/// Linear, case-sensitive match on notation; with duplicates the first wins, and null means
		/// not found.
		/// </summary>
		public static Aircraft ToAircraft(string buffer, List<Aircraft> aircrafts)
		{
			foreach (var aircraft in aircrafts)
				if (aircraft.Notation == buffer) return aircraft;
			return null;
		}
		/// <summary>
		/// Every load in the list must have a weapon set.
		/// </summary>
		public static bool HasAirToAir(List<Load> list)
		{
			foreach (var load in list) {
				if (load.Weapon.Type == OrdnanceValue.XAirToAir)
					return true;
			}
			return false;
		}
		/// <summary>
		/// A digit as the first character means a version line; otherwise version 1 is assumed.
		/// Records are read until one fails, and the failed record is not added. The return value
		/// is the wrapping sum of the checksums of the records read, which the caller can compare.
		/// </summary>
		public static UInt32 ReadAircraftDat(TextReader istr, List<Aircraft> aircrafts, List<Ordnance> ordnances)
		{
			uint sum = 0;
			Int32 version = 1;
			if (Char.IsDigit((char ) istr.Peek())) {
				Clash.StreamIO.Read(istr, out version);
				istr.ReadLine();
			}
			while (true) {
				Aircraft a = new Aircraft();
				if (!a.Read(istr, ordnances, version))
					break;
				aircrafts.Add(a);
				sum += a.CheckSum();
			}
			return sum;
		}
		public static void WriteAircraftDat(TextWriter ostr, List<Aircraft> aircrafts)
		{
			// The version goes on its own line so ReadAircraftDat's digit check finds it.
			ostr.Write(XNewVersion);
			ostr.WriteLine();
			foreach (var a in aircrafts) {
				if (!a.Write(ostr))
					break;
			}
		}
		/// <summary>
		/// Maps each class to its display label; any value outside the ten known classes gives
		/// "Unknown".
		/// </summary>
		public static string ClassName(AircraftClass klass)
		{
			switch (klass) {
			case AircraftClass.XLgPlane:
				return MsgLgPlane;
			case AircraftClass.XSmPlane:
				return MsgSmPlane;
			case AircraftClass.XLgCopter:
				return MsgLgCopter;
			case AircraftClass.XSmCopter:
				return MsgSmCopter;
			case AircraftClass.XSatellite:
				return MsgSatellite;
			case AircraftClass.XCyber:
				return MsgCyber;
			case AircraftClass.XShip:
				return MsgShip;
			case AircraftClass.XFoot:
				return MsgFoot;
			case AircraftClass.XWheeled:
				return MsgWheeled;
			case AircraftClass.XTracked:
				return MsgTracked;
			default:
				return MsgUnknown;
			}
		}
		public static bool IsValid(Load load, Date date)
		{
			// A load without a weapon is always valid; otherwise the date check is left to
			// Ordnance.IsValid.
			Ordnance ordnance = load.Weapon;
			if (ordnance == null)
				return true;
			return Ordnance.IsValid(ordnance, date);
		}
		/// <summary>
		/// All loads must pass; an empty list is valid.
		/// </summary>
		public static bool IsValid(List<Load> loads, Date date)
		{
			foreach (var load in loads) {
				if (!IsValid(load, date))
					return false;
			}
			return true;
		}
		/// <summary>
		/// An empty supply list means no limit. Otherwise each load is checked on its own against
		/// the supply count and not summed: loads of 2 X and 3 X both pass when 4 X are in stock.
		/// </summary>
		public static bool HasInventory(List<Load> loads, LinkedList<Inventory> supply)
		{
			if (supply.Count == 0)
				return true;
			foreach (var load in loads) {
				if (Inventory.InventoryCount(load.Weapon, supply) < load.Number)
					return false;
			}
			return true;
		}
	}
}
