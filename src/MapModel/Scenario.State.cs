/*
 * Holds the live state of a scenario on top of the map it extends: the clock, options, per-side
 * arrays indexed by side value 0 or 1, and lists of counters, orders, shots, sites, targets and
 * other entities. The constructor allocates the four PTarget lists, resets everything through
 * Clear and then loads ordnance and aircraft data. Read first calls Clear, reads a version and a
 * header, then dispatches numbered record codes until a 0 code; Write emits the sections in a
 * fixed order, closed by a 0 line. Support routines move mobile sites, apply satcom changes and
 * UAV limits, estimate weapon effect, and refuel and rearm counters, all changing the shared
 * collections in place. Shots and orders refer to entities by their position in these lists, which
 * IndexOf recovers by reference identity.
 */
namespace MapModel {

    public partial class Scenario : Map {

        #region Constructor

        /// <summary>
        /// The 2 by 2 PTarget grid must be filled before Clear runs, because Clear calls Clear on
        /// each of the four lists and a null cell would throw a NullReferenceException.
        /// </summary>
        public Scenario(
            Clash.FileOpener file_open
        ) : base(file_open) {
            _status = true;
            // The array initializer creates only the grid of null references, so each cell gets
            // its own list here.
            _ptargets[0, 0] = new System.Collections.Generic.List<PTarget>();
            _ptargets[0, 1] = new System.Collections.Generic.List<PTarget>();
            _ptargets[1, 0] = new System.Collections.Generic.List<PTarget>();
            _ptargets[1, 1] = new System.Collections.Generic.List<PTarget>();
            Clear();
            ReadOrdnance();
            ReadAircraft();
        }

        #endregion Constructor

        #region Public Members

        /*
         * Accessor Functions
         */
        public bool Status {
            get {
                return _status;
            }
        }

        public int Version {
            get {
                return _version;
            }
        }

        /// <summary>
        /// OldVersion keeps the version number found in the last file read, while Version becomes
        /// NewVersion once Read succeeds, so a file in an older format still reports its source
        /// format here.
        /// </summary>
        public int OldVersion {
            get {
                return _old_version;
            }
        }

        public string Title {
            get {
                return _title;
            }
        }

        public int Iterator {
            get {
                return _iterator;
            }
        }

        public OB OrderOfBattle {
            get {
                return _oob;
            }
        }

        /*
         * Management Functions
         */
        public void Clear() {
            // Both version numbers start at NewVersion, so a scenario that was never read reports
            // the current format.
            _version = _old_version = NewVersion;
            _title = "";
            _map_file = _oob_file = _pdt_file = _ai_file = "";
            _options = 7u;
            _iterator = 0;
            _scene = 0;
            _ground = -1;
            _version = NewVersion;
            _current.Clear();
            // _end is computed after _current is cleared, so it lies 3600 units of Total() past
            // the reset date rather than past any earlier date.
            _end = _current.Total() + 3600;
            _elapsed = 0;
            _visibility = _visibility_end = 10;
            _roe[0] = _roe[1] = 0;
            _nuclear_timer[0] = _nuclear_timer[1] = 0;
            _wind = new WindVector(0, 0);
            _coverage = 0;
            // A value of -1 marks a side whose satcom capacity is unset: SatComVariations replaces
            // it rather than adding to it on the first change, and SatComLimitations skips such a
            // side.
            _satcom[0] = _satcom[1] = -1;
            _keep_airborne = false;
            _victory[0] = _victory[1] = _victory[2] = _victory[3] = 0;
            _ready_time[0] = new Date(1900, 1, 1, 0, 0, 0);
            _ready_time[1] = new Date(1900, 1, 1, 0, 0, 0);
            _auto_freq = _auto_next = 0;
            _auto_set = _auto_is = 0;
            _auto_save = "";
            _expire = _password = _speed_password = 0;
            _fixed_player = SideValue.XNoSide;
            _airborne_uav[0] = _airborne_uav[1] = 0;
            _counters.Clear();
            _orders.Clear();
            _shots.Clear();
            _targets.Clear();
            _has_rescue[0] = _has_rescue[1] = false;
            _clouds.Clear();
            _air_bases.Clear();
            _chaffing.Clear();
            _sm_sites.Clear();
            _radar_sites.Clear();
            _aaa_sites.Clear();
            _command_nodes.Clear();
            _zones.Clear();
            _generic.Clear();
            _arrivals.Clear();
            _drops.Clear();
            _drone_links.Clear();
            _satcom_vars.Clear();
            // The four lists are emptied, not reallocated, so this relies on the constructor
            // having created them first.
            _ptargets[0, 0].Clear();
            _ptargets[0, 1].Clear();
            _ptargets[1, 0].Clear();
            _ptargets[1, 1].Clear();
            _tasking.Clear();
            ClearPoints();
        }

        public string MapFile {
            get {
                return _map_file;
            }
        }

        public string OobFile {
            get {
                return _oob_file;
            }
        }

        public string PdtFile {
            get {
                return _pdt_file;
            }
        }

        public string AIFile {
            get {
                return _ai_file;
            }
        }

        /// <summary>
        /// Returns false in this class; being virtual, a derived class can report fog of war per
        /// side.
        /// </summary>
        public virtual bool IsFOW(SideValue side) {
            return false;
        }

        /// <summary>
        /// Always true here, so the host-only checks in SMSiteUpdateAppear and SatComLimitations
        /// never return early in this class.
        /// </summary>
        public bool IsHost {
            get {
                return true;
            }
        }

        public bool OtherControl(Counter counter) {
            return false;
        }

        public bool OtherControl(Shot shot) {
            return false;
        }

        public virtual bool IsAI(SideValue side) {
            return false;
        }

        /// <summary>
        /// Returns the live list, so callers that add or remove counters change the scenario
        /// directly and shift the indices used by orders and shots.
        /// </summary>
        public System.Collections.Generic.List<Counter> Counters {
            get {
                return _counters;
            }
        }

        public System.Collections.Generic.LinkedList<Order> Orders {
            get {
                return _orders;
            }
        }

        public System.Collections.Generic.List<GenericOrder> Generic {
            get {
                return _generic;
            }
        }

        public System.Collections.Generic.List<Shot> Shots {
            get {
                return _shots;
            }
        }

        public System.Collections.Generic.List<DroneLink> DroneLinks {
            get {
                return _drone_links;
            }
        }

        public System.Collections.Generic.List<SatcomVar> SatcomVars {
            get {
                return _satcom_vars;
            }
        }

        public System.Collections.Generic.List<Target> Targets {
            get {
                return _targets;
            }
        }

        public WindVector Wind {
            get {
                return _wind;
            }
        }

        public System.Collections.Generic.List<Cloud> Clouds {
            get {
                return _clouds;
            }
        }

        public System.Collections.Generic.LinkedList<Chaff> Chaffing {
            get {
                return _chaffing;
            }
        }

        public System.Collections.Generic.List<AirBase> AirBases {
            get {
                return _air_bases;
            }
            // The setter replaces the list object; code still holding the previous list keeps the
            // old contents.
            set {
                _air_bases = value;
            }
        }

        public System.Collections.Generic.List<SMSite> SMSites {
            get {
                return _sm_sites;
            }
            set {
                _sm_sites = value;
            }
        }

        public System.Collections.Generic.List<RadarSite> RadarSites {
            get {
                return _radar_sites;
            }
            set {
                _radar_sites = value;
            }
        }

        public System.Collections.Generic.List<CommandNode> CommandNodes {
            get {
                return _command_nodes;
            }
            set {
                _command_nodes = value;
            }
        }

        public System.Collections.Generic.List<AAASite> AAASites {
            get {
                return _aaa_sites;
            }
            set {
                _aaa_sites = value;
            }
        }

        public System.Collections.Generic.List<Arrival> Arrivals {
            get {
                return _arrivals;
            }
            set {
                _arrivals = value;
            }
        }

        /// <summary>
        /// True if any bit of the mask is set, not all of them: with _auto_set 0101 and mask 0110
        /// the AND is 0100, so the result is true.
        /// </summary>
        public bool HasAutoSet(uint auto_set) {
            return ((_auto_set & auto_set) != 0);
        }

        public void AddAutoSet(uint auto_set) {
            _auto_set |= auto_set;
        }

        /// <summary>
        /// Clears only the given bits: 0111 with mask 0010 leaves 0101.
        /// </summary>
        public void DelAutoSet(uint auto_set) {
            _auto_set &= ~auto_set;
        }

        /// <summary>
        /// Same any-bit test as HasAutoSet, applied to the separate _auto_is mask.
        /// </summary>
        public bool HasAutoIs(uint auto_is) {
            return ((_auto_is & auto_is) != 0);
        }

        public void AddAutoIs(uint auto_is) {
            _auto_is |= auto_is;
        }

        public void DelAutoIs(uint auto_is) {
            _auto_is &= ~auto_is;
        }

        /// <summary>
        /// The getter returns the array itself, so writes through it change this scenario's ROE;
        /// the setter swaps in a new array, which must keep length 2 for the side-indexed methods.
        /// </summary>
        public uint[] ROE {
            get {
                return _roe;
            }
            set {
                _roe = value;
            }
        }

        /// <summary>
        /// The side must convert to 0 or 1 because the array has length 2; any other value throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void DelROE(uint roe, SideValue side) {
            _roe[(int) side] &= ~roe;
        }

        public bool HasROE(uint roe, SideValue side) {
            return ((_roe[(int) side] & roe) != 0);
        }

        /// <summary>
        /// True when either side has any ROE bit set.
        /// </summary>
        public bool HasROE() {
            return (_roe[0] != 0) || (_roe[1] != 0);
        }

        public int Scene {
            get {
                return _scene;
            }
            set {
                _scene = value;
            }
        }

        /// <summary>
        /// Visibility at or below the night threshold in _pdata counts as night, so equal values
        /// are night.
        /// </summary>
        public bool IsNight() {
            return (Visibility <= _pdata.Night);
        }

        /*
         * Reading and Writing
         */
        public bool New(System.IO.TextReader istr) {
            // If Read fails, false is returned at once and the scenario keeps whatever Read had
            // loaded before the failure; only after a successful read do the follow-up setup calls
            // run, in this order, and _options is set back to 7.
            if (!Read(istr)) {
                return false;
            }
            InitClouds();
            DeltaTargets();
            DeltaSMSites();
            MakeDrones();
            ClearArrivals();
            TargetHide();
            SMSiteHide();
            AllSpottedUpdate(1);
            AllCommandUpdate(1);
            _options = 7u;
            return true;
        }

        public bool Read(System.IO.TextReader istr) {
            // Clear runs before anything is read, so a failed read never mixes new records with
            // the previous scenario.
            System.Console.WriteLine("Scenario.Read");
            Clear();
            // A missing version number or one newer than NewVersion rejects the file; older
            // versions are accepted and recorded in _old_version.
            if (!Clash.StreamIO.Read(istr, out _version) || _version > NewVersion) {
                return false;
            }
            _old_version = _version;
            // Skips the rest of the version line so the header starts on a fresh line.
            istr.ReadLine();
            if (!ReadHeader(istr)) {
                return false;
            }
            // Each record is an integer code followed by its data, and code 0 ends the list. Any
            // code without a case, such as 11, 16 or 18, logs a message and fails the whole read.
            // For example, codes 1, 1, 2, 0 read two counters and one order, then stop.
            bool done = false;
            while (!done) {
                int code;
                if (!Clash.StreamIO.Read(istr, out code)) {
                    return false;
                }
                bool success;
                switch (code) {
                case 0:
                    success = true;
                    done = true;
                    break;
                case 1:
                    success = ReadCounter(istr);
                    break;
                case 2:
                    success = ReadOrder(istr);
                    break;
                case 3:
                    success = ReadAirBase(istr);
                    break;
                case 4:
                    success = ReadShot(istr);
                    break;
                case 5:
                    success = ReadTarget(istr);
                    break;
                case 6:
                    success = ReadSMSite(istr);
                    break;
                case 7:
                    success = ReadRadarSite(istr);
                    break;
                case 8:
                    success = ReadAAASite(istr);
                    break;
                case 9:
                    success = ReadChaff(istr);
                    break;
                case 10:
                    success = ReadDrop(istr);
                    break;
                case 12:
                    success = ReadFlyZone(istr);
                    break;
                case 13:
                    success = ReadCommandNode(istr);
                    break;
                case 14:
                    success = ReadGeneric(istr);
                    break;
                case 15:
                    success = ReadArrival(istr);
                    break;
                case 17:
                    success = ReadPTarget(istr, true);
                    break;
                case 19:
                    success = ReadDroneLink(istr);
                    break;
                case 22:
                    success = ReadCloud(istr);
                    break;
                case 24:
                    success = ReadSatcomVar(istr);
                    break;
                case 34:
                    success = ReadTasking(istr);
                    break;
                default:
                    System.Console.WriteLine("Unprocessed code {0}", code);
                    return false;
                }
                // A record reader that reports failure aborts the read, leaving the records read
                // so far in place.
                if (!success) {
                    return false;
                }
            }
            // Skips the rest of the terminator line before the trailing sections.
            istr.ReadLine();
            // AI parameters are read only from files of version 48 or later, and the score list
            // only from files at NewVersion; older files end after the record list.
            if (_version >= 48) {
                ReadAIParameters(istr);
            }
            if (_version >= NewVersion) {
                ReadScoreList(istr);
            }
            // After a successful read the in-memory version becomes NewVersion, so a later Write
            // produces the current format while OldVersion still holds the source version.
            _version = NewVersion;
            System.Console.WriteLine("Successful Scenario.Read");
            return true;
        }

        /// <summary>
        /// Always writes NewVersion, then the header, the record sections, a 0 terminator line, the
        /// AI parameters and the score list, matching what Read expects for a current-version file.
        /// Read dispatches on each record's code rather than its position, so the section order
        /// here need not follow code numbers. Returns true in every case.
        /// </summary>
        public bool Write(System.IO.TextWriter ostr) {
            ostr.WriteLine(NewVersion);
            WriteHeader(ostr);
            WriteDroneLinks(ostr);
            WriteCounters(ostr);
            WriteOrders(ostr);
            WriteAirBases(ostr);
            WriteShots(ostr);
            WriteTargets(ostr);
            WriteSMSites(ostr);
            WriteRadarSites(ostr);
            WriteAAASites(ostr);
            WriteChaff(ostr);
            WriteDrops(ostr);
            WriteFlyZones(ostr);
            WriteCommandNodes(ostr);
            WriteGenerics(ostr);
            WriteArrivals(ostr);
            WritePTargets(ostr, true);
            WriteClouds(ostr);
            WriteSatcomVars(ostr);
            WriteTasking(ostr);
            ostr.WriteLine("0");
            WriteAIParameters(ostr);
            WriteScoreList(ostr);
            System.Console.WriteLine("Successful Scenario.Write");
            return true;
        }

        /*
         * Search Functions
         */
        public override bool Quantum(ref Coordinate coor, double quant) {
            // Snaps coor to a counter, air base or SM site within quant. Each helper receives the
            // query point, coor by reference to overwrite, and the best distance so far, which
            // starts at quant, so a later helper can only replace an earlier match that is farther
            // away. The result is true only when nearest has dropped strictly below quant.
            double nearest = quant;
            Coordinate point = coor;
            QuantumCounter(point, ref coor, ref nearest);
            QuantumAirBase(point, ref coor, ref nearest);
            QuantumSMSite(point, ref coor, ref nearest);
            return nearest < quant;
        }

        /// <summary>
        /// Among visible counters within min_distance of coor, returns the closest one that comes
        /// before selected in list order, shrinking min_distance with each better match; if there
        /// is none, returns the last in-range counter seen. Example with min_distance 5 and
        /// selected S at range 1 first, then B at range 2: S sets passed_selected, B becomes last,
        /// found stays null, so B is returned. With A at range 3 placed before S, A is returned
        /// instead. With selected null this gives the closest counter, a later one winning a tie.
        /// </summary>
        public Counter FindCounter(Counter selected, double min_distance, Coordinate coor) {
            Counter found = null;
            Counter last = null;
            bool passed_selected = false;
            foreach (Counter counter in _counters) {
                if (VisibleFlight(counter)) {
                    double range = Coordinate.Range(counter.Coor, coor);
                    if (range <= min_distance) {
                        last = counter;
                        if (object.ReferenceEquals(counter, selected)) {
                            passed_selected = true;
                        } else if (!passed_selected) {
                            found = counter;
                            min_distance = range;
                        }
                    }
                }
            }
            return (found == null) ? last : found;
        }

        /// <summary>
        /// Linear scan by reference identity, returning -1 when the counter is not in the list; the
        /// overloads below repeat this for each entity list. Since shots and orders store these
        /// positions, removing an earlier element shifts them.
        /// </summary>
        public int IndexOf(Counter counter) {
            int index = 0;
            foreach (Counter item in _counters) {
                if (object.ReferenceEquals(counter, item)) {
                    return index;
                }
                ++index;
            }
            return -1;
        }

        public int IndexOf(AirBase air_base) {
            int index = 0;
            foreach (AirBase item in _air_bases) {
                if (object.ReferenceEquals(air_base, item)) {
                    return index;
                }
                ++index;
            }
            return -1;
        }

        public int IndexOf(SMSite sm_site) {
            int index = 0;
            foreach (SMSite item in _sm_sites) {
                if (object.ReferenceEquals(sm_site, item)) {
                    return index;
                }
                ++index;
            }
            return -1;
        }

        public int IndexOf(CommandNode command_node) {
            int index = 0;
            foreach (CommandNode item in _command_nodes) {
                if (object.ReferenceEquals(command_node, item)) {
                    return index;
                }
                ++index;
            }
            return -1;
        }

        public int IndexOf(RadarSite radar_site) {
            int index = 0;
            foreach (RadarSite item in _radar_sites) {
                if (object.ReferenceEquals(item, radar_site)) {
                    return index;
                }
                ++index;
            }
            return -1;
        }

        public int IndexOf(Target target) {
            int index = 0;
            foreach (Target item in _targets) {
                if (object.ReferenceEquals(item, target)) {
                    return index;
                }
                ++index;
            }
            return -1;
        }

        public int IndexOf(AAASite aaa_site) {
            int index = 0;
            foreach (AAASite item in _aaa_sites) {
                if (object.ReferenceEquals(item, aaa_site)) {
                    return index;
                }
                ++index;
            }
            return -1;
        }

        public int IndexOf(Shot shot) {
            int index = 0;
            foreach (Shot item in _shots) {
                if (object.ReferenceEquals(item, shot)) {
                    return index;
                }
                ++index;
            }
            return -1;
        }

        /*
         * Order Functions
         */
        public void AddOrder(Order order, bool immediate, bool chain = true) {
            // order.Aircraft is the counter's index in Counters. Orders for counters with the
            // given flags, satellite aircraft, or aircraft flagged with no control return without
            // any change. Any exception inside the block, such as an index out of range, is caught
            // and discarded, and steps already done stay done.
            int index = order.Aircraft;
            try {
                Counter counter = Counters[index];
                Aircraft aircraft = counter.Unit.Base;
                if (counter.HasFlag(8388610u) || aircraft.IsSatellite() ||
                    counter.HasFlag(Counter.XIsCYDIS1) || aircraft.HasFlag(Aircraft.XNoControl)) {
                    return;
                }
                // An immediate order first removes every queued order for the same aircraft, so it
                // replaces rather than follows them.
                if (immediate) {
                    ClearOrders(index);
                }
                CheckPreviousOrders(counter, index, order);
                // Follow orders are placed through InsertFollow rather than appended; passing
                // chain false skips both EstablishFollow and CheckFollow.
                if (order.Type == OrderValue.XFollowOrder) {
                    InsertFollow(order);
                    if (chain) {
                        EstablishFollow(order);
                    }
                } else {
                    Orders.AddLast(order);
                }
                if (chain) {
                    CheckFollow(order, immediate);
                }
            } catch {
            }
        }

        /// <summary>
        /// Removes every order whose Aircraft equals index, across the whole list.
        /// </summary>
        public void ClearOrders(int index) {
            System.Collections.Generic.LinkedListNode<Order> next;
            for (System.Collections.Generic.LinkedListNode<Order> node = _orders.First;
                 node != null; node = next) {
                // Next is saved before the removal, because a node removed from a LinkedList
                // reports Next as null, which would end the loop after the first removal.
                next = node.Next;
                if (node.Value.Aircraft == index) {
                    _orders.Remove(node);
                }
            }
        }

        #endregion Public Members

        #region Data Members

        /// <summary>
        /// The scenario clock: Clear resets it in place, SatComVariations compares scheduled
        /// changes against it, and _end is derived from it.
        /// </summary>
        private Date _current = new Date(1900, 1, 1, 0, 0, 0);

        /// <summary>
        /// Per-side rule-of-engagement bit masks, indexed by side 0 or 1.
        /// </summary>
        private uint[] _roe = new uint[2];

        private double[] _nuclear_timer = new double[2];

        /// <summary>
        /// Per-side satcom capacity, with -1 meaning unset; SatComVariations changes it and
        /// SatComLimitations enforces it.
        /// </summary>
        private int[] _satcom = new int[2];

        private int[] _victory = new int[4];

        private Date[] _ready_time = new Date[2];

        /// <summary>
        /// Loss and point tallies share the shape 2 by 4, the first index being a side.
        /// </summary>
        private int[,] _lossesAS = new int[2, 4];

        private int[,] _lossesSS = new int[2, 4];

        private int[,] _lossesSA = new int[2, 4];

        private int[,] _lossesAA = new int[2, 4];

        private int[,] _lossesF = new int[2, 4];

        private int[,] _lossesN = new int[2, 4];

        private int[,] _points = new int[2, 4];

        private int[,] _pointsN = new int[2, 4];

        private int[] _recon = new int[2];

        private int[] _rescue = new int[2];

        private int[] _lossesC = new int[2];

        private int[] _pointsC = new int[2];

        private int[] _fz_points = new int[2];

        /// <summary>
        /// Per-side count of airborne UAVs; ToOutOfCom lowers it by one for each UAV it sends out
        /// of communication.
        /// </summary>
        private int[] _airborne_uav = new int[2];

        private System.Collections.Generic.List<Counter> _counters = new System.Collections.Generic.List<Counter>();

        /// <summary>
        /// A LinkedList so ClearOrders and CheckRefuel can remove nodes in place while walking it.
        /// </summary>
        private System.Collections.Generic.LinkedList<Order> _orders = new System.Collections.Generic.LinkedList<Order>();

        private System.Collections.Generic.List<Shot> _shots = new System.Collections.Generic.List<Shot>();

        private System.Collections.Generic.List<Cloud> _clouds = new System.Collections.Generic.List<Cloud>();

        private System.Collections.Generic.List<AirBase> _air_bases = new System.Collections.Generic.List<AirBase>();

        private System.Collections.Generic.List<Target> _targets = new System.Collections.Generic.List<Target>();

        private System.Collections.Generic.LinkedList<Chaff> _chaffing = new System.Collections.Generic.LinkedList<Chaff>();

        private System.Collections.Generic.List<SMSite> _sm_sites = new System.Collections.Generic.List<SMSite>();

        private System.Collections.Generic.List<AAASite> _aaa_sites = new System.Collections.Generic.List<AAASite>();

        private System.Collections.Generic.List<CommandNode> _command_nodes = new System.Collections.Generic.List<CommandNode>();

        private System.Collections.Generic.List<RadarSite> _radar_sites = new System.Collections.Generic.List<RadarSite>();

        /// <summary>
        /// Only the 2 by 2 grid is created here; the constructor fills each cell with a list.
        /// </summary>
        private System.Collections.Generic.List<PTarget>[,] _ptargets = new System.Collections.Generic.List<PTarget>[2, 2];

        private System.Collections.Generic.List<FlyZone> _zones = new System.Collections.Generic.List<FlyZone>();

        private System.Collections.Generic.List<GenericOrder> _generic = new System.Collections.Generic.List<GenericOrder>();

        private System.Collections.Generic.List<Arrival> _arrivals = new System.Collections.Generic.List<Arrival>();

        private System.Collections.Generic.LinkedList<Drop> _drops = new System.Collections.Generic.LinkedList<Drop>();

        private System.Collections.Generic.List<DroneLink> _drone_links = new System.Collections.Generic.List<DroneLink>();

        private System.Collections.Generic.List<SatcomVar> _satcom_vars = new System.Collections.Generic.List<SatcomVar>();

        private bool[] _has_rescue = new bool[2];

        private OB _oob = new OB();

        /// <summary>
        /// Per-side rates for air and ground refuel and rearming, and the night visibility
        /// threshold.
        /// </summary>
        protected PData _pdata = new PData();

        /// <summary>
        /// TaskingOf searches this list by Flight.
        /// </summary>
        protected System.Collections.Generic.List<MissionBox> _tasking = new System.Collections.Generic.List<MissionBox>();

        #endregion Data Members

        #region Support Functions

        /// <summary>
        /// Randomly reveals a hidden site and randomly removes a visible one over a step of length
        /// delta. AppearStart, AppearEnd and Duration are multiplied by 60 before being compared
        /// with delta and _elapsed. With no AppearEnd the reveal chance is 0.5*delta/period:
        /// AppearStart 10 gives period 600, so delta 30 gives 0.025.
        /// </summary>
        private void SMSiteUpdateAppear(double delta, SMSite sm_site) {
            if (!IsHost) {
                return;
            }
            if ((sm_site.HasFlag(SMSite.XSMNotThere)) &&
                (sm_site.AppearStart != 0)) {
                double period = 60 * sm_site.AppearStart;
                double probability = 0.5 * delta / period;
                // With an AppearEnd, no reveal can happen before the start period has elapsed,
                // reveal is certain once the end is reached, and between them the chance is delta
                // over the time left, rising as the end nears: AppearEnd 20 and _elapsed 900 leave
                // 300, so delta 30 gives 0.1.
                if (sm_site.AppearEnd != 0) {
                    double period2 = 60 * sm_site.AppearEnd - _elapsed;
                    if (_elapsed < period) {
                        probability = 0;
                    } else if (period2 <= 0) {
                        probability = 1;
                    } else {
                        probability = delta / period2;
                    }
                }
                // The site is revealed when Misc.Randomm() falls below the computed probability,
                // so 0 never reveals it.
                if (Misc.Randomm() < probability) {
                    sm_site.DelFlag(SMSite.XSMNotThere);
                }
            }
            // Unless HasFlag reports the given mask, a nonzero Duration gives a chance of
            // 0.5*delta/(60*Duration) per step of marking the site disappeared; Duration 0 skips
            // this.
            if ((!sm_site.HasFlag(3145728u)) &&
                (sm_site.Duration != 0)) {
                double period = 60 * sm_site.Duration;
                double probability = 0.5 * delta / period;
                if (Misc.Randomm() < probability) {
                    sm_site.AddFlag(SMSite.XSMDisappeared);
                }
            }
        }

        /// <summary>
        /// Direction -1 means the site does not move. Speed is the mobile missile maximum scaled by
        /// Status as a percentage, so Status 50 halves it. A move that would cross between water
        /// and land, or end exactly on another site's coordinate, is dropped rather than shortened.
        /// </summary>
        private void SMSiteUpdatePosition(double delta, SMSite sm_site) {
            double direction = sm_site.Direction;
            if (direction != -1) {
                double speed = MaxSpeed(AssetValue.XMobileMissileAsset) * sm_site.Status / 100;
                Coordinate new_coor = Misc.UpdatePosition(sm_site.Coor, direction, speed, delta);
                bool old_water = Area(sm_site.Coor) == AreaValue.XWaterArea;
                bool new_water = Area(new_coor) == AreaValue.XWaterArea;
                if (old_water == new_water) {
                    if (!IsColocated(new_coor)) {
                        if (VisibleSM(sm_site)) {
                            // Attack orders are retargeted only for a visible site, while cyber
                            // counters always follow it.
                            UpdateAttackOrders(sm_site.Coor, new_coor);
                        }
                        // These calls run before Coor is overwritten because they match on the old
                        // position.
                        UpdateCyberOrders(sm_site.Coor, new_coor);
                        sm_site.Coor = new_coor;
                    }
                }
            }
        }

        /// <summary>
        /// Same movement rules as SMSiteUpdatePosition, using VisibleRadarSite to decide whether
        /// attack orders follow.
        /// </summary>
        private void RadarSiteUpdatePosition(double delta, RadarSite radar_site) {
            double direction = radar_site.Direction;
            if (direction != -1) {
                double speed = MaxSpeed(AssetValue.XMobileMissileAsset) * radar_site.Status / 100;
                Coordinate new_coor = Misc.UpdatePosition(radar_site.Coor, direction, speed, delta);
                bool old_water = Area(radar_site.Coor) == AreaValue.XWaterArea;
                bool new_water = Area(new_coor) == AreaValue.XWaterArea;
                if (old_water == new_water) {
                    if (!IsColocated(new_coor)) {
                        if (VisibleRadarSite(radar_site)) {
                            UpdateAttackOrders(radar_site.Coor, new_coor);
                        }
                        UpdateCyberOrders(radar_site.Coor, new_coor);
                        radar_site.Coor = new_coor;
                    }
                }
            }
        }

        /// <summary>
        /// Same movement rules as SMSiteUpdatePosition, using VisibleCommandNode to decide whether
        /// attack orders follow.
        /// </summary>
        private void CommandNodeUpdatePosition(double delta, CommandNode command_node) {
            double direction = command_node.Direction;
            if (direction != -1) {
                double speed = MaxSpeed(AssetValue.XMobileMissileAsset) * command_node.Status / 100;
                Coordinate new_coor = Misc.UpdatePosition(command_node.Coor, direction, speed, delta);
                bool old_water = Area(command_node.Coor) == AreaValue.XWaterArea;
                bool new_water = Area(new_coor) == AreaValue.XWaterArea;
                if (old_water == new_water) {
                    if (!IsColocated(new_coor)) {
                        if (VisibleCommandNode(command_node)) {
                            UpdateAttackOrders(command_node.Coor, new_coor);
                        }
                        UpdateCyberOrders(command_node.Coor, new_coor);
                        command_node.Coor = new_coor;
                    }
                }
            }
        }

        /// <summary>
        /// Checks targets, air bases, SM sites, command nodes and AAA sites using the == operator
        /// of Coordinate, with no distance tolerance.
        /// </summary>
        private bool IsColocated(Coordinate new_coor) {
            return IsTargetColocated(new_coor) ||
                IsBaseColocated(new_coor) ||
                IsSiteColocated(new_coor) ||
                IsNodeColocated(new_coor) ||
                IsAAAColocated(new_coor);
        }

        private bool IsTargetColocated(Coordinate new_coor) {
            foreach (Target target in Targets) {
                if (target.Coor == new_coor) {
                    return true;
                }
            }
            return false;
        }

        private bool IsBaseColocated(Coordinate new_coor) {
            foreach (AirBase air_base in AirBases) {
                if (air_base.Coor == new_coor) {
                    return true;
                }
            }
            return false;
        }

        private bool IsSiteColocated(Coordinate new_coor) {
            foreach (SMSite sm_site in SMSites) {
                if (sm_site.Coor == new_coor) {
                    return true;
                }
            }
            return false;
        }

        private bool IsNodeColocated(Coordinate new_coor) {
            foreach (CommandNode command_node in CommandNodes) {
                if (command_node.Coor == new_coor) {
                    return true;
                }
            }
            return false;
        }

        private bool IsAAAColocated(Coordinate new_coor) {
            foreach (AAASite aaa_site in AAASites) {
                if (aaa_site.Coor == new_coor) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Attack and land orders whose destination lies within 0.001 of the old position are moved
        /// to the new one.
        /// </summary>
        private void UpdateAttackOrders(Coordinate coor, Coordinate new_coor) {
            foreach (Order order in Orders) {
                if ((order.Type == OrderValue.XAttackOrder) ||
                    (order.Type == OrderValue.XLandOrder)) {
                    if (Coordinate.Range(order.To, coor) <= 0.001) {
                        order.To = new_coor;
                    }
                }
            }
        }

        /// <summary>
        /// Cyber counters within 0.001 of the old position move with the site.
        /// </summary>
        private void UpdateCyberOrders(Coordinate coor, Coordinate new_coor) {
            foreach (Counter counter in Counters) {
                if (counter.Unit.Base.IsCyber() &&
                    Coordinate.Range(counter.Coor, coor) <= 0.001) {
                    counter.Coor = new_coor;
                }
            }
        }

        /*
         * Functions on satcom
         */
        private void SatComUpdate()
        {
            // Scheduled changes run before limits are enforced, so a capacity drop due now grounds
            // excess UAVs in the same update.
            SatComVariations();
            SatComLimitations();
        }

        private void SatComVariations() {
            // The index advances only when an item is kept, because RemoveAt shifts the later
            // items down into position i.
            for (int i = 0; i < _satcom_vars.Count; ) {
                SatcomVar satcom_var = _satcom_vars[i];
                if (satcom_var.When <= _current) {
                    SideValue side = satcom_var.Side;
                    // An unset capacity takes the delta itself, later deltas add to it, and
                    // negative results clamp to 0: unset plus 3 gives 3, then minus 5 gives -2,
                    // clamped to 0.
                    if (_satcom[(int) side] == -1) {
                        _satcom[(int) side] = satcom_var.Delta;
                    } else {
                        _satcom[(int) side] += satcom_var.Delta;
                    }
                    if (_satcom[(int) side] < 0) {
                        _satcom[(int) side] = 0;
                    }
                    _satcom_vars.RemoveAt(i);
                } else {
                    ++i;
                }
            }
        }

        /// <summary>
        /// For each side with a capacity set, sends airborne UAVs out of communication while the
        /// count exceeds capacity. The loop stops when no UAV is picked or the picked one is
        /// already out of communication, so it cannot spin forever.
        /// </summary>
        private void SatComLimitations() {
            if (!IsHost) {
                return;
            }
            for (int i = 0; i < 2; ++i) {
                SideValue side = (SideValue) i;
                if (Satcom(side) != -1) {
                    while (AirborneUAV(side) > Satcom(side)) {
                        Counter counter = PickAirborneUAV(side);
                        if (counter == null) {
                            break;
                        }
                        if (!ToOutOfCom(counter)) {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the last matching counter for which selection.Select() returned true, or null
        /// when none of the side's airborne UAVs was chosen.
        /// </summary>
        private Counter PickAirborneUAV(SideValue side) {
            Counter pick = null;
            Clash.Selection selection = new Clash.Selection();
            foreach (Counter counter in Counters) {
                if (counter.Unit.Side == side && 
                    Counter.IsAirborneUAV(counter) && 
                    selection.Select()) {
                    pick = counter;
                }
            }
            return pick;
        }

        /// <summary>
        /// Acts once per counter: if the counter is already out of communication, it returns false
        /// and changes nothing; otherwise the side's airborne count drops by one, the flag is added
        /// and the counter returns to base.
        /// </summary>
        private bool ToOutOfCom(Counter counter) {
            SideValue side = counter.Unit.Side;
            if (!counter.HasXFlag(Counter.XXOutOfCom)) {
                --_airborne_uav[(int) side];
                counter.AddXFlag(Counter.XXOutOfCom);
                ReturnToBase(counter);
                return true;
            }
            return false;
        }

        /*
         * Ordnance Estimation
         */
        private int Estimate(
            Counter counter,
            double size,
            int status,
            bool is_hard,
            bool is_area,
            ref bool has_collateral
        ) {
            // Gives the share of the target that the active weapon would destroy, as a percentage
            // of size, and sets has_collateral when the footprint only partly covers the target or
            // exceeds it. has_collateral is only ever set to true here, never reset, so callers
            // start it as false. Cargo loads estimate 0.
            int active = counter.Active;
            Ordnance ordnance = counter.CurrentLoad()[active].Weapon;
            if (ordnance.Type == OrdnanceValue.XCargoLoad) {
                return 0;
            }
            ProfileValue profile = Ordnance.DefaultProfile(ordnance);
            int amount = counter.Count[active];
            // A count of -1 is taken as one round. Weapons with a MaxRange are capped at the
            // counter's Number, anti-radiation weapons count as one, and timed weapons count as
            // Number, each later rule overriding the earlier ones.
            int number = (amount == -1) ? 1 : amount;
            if ((ordnance.MaxRange != 0) && (number > counter.Number)) {
                number = counter.Number;
            }
            if (ordnance.HasFlag(Ordnance.XAntiRadiation)) {
                number = 1;
            }
            if (ordnance.IsTimed()) {
                number = counter.Number;
            }
            // size1 is the weapon footprint and size2 the target size scaled by status percent:
            // size 200 at status 50 gives 100, and a footprint of 400 gives coverage 0.25. A
            // footprint of zero or less counts as full coverage, and coverage is capped at 1.
            double size1 = Footprint(counter, ordnance, number, profile);
            double size2 = size * status / 100;
            double area_coverage = (size1 <= 0) ? 1 : size2 / size1;
            if (area_coverage > 1) {
                area_coverage = 1;
            }
            double attrit = Attrition(counter, ordnance, is_hard, is_area, profile, counter.FlyingNOE());
            // Example: number 4, coverage 0.25 and attrition 0.5 give result 0.5; with size 200,
            // 100*0.5/200 truncates to 0 and is raised to 1 because result is nonzero. A size of 0
            // yields 100.
            double result = number * area_coverage * attrit;
            int estimate = (size == 0) ? 100 : (int) (100 * result / size);
            if (estimate == 0 && result != 0) {
                estimate = 1;
            }
            if (area_coverage < 1 || size1 > size) {
                has_collateral = true;
            }
            return estimate;
        }

        /*
         * support functions for Update
         */
        protected void MakeShot(Shot shot, SMSite sm_site,
                int target, IndexValue index) {
            // Fills the shot from the site: Shooter is the site's index in SMSites, or -1 if the
            // site is not in the list. One round is taken from the site's Number, and a nonzero
            // weapon Delay is copied to the site before NewShot registers the shot.
            Ordnance ordnance = sm_site.Weapon;
            shot.SetIncrement();
            
            //set shot type etc
            shot.Shooter = IndexOf(sm_site);
            shot.ShooterIndex = IndexValue.XSMSiteIndex;
            shot.Coor = sm_site.Coor;
            shot.SetWeapon(sm_site.Weapon);
            shot.Number = 1;
            sm_site.Number -= 1;
            shot.Target = target;
            shot.TargetIndex = index;

            if ((ordnance != null) && (ordnance.Delay != 0)) {
                sm_site.Delay = ordnance.Delay;
            }
            NewShot(shot);
        }

        /*
         * Refueling and Rearming Functions
         */
        private void CheckRefuel(Counter counter, Counter tanker,
            double delta, System.Collections.Generic.LinkedListNode<Order> node) {
            // Moves fuel from a tanker to the receiving counter over delta. Once the tanker is dry
            // or the receiver full, the refuel order node is removed if another order follows, and
            // a counter below cruise speed is set back to cruise speed.
            UnitItem receiver = counter.Unit;
            UnitItem giver = tanker.Unit;
            SideValue side = giver.Side;
            if (CanRefuel(counter, tanker)) {
                if (tanker.HasTankerFuel() && counter.Fuel < counter.MaximumFuel()) {
                    // The per-side rate from _pdata is divided by 60, scaled by the mean training
                    // modifier of both units, and by the tanker to receiver ratio when there are
                    // fewer tankers. Example: a rate of 600 gives 10, modifiers 1.0 and 0.8 give
                    // 9, and 2 tankers for 4 receivers give 4.5 per unit of delta.
                    double refueling = _pdata.AirRefuel[(int) side] / 60;
                    double r_train = Item.TrainingMod(receiver.Training);
                    double g_train = Item.TrainingMod(giver.Training);
                    refueling *= (r_train + g_train) / 2;
                    if (tanker.Number < counter.Number) {
                        refueling *= (double) tanker.Number / counter.Number;
                    }
                    double amount = refueling * delta;
                    // Clamps the transfer so the receiver ends exactly at maximum fuel.
                    if ((counter.Fuel + amount) > counter.MaximumFuel()) {
                        amount = counter.MaximumFuel() - counter.Fuel;
                    }
                    Misc.XFuelRefueled[(int) side] += amount;

                    counter.Fuel += amount;
                    counter.DelFlag(Counter.XBingo);
                    counter.DelXFlag(Counter.XXBingo);
                    counter.AddFlag(Counter.XIsRefueling);
                    // The bingo flags are cleared before CheckBingo runs, so it judges the new
                    // fuel level rather than a stale flag.
                    CheckBingo(counter);

                    // The tanker pays per receiver aircraft: 4.5 to each of 4 receivers from 2
                    // tankers costs 4.5*4/2 = 9.
                    double tanker_amount = amount * counter.Number / tanker.Number;
                    tanker.UseTankerFuel(tanker_amount);
                    tanker.AddFlag(Counter.XHasRefueled);
                }
                if ((!tanker.HasTankerFuel()) ||
                    (counter.Fuel == counter.MaximumFuel())) {
                    // The node is removed only when NextOrder returns an order, so a refuel order
                    // that is the counter's last stays in the list.
                    if (NextOrder(counter, node) != null) {
                        _orders.Remove(node);
                        if (counter.Speed < counter.CruiseSpeed) {
                            counter.SetSpeed(counter.CruiseSpeed);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ground refuel applies only to a counter in a hangar, not crashed and not full. A base
        /// found within 0.001 with Fuel 0 blocks refueling; the rate is the per-side ground rate
        /// over 60, scaled by training and halved on a carrier. A base with negative Fuel is never
        /// drawn down, and a positive one loses at most what it holds.
        /// </summary>
        private void CheckRefuel(Counter counter, double delta) {
            UnitItem receiver = counter.Unit;
            SideValue side = receiver.Side;
            
            if (counter.HasFlag(Counter.XInHangar) &&
                    (!counter.HasFlag(Counter.XCrashed)) &&
                    counter.Fuel < counter.MaximumFuel()) {
                double epsilon = 0.001;
                AirBase to_air_base = FindAirBase(counter.Coor, ref epsilon);
                if ((to_air_base != null) && (to_air_base.Fuel == 0)) {
                    return;
                }
                double refueling = _pdata.GroundRefuel[(int) side] / 60;
                double r_train = Item.TrainingMod(receiver.Training);
                refueling *= r_train;
                if (counter.HasFlag(Counter.XOnCarrier)) {
                    refueling /= 2;
                }
                double amount = refueling * delta;
                if ((counter.Fuel + amount) > counter.MaximumFuel()) {
                    amount = counter.MaximumFuel() - counter.Fuel;
                }
                counter.Fuel += amount;
                if (to_air_base != null && to_air_base.Fuel >= 0) {
                    if (amount > to_air_base.Fuel) {
                        amount = to_air_base.Fuel;
                    }
                    to_air_base.Fuel -= amount;
                }
            }
        }

        /// <summary>
        /// Each call gives one chance of loading a single item. The probability is delta times
        /// Number over the per-side Rearm rate times 60, scaled by training and halved under base
        /// attack and again on a carrier: delta 60, Number 2 and rate 10 give 120/600 = 0.2, and
        /// 0.05 with both halvings at modifier 1.
        /// </summary>
        private void CheckRearm(Counter counter, double delta) {
            UnitItem unit = counter.Unit;
            SideValue side = unit.Side;

            if (counter.HasFlag(Counter.XInHangar) &&
                (!counter.HasFlag(Counter.XCrashed)) && counter.LowAmmo()) {
                double epsilon = 0.001;
                System.Collections.Generic.LinkedList<Inventory> ordnance;
                AirBase air_base = FindAirBase(counter.Coor, ref epsilon);

                // Without a base the supply is an empty list, so only the strafing and cannon
                // steps in Rearm can succeed.
                if (air_base != null) {
                    ordnance = air_base.Supply();
                } else {
                    ordnance = new System.Collections.Generic.LinkedList<Inventory>();
                }

                double rearm = delta * counter.Number / (_pdata.Rearm[(int) side] * 60);
                double r_train = Item.TrainingMod(unit.Training);
                rearm *= r_train;
                if (air_base != null && air_base.HasFlag(AirBase.XBaseUnderAttack)) {
                    rearm /= 2;
                }
                if (counter.HasFlag(Counter.XOnCarrier)) {
                    rearm /= 2;
                }
                // A success clears the no-ammo flag, and a roll that finds nothing to load sets
                // it.
                if (Misc.Randomm() < rearm) {
                    if (Rearm(counter, ordnance)) {
                        counter.DelFlag(Counter.XNoAmmo);
                    } else {
                        counter.AddFlag(Counter.XNoAmmo);
                    }
                    // The supply list is passed back through SetSupply after Rearm may have taken
                    // an item from it.
                    if (air_base != null) {
                        air_base.SetSupply(ordnance);
                    }
                }
            }
        }

        /// <summary>
        /// Restores one thing per call, in order: it clears a strafed flag, else refills the cannon
        /// to the aircraft's value, else adds one round to a load slot picked through selection.
        /// Returns false only when none of these applied, which CheckRearm turns into the no-ammo
        /// flag.
        /// </summary>
        private bool Rearm(Counter counter, 
            System.Collections.Generic.LinkedList<Inventory> supply) {
            Aircraft aircraft = counter.Unit.Base;
            
            if (counter.HasFlag(Counter.XHasStrafed)) {
                counter.DelFlag(Counter.XHasStrafed);
                return true;
            }
            if (counter.Cannon < aircraft.Cannon) {
                counter.Cannon = aircraft.Cannon;
                return true;
            }
            int found_load = -1;
            int load_index = 0;

            Clash.Selection selection = new Clash.Selection();
            
            foreach (Load loaded in counter.CurrentLoad()) {
                Ordnance load_ordnance = loaded.Weapon;
                int load_count = loaded.Number;
                int counter_count = counter.Count[load_index];
                if (load_ordnance.CanFire() ||
                        load_ordnance.Type == OrdnanceValue.XChaffPod) {
                    // A slot qualifies when it can fire or is a chaff pod, its count is below
                    // Number times the load's Number, it is not -1, and the supply holds that
                    // ordnance: Number 2 and load 3 give a capacity of 6, so a count of 5
                    // qualifies.
                    if (counter_count < counter.Number * load_count &&
                        counter_count != -1 &&
                        Inventory.HasInInventory(load_ordnance, supply) &&
                        selection.Select()) {
                        found_load = load_index;
                    }
                }
                ++load_index;
            }

            if (found_load != -1) {
                // The counter gains one round and one unit is taken from the supply list, which is
                // the list CheckRearm later passes to SetSupply.
                ++counter.Count[found_load];
                counter.DelFlag(Counter.XWinchester);
                Load load = counter.CurrentLoad()[found_load];
                Inventory.TakeFromInventory(1, load.Weapon, supply, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Picks an active load that can fire at the shot. An empty active slot first clears the
        /// fixed-load flag; a fixed load is tested only as it is. Otherwise each slot is tried in
        /// order, and the first that can fire stays active; if none can, the original Active is
        /// restored and false is returned.
        /// </summary>
        protected bool SetAntiShot(Counter counter, Shot shot) {
            int save = counter.Active;
            if (counter.Count[save] <= 0) {
                counter.DelFlag(Counter.XAIFixedLoad);
            }
            if (counter.HasFlag(Counter.XAIFixedLoad)) {
                return CanFire(counter, shot);
            }
            int n_loads = counter.CurrentLoad().Count;
            for (int i = 0; i < n_loads; ++i) {
                counter.Active = i;
                if (CanFire(counter, shot)) {
                    return true;
                }
            }
            counter.Active = save;
            return false;
        }

        /// <summary>
        /// Returns the position of the first MissionBox whose Flight equals index, or -1 when none
        /// matches.
        /// </summary>
        protected int TaskingOf(int index) {
            for (int i = 0; i < _tasking.Count; ++i) {
                if (_tasking[i].Flight == index) {
                    return i;
                }
            }
            return -1;
        }

        #endregion Support Functions
    }
}
