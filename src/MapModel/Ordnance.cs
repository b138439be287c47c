using System;
using System.IO;
using System.Collections.Generic;
using Clash;

namespace MapModel
{
	// Ordnance - weapons
	public class Ordnance
	{
		public Ordnance()									// constructor -- no weapons
		{
			_notation	= "";
			_type		= OrdnanceValue.XAirToAir;
			_min_range	= 0.0;
			_max_range	= 0.0;
			_angle		= _aspect	= 0.0;
			_speed		= 0.0;
			_flags		= _xflags	= 0;
			_hit_prob	= 0.0;
			_explosive	= 0.0;
			_delay		= 0.0;
			_fire_sound	= _hit_sound = -1;
			_net_month	= _net_year = 0;
			_nlt_month	= _nlt_year = 0;
		}

		//  Constants 

		private const int		XNewVersion		= 4;				// new ordnance file version

		private const string	MsgAirToAir		= "Air-to-Air";			// messages
		private const string	MsgAirToGround	= "Air-to-Surface";
		private const string	MsgSurfToAir	= "Surface-to-Air";
		private const string	MsgSurfToSurf	= "Surf-to-Surf";
		private const string	MsgECMPod		= "ECM";
		private const string	MsgDispensing	= "Dispensing";
		private const string	MsgFuelTank		= "Fuel Tank";
		private const string	MsgGunPod		= "Gun";
		private const string	MsgSensorPod	= "Sensor";
		private const string	MsgSOJPod		= "SOJ";
		private const string	MsgCyberPod		= "Cyber";
		private const string	MsgCargoLoad	= "Cargo";
		private const string	MsgBuddyPod		= "Buddy";
		private const string	MsgUnknown		= "???";

		//  - flags
		public const uint		XSemiActive		=        1;				// can be semi-active (could be anti-ship)
		public const uint		XAntiRadiation	=        2;				// anti-radiation
		public const uint		XActiveRadar	=        4;				// active radar (needed for A2A)
		public const uint		XOptical		=        8;				// optical seeker (if ASM LA can be set)
		public const uint		XSelfOptical	=       16;				// self-optical depends on IR flash
		public const uint		XVisual			=       32;				// has special strike message
		
		public const uint		XWaterMine		=       64;				// water mine
		public const uint		XLandMine		=      128;				// land mine
		public const uint		XInfantry		=      256;				// infantry mines
		public const uint		XAirDroppable	=	   512;				// parachute
		public const uint		XRunwayPen		=     1024;				// runway penetrator
		public const uint		XPenetrating	=     2048;				// penetrator (type == XBomb only)
		public const uint		XSubmunition	=     4096;				// has submunition (CBU)
		public const uint		XGPSGuidance	=     8192;				// GPS guided (Stormshadow .. JDAM)
		public const uint		XASWCapable		=    16384;				// can hit subs (conventional bomb in LBU)
		public const uint		XLaser			=    32768;				// laser guided (Paveway .. JDAM)
		public const uint		XRetarded		=    65536;				// retarded (air drop only at low-level)
		public const uint		XNavalOnly		=   131072;				// usable by AEGIS
		public const uint		XCanFireHigh	=   262144;				// can fire at high alt without isLowFlying
		public const uint		XInertial		=   524288;				// inertial guidance (bomb with stabilised mountings)
		public const uint		XIsDrone		=  1048576;				// uses SEAD-mode ASuW
		public const uint		XNuclear		=  2097152;				// has nuclear warhead
		public const uint		XAntiBallistic	=  4194304;				// capable of intercepting ballistic missiles
		public const uint		XFLIRPod		=  8388608;				// FLIR pod
		public const uint		XHasOutsized	= 16777216;				// outsized weapon requiring special treatment
		public const uint		XMedicalCare	= 33554432;				// medical rehabilitation form of cargo
		public const uint		XConstruction	= 67108864;				// construction form of cargo
		public const uint		XEMPulse		=134217728;				// electromagnetic pulse - destroys almost anything
		public const uint		XReconPod		=268435456;				// Rafael Reecon-E - day/night electro-optical and DVI
		public const uint		XIRSTPod		=536870912;				// Rafael IRST-E - distinguishes aircraft in close view
		public const uint		XLowAltitude	= 1073741824;			// fire low-flying when attacked by high-flying air targets
		public const uint		XSonobuoy		= 2147483648;			// sonobuoy

		public const int		XNumOrdFlag		= 32;					// number of ordnance flags

		//  - extended flags
		public const uint		XXLowFlying		=        1;				// can be flown low (reflected in flags for backwards compatibility) (don't use in ordnance.dat)
		public const uint		XXELINTPod		=        2;				// ELINT pod
		public const uint		XXChemical		=        4;				// chemical weapon
		public const uint		XXFixedOnly		=        8;				// only usable by fixed-wings
		public const uint		XXLaunchedBomb	=		16;				// air-to-surface launched bomb

		public const int		XNumXOrdFlag	= 5;					// number of extended ordnance flags

		//  - special flags
		public const uint		XCargoOrdFlag	= XInfantry|XAirDroppable|XHasOutsized|XMedicalCare|XConstruction;
		public const uint		XSensorOrdFlag	= XFLIRPod|XReconPod|XIRSTPod|XSonobuoy;
		public const uint		XSensorXOrdFlag	= XXELINTPod;
		public const uint		XRadarGuided	= XSemiActive|XActiveRadar;			// radar guided (as UsesRadar)
		public const uint		XSwarm			= XOptical|XSelfOptical|XVisual;	// needs the aim point in sight
		public const uint		XUnderOnly		= XWaterMine|XLandMine;				// mines: location targets only

		public const int		XNumOrdType		= 13;					// number of ordnance types

		public const int		XNumSound		= 21;					// number of sounds

		//  - attributes
		private string			_notation;								// ordnance notation
		private OrdnanceValue	_type;									// type
		private double			_min_range;								// minimum aiming range (nmi)
		private double			_max_range;								// maximum aiming range (nmi)
		private double			_angle, _aspect;						// aiming angle (degree), aspect angle (degree)
		private double			_speed;									// missile c/s (EAS knots)
		private uint			_flags, _xflags;						// flags
		private double			_hit_prob;								// probability to hit target
		private double			_explosive;								// pounds of explosive
		private double			_delay;									// maximum flying time (if bomb, fuse) (minutes)
		private int				_fire_sound;							// sound to play when firing
		private int				_hit_sound;								// sound to play when hit
		private int				_net_month, _net_year;					// not earlier than (new for version 1)
		private int				_nlt_month, _nlt_year;					// not later than (new for version 1)

		//  Properties

		public OrdnanceValue Type
		{																// type (XAAM .. XCargoLoad)
			get { return _type; }
			set { _type = value; }
		}

		public string Notation
		{																// ordnance notation
			get { return _notation; }
			set { _notation = value; }
		}

		public double MinRange
		{																// minimum aiming range (nmi)
			get { return _min_range; }
			set { _min_range = value; }
		}

		public double MaxRange
		{																// maximum aiming range (nmi)
			get { return _max_range; }
			set { _max_range = value; }
		}

		public double Angle
		{																// aiming angle (degree)
			get { return _angle; }
			set { _angle = value; }
		}

		public double Aspect
		{																// aspect angle (degree)
			get { return _aspect; }
			set { _aspect = value; }
		}

		public double Speed
		{																// cruise speed (EAS knots)
			get { return _speed; }
			set { _speed = value; }
		}

		public bool HasFlag(uint flag)
		{																// has flag?
			return (_flags&flag) != 0;
		}

		public uint Flags
		{																// (OR'ed) flag
			get { return _flags; }
			set { _flags = value; }
		}

		public bool HasXFlag(uint xflag)
		{																// has extended flag?
			return (_xflags&xflag) != 0;
		}

		public uint XFlags
		{																// (OR'ed) extended flag
			get { return _xflags; }
			set { _xflags = value; }
		}

		public double HitProb
		{																// hit probability
			get { return _hit_prob; }
			set { _hit_prob = value; }
		}

		public double Explosive
		{																// pounds of explosive
			get { return _explosive; }
			set { _explosive = value; }
		}

		public double Delay
		{																// maximum flying time (if bomb, fuse) (minutes)
			get { return _delay; }
			set { _delay = value; }
		}

		public int FireSound
		{																// sound to play when firing
			get { return _fire_sound; }
			set { _fire_sound = value; }
		}

		public int HitSound
		{																// sound to play when hit
			get { return _hit_sound; }
			set { _hit_sound = value; }
		}

		public int NETMonth
		{																// not earlier than month
			get { return _net_month; }
			set { _net_month = value; }
		}

		public int NETYear
		{																// not earlier than year
			get { return _net_year; }
			set { _net_year = value; }
		}

		public int NLTMonth
		{																// not later than month
			get { return _nlt_month; }
			set { _nlt_month = value; }
		}

		public int NLTYear
		{																// not later than year
			get { return _nlt_year; }
			set { _nlt_year = value; }
		}

		//  Predicates

		public bool UsesRadar()
		{																// uses a radar?
			// Passes when either the semi-active or the active-radar bit is set, because HasFlag
			// tests for any common bit. Summing is the same as OR here only because the bits are
			// distinct.
			return HasFlag(XSemiActive+XActiveRadar);
		}

		public bool IsOrdnance()
		{																// ordnance?
			// Depends on the enum order: every type up to XSurfToSurf counts as a weapon, and the
			// pods and loads after it do not.
			return _type <= OrdnanceValue.XSurfToSurf;
		}

		public bool IsAAA()
		{																// AAA?
			// A surface-to-air weapon with zero speed is gun fire; any nonzero speed makes it a
			// missile.
			return (_type == OrdnanceValue.XSurfToAir && _speed == 0.0);
		}

		public bool IsSAM()
		{																// SAM?
			return (_type == OrdnanceValue.XSurfToAir && _speed != 0.0 && !IsIRSAM());
		}

		public bool IsSSM()
		{																// SSM?
			return _type == OrdnanceValue.XSurfToSurf;
		}

		public bool IsMine()
		{																// mine?
			// True when either mine bit is set.
			return HasFlag(XWaterMine+XLandMine);
		}

		public bool IsTimed()
		{																// timer?
			return _delay != 0.0;
		}

		public bool IsGuided()
		{																// guided?
			// True when any one guidance bit is set. Inertial, laser and GPS-only differ: GPS
			// counts here, but laser and inertial do not.
			return HasFlag(XSemiActive+XAntiRadiation+XActiveRadar+XOptical+XSelfOptical+XVisual+XGPSGuidance);
		}

		//  Stream I/O

		public bool Read(TextReader istr, int version)
		{																// read in
			string buffer;
			string line = istr.ReadLine();
			if (line == null) return false;
			StringReader rdr = new StringReader (line);

			if (Clash.StreamIO.Read(rdr, out buffer))					// notation
			{
				int itype;
				if (Clash.StreamIO.Read(rdr, out itype) &&				// type
					Clash.StreamIO.Read(rdr, out _speed))				// cruise speed
				{
					// Version 1 files have no minimum-range field, so it stays 0 and never blocks
					// a close target in CanHit.
					_min_range = 0.0;
					// Any field that fails to parse rejects the whole line; the fields are
					// positional, so one missing value would shift every later field into the
					// wrong member.
					if (version >= 2 && !Clash.StreamIO.Read(rdr, out _min_range)) return false;	// minimum range
					
					if (Clash.StreamIO.Read(rdr, out _max_range) &&		// maximum range
						Clash.StreamIO.Read(rdr, out _angle) &&			// and firing angle
						Clash.StreamIO.Read(rdr, out _aspect) &&		// aspect angle
						Clash.StreamIO.Read(rdr, out _flags))			// flags
					{
						// Files before version 4 carry no extended flags, so every extended flag
						// reads as clear.
						_xflags = 0;
						if (version >= 4 && !Clash.StreamIO.Read(rdr, out _xflags)) return false;				// extended flags

						if (Clash.StreamIO.Read(rdr, out _hit_prob) &&			// hit_prob
							Clash.StreamIO.Read(rdr, out _explosive) &&		// explosive
							Clash.StreamIO.Read(rdr, out _fire_sound) &&	// fire sound
							Clash.StreamIO.Read(rdr, out _hit_sound))		// hit sound
						{												// monthly availability?
							// Notation and type are assigned only after every required field has
							// parsed, so a rejected line leaves them at their earlier values.
							_notation = buffer;
							_type = (OrdnanceValue)itype;
							// The delay is optional and is recognised only by a leading '-', so a
							// line without one yields 0 and IsTimed() is false.
							get_delay (rdr, out _delay);						// delay

      						// A weapon with no maximum range but a nonzero speed stores its delay
      						// in the speed column; it is moved into _delay and speed is zeroed.
      						// For example speed 5, range 0 reads as delay 5, speed 0.
      						if (_max_range == 0.0 && _speed > 0.0)
							{											// NAPALM
								_delay = _speed;
								_speed = 0.0;
							}
				
							// These calls run even when the line has no dates; the out parameters
							// are filled from whatever the reader returns at end of line.
							get_month_year (rdr, out _net_month, out _net_year);					// NET
							get_month_year (rdr, out _nlt_month, out _nlt_year);					// NLT

							// Flag bits override the stored type: any cargo bit makes the weapon
							// cargo, and otherwise any sensor bit makes it a sensor pod. Cargo
							// wins when both are set.
							if (HasFlag(XCargoOrdFlag))					// cargo load?
							{
								_type = OrdnanceValue.XCargoLoad;
							}
							else if (HasFlag(XSensorOrdFlag))
							{											// a sensor pod
								_type = OrdnanceValue.XSensorPod;
							}

							// Sensor pods from version 2 files and earlier are taken as recon pods
							// unless they carry the FLIR bit.
							if (version <= 2 && _type == OrdnanceValue.XSensorPod && !HasFlag(XFLIRPod)) _flags |= XReconPod;
							return true;
						}
					}
				}
			}
			
			return false;
		}

		/// <summary>
		/// Always writes the newest layout, with min range and extended flags, so the file must
		/// carry the current version header (see WriteOrdnanceDat). Read parses this layout only
		/// for version 4 and later.
		/// </summary>
		public bool Write(TextWriter ostr)
		{																// write out
			ostr.Write(_notation);
			ostr.Write(' ');
			ostr.Write((int)_type);										// type
			ostr.Write(' ');
			ostr.Write(_speed);											// cruise speed
			ostr.Write(' ');
			ostr.Write(_min_range);										// minimum range
			ostr.Write(' ');
			ostr.Write(_max_range);										// maximum range
			ostr.Write(' ');
			ostr.Write(_angle);											// and firing angle
			ostr.Write(' ');
			ostr.Write(_aspect);										// aspect angle
			ostr.Write(' ');
			ostr.Write(_flags);											// flags
			ostr.Write(' ');
			ostr.Write(_xflags);										// extended flags
			ostr.Write(' ');
			ostr.Write(_hit_prob);										// hit_prob
			ostr.Write(' ');
			ostr.Write(_explosive);										// explosive
			ostr.Write(' ');
			ostr.Write(_fire_sound);									// fire sound
			ostr.Write(' ');
			ostr.Write(_hit_sound);										// hit sound
			ostr.Write(' ');
																		// delay
			if (_delay != 0.0)
			{															// optional delay: -delay
				// The leading '-' is the marker that get_delay looks for. It is written after a
				// separating blank, so there are two spaces before it.
				ostr.Write(" -");
				ostr.Write (_delay);
			}

			// The NET pair is written whenever either month is set, so that the NLT pair can only
			// come after it. A zero month means no limit.
			if (_net_month != 0 || _nlt_month != 0)						// have NET/NLT?
			{															// monthly availability?
				ostr.Write(' ');
				ostr.Write(_net_month);
				ostr.Write(' ');
				ostr.Write(_net_year);

				if (_nlt_month != 0)
				{
					ostr.Write(' ');
					ostr.Write(_nlt_month);
					ostr.Write(' ');
					ostr.Write(_nlt_year);
				}
			}

			ostr.WriteLine();											// to next line
			
			return true;
		}

		//  Services

		public bool CanHit (Coordinate to, Coordinate from, double firing, double target, bool is_asw, bool is_naval, bool flying_high, double stealth, double eff_range, bool on_sub, bool is_moving)
		{																// can hit?
			// Pods, tanks, cargo and similar loads never hit anything, whatever the geometry.
			if (!CanFire()) return false;								// not usable

			double dist = Coordinate.Range (from, to);					// ground distance

			// The minimum range applies only to targets not flying high.
			if (dist < _min_range && !flying_high) return false;
			if (_type == OrdnanceValue.XAirToAir && !InAspect (target, to, from)) return false;	// not this aspect

			// Only radar-guided weapons lose range to stealth. For example stealth 0.25 cuts a 40
			// nmi effective range to 30.
			if (UsesRadar()) eff_range *= 1-stealth;					// stealthness

			if (flying_high && !HasFlag (XCanFireHigh)) return false;	// can't fire at high alt if 'low-flying'
			// A high target halves the range after the stealth cut. For example 30 nmi becomes 15.
			if (flying_high) eff_range /= 2;							// air defense/ship short range if 'low-flying'

			if (dist > eff_range) return false;							// too great

			// Off a submarine, an ASW target needs an ASW-capable weapon and a surface target
			// needs one that is not ASW-capable. Firing from a submarine skips this test.
			if (!on_sub && is_asw != HasFlag (XASWCapable)) return false;	// anti-sub

			if (!is_naval && HasFlag (XNavalOnly)) return false;		// aboard ship only

			if (is_moving && HasXFlag (XXFixedOnly)) return false;		// not a hovercraft!

			return Misc.InAngle(firing, _angle, from, to);				// within target?
		}

		public bool IsIRSAM()
		{																// IR SAM?
			// An IR SAM is a missile SAM with the low-altitude bit set and no radar bit. IsSAM
			// excludes these, so the two never overlap.
			return _type == OrdnanceValue.XSurfToAir && _speed != 0.0 && HasFlag(XLowAltitude) && !UsesRadar();
		}

		public bool IsOther ()
		{																// other types?
			switch (_type)
			{
			default:
				return false;

			case OrdnanceValue.XECMPod:									// ECM pod
			case OrdnanceValue.XChaffPod:								// dispensing
			case OrdnanceValue.XSOJPod:									// SOJ
			case OrdnanceValue.XCyberPod:								// Cyber pod
			case OrdnanceValue.XBuddyPod:								// buddy kit
				return true;
			}
		}

		public bool CanFire()
		{																// can fire?
			// A sonobuoy can still fire even when its flags turned its type into a sensor pod at
			// read time.
			if (HasFlag(XSonobuoy)) return true;

			switch (_type)
			{
			default:
				return true;

			case OrdnanceValue.XECMPod:									// ECM pod
			case OrdnanceValue.XChaffPod:								// dispensing
			case OrdnanceValue.XFuelTank:								// fuel tank
			case OrdnanceValue.XSensorPod:								// sensor pod
			case OrdnanceValue.XSOJPod:									// SOJ
			case OrdnanceValue.XCyberPod:								// Cyber pod
			case OrdnanceValue.XCargoLoad:								// cargo container
			case OrdnanceValue.XBuddyPod:								// buddy kit
				return false;
			}
		}
		 
		//  Generic I/O

		public uint CheckSum()
		{																// checksum
			// A plain additive sum, so reordered characters or fields give the same value.
			// Fractions are truncated by the casts, and hit probability counts only in
			// thousandths. Sounds, delay and dates are left out.
			uint sum = 0;
			
			string s = _notation;
			for (int i = 0; i < s.Length; i++)
			{
				char ch = s[i];
				sum += ch;
			}

			sum += (uint) _type;
			sum += (uint) _min_range;
			sum += (uint) _max_range;
			sum += (uint) _angle;
			sum += (uint) _aspect;
			sum += (uint) _speed;
			sum += _flags;
			sum += _xflags;
			sum += (uint) (1000*_hit_prob);

			sum += (uint) _explosive;

			return sum;
		}

		// Services

		public bool InAspect (double target, Coordinate to, Coordinate from)
		{																// in my aspect?
			// Tests the bearing reversed by 180 degrees, using the target's heading, against the
			// aspect half-width. The endpoints are swapped against the call in CanHit.
			return Misc.InAngle(target+180.0, _aspect, to, from);
		}

		//  Helper

		private static void get_delay (TextReader istr, out double delay)
		{																// get optional delay: -delay
			while (istr.Peek() == ' ') istr.Read();						// skip blanks

			if (istr.Peek() == '-')
			{
				istr.Read();											// skip '-'
				Clash.StreamIO.Read (istr, out delay);
			}
			else
			{
				delay = 0.0;
			}
		}

		private static void get_month_year (TextReader istr, out int month, out int year)
		{																// get optional month & year
			while (istr.Peek() == ' ') istr.Read();						// skip blanks
			while (istr.Peek() == '0') istr.Read();						// skip 0's -- silly OEW WEP File Editor!

			Clash.StreamIO.Read (istr, out month);
			// Consumes one character as the month/year separator without checking what it is.
			istr.Read();												// skip '/'
			Clash.StreamIO.Read (istr, out year);
		}

		public static Ordnance ToOrdnance (string buffer, List<Ordnance> ordnances)
		{																// find ordnance from notation
			foreach (Ordnance ordnance in ordnances)
			{
				// Exact, case-sensitive match. The first of any duplicate notations wins.
				if (buffer == ordnance.Notation) return ordnance;
			}
			
			return null;
		}

		//  Weapons Database I/O

		public static uint ReadOrdnanceDat (TextReader istr, List<Ordnance> ordnances)
		{																// read ordnance.dat file
			uint sum = 0;
																		// version
			int version = 1;											// old version file

			// A file whose first character is a digit starts with a version line; otherwise it is
			// read as version 1. Peek returns -1 at end of file, which is not a digit.
			if (Char.IsDigit ((char)istr.Peek()))						// have version?
			{
				Clash.StreamIO.Read (istr, out version);
				istr.ReadLine();										// should been read in by Read
			}
				
			for (;;)
			{	
				Ordnance ordnance = new Ordnance();

				// Reading stops at the first line that fails to parse, so any entries after a bad
				// line are silently dropped.
				if (!ordnance.Read (istr, version))						// read
				{
					break;
				}

				ordnances.Add (ordnance);								// add to list

				// The total may overflow and wrap, since uint addition here is unchecked by
				// default.
				sum += ordnance.CheckSum();
			}

			return sum;
		}

		public static void WriteOrdnanceDat (TextWriter ostr, List<Ordnance> ordnances)
		{																// write ordnance.dat file
			ostr.Write (XNewVersion);
			ostr.WriteLine();

			foreach (Ordnance ordnance in ordnances)					// for all ordnance
			{
				if (!ordnance.Write (ostr)) return;
			}
		}

		//  Miscellanous

		public static string TypeName (OrdnanceValue type)
		{																// return name
			switch (type)
			{
			case OrdnanceValue.XAirToAir:
				return MsgAirToAir;
			case OrdnanceValue.XAirToGround:
				return MsgAirToGround;

			case OrdnanceValue.XSurfToAir:
				return MsgSurfToAir;
			case OrdnanceValue.XSurfToSurf:
				return MsgSurfToSurf;

			case OrdnanceValue.XECMPod:
				return MsgECMPod;
			case OrdnanceValue.XChaffPod:
				return MsgDispensing;

			case OrdnanceValue.XFuelTank:
				return MsgFuelTank;
			case OrdnanceValue.XGunPod:
				return MsgGunPod;
			case OrdnanceValue.XSensorPod:
				return MsgSensorPod;
			case OrdnanceValue.XSOJPod:
				return MsgSOJPod;
			case OrdnanceValue.XCyberPod:
				return MsgCyberPod;
			case OrdnanceValue.XCargoLoad:
				return MsgCargoLoad;
			case OrdnanceValue.XBuddyPod:
				return MsgBuddyPod;
			}

			return MsgUnknown;
		}

		public static string FlagDesc (Ordnance ordnance)
		{																// describe flag
			string desc = "";

			if (ordnance.HasFlag(XSemiActive))     desc += "*S";
			if (ordnance.HasFlag(XAntiRadiation))  desc += "*R";
			if (ordnance.HasFlag(XActiveRadar))    desc += "*A";
			if (ordnance.HasFlag(XOptical))        desc += "*O";
			if (ordnance.HasFlag(XSelfOptical))    desc += "*P";
			if (ordnance.HasFlag(XVisual))         desc += "*V";
			if (ordnance.HasFlag(XGPSGuidance))    desc += "*G";
			if (ordnance.HasFlag(XInertial))       desc += "*Y";

			if (ordnance.HasFlag(XWaterMine))      desc += "W";
			if (ordnance.HasFlag(XLandMine))       desc += "L";
			// The same letter can hold different meanings, by case and by the '*' or '^' prefix,
			// for example "*R" for anti-radiation and "r" for recon pod. Keep them distinct when
			// adding flags.
			if (ordnance.HasFlag(XRunwayPen))      desc += "N";
			if (ordnance.HasFlag(XPenetrating))    desc += "T";
			if (ordnance.HasFlag(XSubmunition))    desc += "M";
			if (ordnance.HasFlag(XLaser))          desc += "E";
			if (ordnance.HasFlag(XRetarded))       desc += "D";
			if (ordnance.HasFlag(XIsDrone) )	   desc += "Q";
			if (ordnance.HasFlag(XNuclear))        desc += "K";
			if (ordnance.HasXFlag(XXLowFlying))    desc += "C";
			if (ordnance.HasXFlag(XXChemical))     desc += "Z";
			if (ordnance.HasFlag(XEMPulse))        desc += "I";
			if (ordnance.HasXFlag(XXLaunchedBomb)) desc += "B";

			if (ordnance.HasFlag(XAirDroppable))   desc += "a";
			if (ordnance.HasFlag(XInfantry))       desc += "i";
			if (ordnance.HasFlag(XHasOutsized))    desc += "z";

			if (ordnance.HasFlag(XMedicalCare))    desc += "x";
			if (ordnance.HasFlag(XConstruction))   desc += "c";
			if (ordnance.HasFlag(XFLIRPod))        desc += "f";
			if (ordnance.HasFlag(XReconPod))       desc += "r";
			if (ordnance.HasFlag(XIRSTPod))        desc += "s";
			if (ordnance.HasFlag(XSonobuoy))       desc += "u";
			if (ordnance.HasXFlag(XXELINTPod))     desc += "e";
			
			if (ordnance.HasFlag(XAntiBallistic))  desc += "^B";
			if (ordnance.HasFlag(XNavalOnly))      desc += "^N";
			if (ordnance.HasXFlag(XXFixedOnly))    desc += "^F"; // fixed-wing only
			if (ordnance.HasFlag(XASWCapable))     desc += "^U";
			if (ordnance.HasFlag(XCanFireHigh))    desc += "^H";
			if (ordnance.HasFlag(XLowAltitude))    desc += "^L";

			return desc;
		}

		public static bool ToAir (Ordnance ordnance)
		{																// to air?
			return ordnance != null && (ordnance.Type == OrdnanceValue.XAirToAir || ordnance.Type == OrdnanceValue.XSurfToAir);
		}

		public static bool ToSurface (Ordnance ordnance)
		{																// to surface?
			return ordnance != null && (ordnance.Type == OrdnanceValue.XAirToGround || ordnance.Type == OrdnanceValue.XSurfToSurf);
		}

		public static bool CanFireCruise (Ordnance ordnance, bool low_mounted)
		{																// can fire in cruise?
			if (ordnance == null) return false;							// not valid

			// A laser weapon depends only on the mounting, whatever its guidance bits.
			if (ordnance.HasFlag (XLaser)) return low_mounted;			// low-level laser
			if (ordnance.HasFlag (XEMPulse) && ordnance.Speed == 0.0) return true;	// anti-missle EMPUL can fire in cruise

			return ordnance.IsGuided();									// only guided ordnance
		}

		public static bool IsDirectedEnergy (Ordnance ordnance)
		{																// directed energy weapon (DEW)?
			if (ordnance == null) return false;							// not valid

			if (ordnance.Speed != 0.0) return false;					// not a laser

			// True when it has no speed and at least one of the laser or EMP bits.
			return ordnance.HasFlag (XLaser+XEMPulse);
		}

		public static bool IsWMD (Ordnance ordnance)
		{																// weapons of mass distruction?
			return ordnance != null && (ordnance.HasFlag (XNuclear) || ordnance.HasXFlag (XXChemical));
		}

		public static void Accuracy (ref double hit_prob, Ordnance ordnance, ProfileValue profile)
		{																// modify hit_prob for... probability
			// Guided weapons keep their full hit probability under every profile.
			if (ordnance.IsGuided()) return;

			if (ordnance.HasFlag (XRetarded))
			{															// retarded...

				// Profiles not listed, such as the default profile, leave the value unchanged.
				switch (profile)
				{
				case ProfileValue.XLevelAttack:
					break;

				case ProfileValue.XShallowAttack:
					hit_prob = hit_prob*0.75;
					break;

				case ProfileValue.XSteepAttack:
					hit_prob = hit_prob*0.5;
					break;

				case ProfileValue.XLoftAttack:
					hit_prob = hit_prob*0.25;
					break;
				}
			}

			else if (ordnance.HasFlag (XSubmunition))
			{															// or submunition...

				switch (profile)
				{
				case ProfileValue.XShallowAttack:
					break;

				case ProfileValue.XLevelAttack:
					hit_prob = hit_prob*0.75;
					break;

				case ProfileValue.XSteepAttack:
					hit_prob = hit_prob*0.5;
					break;

				case ProfileValue.XLoftAttack:
					hit_prob = hit_prob*0.25;
					break;
				}
			}

			else
			{															// unguided...

				// For an unguided weapon only the shallow attack keeps full probability. For
				// example 0.8 becomes 0.24 under the default profile.
				switch (profile)
				{
				case ProfileValue.XDefaultAttack:
					hit_prob = hit_prob*0.3;
					break;

				case ProfileValue.XLevelAttack:
					hit_prob = hit_prob*0.5;
					break;

				case ProfileValue.XSteepAttack:
					hit_prob = hit_prob*0.75;
					break;

				case ProfileValue.XLoftAttack:
					hit_prob = hit_prob*0.25;
					break;

				case ProfileValue.XShallowAttack:
					break;
				}
			}
		}

		public static void Penetration (ref double explosive, Ordnance ordnance, ProfileValue profile)
		{																// modify damage for penetration
			// A non-penetrating weapon keeps 1% of its explosive under every profile, for example
			// 500 lb counts as 5.
			if (!ordnance.HasFlag (XPenetrating))
			{															// weakness...				
				explosive = explosive*0.01;
				return;
			}
			
			// A penetrator keeps its full load under the steep and default profiles.
			switch (profile)
			{
			default:
				break;

			case ProfileValue.XLevelAttack:
				explosive = explosive*0.25;
				break;

			case ProfileValue.XShallowAttack:
				explosive = explosive*0.5;
				break;

			case ProfileValue.XLoftAttack:
				explosive = explosive*0.75;
				break;
			}
		}

		public static void Dispersion (ref double explosive, Ordnance ordnance, ProfileValue profile, bool is_noe)
		{																// module damage for dispersion
	    	// A single-shot weapon keeps 10% under every profile.
	    	if (!ordnance.HasFlag(XSubmunition))
			{															// single-shot weapons bomb crater is small...
				explosive = explosive*0.1;
				return;
			}

			switch (profile)
			{
			default:
			case ProfileValue.XShallowAttack:
				break;

			case ProfileValue.XLevelAttack:
				// A level attack at nap-of-the-earth height keeps only a quarter, against three
				// quarters otherwise.
				explosive = explosive*(is_noe ? 0.25 : 0.75);
				break;
																	 
			case ProfileValue.XSteepAttack:
				explosive = explosive*0.5;
				break;

			case ProfileValue.XLoftAttack:
				explosive = explosive*0.25;
				break;
			}
		}

		public static LossValue ToLoss (Ordnance weapon)
		{																// translate to type of loss
			// A null weapon counts as an air-to-air loss.
			if (weapon == null) return LossValue.XAALoss;				// can be null for close IR SAM

			// The nuclear bit is tested before the type, so it outranks every type.
			if (weapon.HasFlag (XNuclear))								// nuclear
				return LossValue.XNuclearLoss;

			if (weapon.Type == OrdnanceValue.XAirToGround)				// ASMs
			    return LossValue.XASLoss;

			if (weapon.Type == OrdnanceValue.XAirToAir)					// AAMs
			    return LossValue.XAALoss;

			if (weapon.Type == OrdnanceValue.XSurfToAir)				// SAMs
			    return LossValue.XSALoss;

			// Every remaining type, pods and cargo included, counts as surface-to-surface.
			return LossValue.XSSLoss;									// SSMs
		}

		/// <summary>
		/// Each kind of weapon gets the profile that Accuracy leaves at full probability.
		/// </summary>
		public static ProfileValue DefaultProfile(Ordnance ordnance)
		{
			if (ordnance.HasFlag(XRetarded)) return ProfileValue.XLevelAttack;
			if (ordnance.HasFlag(XSubmunition) || !ordnance.IsGuided()) return ProfileValue.XShallowAttack;
			return ProfileValue.XSteepAttack;
		}

		public static bool IsValid(Ordnance ordnance, Date date)
		{
			// A zero month means no lower bound; the year is then ignored.
			if (ordnance.NETMonth != 0)
			{
				if (date.Year < ordnance.NETYear) return false;
				if (date.Year == ordnance.NETYear && date.Month < ordnance.NETMonth) return false;
			}

			if (ordnance.NLTMonth != 0)
			{
				// The last month is inclusive; for example an NLT of 6 and the same year allows
				// June but not July.
				if (ordnance.NLTYear < date.Year) return false;
				if (ordnance.NLTYear == date.Year && ordnance.NLTMonth < date.Month) return false;
			}

			return true;
		}
	}
}
