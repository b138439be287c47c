/*
 * Loads and saves a scenario as text, and holds the message text, record codes and flag bits the
 * scenario uses. Ordnance and aircraft data files are read once, ordnance first, because the
 * aircraft reader is given the ordnance list. ReadHeader walks a versioned layout in a fixed
 * order, where many fields exist only from some `_version` onward. It then loads the map, OB and
 * Pdt files. Most record readers build an object, let it parse itself with the current `_version`,
 * and append it to a list only when parsing succeeds. The writers put a record code before each
 * item and always emit the newest layout.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;

using Clash;

#endregion

namespace MapModel
{
	public partial class Scenario: Map
	{
		/// <summary>
		/// Text fragments joined into event messages. Leading and trailing spaces are part of the
		/// text, so fragments can be concatenated without adding separators, e.g. `MsgLost + "2" +
		/// MsgAircraft` gives "lost 2 aircraft".
		/// </summary>
		private const string MsgDownedCrew		= "*** Signal received from downed crew ***";
		private const string MsgCapturedCrew	= "*** Downed crew has been captured ***";
		private const string MsgEnemyFlight		= "Enemy flight";
		private const string MsgEnemyShips		= "Enemy ship(s)";
		private const string MsgEnemyUnits		= "Enemy unit(s)";
		private const string MsgUnknown			= "Unknown";
		private const string MsgLost			= "lost ";
		private const string MsgGained			= "gained ";
		private const string MsgRecon			= "recon";
		private const string MsgAircraft		= " aircraft";
		private const string MsgSquads			= " squad(s)";
		private const string MsgVehicles		= " vehicle(s)";
		private const string MsgRunway			= " of runways";
		private const string MsgRamp			= " of ramps";
		private const string MsgBuildings		= " of buildings";
		private const string MsgDogfight		= "dogfight";
		private const string MsgStrafing		= "strafing";
		private const string MsgAndAAA			= " (and AAA)";
		private const string MsgAndGPS			= " (and GPS Jammer)";
		private const string MsgAndRadar		= " (and Radar)";
		private const string MsgEMDamage		= " (RF Damage)";
		private const string MsgEMPulse			= " (RF Upset)";
		private const string MsgCollateral		= " (COLLATERAL)";
		private const string MsgTo				= " to ";
		private const string MsgCyberAttack		= "under cyberattack";
		/// <summary>
		/// Holds a `{0}` format slot, so it must go through string.Format with one argument. The
		/// literal "s" after the slot follows whatever word is inserted there.
		/// </summary>
		private const string MsgFlightCollision	= "*** {0}s involved in flight collision due to weather ***";
		private const string MsgDetect			= "Detect";
		private const string MsgClassify		= "Classify";

		/// <summary>
		/// One reason string per condition that refuses a fire attempt, each a complete sentence
		/// ready to show as is.
		/// </summary>
		private const string MsgFireRadiation		= "Units with radiation cannot fire";
		private const string MsgFireEMPulse			= "Units hit with EM Pulse cannot fire";
		private const string MsgFireOutOfCom		= "Units out of comm cannot fire";
		private const string MsgFireCrashed			= "Crashed units cannot fire";
		private const string MsgFireOffMap			= "Units off-map cannot fire";
		private const string MsgFireOnGround		= "Aircraft on the ground cannot fire";
		private const string MsgFireIsRefueling		= "Refueling units cannot fire";
		private const string MsgFireCount			= "Selected ordnance is winchester";
		private const string MsgFireNone			= "No ordnance selected";
		private const string MsgFireCanFire			= "Selected ordnance cannot be fired";
		private const string MsgFireFirstFire		= "Side restricted by No First Fire ROE";
		private const string MsgFireNuclearHold		= "Side restricted by Nuclear Hold ROE";
		private const string MsgFireTimed			= "Too soon to fire again";
		private const string MsgFireLaserCloud		= "Lasers cannot fire when in clouds";
		private const string MsgFireToGround		= "Cannot fire at aircraft on the ground";
		private const string MsgFireSatellite		= "Cannot fire from or to satellite";
		private const string MsgFireCyber			= "Cannot fire cyber units";
		private const string MsgFireSonobuoy		= "Can only drop sonobuoys in water";
		private const string MsgFireFriendly		= "Friendly fire disallowed";
		private const string MsgFireIFF				= "Cannot IFF target";
		private const string MsgFireHigh			= "Selected ordnance cannot fire to high altitudes";
		private const string MsgFireLand			= "Selected ordnance cannot fire at ground targets";
		private const string MsgFireASW				= "ASW ordnance cannot be fired at ground targets";
		private const string MsgFireShip			= "Selected ordnance cannot be fired at ships";
		private const string MsgFireSubmarine		= "Selected ordnance cannot be fired at submarines";
		private const string MsgFireAir				= "Selected ordnance cannot be fired at airborne targets";
		private const string MsgFireLaserABM		= "ABM lasers cannot be fired at other targets";
		private const string MsgFireSemiActive		= "Only one semi-active shot allowed at the same time";
		private const string MsgFireOutOfEnv		= "Target is not within ordnance firing envelope";
		private const string MsgFireAntiRadiation	= "Anti-radiation missiles can only be fired when in radar";
		private const string MsgFireSemiRadar		= "Semi-active missiles require that target be in radar";
		private const string MsgFireBVR				= "Side cannot fire at BVR targets by ROE";
		private const string MsgFireClouds			= "Clouds prevent target from being seen";
		private const string MsgFireNOE				= "Unguided ordnance cannot be fire while flying NOE";
		private const string MsgFireNoSee			= "Ordnance can only be fired at visible target";
		private const string MsgFireSide			= "Cannot fire at targets of same side";
		private const string MsgFireIndirect		= "Cannot fire indirect";
		private const string MsgFireHorizon			= "Cannot fire at targets over the horizon";
		private const string MsgFireNoMobile		= "Selected ordnance cannot be fired at mobile targets";
		private const string MsgFireLaserToCloud	= "Laser cannot be fired at target in clouds";
		private const string MsgFireNoSpotted		= "Target is not spotted";
		private const string MsgFireLowFlying		= "Cannot fire at low flying targets";
		private const string MsgFireCruise			= "Selected ordnance cannot be fired at cruise missiles";
		private const string MsgFireAntiBallistic	= "Selected ordnance cannot be fired at ballistic missiles";
		private const string MsgFireMissiles		= "Selected ordnance cannot be fired at missiles";
		private const string MsgFireSpeed			= "Selected ordnance is too slow to hit target";

		/// <summary>
		/// Suffixes in parentheses appended after a name; `MsgPAAASite` is a bare phrase with no
		/// leading space or parentheses.
		/// </summary>
		private const string MsgPCommandNode	= " (Command Node)";
		private const string MsgPAirBase		= " (Air Base)";
		private const string MsgPRadarSite		= " (Radar Site)";
		private const string MsgPSMSite			= " (Missile Site)";
		private const string MsgPTarget			= " (Target)";
		private const string MsgPAAASite		= "AAA Site";

		/// <summary>
		/// Reasons an attack is refused; `MsgAttackSpotted` has the same text as
		/// `MsgFireNoSpotted`.
		/// </summary>
		private const string MsgAttackSpotted		= "Target is not spotted";
		private const string MsgAttackSurface		= "Surface units cannot attack";
		private const string MsgAttackRadiation		= "Units with radiation cannot attack";
		private const string MsgAttackEMPulse		= "Units hit with EM Pulse cannot attack";
		private const string MsgAttackOutOfCom		= "Units out of comm cannot attack";
		private const string MsgAttackOnlySurface	= "Only surface units can be attacked";
		private const string MsgAttackCrashed		= "Crashed units cannot be attacked";
		private const string MsgAttackOwnSide		= "Cannot attacks targets from same side";
		private const string MsgAttackCyber			= "Cyber units cannot attack other units";

		//--------

		private const int NewVersion		= 62;
		private const int XPhantomUpdate	= 4;

		/// <summary>
		/// Record codes: each writer below emits one of these as the first token of every record it
		/// writes, so the value identifies the record kind in the saved text. Changing a value
		/// makes previously written files disagree with new ones.
		/// </summary>
		private const int XCounterCode		= 1;
		private const int XOrderCode		= 2;
		private const int XAirBaseCode		= 3;
		private const int XShotCode			= 4;
		private const int XTargetCode		= 5;
		private const int XSMSiteCode		= 6;
		private const int XRadarSiteCode	= 7;
		private const int XAAASiteCode		= 8;
		private const int XChaffCode		= 9;
		private const int XDropCode			= 10;
		private const int XSnapshotCode		= 11;
		private const int XFlyZoneCode		= 12;
		private const int XCommandNodeCode	= 13;
		private const int XGenericCode		= 14;
		private const int XArrivalCode		= 15;
		private const int XCampaignCode		= 16;
		private const int XPTargetCode		= 17;
		private const int XAimPointCode		= 18;
		private const int XDroneLinkCode	= 19;
		private const int XPCollectionCode	= 20;
		private const int XApportionmentCode= 21;
		private const int XCloudCode		= 22;
		private const int XOldHitCode		= 23;
		private const int XSatcomCode		= 24;
		private const int XPlumeCode		= 25;
		private const int XEventCode		= 26;
		private const int XInjectCode		= 27;
		private const int XPreInjectCode	= 28;
		private const int XOldSpentCode		= 29;
		private const int XOldSpotCode		= 30;
		private const int XOldSortieCode	= 31;
		private const int XPlanningCode		= 32;
		private const int XOldUseCode		= 33;
		private const int XTaskingCode		= 34;

		/// <summary>
		/// Distinct powers of two, so they combine with bitwise OR and are tested with AND. For
		/// example 1 | 4 = 5 means AutoFire and AutoIntercept are set and the rest are clear.
		/// </summary>
		public const uint XSetAutoFire		= 1u;
		public const uint XSetAutoReturn	= 2u;
		public const uint XSetAutoIntercept	= 4u;
		public const uint XSetAutoRescue	= 8u;
		public const uint XSetAutoRefuel	= 16u;

		/// <summary>
		/// Option bits; `NumOptRules` counts the five flags. `XDefaultOpt` = 7 = 1 | 2 | 4, so by
		/// default SearchRescue, CrashBingoEnd and DropOrdnanceAir are on and DropOrdnanceSAM and
		/// NuclearVideo are off.
		/// </summary>
		public const uint XOptSearchRescue		= 1u;
		public const uint XOptCrashBingoEnd		= 2u;
		public const uint XOptDropOrdnanceAir	= 4u;
		public const uint XOptDropOrdnanceSAM	= 8u;
		public const uint XOptNuclearVideo		= 16u;
		public const uint NumOptRules			= 5u;
		public const uint XDefaultOpt			= 7u;

		/// <summary>
		/// ROE bits held per side in `_roe`, which ReadHeader reads for files of version 3 and
		/// later; `NumROE` counts the five flags.
		/// </summary>
		public const uint XROENoFirstFire		= 1u;
		public const uint XROENoFireBVR		= 2u;
		public const uint XROENuclearHold		= 4u;
		public const uint XROENuclearTrigger	= 8u;
		public const uint XROENuclearTimer		= 16u;
		public const int  NumROE				= 5;

		//--------

		private int		_version;
		private int		_old_version;
		/// <summary>
		/// Cleared by ReadAircraft when the aircraft data sum does not match `XAircraftSum`;
		/// loading still goes on after that.
		/// </summary>
		private bool	_status;
		private string	_title;

		private int		_iterator;
		/// <summary>
		/// Absolute end time: the duration stored in the file plus `_current.Total()`. WriteHeader
		/// writes `Duration()` in that slot instead of this value.
		/// </summary>
		private double	_end;
		private double	_elapsed;
		private double	_visibility;
		private double	_visibility_end;
		private int		_scene;
		private int		_ground;
		private uint	_options;
		private WindVector _wind;
		private int		_coverage;
		private bool	_keep_airborne;

		/// <summary>
		/// File names read as whole lines from the header; `_map_file` is resolved under "Map/" by
		/// ReadMap.
		/// </summary>
		private string	_map_file;
		private string	_oob_file;
		private string	_pdt_file;
		private string	_ai_file;

		/// <summary>
		/// Autosave settings and the autosave name. `_auto_set` and `_auto_is` exist only in files
		/// of version 61 and later.
		/// </summary>
		private int		_auto_freq;
		private int		_auto_next;
		private uint	_auto_set;
		private uint	_auto_is;
		private string	_auto_save;
		private int		_expire;

		private int		_password;
		private int		_speed_password;
		private SideValue _fixed_player;

		private static string Desc;
		/// <summary>
		/// Expected sum of the aircraft data file. Zero turns the check in ReadAircraft off.
		/// </summary>
		public static int XAircraftSum;

		private const double AttritionBase = 250d;

		//--------

		private void ReadOrdnance()
		{
			// Loads the ordnance table lazily, only while the list is still null, so repeated
			// calls do nothing. If the file cannot be opened, the list stays empty and the printed
			// count is 0. A using declaration on a null reader is allowed and simply skips
			// disposal.
			if (_ordnances == null)
			{
				_ordnances = new List<Ordnance>();

				using StreamReader istr = _file_open("Ordnance.dat");

				if (istr != null)
				{
					Ordnance.ReadOrdnanceDat(istr, _ordnances);
				}

				Console.WriteLine("Ordnance = {0}", _ordnances.Count);
			}
		}

		/// <summary>
		/// Loads aircraft once, as ReadOrdnance does for ordnance. ReadOrdnance must run first so
		/// the aircraft reader receives the loaded ordnance list rather than null.
		/// </summary>
		private void ReadAircraft()
		{
			if (_aircrafts == null)
			{
				_aircrafts = new List<Aircraft>();

				using StreamReader istr = _file_open("Aircraft.dat");

				if (istr != null)
				{
					uint sum = Aircraft.ReadAircraftDat(istr, _aircrafts, _ordnances);

					// A mismatching sum only clears `_status`; the aircraft already read stay in
					// the list and loading continues.
					if (XAircraftSum != 0 && sum != XAircraftSum)
					{ _status = false; }
				}
				
				Console.WriteLine("Aircraft = {0}", _aircrafts.Count);
			}
		}

		//--------

		private void ClearPoints()
		{
			for (int side = 0; side < 2; side++)
			{
				for (int i = 0; i < 4; i++)
				{ _lossesAA[side, i] = _lossesSA[side, i] = _lossesAS[side, i] =
					_lossesSS[side, i] = _lossesF[side, i] = _points[side, i] = 0;
					_lossesN[side, i] = _pointsN[side, i] = 0; }

				_recon[side] = _rescue[side] = _fz_points[side] = 
					_lossesC[side] = _pointsC[side] = 0;
			}
		}

		//--------

		private bool ReadHeader(TextReader istr)
		{
			// The title is the whole first line. Every read below must follow the order in which
			// WriteHeader writes, and any failed read stops the header with false.
			_title = istr.ReadLine();
			if (!StreamIO.Read(istr, out _iterator)) { return false; }
			if (!_current.Read(istr)) { return false; }

			double duration;
			if (!StreamIO.Read(istr, out duration)) { return false; }

			// For example, a stored duration of 120 with `_current.Total()` of 30 gives `_end` =
			// 150.
			_end = duration + _current.Total();

			// Older files have no elapsed value, so `_elapsed` keeps whatever it held before this
			// call. The same holds for every field read under a version test.
			if (_version >= 44)
			{ if (!StreamIO.Read(istr, out _elapsed)) { return false; } }

			if (!StreamIO.Read(istr, out _visibility)) { return false; }
			if (!StreamIO.Read(istr, out _visibility_end)) { return false; }
			if (!StreamIO.Read(istr, out _scene)) { return false; }
			if (!StreamIO.Read(istr, out _ground)) { return false; }
			if (!StreamIO.Read(istr, out _options)) { return false; }

			if (_version >= 3)
				{ if (!StreamIO.Read(istr, out _roe[(int)SideValue.XSideA])) { return false; }
					if (!StreamIO.Read(istr, out _roe[(int)SideValue.XSideB])) { return false; } }

			// Side A's nuclear timer appears from version 41, side B's only from version 43, so a
			// version 42 file carries just one.
			if (_version >= 41)
			{ if (!StreamIO.Read(istr, out _nuclear_timer[(int)SideValue.XSideA])) { return false; } }

			if (_version >= 43)
			{ if (!StreamIO.Read(istr, out _nuclear_timer[(int)SideValue.XSideB])) { return false; } }

			// Wind and cloud coverage are present from version 24.
			if (_version >= 24)
			{
				if (!_wind.Read(istr)) { return false; }
				if (!StreamIO.Read(istr, out _coverage)) { return false; }
			}

			if (_version >= 27)
			{
				if (!StreamIO.Read(istr, out _satcom[(int)SideValue.XSideA])) { return false; }
				if (!StreamIO.Read(istr, out _satcom[(int)SideValue.XSideB ])) { return false; }
			}

			if (_version >= 59)
			{ if (!StreamIO.Read(istr, out _keep_airborne)) { return false; } }

			//-------------

			for (int j = 0; j < 4; j++)
			{ if (!StreamIO.Read(istr, out _victory[j])) { return false; } }

			// Ready times for both sides are present from version 35.
			if (_version >= 35)
			{ if (!_ready_time[0].Read(istr)) { return false; }
				if (!_ready_time[1].Read(istr)) { return false; } }

			for (int side = 0; side < 2; side++)
			{
				// Version 1 files store three score columns and later files four; with n = 3,
				// column 3 keeps its previous value.
				int n = (_version >= 2) ? 4 : 3;

				for (int i = 0; i < n; i++)
				{
					if (!StreamIO.Read(istr, out _lossesAA[side, i])) { return false; }

					// From version 31 each column holds AA, SA, AS, SS, F and then points, the
					// same six-value order WriteHeader emits.
					if (_version >= 31)
					{ if (!StreamIO.Read(istr, out _lossesSA[side, i])) { return false; }
						if (!StreamIO.Read(istr, out _lossesAS[side, i])) { return false; }
						if (!StreamIO.Read(istr, out _lossesSS[side, i])) { return false; }
						if (!StreamIO.Read(istr, out _lossesF [side, i])) { return false; } }
					
					if (!StreamIO.Read(istr, out _points[side, i])) { return false; }
				}

				if (_version >= 21)
				{
					// Loss and point values for each non-person asset are stored as interleaved
					// pairs.
					for (int i = 0; i < (int)AssetValue.NumNonPersonAsset; i++)
					{ if (!StreamIO.Read(istr, out _lossesN[side, i])) { return false; }
						if (!StreamIO.Read(istr, out _pointsN[side, i])) { return false; } }
				}

				if (_version >= 7)
				{ if (!StreamIO.Read(istr, out _recon[side])) { return false; }
					if (!StreamIO.Read(istr, out _fz_points[side] )) { return false; } }

				if (_version >= 17)
				{ if (!StreamIO.Read(istr, out _rescue[side])) { return false; } }

				if (_version >= 40)
				{ if (!StreamIO.Read(istr, out _lossesC[side])) { return false; }
					if (!StreamIO.Read(istr, out _pointsC[side])) { return false; } }

			}

			//--------

			//Now read the files and OOB for setup and Counters.

			istr.ReadLine();
			// The bare ReadLine before this skips the rest of the numeric line, so each file name
			// is taken as a full line.
			_map_file = istr.ReadLine();
			_oob_file = istr.ReadLine();
			_pdt_file = istr.ReadLine();
			// `_ai_file` is cleared here and filled only for versions 14 through 48; from 49 that
			// line holds autosave data instead.
			_ai_file = "";

			if (_version >= 49)
			{ if (!StreamIO.Read(istr, out _auto_freq)) { return false; }
				if (!StreamIO.Read(istr, out _auto_next)) { return false; }
				if (_version >= 61)
				{
					if (!StreamIO.Read(istr, out _auto_set)) { return false; }
					if (!StreamIO.Read(istr, out _auto_is)) { return false; }
				}

				// Consumes the single space WriteHeader puts before the autosave name. The name is
				// then read as the rest of the line, so it may contain spaces.
				istr.Read();
				_auto_save = istr.ReadLine(); }
			else if (_version >= 14)
			{ _ai_file = istr.ReadLine(); }

			//-------------------------------------

			Misc.XFuelExpended[0] = Misc.XFuelExpended[1] = Misc.XFuelRefueled[0] = Misc.XFuelRefueled[1] = 0;

			// The fuel totals are static, so they are zeroed first. A pre-51 file then starts from
			// zero instead of keeping the previous scenario's totals.
			if (_version >= 51)
			{
				if (!StreamIO.Read(istr, out Misc.XFuelExpended[0])) { return false; }
				if (!StreamIO.Read(istr, out Misc.XFuelExpended[1])) { return false; }
				if (!StreamIO.Read(istr, out Misc.XFuelRefueled[0])) { return false; }
				if (!StreamIO.Read(istr, out Misc.XFuelRefueled[1])) { return false; }
			}

			// Expiry and password are read together from version 50.
			if (_version >= 50)
			{ if (!StreamIO.Read(istr, out _expire)) { return false; } if (!StreamIO.Read(istr, out _password)) { return false; } }

			if (_version >= 52)
			{ if (!StreamIO.Read(istr, out _speed_password)) { return false; } }

			// The side is stored as an integer and cast back to SideValue.
			if (_version >= 54)
			{ int side_value; if (!StreamIO.Read(istr, out side_value)) { return false; }
				_fixed_player = (SideValue)side_value; }

			// Map, OB and Pdt load only after the header fields, in this order; any failure makes
			// the whole header fail.
			if (!ReadMap()) { return false; };
			if (!ReadOB()) { return false; };
			if (!ReadPdt()) { return false; };

			Console.WriteLine("Successful Header.Read");
			return (true);
		}

		/// <summary>
		/// Writes every field with no version tests, which matches the layout ReadHeader expects
		/// from version 61 on. `_end` is replaced by `Duration()`, and ReadHeader adds
		/// `_current.Total()` back.
		/// </summary>
		private void WriteHeader(TextWriter ostr)
		{
			ostr.WriteLine(_title);
			ostr.Write(_iterator);  ostr.Write(' ');
			_current.Write(ostr);
			double duration = this.Duration();
			ostr.Write(' ');  ostr.Write(duration);
			// Elapsed shares the line with iterator, current time and duration, matching the read
			// order.
			ostr.Write(' ');  ostr.Write(_elapsed); ostr.WriteLine();

			ostr.Write(_visibility);  ostr.Write(' ');
			ostr.Write(_visibility_end);  ostr.Write(' ');
			ostr.Write(_scene);  ostr.Write(' ');
			ostr.Write(_ground);  ostr.Write(' ');
			ostr.Write(_options);  ostr.Write(' ');
			ostr.Write(_roe[(int)SideValue.XSideA]);  ostr.Write(' ');
			ostr.Write(_roe[(int)SideValue.XSideB]);  ostr.Write(' ');
			ostr.Write(_nuclear_timer[(int)SideValue.XSideA]);  ostr.Write(' ');
			ostr.Write(_nuclear_timer[(int)SideValue.XSideB]);  ostr.Write(' ');

			_wind.Write(ostr);  ostr.Write(' ');
			ostr.Write(_coverage);  ostr.Write(' ');
			ostr.Write(_satcom[(int)SideValue.XSideA]);  ostr.Write(' ');
			ostr.Write(_satcom[(int)SideValue.XSideB]);  ostr.Write(' ');

			// The flag is written as 1 or 0.
			ostr.Write(_keep_airborne ? 1 : 0);
			ostr.WriteLine();

			for (int s = 0; s < 4; s++) 
				{ if (s != 0) { ostr.Write(' '); } ostr.Write(_victory[s]); }
			ostr.Write(' ');  _ready_time[0].Write(ostr); 
			ostr.Write(' ');  _ready_time[1].Write(ostr);  ostr.WriteLine();

			for (int side = 0; side < 2; side++)
			{
				// Six values per column in the order AA, SA, AS, SS, F, points, giving 24 numbers
				// per side before the asset pairs.
				for (int i = 0; i < 4; i++)
				{ if (i != 0) { ostr.Write(' '); }
					ostr.Write(_lossesAA[side, i]);
					ostr.Write(' ');
					ostr.Write(_lossesSA[side, i]);
					ostr.Write(' ');
					ostr.Write(_lossesAS[side, i]);
					ostr.Write(' ');
					ostr.Write(_lossesSS[side, i]);
					ostr.Write(' ');
					ostr.Write(_lossesF [side, i]);
					ostr.Write(' ');
					ostr.Write(_points  [side, i]); }

				for (int i = 0; i < (int)AssetValue.NumNonPersonAsset; i++)
					{ ostr.Write(' '); ostr.Write(_lossesN[side, i]);
						ostr.Write(' '); ostr.Write(_pointsN[side, i]); }

				ostr.Write(' ');  ostr.Write(_recon[side]);
				ostr.Write(' ');  ostr.Write(_fz_points[side]);
				ostr.Write(' ');  ostr.Write(_rescue[side]);
				ostr.Write(' ');  ostr.Write(_lossesC[side]);
				ostr.Write(' ');  ostr.Write(_pointsC[side]);  ostr.WriteLine();
			}

			ostr.WriteLine(_map_file);
			ostr.WriteLine(_oob_file);
			ostr.WriteLine(_pdt_file);

			// The space before the autosave name is the one character ReadHeader skips with
			// `istr.Read()`.
			ostr.Write(_auto_freq);  ostr.Write(' ');
			ostr.Write(_auto_next);  ostr.Write(' ');
			ostr.Write(_auto_set);  ostr.Write(' '); 
			ostr.Write(_auto_is);  ostr.Write(' '); 
			ostr.WriteLine(_auto_save);
			ostr.Write(Misc.XFuelExpended[0]);  ostr.Write(' ');
			ostr.Write(Misc.XFuelExpended[1]);  ostr.Write(' ');
			ostr.Write(Misc.XFuelRefueled[0]);  ostr.Write(' ');
			ostr.Write(Misc.XFuelRefueled[1]);  ostr.Write(' ');
			ostr.Write(_expire);  ostr.Write(' ');
			ostr.Write(_password);  ostr.Write(' ');
			ostr.Write(_speed_password);
			ostr.WriteLine();
			// The fixed player side is written as its integer value.
			ostr.Write((int)_fixed_player);

			ostr.WriteLine();
		}

		//--------

		private bool ReadCounter(TextReader istr)
		{
			// The counter is resolved against the OB and ordnance lists, so both must be loaded
			// before counters are read.
			Counter x = new Counter(null);
			if (!x.Read(istr, _oob, _ordnances, _version)) { return false; }

			UnitItem  unit = x.Unit;
			Aircraft base_ = unit.Base;

			// Cyber units are forced off-map and out of the hangar whatever the file says.
			if (base_.IsCyber())
			{
				x.AddFlag(Counter.XOffMap);
				x.DelFlag(Counter.XInHangar);
			}

			Coordinate dest = x.Base;

			// A negative base coordinate is kept only as exactly (-1, -1). Anything else negative,
			// such as (-1, 5) or (-3, -2), becomes `Coordinate.Invalid`.
			if (dest.X < 0 || dest.Y < 0)
			{
				if (dest.X != -1 || dest.Y != -1)
				{
					x.Base = Coordinate.Invalid;
				}
			}

			_counters.Add(x);

			SideValue side = unit.Side;

			// Marks that side as having a rescue unit; nothing here clears the flag again.
			if (base_.IsRescue())
			{
				_has_rescue[(int)side] = true;
			}

			// Counts airborne UAVs per side as counters are loaded.
			if (Counter.IsAirborneUAV(x))
			{
				_airborne_uav[(int)side] += 1;
			}

			return (true);
		}

		private bool ReadOrder(TextReader istr)
		{
			//Due to an old bug with the CAP, it is possible to have more flights than units.
			//The last flights will have no air bases or anything, but be For Self.  If we
			//don't check for this, the order will be added to the counters with the wrong base.

			Order garbage = new Order(OrderValue.XFlyToOrder, 0, 0, 0, 0, -1, -1, 0, 0,
				ProfileValue.XDefaultAttack);

			if (!garbage.Read(istr, _version)) { return false; }

			// The order's aircraft index must be below the counter count, so counters must be read
			// before orders. For example, with 5 counters an order for aircraft 5 is skipped, and
			// the method still returns true.
			if (garbage.Aircraft < _counters.Count)
			{ _orders.AddLast(garbage); }

			return (true);
		}

		private bool ReadGeneric(TextReader istr)
		{
			GenericOrder garbage = new GenericOrder();

			if (!garbage.Read(istr, _version)) { return false; }

			_generic.Add(garbage);
			return (true);
		}

		//-----------

		private bool ReadShot(TextReader istr)
		{
			Shot garbage = new Shot();
			// Shots resolve ordnance from `_ordnances`, so ordnance data must already be loaded.
			if (!garbage.Read(istr, _ordnances, _version)) { return false; }

			_shots.Add(garbage);
			return (true);
		}

		private bool ReadTarget(TextReader istr)
		{
			Target x = new Target("", AssetValue.XIndustryAsset, SideValue.XNoSide, 0, 0, null,
				100, 1.0, 100, 0, 0, 0, 0, 0, 0);

			if (!x.Read(istr, _ordnances, _version)) { return false; }
			_targets.Add(x);
			return (true);
		}

		private bool ReadDroneLink(TextReader istr)
		{
			DroneLink link = new DroneLink(0, 0, null);
			// Links are resolved against `_aircrafts`, so the aircraft data must be loaded first.
			if (!link.Read(istr, _aircrafts, _version)) { return false; }

			_drone_links.Add(link);

			UnitItem unit = link.Unit;
			// The link's unit is also added to the organization list, so drone units appear there
			// alongside the OB units.
			OrderOfBattle.OrgList.Add(unit);

			return (true);
		}

		private bool ReadCloud(TextReader istr)
		{
			Cloud garbage = new Cloud();
			if (!garbage.Read(istr)) { return false; }

			_clouds.Add(garbage);
			return (true);
		}

		//-------

		private bool ReadAirBase(TextReader istr)
		{
			AirBase x = new AirBase(
						"", "X",
						SideValue.XNoSide, 0, 0,
						0,
						0, null,
						100,
						100, 100,
						0, 0, -1,
						0, -1, 100);

			if (!x.Read(istr, _ordnances, _version)) { return false; }
			_air_bases.Add(x);
			return (true);
		}

		private bool ReadSMSite(TextReader istr)
		{
			// Site size comes from the Pdt data, so ReadPdt, which ReadHeader calls, must have run
			// first.
			int size =  (int)_pdata.SMSiteSize;

			SMSite garbage 
				= new SMSite("", SideValue.XNoSide, null, 0, 0, 0, null, 100,
				0, 0, 0, 0,
				100, 1.0, 0, 0, 0);

			if (!garbage.Read(istr, size, _ordnances, _version)) { return false; }
			_sm_sites.Add(garbage);
			return (true);
		}

		private bool ReadRadarSite(TextReader istr)
		{
			RadarSite garbage = new RadarSite("", SideValue.XNoSide, 0, 0, 0, null, 100, 0, 100, 1.0);
			if (!garbage.Read(istr, _ordnances, _version)) { return false; }

			_radar_sites.Add(garbage);
			return (true);
		}

		private bool ReadCommandNode(TextReader istr)
		{
			CommandNode garbage = new CommandNode();
			if (!garbage.Read(istr, _ordnances, _version)) { return false; }

			_command_nodes.Add(garbage);
			return (true);
		}

		private bool ReadAAASite(TextReader istr)
		{
			AAASite garbage = new AAASite(SideValue.XNoSide, 0, 0, null, 100, 0, 100);
			if (!garbage.Read(istr, _ordnances, _version)) { return false; }

			_aaa_sites.Add(garbage);
			return (true);
		}

		//---------

		private bool ReadChaff(TextReader istr)
		{
			Chaff garbage = new Chaff(0, 0, 0, SideValue.XNoSide, false);
			if (!garbage.Read(istr)) { return false; }

			_chaffing.AddLast(garbage);
			return (true);
		}

		private bool ReadFlyZone(TextReader istr)
		{
			//We must first check whether it's a polygon or circle...

			int is_circle;
			// A leading integer picks the shape: nonzero builds a CircleFZ and 0 a PolygonFZ.
			// WriteFlyZones writes the matching 1 or 0 from `IsCircle()`.
			if (!StreamIO.Read(istr, out is_circle)) { return false; }

			FlyZone zone = null;

			if (is_circle != 0)
			{ zone = new CircleFZ(); }
			else
			{ zone = new PolygonFZ(); }

			if (!zone.Read(istr, _version)) { return false; }

			_zones.Add(zone);
			return (true);
		}

		private bool ReadDrop(TextReader istr)
		{
			Drop garbage = new Drop();
			if (!garbage.Read(istr)) { return false; }

			_drops.AddLast(garbage);
			return (true);
		}

		private bool ReadArrival(TextReader istr)
		{
			Arrival garbage = new Arrival();
			if (!garbage.Read(istr, _version)) { return false; }

			_arrivals.Add(garbage);
			return (true);
		}

		private bool ReadPTarget(TextReader istr, bool is_attack)
		{
			int side_value;
			// The side index comes before the target body and indexes `_ptargets` directly; a
			// value outside the array's range throws IndexOutOfRangeException.
			if (!StreamIO.Read(istr, out side_value)) { return false; }

			PTarget garbage = new PTarget(0, IndexValue.XGroundIndex);
			if (!garbage.Read(istr)) { return false; }

			// Column 1 holds attack targets and column 0 collection targets, matching the codes
			// WritePTargets chooses.
			_ptargets[side_value, is_attack ? 1 : 0].Add(garbage);
			return (true);
		}

		//---------

		private bool ReadTasking(TextReader istr)
		{
			MissionBox garbage = new MissionBox(0);
			if (!garbage.Read(istr)) { return false; }

			_tasking.Add(garbage);
			return (true);
		}

		private bool ReadSatcomVar(TextReader istr)
		{
			SatcomVar garbage = new SatcomVar();
			if (!garbage.Read(istr)) { return false; }

			_satcom_vars.Add(garbage);
			return (true);
		}

		//--------

		private void WriteCounters(TextWriter ostr)
		{
			foreach (Counter x in _counters)
			{
				// Only the code and a space are written here; the counter's own Write produces the
				// rest of the record.
				ostr.Write(XCounterCode); ostr.Write(' ');
				x.Write(ostr);
			}
		}

		private void WriteOrders(TextWriter ostr)
		{
			foreach (Order x in _orders)
			{
				ostr.Write(XOrderCode); ostr.Write(' ');
				x.Write(ostr);
				ostr.WriteLine();
			}
		}

		private void WriteGenerics(TextWriter ostr)
		{
			foreach (GenericOrder x in _generic)
			{
				ostr.Write(XGenericCode); ostr.Write(' ');
				x.Write(ostr);
			}
		}

		//-------

		private void WriteShots(TextWriter ostr)
		{
			foreach (Shot x in _shots)
			{
				ostr.Write(XShotCode); ostr.Write(' ');
				x.Write(ostr);
				ostr.WriteLine();
			}
		}

		private void WriteTargets(TextWriter ostr)
		{
			foreach (Target x in _targets)
			{
				ostr.Write(XTargetCode); ostr.Write(' ');
				x.Write(ostr);
			}
		}

		private void WriteDroneLinks(TextWriter ostr)
		{
			foreach (DroneLink x in _drone_links)
			{
				ostr.Write(XDroneLinkCode); ostr.Write(' ');
				x.Write(ostr);
			}
		}

		private void WriteClouds(TextWriter ostr)
		{
			foreach (Cloud x in _clouds)
			{
				ostr.Write(XCloudCode); ostr.Write(' ');
				x.Write(ostr);
				ostr.WriteLine();
			}
		}

		private void WriteTasking(TextWriter ostr)
		{
			foreach (MissionBox x in _tasking)
			{
				ostr.Write(XTaskingCode); ostr.Write(' ');
				x.Write(ostr);
				ostr.WriteLine();
			}
		}

		private void WriteSatcomVars(TextWriter ostr)
		{
			foreach (SatcomVar x in _satcom_vars)
			{
				ostr.Write(XSatcomCode);
				x.Write(ostr);
				ostr.WriteLine();
			}
		}

		//--------

		private void WriteAirBases(TextWriter ostr)
		{
			foreach (AirBase x in _air_bases)
			{
				ostr.Write(XAirBaseCode); ostr.Write(' ');
				x.Write(ostr);
			}
		}

		private void WriteSMSites(TextWriter ostr)
		{
			foreach (SMSite x in _sm_sites)
			{
				ostr.Write(XSMSiteCode); ostr.Write(' ');
				x.Write(ostr);
			}
		}

		private void WriteRadarSites(TextWriter ostr)
		{
			foreach (RadarSite x in _radar_sites)
			{
				ostr.Write(XRadarSiteCode); ostr.Write(' ');
				x.Write(ostr);
			}
		}

		private void WriteCommandNodes(TextWriter ostr)
		{
			foreach (CommandNode x in _command_nodes)
			{
				ostr.Write(XCommandNodeCode); ostr.Write(' ');
				x.Write(ostr);
			}
		}

		private void WriteAAASites(TextWriter ostr)
		{
			foreach (AAASite x in _aaa_sites)
			{
				ostr.Write(XAAASiteCode); ostr.Write(' ');
				x.Write(ostr);
				// `'\n'` ends the record with a line feed whatever `ostr.NewLine` is set to.
				ostr.Write('\n');
			}
		}

		//--------

		private void WriteChaff(TextWriter ostr)
		{
			foreach (Chaff x in _chaffing)
			{
				ostr.Write(XChaffCode); ostr.Write(' ');
				x.Write(ostr);
				ostr.WriteLine();
			}
		}

		private void WriteDrops(TextWriter ostr)
		{
			foreach (Drop x in _drops)
			{
				ostr.Write(XDropCode); ostr.Write(' ');
				x.Write(ostr); ostr.WriteLine();
			}
		}

		private void WriteFlyZones(TextWriter ostr)
		{
			foreach (FlyZone x in _zones)
			{
				ostr.Write(XFlyZoneCode); ostr.Write(' ');
				// The shape flag goes before the zone body because ReadFlyZone must read it to
				// pick the class to build.
				ostr.Write(x.IsCircle() ? 1 : 0); ostr.Write(' ');
				x.Write(ostr);
				ostr.WriteLine();
			}
		}

		//-------

		private void WriteArrivals(TextWriter ostr)
		{
			foreach (Arrival x in _arrivals)
			{
				ostr.Write(XArrivalCode); ostr.Write(' ');
				x.Write(ostr);
				ostr.WriteLine();
			}
		}

		private void WritePTargets(TextWriter ostr, bool is_attack)
		{
			for (int j = 0; j < 2; j++)
			{
				foreach (PTarget x in _ptargets[j, is_attack ? 1 : 0])
				{
					// Both sides are written for one column per call, each line carrying code,
					// side index and target. A full save calls this once with `is_attack` true and
					// once with false.
					ostr.Write(is_attack ? XPTargetCode : XPCollectionCode);
					ostr.Write(' ');  ostr.Write(j);
					ostr.Write(' ');
					x.Write(ostr);
					ostr.WriteLine();
				}
			}
		}
		
		/// <summary>
		/// Opens "Map/" plus the stored map name and lets the Map base class parse it. A missing
		/// file or a failed parse returns false, and the reader is disposed when the method
		/// returns.
		/// </summary>
		private bool ReadMap()
		{
			string path = "Map/" + _map_file;
			using StreamReader istr = _file_open(path);

			if (istr == null)
			{
				return false;
			}

			if (!base.Read(istr))
			{
				return false;
			}

			return (true);
		}
	}
}
