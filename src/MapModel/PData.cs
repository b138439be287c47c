/*
 * Holds numeric player-data settings that have defaults set by Clear and are replaced by Read from
 * a versioned text stream. Read takes the format version first, then every value in a fixed order.
 * Groups added in later versions are read only when the stored version is high enough, and older
 * files leave those fields at their current values. Most settings are single numbers, several are
 * two-element pairs, and the terrain costs are three-element arrays. Each field has a property,
 * and array properties hand out the live array.
 */
using System;
using System.Linq;
using System.IO;
using Clash;

namespace MapModel
{
    // Player data that is explicitly provided in the scenario's .pdt file
    public class PData
    {
        // Latest version number
        private const int NewVersion = 15;

        // Version number read from the .pdt file
        private int _version;

        // Permanent data values

        private double _jam_angle;
        private double _low_flying_fuel;
        private double _chaff_time;
        private double _horizon;
        private double _strafe_foot;
        private double _strafe_attrit;

        /// <summary>
        /// Site sizes and the suppression time below are present in every format version.
        /// </summary>
        private double _sm_site_size; // permanent SAM site size
        private double _aaa_site_size; // permanent AAA site size
        private double _radar_site_size; // permanent Radar site size
        private double _air_base_size; // permanent Air Base size
        private double _command_node_size;
        private double _suppression_time;

        /// <summary>
        /// Two-element pairs; for files before version 4, Read fills entry 1 from entry 0.
        /// </summary>
        private double[] _ground_refuel = new double[2];
        private double[] _air_refuel = new double[2];
        private double[] _rearm = new double[2];

        private double _sam_exclusion;
        /// <summary>
        /// Both entries of this pair are read in every version, unlike the refuel and rearm pairs.
        /// </summary>
        private int[] _aircraft_damage = new int[2];

        private double _flight_collision;

        private int _target_damage;
        private int _sm_damage;
        private int _base_damage;
        private int _aaa_damage;
        private int _radar_damage;
        private int _command_damage;

        private int[] _rescue_points = new int[2];

        private double[] _take_off = new double[2]; // minutes lost per take off

        private double _ext_stealth;
        /// <summary>
        /// The cyber pairs are read only from version 3; earlier files keep the current values,
        /// which are 0 after Clear.
        /// </summary>
        private double[] _cyber_dis = new double[2];
        private double[] _cyber_dur = new double[2];
        private double _empulse_dur;
        /// <summary>
        /// Read only from version 6; older files keep the current values, which are 0 after Clear.
        /// </summary>
        private double[] _capture = new double[2];

        private double _mech_speed;
        private double _foot_speed;
        private double _car_speed;
        private double _naval_speed; // movement speed for ships
        private double _sub_speed; // movement speed for submarines

        /// <summary>
        /// Read from version 7 together with the movement speeds.
        /// </summary>
        private double _time_compression;

        /// <summary>
        /// Read as a pair from version 8; default 80 for both entries.
        /// </summary>
        private int[] _iff = new int[2];

        private double _night;

        private double _emp_range;

        /// <summary>
        /// Three entries each. From version 12, Read interleaves them by entry: clear, rough,
        /// forest, urban for entry 0, then the same four for entry 1, then for entry 2.
        /// </summary>
        private double[] _clear_cost = new double[3], _rough_cost = new double[3], _forest_cost = new double[3], _urban_cost = new double[3];

        /// <summary>
        /// Read from version 13 in the order clear, rough, forest, urban, elevation.
        /// </summary>
        private double _clear_mod, _rough_mod, _forest_mod, _urban_mod, _elevation_mod;
        private double[] _c3_failure = new double[2];
        private double _mach_speed;
        private int _recon_pre;
        private int _recon_post;
        private int _nuclear_lock;

        /// <summary>
        /// The constructor applies the defaults, so fields missing from older files still have
        /// values after a read.
        /// </summary>
        public PData() { Clear(); }

        public void Clear()
        {
            // Clear resets the version to the newest format as well as resetting every value.
            _version = NewVersion;
            _jam_angle = 5.0; // degrees
            _low_flying_fuel = 2.0;
            _chaff_time = 30.0;
            _horizon = 20.0;
            _strafe_foot = 10.0;
            _strafe_attrit = 1.0;
            _sm_site_size = 1000.0;
            _aaa_site_size = 100.0;
            _radar_site_size = 10.0;
            _air_base_size = 10000.0;
            _command_node_size = 10.0;
            _suppression_time = 10.0;
            _ground_refuel[0] = _ground_refuel[1] = 180.0;
            _air_refuel[0] = _air_refuel[1] = 180.0;
            _rearm[0] = _rearm[1] = 5.0;
            _sam_exclusion = 0.0;
            _aircraft_damage[0] = _aircraft_damage[1] = 10;
            _rescue_points[0] = _rescue_points[1] = 5;
            _target_damage = _sm_damage = _base_damage = _aaa_damage = _radar_damage = _command_damage =10;
            _take_off[0] = _take_off[1] = 30.0; // minutes per take off
            _mach_speed = 678;
            _recon_pre = _recon_post = 100;
            _ext_stealth = 0.5;
            _cyber_dis[0] = _cyber_dis[1] = 0.0;
            _cyber_dur[0] = _cyber_dur[1] = 0.0;
            _empulse_dur = 0.0;
            _capture[0] = _capture[1] = 0.0;
            _mech_speed = 40.0;
            _foot_speed = 5.0;
            _car_speed = 55.0;
            _naval_speed = 30.0;
            _sub_speed = 15.0;
            _time_compression = 1.0;
            _iff[0] = _iff[1] = 80;
            _night = 1.0; // no penalty
            _flight_collision = 0.0;
            _emp_range = 1.0;

            // Default costs rise from urban 1 to rough 4 in all three entries, while the modifiers
            // below use a different order: clear 1, forest 2, rough 3, urban 4.
            for (int i = 0; i < 3; ++i)
            {
                _urban_cost[i] = 1.0;
                _clear_cost[i] = 2.0;
                _forest_cost[i] = 3.0;
                _rough_cost[i] = 4.0;
            }

            _clear_mod = 1.0;
            _rough_mod = 3.0;
            _forest_mod = 2.0;
            _urban_mod = 4.0;
            _elevation_mod = 2.0;
            _c3_failure[0] = _c3_failure[1] = 0.0;
            _nuclear_lock = 20;
        }

        // Permanent data accessors

        public double JamAngle
        {
            get { return _jam_angle; }
            set { _jam_angle = value; }
        }

        public double LowFlyingFuel
        {
            get { return _low_flying_fuel; }
            set { _low_flying_fuel = value; }
        }

        public double ChaffTime
        {
            get { return _chaff_time; }
            set { _chaff_time = value; }
        }

        public double Horizon
        {
            get { return _horizon; }
            set { _horizon = value; }
        }

        public double StrafeFoot
        {
            get { return _strafe_foot; }
            set { _strafe_foot = value; }
        }

        public double StrafeAttrit
        {
            get { return _strafe_attrit; }
            set { _strafe_attrit = value; }
        }

        public double SMSiteSize
        {
            get { return _sm_site_size; }
            set { _sm_site_size = value; }
        }

        public double AAASiteSize
        {
            get { return _aaa_site_size; }
            set { _aaa_site_size = value; }
        }

        public double RadarSiteSize
        {
            get { return _radar_site_size; }
            set { _radar_site_size = value; }
        }

        public double AirBaseSize
        {
            get { return _air_base_size; }
            set { _air_base_size = value; }
        }

        public double CommandNodeSize
        {
            get { return _command_node_size; }
            set { _command_node_size = value; }
        }

        public double SuppressionTime
        {
            get { return _suppression_time; }
            set { _suppression_time = value; }
        }

        /// <summary>
        /// Array properties return the field's own array, so writing an element through the getter
        /// changes this object; the setter stores the caller's array reference itself.
        /// </summary>
        public double[] GroundRefuel
        {
            get { return _ground_refuel; }
            set { _ground_refuel = value; }
        }
        public double[] AirRefuel
        {
            get { return _air_refuel; }
            set { _air_refuel = value; }
        }
        public double[] Rearm
        {
            get { return _rearm; }
            set { _rearm = value; }
        }
        public double SAMExclusion
        {
            get { return _sam_exclusion; }
            set { _sam_exclusion = value; }
        }
        public int[] AircraftDamage
        {
            get { return _aircraft_damage; }
            set { _aircraft_damage = value; }
        }
        public int TargetDamage
        {
            get { return _target_damage; }
            set { _target_damage = value; }
        }
        public int SMDamage
        {
            get { return _sm_damage; }
            set { _sm_damage = value; }
        }
        public int BaseDamage
        {
            get { return _base_damage; }
            set { _base_damage = value; }
        }
        public int AAADamage
        {
            get { return _aaa_damage; }
            set { _aaa_damage = value; }
        }
        public int RadarDamage
        {
            get { return _radar_damage; }
            set { _radar_damage = value; }
        }
        public int CommandDamage
        {
            get { return _command_damage; }
            set { _command_damage = value; }
        }
        public int[] RescuePoints
        {
            get { return _rescue_points; }
            set { _rescue_points = value; }
        }
        public double[] TakeOff
        {
            get { return _take_off; }
            set { _take_off = value; }
        }
        public double MachSpeed
        {
            get { return _mach_speed; }
            set { _mach_speed = value; }
        }
        public int ReconPre
        {
            get { return _recon_pre; }
            set { _recon_pre = value; }
        }
        public int ReconPost
        {
            get { return _recon_post; }
            set { _recon_post = value; }
        }
        public double ExtStealth
        {
            get { return _ext_stealth; }
            set { _ext_stealth = value; }
        }
        public double[] CyberDis
        {
            get { return _cyber_dis; }
            set { _cyber_dis = value; }
        }
        public double[] CyberDur
        {
            get { return _cyber_dur; }
            set { _cyber_dur = value; }
        }
        public double EmpulseDur
        {
            get { return _empulse_dur; }
            set { _empulse_dur = value; }
        }
        public double[] Capture
        {
            get { return _capture; }
            set { _capture = value; }
        }

        public double NavalSpeed
        {
            get { return _naval_speed; }
            set { _naval_speed = value; }
        }
        public double MechSpeed
        {
            get { return _mech_speed; }
            set { _mech_speed = value; }
        }
        public double FootSpeed
        {
            get { return _foot_speed; }
            set { _foot_speed = value; }
        }
        public double CarSpeed
        {
            get { return _car_speed; }
            set { _car_speed = value; }
        }
        public double SubSpeed
        {
            get { return _sub_speed; }
            set { _sub_speed = value; }
        }
        public double TimeCompression
        {
            get { return _time_compression; }
            set { _time_compression = value; }
        }
        public int[] IFF
        {
            get { return _iff; }
            set { _iff = value; }
        }
        public double Night
        {
            get { return _night; }
            set { _night = value; }
        }
        public double EMPRange
        {
            get { return _emp_range; }
            set { _emp_range = value; }
        }
        public double[] ClearCost
        {
            get { return _clear_cost; }
            set { _clear_cost = value; }
        }
        public double[] RoughCost
        {
            get { return _rough_cost; }
            set { _rough_cost = value; }
        }
        public double[] ForestCost
        {
            get { return _forest_cost; }
            set { _forest_cost = value; }
        }
        public double[] UrbanCost
        {
            get { return _urban_cost; }
            set { _urban_cost = value; }
        }
        public double ClearMod
        {
            get { return _clear_mod; }
            set { _clear_mod = value; }
        }
        public double RoughMod
        {
            get { return _rough_mod; }
            set { _rough_mod = value; }
        }
        public double ForestMod
        {
            get { return _forest_mod; }
            set { _forest_mod = value; }
        }
        public double UrbanMod
        {
            get { return _urban_mod; }
            set { _urban_mod = value; }
        }
        public double ElevationMod
        {
            get { return _elevation_mod; }
            set { _elevation_mod = value; }
        }
        public double[] C3Failure
        {
            get { return _c3_failure; }
            set { _c3_failure = value; }
        }
        public int NuclearLock
        {
            get { return _nuclear_lock; }
            set { _nuclear_lock = value; }
        }

        /// <summary>
        /// FlightCollision has no setter, so only Clear and Read (from version 10) change it.
        /// </summary>
        public double FlightCollision { get { return _flight_collision; } }

        // Readers and writers

        public bool Read(TextReader istr)
        {
            // Read does not call Clear, so fields missing from an older-version file keep whatever
            // values this object already held, which are the defaults only on a fresh or
            // just-cleared instance. On failure, the fields read so far stay overwritten.
            if (!StreamIO.Read(istr, out _version)) return false;
            // These thirteen values appear in every version, in this order.
            if (!StreamIO.Read(istr, out _jam_angle) ||
                !StreamIO.Read(istr, out _low_flying_fuel) ||
                !StreamIO.Read(istr, out _chaff_time) ||
                !StreamIO.Read(istr, out _horizon) ||
                !StreamIO.Read(istr, out _strafe_foot) ||
                !StreamIO.Read(istr, out _strafe_attrit) ||
                !StreamIO.Read(istr, out _sm_site_size) ||
                !StreamIO.Read(istr, out _aaa_site_size) ||
                !StreamIO.Read(istr, out _radar_site_size) ||
                !StreamIO.Read(istr, out _air_base_size) ||
                !StreamIO.Read(istr, out _command_node_size) ||
                !StreamIO.Read(istr, out _suppression_time) ||
                !StreamIO.Read(istr, out _ground_refuel[0]))
                return false;
            // Before version 4, each refuel and rearm value is a single number shared by both
            // entries; from version 4, a second value follows each first one. Example: a version 3
            // file with air refuel 120 sets both entries to 120.
            _ground_refuel[1] = _ground_refuel[0];
            if ((_version >= 4) && !StreamIO.Read(istr, out _ground_refuel[1])) return false;
            if (!StreamIO.Read(istr, out _air_refuel[0])) return false;
            _air_refuel[1] = _air_refuel[0];
            if ((_version >= 4) && !StreamIO.Read(istr, out _air_refuel[1])) return false;
            if (!StreamIO.Read(istr, out _rearm[0])) return false;
            _rearm[1] = _rearm[0];
            if ((_version >= 4) && !StreamIO.Read(istr, out _rearm[1])) return false;
            if (!StreamIO.Read(istr, out _sam_exclusion)) return false;
            // Two aircraft damage entries, six target damage values and two rescue entries, read
            // in every version.
            if (!StreamIO.Read(istr, out _aircraft_damage[0]) ||
                !StreamIO.Read(istr, out _aircraft_damage[1]) ||
                !StreamIO.Read(istr, out _target_damage) ||
                !StreamIO.Read(istr, out _sm_damage) ||
                !StreamIO.Read(istr, out _base_damage) ||
                !StreamIO.Read(istr, out _aaa_damage) ||
                !StreamIO.Read(istr, out _radar_damage) ||
                !StreamIO.Read(istr, out _command_damage) ||
                !StreamIO.Read(istr, out _rescue_points[0]) ||
                !StreamIO.Read(istr, out _rescue_points[1]))
                return false;
            // The take-off pair, mach speed and both recon values also appear in every version.
            if (!StreamIO.Read(istr, out _take_off[0]) ||
                !StreamIO.Read(istr, out _take_off[1]) ||
                !StreamIO.Read(istr, out _mach_speed))
                return false;
            if (!StreamIO.Read(istr, out _recon_pre) ||
                !StreamIO.Read(istr, out _recon_post))
                return false;
            // From here on, each group is read only when the file's version reaches the one that
            // added it.
            if ((_version >= 2) && !StreamIO.Read(istr, out _ext_stealth)) return false;
            if (_version >= 3)
            {
                if (!StreamIO.Read(istr, out _cyber_dis[0]) ||
                    !StreamIO.Read(istr, out _cyber_dis[1]) ||
                    !StreamIO.Read(istr, out _cyber_dur[0]) ||
                    !StreamIO.Read(istr, out _cyber_dur[1]))
                    return false;
            }
            double dum;
            // Version 5 added a value that is read and discarded, so the later fields stay in step
            // with the stream; it is not stored.
            if ((_version >= 5) && !StreamIO.Read(istr, out dum)) return false;
            // Stream order is not version order. In a version 7 file the EMP duration comes before
            // the capture pair from version 6, so in a version 6 file the capture pair follows the
            // discarded value directly.
            if ((_version >= 7) && !StreamIO.Read(istr, out _empulse_dur)) return false;
            if (_version >= 6)
            {
                if (!StreamIO.Read(istr, out _capture[0]) ||
                    !StreamIO.Read(istr, out _capture[1]))
                    return false;
            }
            // Stream order is naval, mech, foot, car, sub, then time compression, which differs
            // from the order of the field declarations.
            if (_version >= 7)
            {
                // movement speeds
                if (!StreamIO.Read(istr, out _naval_speed) ||
                    !StreamIO.Read(istr, out _mech_speed) ||
                    !StreamIO.Read(istr, out _foot_speed) ||
                    !StreamIO.Read(istr, out _car_speed) ||
                    !StreamIO.Read(istr, out _sub_speed) ||
                    !StreamIO.Read(istr, out _time_compression))
                    return false;
            }
            if ((_version >= 8))
            {
                if (!StreamIO.Read(istr, out _iff[0]) ||
                    !StreamIO.Read(istr, out _iff[1]))
                    return false;
            }
            // Versions 9, 10 and 11 each add one value: night, flight collision and EMP range, in
            // that order.
            if (_version >= 9)
                if (!StreamIO.Read(istr, out _night))
                    return false;
            if (_version >= 10)
                if (!StreamIO.Read(istr, out _flight_collision))
                    return false;
            if (_version >= 11)
                if (!StreamIO.Read(istr, out _emp_range))
                    return false;
            if (_version >= 12)
            {
                // The file lists clear, rough, forest and urban three times over. A failure in any
                // entry ends the read with the earlier entries already replaced.
                for (int i = 0; i < 3; ++i)
                    if (!StreamIO.Read(istr, out _clear_cost[i]) ||
                        !StreamIO.Read(istr, out _rough_cost[i]) ||
                        !StreamIO.Read(istr, out _forest_cost[i]) ||
                        !StreamIO.Read(istr, out _urban_cost[i]))
                        return false;
            }
            if (_version >= 13)
                if (!StreamIO.Read(istr, out _clear_mod) ||
                    !StreamIO.Read(istr, out _rough_mod) ||
                    !StreamIO.Read(istr, out _forest_mod) ||
                    !StreamIO.Read(istr, out _urban_mod) ||
                    !StreamIO.Read(istr, out _elevation_mod))
                    return false;
            // Version 14 adds the C3 failure pair, read as entry 0 then entry 1.
            if (_version >= 14)
                if (!StreamIO.Read(istr, out _c3_failure[0]) ||
                    !StreamIO.Read(istr, out _c3_failure[1]))
                    return false;

            // The nuclear lock is the newest field, read whenever the version is at least the
            // current format number; a higher version is accepted and read with the same layout.
            if (_version >= NewVersion)
                if (!StreamIO.Read(istr, out _nuclear_lock))
                    return false;

            return true;
        }
    }
}
