namespace MapModel {
    using System;
    using System.Collections.Generic;
    using System.IO;

    using Clash;

// OBJECTIVES:
// A target their objective type, ordnace it considered, value,
// effricery, suppressed, radar, etc.
// Each target has a unique set of these parameters, hense, thier
// ABOUT is placed here.
//
    public class Target {
        /// <summary>
        /// Count of distinct asset kinds that AssetName below gives a specific label to.
        /// </summary>
        public const int XNumberAssets = 29;

        private const string MsgIndustry = "Industry";
        private const string MsgNaval = "Surface Naval";
        private const string MsgCrew = "Downed Crew";
        private const string MsgLocation = "Location";
        private const string MsgUnknown = "Unknown";
        private const string MsgArmor = "Armor";
        private const string MsgCav = "Armored Cavalry";
        private const string MsgMech = "Mech Infantry";
        private const string MsgInf = "Infantry";
        private const string MsgArt = "Artillery";
        private const string MsgHQ = "HQ";
        private const string MsgLeader = "Leadership";
        private const string MsgPOLProd = "POL Production";
        private const string MsgPOLStor = "POL Storage";
        private const string MsgBridge = "Bridge";
        private const string MsgRoad = "Road";
        private const string MsgRail = "Rail";
        private const string MsgPowerTrans = "Power Transmission";
        private const string MsgNBCProd = "NBC Production";
        private const string MsgNBCStor = "NBC Storage";
        private const string MsgPort = "Port";
        private const string MsgBunker = "Bunker";
        private const string MsgC2I = "C2I Site";
        private const string MsgPowerProd = "Power Production";
        private const string MsgVehicles = "Vehicles";
        private const string MsgDepot = "Depot";
        private const string MsgBuildings = "Buildings";
        private const string MsgSubmarine = "Submarine";
        private const string MsgMobileMissiles = "Mobile Missiles";
        private const string MsgCivilian = "Civilians";

    // PUBLIC INTERFACE:
    // Constructor(Target Name = "", Target Asset Type = XIndustryAsset,
    //             Location Side = XNoSide, Target X, Y Coor = (0, 0),
    //             Ordnance Used in Hitting Target = null,
    //             Percentage Damage Target Takes = 100, Target Hardness = 1.0,
    //             Target Operational Status = (0 - 100),
    //             Modified During Turn Sequence)
    // Get/PutName() - Gets/Sets Target Name
    // Get/PutAsset() - Gets/Sets Target Asset Type
    // Get/PutSide() - Gets/Sets Target Location Side
    // Get/PutCoor() - Gets/Sets Target X,Y Coor
    // Get/PutDelta() - Get/Sets Target X,Y Delta
    // Get/PutAAAWeapon() - Gets/Sets Ordnance Used to fire at Hitting Target
    // Double AAARange() - Returns MaxRange of Weapon Modified by % Damage
    // Get/Put Size() - Gets/Sets Target Size
    // Get/PutFactor() - Gets/Sets Factor [0.0]
    // Get/PutCollateral() - Gets/Sets Collateral Damage[0.0] of target
    // Get/PutFlags() - Gets/Sets Target Boolean Infomation
    // Bool HasFlag(Int16 Bitmask) - Does Target have Bitmask set
    // Bool HasFlagTS(Int16 Bitmask) - Beginning of Turn Flags
    // Void AddFlag(Int16 Bitmask) - Adds it
    // Void DelFlag(Int16 Bitmask) - Deletes it
    // Void SetFlagsTS() - Saves to FlagsTS original flags
    // Get/PutAppearStart() - Gets/Sets Target Appearence Start Time
    // Get/PutAppearEnd() - Gets/Sets Target Appearence End Time
    // Get/PutDuration() - Gets/Sets Target Appearence Duration
    // Get/PutFuel() - Gets/Sets Target Fuel Percentage
    // Get/PutSupply() - Gets/Sets Target Supply
    // Get/PutLinks() - Gets/Sets Target Links
    // Bool HasRadar() - Does Target have Radar ability
    // Bool IsUnderwater() - Is Target Submarine Hidden
    // Bool CanBeCarried() - Can the Target be carried by other target
    // Get/PutDirection() - Gets/Sets Direction target was last moving
    // Get/PutInject() - Gets/Sets Injection data
    // Int16 Effect() - Returns status of target inorder to determine how
    //                  it impacts the enemies ability to function.
    // Void SetSupply(parm) - Puts the Supply Inventory with flags setting
    // Read/Write() - Do IO
    // FunctionValue FunctionAssetType(Asset) - Returns Target Function Type
    // Bool IsSpaceOccupying(Asset) - Can that Target Occupy Space
    // Bool IsTransportation(Asset) - Is target attached to a stream
    // Bool IsFighting(Asset) - Is a target a fighting unit
    // Double Overlap(Coor1, Coor2) - Returns Overlap of Two Coordinates
    // Bool IsPowerSource(TargetA, TargetB.LinkTo, Node) - B is source to A
    // Bool IsEmptySite(Target) - Is the Targe An Empty Site or Null entry
        public Target(string name = "",
                    AssetValue asset = AssetValue.XIndustryAsset,
                    SideValue side = SideValue.XNoSide,
                    double x_coor = 0.0, double y_coor = 0.0,
                    Ordnance aaa_weapon = null,
                    int size = 100,
                    double factor = 1.0, int status = 100,
                    uint flags = 0x0000000,
                    double appear_start = 0.0, double appear_end = 0.0,
                    double duration = 0.0, double fuel = 0.0,
                    double collateral = 0.0) {
            _name = name;
            _asset = asset;
            _side = side;
            _coor = new Coordinate(x_coor, y_coor);
            _delta = new Coordinate(0.0, 0.0);
            _aaa_weapon = aaa_weapon;
            _size = size;
            // A size of zero is raised to one, so later code can divide by size without a zero
            // check. Only the constructor does this; the Size setter and Read can still store
            // zero.
            if (_size == 0) {
                _size = 1;
            }
            _factor = factor;
            _collateral = collateral;
            _status = status;
            _flags = flags;
            _fuel = fuel;
            _appear_start = appear_start;
            _appear_end = appear_end;
            _duration = duration;
            // A direction of -1 means the target has not yet moved. Read falls back to the same
            // value for older save versions.
            _direction = -1.0;
            _inject = "";
        }
        // Name
        public string Name {
            get { return _name; }
            set { _name = value; }
        }
        // Asset
        public AssetValue Asset {
            get { return _asset; }
            set { _asset = value; }
        }
        // Side
        public SideValue Side {
            get { return _side; }
            set { _side = value; }
        }
        // Coordinate
        public Coordinate Coor {
            get { return _coor; }
            set { _coor = value; }
        }
        // Delta
        public Coordinate Delta {
            get { return _delta; }
            set { _delta = value; }
        }
        // Weapon
        public Ordnance AAAWeapon {
            get { return _aaa_weapon; }
            set { _aaa_weapon = value; }
        }
        // Weapon Range of Target determined by its % Damage
        public double AAARange() {
            // No weapon, or any of the cyber-disruption, radiation, EMP or chemical flags, means
            // no reach at all.
            if (_aaa_weapon == null ||
                    HasFlag(XTargetIsCYDIS | XTargetRadiation |
                            XTargetEMPulse | XTargetChemical)) {
                return 0.0;
            }
            // Range scales linearly with operational status. For example, a MaxRange of 10 at
            // status 50 gives 5.0, and status 0 gives 0.
            return (_aaa_weapon.MaxRange*_status/100.0);
        }
        // Status
        public int Status {
            get { return _status; }
            set { _status = value; }
        }
        // Size
        public int Size {
            get { return _size; }
            set { _size = value; }
        }
        // Factor
        public double Factor {
            get { return _factor; }
            set { _factor = value; }
        }
        // Collateral
        public double Collateral {
            get { return _collateral; }
            set { _collateral = value; }
        }
        // Flags
        public uint Flags {
            get { return _flags; }
            set { _flags = value; }
        }
        public bool HasFlag(uint flag) {
            // True if any bit of the mask is set, not all of them. This lets callers test several
            // flags in one call.
            return ((_flags & flag) != 0x0000000);
        }
        public bool HasFlagTS(uint flag) {
            // Tests the snapshot taken by SetFlagsTS or Read, not the live flags. This lets
            // start-of-turn state be compared after flags change during the turn.
            return ((_flagsTS & flag) != 0x0000000);
        }
        public void AddFlag(uint flag) {
            _flags |= flag;
        }
        public void DelFlag(uint flag) {
            // Clears only the bits in the mask and leaves every other flag as it was.
            _flags &= (~flag);
        }
        public void SetFlagsTS() {
            _flagsTS = _flags;
        }
        public double AppearStart {
            get { return _appear_start; }
            set { _appear_start = value; }
        }
        public double AppearEnd {
            get { return _appear_end; }
            set { _appear_end = value; }
        }
        public double Duration {
            get { return _duration; }
            set { _duration = value; }
        }
        public double Fuel {
            get { return _fuel; }
            set { _fuel = value; }
        }
        public LinkedList<Inventory> Supply {
            get { return _supply; }
        }
        /// <summary>
        /// Keeps the Inventory flag in step with the list contents. Write and Read only emit or
        /// expect the supply line when that flag is set, so the flag and the list must agree.
        /// </summary>
        public void SetSupply(LinkedList<Inventory> supply) {
            // The list is stored by reference, so later changes by the caller change this target's
            // supply without touching the flag.
            _supply = supply;
            if (_supply.Count == 0) {
                DelFlag(XTargetInventory);
            }
            else {
                AddFlag(XTargetInventory);
            }
        }
        public List<NodeLink> Links {
            get { return _links; }
            set { _links = value; }
        }
        public bool HasRadar() {
            // Radar needs a weapon that uses radar. Suppression or any disruption flag switches it
            // off.
            return ((_aaa_weapon != null) && _aaa_weapon.UsesRadar() &&
                        !HasFlag(XTargetSuppressed | XTargetIsCYDIS |
                                 XTargetRadiation | XTargetEMPulse |
                                 XTargetChemical));
        }
        public bool IsUnderwater() {
            // A submarine counts as underwater only while its side still has it marked Unknown.
            return ((_asset == AssetValue.XSubmarineAsset) &&
                        HasFlag(XTargetUnknown));
        }
        public bool CanBeCarried() {
            switch (_asset) {
            case AssetValue.XCrewAsset:
            case AssetValue.XCivilianAsset:
                return true;
            default:
                return false;
            }
        }
        public double Direction {
            get { return _direction; }
            set { _direction = value; }
        }
        public List<Coordinate> False {
            get { return _false; }
            set { _false = value; }
        }
        public string Inject {
            get { return _inject; }
            set { _inject = value; }
        }
        public void SetInject(string inject) {
            _inject = inject;
            // Like SetSupply, this keeps the HasInject flag tied to the data, because Write and
            // Read emit or expect the inject line only when that flag is set. Assigning Inject
            // directly does not update the flag.
            if (inject == "") {
                DelFlag(XTargetHasInject);
            }
            else {
                AddFlag(XTargetHasInject);
            }
        }
        public int Effect() {
            // Uses the same disruption flags as AAARange. A disrupted target contributes nothing,
            // whatever its status.
            if (HasFlag(XTargetIsCYDIS | XTargetRadiation |
                        XTargetEMPulse | XTargetChemical)) {
                return 0;
            }
            return _status;
        }
        public bool Read(TextReader istr, List<Ordnance> ordnance,
                    int version) {
            // Supply and links are cleared first, so the same object can be read again without
            // keeping entries from an earlier read.
            _supply.Clear();
            _links.Clear();
            int side, asset, link_count;
            string weapon_name = "";

            if (!_coor.Read(istr)) {
                return false;
            }
            // The file order must match Write exactly: coordinate, weapon notation, side, status,
            // size, asset, factor, and so on. The second integer read here is the side, and the
            // fourth is the asset.
            if (!StreamIO.Read(istr, out weapon_name)) {
                return false;
            }
            if (!StreamIO.Read(istr, out side)) {
                return false;
            }
            if (!StreamIO.Read(istr, out _status)) {
                return false;
            }
            if (!StreamIO.Read(istr, out _size)) {
                return false;
            }
            if (!StreamIO.Read(istr, out asset)) {
                return false;
            }
            if (!StreamIO.Read(istr, out _factor)) {
                return false;
            }
            // Fields missing from older save versions are given defaults before the version
            // checks. An old file then leaves them at zero or -1 instead of any earlier value.
            _collateral = 0.0;
            // Collateral is present only from version 38 on. The other version gates below follow
            // the same pattern, each with its own threshold.
            if ((version >= 38) && (!StreamIO.Read(istr, out _collateral))) {
                return false;
            }
            if (!StreamIO.Read(istr, out _flags)) {
                return false;
            }
            // The start-of-turn snapshot is reset to the loaded flags, so HasFlagTS and HasFlag
            // agree right after a load.
            _flagsTS = _flags;
            _direction = -1.0;
            _appear_start = _appear_end = _duration = 0.0;
            _fuel = 0.0;
            link_count = 0;
            if ((version >= 26) && (!StreamIO.Read(istr, out _direction))) {
                return false;
            }
            if ((version >= 23) && (!StreamIO.Read(istr, out _appear_start))) {
                return false;
            }
            if ((version >= 44) && (!StreamIO.Read(istr, out _appear_end))) {
                return false;
            }
            if ((version >= 33) && (!StreamIO.Read(istr, out _duration))) {
                return false;
            }
            if ((version >= 36) && (!_delta.Read(istr))) {
                return false;
            }
            // Fuel and the link count are present only from version 12 on. Without them, the link
            // count stays 0 and no link line is read.
            if (version >= 12) {
                if (!StreamIO.Read(istr, out _fuel) ||
                        !StreamIO.Read(istr, out link_count)) {
                    return false;
                }
            }
            _side = (SideValue) side;
            _asset = (AssetValue) asset;
            // The saved notation is matched against the ordnance list. Write saves "None" when
            // there is no weapon.
            _aaa_weapon = Ordnance.ToOrdnance(weapon_name, ordnance);
            // Skips the single separator written between the link count and the name, so the name
            // does not start with a space.
            istr.Read();                    // Flush char * after integers
            // The name takes the rest of the line, so it may contain spaces. This is why it is
            // written last on the line.
            _name = istr.ReadLine();
            if (link_count > 0) {
                while (link_count-- > 0) {
                    NodeLink link = new NodeLink(LinkTypeValue.XNoLinkType,
                        LinkToValue.XNoLinkTo, -1);
                        if (!link.Read(istr, version)) {
                        return false;
                    }
                    // Links saved without a type are loaded as logistical links.
                    if (link.LinkType == LinkTypeValue.XNoLinkType) {
                        link.LinkType = LinkTypeValue.XLogisticalLink;
                    }
                    _links.Add(link);
                }
                // All links share one line after the name line, so the rest of that line is
                // consumed here.
                istr.ReadLine();            // Ignore the end-of-line
            }
            if (HasFlag(XTargetInventory)) {
                // All inventory items sit on one line. Parsing stops at the first item that fails
                // to read, so a blank line gives an empty supply while the Inventory flag stays
                // set.
                StringReader line = new StringReader(istr.ReadLine());
                for (;;) {
                    Inventory inv = new Inventory(0, null);
                    if (!inv.Read(line, ordnance)) {
                        break;
                    }
                    _supply.AddLast(inv);
                }
            }
            if (HasFlag(XTargetHasInject)) {
                // The inject text takes a whole line of its own and is read only when the flag
                // says one was written.
                _inject = istr.ReadLine();
            }
            return true;
        }
        /// <summary>
        /// Always writes the newest layout with every version-gated field. Read must therefore be
        /// given the current version for files made here.
        /// </summary>
        public bool Write(TextWriter ostr) {
            _coor.Write(ostr);
            ostr.Write(' ');
            if (_aaa_weapon == null) {
                ostr.Write("None");
            }
            else {
                ostr.Write(_aaa_weapon.Notation);
            }
            ostr.Write(' ');
            // This integer order (side, status, size, asset) matches the order Read expects.
            ostr.Write((int) _side);
            ostr.Write(' ');
            ostr.Write(_status);
            ostr.Write(' ');
            ostr.Write(_size);
            ostr.Write(' ');
            ostr.Write((int) _asset);
            ostr.Write(' ');
            ostr.Write(_factor);
            ostr.Write(' ');
            ostr.Write(_collateral);
            ostr.Write(' ');
            ostr.Write(_flags);
            ostr.Write(' ');
            ostr.Write(_direction);
            ostr.Write(' ');
            ostr.Write(_appear_start);
            ostr.Write(' ');
            ostr.Write(_appear_end);
            ostr.Write(' ');
            ostr.Write(_duration);
            ostr.Write(' ');
            _delta.Write(ostr);
            ostr.Write(' ');
            ostr.Write(_fuel);
            ostr.Write(' ');
            ostr.Write(_links.Count);
            ostr.Write(' ');
            // The name goes last, because Read takes it as the remainder of the line.
            ostr.WriteLine(_name);
            // The link line is written only when there are links, matching Read, which reads it
            // only for a positive count.
            if (_links.Count != 0) {
                ostr.Write("   ");
                foreach (NodeLink link in _links) {
                    ostr.Write(' ');
                    if (!link.Write(ostr)) {
                        return false;
                    }
                }
                ostr.WriteLine();
            }
            // The supply line is written whenever the Inventory flag is set, even if the list is
            // empty. Read then finds a blank line and gets no items.
            if (HasFlag(XTargetInventory)) {
                ostr.Write("   ");
                foreach(Inventory inv in _supply) {
                    ostr.Write(' ');
                    inv.Write(ostr);
                }
                ostr.WriteLine();
            }
            if (HasFlag(XTargetHasInject)) {
                ostr.WriteLine(_inject);
            }
            return true;
        }

    // INTERFACE/STATIC:
        // AssetName(Target Asset) - Returns the Asset description of Target
        public static string AssetName(AssetValue asset) {
            switch (asset) {
            case AssetValue.XIndustryAsset:
                return MsgIndustry;
            case AssetValue.XNavalAsset:
                return MsgNaval;
            case AssetValue.XCrewAsset:
                return MsgCrew;
            case AssetValue.XLocationAsset:
                return MsgLocation;
            case AssetValue.XArmorAsset:
                return MsgArmor;
            case AssetValue.XCavAsset:
                return MsgCav;
            case AssetValue.XMechAsset:
                return MsgMech;
            case AssetValue.XInfAsset:
                return MsgInf;
            case AssetValue.XArtAsset:
                return MsgArt;
            case AssetValue.XHQAsset:
                return MsgHQ;
            case AssetValue.XLeaderAsset:
                return MsgLeader;
            case AssetValue.XPOLProdAsset:
                return MsgPOLProd;
            case AssetValue.XPOLStorAsset:
                return MsgPOLStor;
            case AssetValue.XBridgeAsset:
                return MsgBridge;
            case AssetValue.XRoadAsset:
                return MsgRoad;
            case AssetValue.XRailAsset:
                return MsgRail;
            case AssetValue.XPowerTransAsset:
                return MsgPowerTrans;
            case AssetValue.XNBCProdAsset:
                return MsgNBCProd;
            case AssetValue.XNBCStorAsset:
                return MsgNBCStor;
            case AssetValue.XPortAsset:
                return MsgPort;
            case AssetValue.XBunkerAsset:
                return MsgBunker;
            case AssetValue.XC2IAsset:
                return MsgC2I;
            case AssetValue.XPowerProdAsset:
                return MsgPowerProd;
            case AssetValue.XVehiclesAsset:
                return MsgVehicles;
            case AssetValue.XDepotAsset:
                return MsgDepot;
            case AssetValue.XBuildingsAsset:
                return MsgBuildings;
            case AssetValue.XSubmarineAsset:
                return MsgSubmarine;
            case AssetValue.XMobileMissileAsset:
                return MsgMobileMissiles;
            case AssetValue.XCivilianAsset:
                return MsgCivilian;
            default:
                break;
            }
            // Any asset value without a case, including out-of-range integers cast from a file,
            // gets the "Unknown" label.
            return MsgUnknown;
        }
        public static bool IsTransportation(AssetValue asset) {
            switch (asset) {
            case AssetValue.XBridgeAsset:
            case AssetValue.XRoadAsset:
            case AssetValue.XRailAsset:
                return true;
            default:
                return false;
            }
        }
        // FunctionAssetType(AssetValue) - Returns the function a Target
        // falls under determined by its status in the calculation loops.
        public static FunctionValue FunctionAssetType(AssetValue asset) {
            switch (asset) {
            case AssetValue.XIndustryAsset:
                 return FunctionValue.XCounterlandFunction;
            case AssetValue.XNavalAsset:
                 return FunctionValue.XCounterseaFunction;
            case AssetValue.XCrewAsset:
                 return FunctionValue.XCounterlandFunction;
            case AssetValue.XLocationAsset:
                 return FunctionValue.XCounterlandFunction;
            case AssetValue.XArmorAsset:
                 return FunctionValue.XCounterlandFunction;
            case AssetValue.XCavAsset:
                 return FunctionValue.XCounterlandFunction;
            case AssetValue.XMechAsset:
                 return FunctionValue.XCounterlandFunction;
            case AssetValue.XInfAsset:
                 return FunctionValue.XCounterlandFunction;
            case AssetValue.XArtAsset:
                 return FunctionValue.XCounterlandFunction;
            case AssetValue.XHQAsset:
                 return FunctionValue.XCounterlandFunction;
            case AssetValue.XLeaderAsset:
                 return FunctionValue.XStrategicFunction;
            case AssetValue.XPOLProdAsset:
                 return FunctionValue.XStrategicFunction;
            case AssetValue.XPOLStorAsset:
                 return FunctionValue.XStrategicFunction;
            case AssetValue.XBridgeAsset:
                 return FunctionValue.XCounterlandFunction;
            case AssetValue.XRoadAsset:
                 return FunctionValue.XCounterlandFunction;
            case AssetValue.XRailAsset:
                 return FunctionValue.XCounterlandFunction;
            case AssetValue.XPowerTransAsset:
                 return FunctionValue.XStrategicFunction;
            case AssetValue.XNBCProdAsset:
                 return FunctionValue.XStrategicFunction;
            case AssetValue.XNBCStorAsset:
                 return FunctionValue.XStrategicFunction;
            case AssetValue.XPortAsset:
                 return FunctionValue.XCounterlandFunction;
            case AssetValue.XBunkerAsset:
                 return FunctionValue.XCounterlandFunction;
            case AssetValue.XC2IAsset:
                 return FunctionValue.XCounterlandFunction;
            case AssetValue.XPowerProdAsset:
                 return FunctionValue.XStrategicFunction;
            case AssetValue.XVehiclesAsset:
                 return FunctionValue.XCounterlandFunction;
            case AssetValue.XDepotAsset:
                 return FunctionValue.XCounterlandFunction;
            case AssetValue.XBuildingsAsset:
                 return FunctionValue.XStrategicFunction;
            case AssetValue.XSubmarineAsset:
                 return FunctionValue.XCounterseaFunction;
            case AssetValue.XMobileMissileAsset:
                 return FunctionValue.XStrategicFunction;
            case AssetValue.XCivilianAsset:
                 return FunctionValue.XCounterlandFunction;
            default:
                break;
            }
            // Values with no case map to no function.
            return FunctionValue.XNoFunction;
        }
        /// <summary>
        /// Unlike IsFighting, this set includes HQ.
        /// </summary>
        public static bool IsSpaceOccupying(AssetValue asset) {
            switch (asset) {
            case AssetValue.XArmorAsset:
            case AssetValue.XCavAsset:
            case AssetValue.XMechAsset:
            case AssetValue.XInfAsset:
            case AssetValue.XArtAsset:
            case AssetValue.XHQAsset:
                return true;
            default:
                return false;
            }
        }
        /// <summary>
        /// Same set as IsSpaceOccupying but without HQ.
        /// </summary>
        public static bool IsFighting(AssetValue asset) {
            switch (asset) {
            case AssetValue.XArmorAsset:
            case AssetValue.XCavAsset:
            case AssetValue.XMechAsset:
            case AssetValue.XInfAsset:
            case AssetValue.XArtAsset:
                return true;
            default:
                return false;
            }
        }
        // Overlap(Coordinate, Coordinate, Double) - Amount of overlap
        public static double Overlap(Coordinate coor1, Coordinate coor2,
                    double scale) {
            // Determine the size of the room based on the Zoom ratio
            double delta = (16.0 / scale);
            // Determine the corner coordinates
            double lo_x_1 = coor1.X - delta;
            double lo_x_2 = coor2.X - delta;
            double hi_x_1 = coor1.X + delta;
            double hi_x_2 = coor2.X + delta;
            double lo_y_1 = coor1.Y - delta;
            double lo_y_2 = coor2.Y - delta;
            double hi_y_1 = coor1.Y + delta;
            double hi_y_2 = coor2.Y + delta;
            // Determine the larger of the low ends
            double lo_x = (lo_x_1 > lo_x_2) ? lo_x_1 : lo_x_2;
            // Determine the smaller of the high ends
            double hi_x = (hi_x_1 < hi_x_2) ? hi_x_1 : hi_x_2;
            // Determine the larger of the low ends
            double lo_y = (lo_y_1 > lo_y_2) ? lo_y_1 : lo_y_2;
            // Determine the smaller of the high ends
            double hi_y = (hi_y_1 < hi_y_2) ? hi_y_1 : hi_y_2;
            // Does an overlap exist if so compute it
            if (lo_x < hi_x && lo_y < hi_y) {
                // Example: at scale 2 the half-width is 8. For centres (0,0) and (4,6), the x
                // overlap is 12 and the y overlap is 10, giving 120.
                return (hi_x - lo_x)*(hi_y - lo_y);
            }
            // No Overlap exists
            return 0.0;
        }
        /// <summary>
        /// True only if the target has an electrical link pointing at the given kind and index.
        /// Links of any other type never count.
        /// </summary>
        public static bool IsPowerSource(Target target, LinkToValue value,
                    int index) {
            foreach (NodeLink link in target.Links) {
                if (link.LinkType == LinkTypeValue.XElectricalLink &&
                        link.LinkTo == value && link.Index == index) {
                    return true;
                }
            }
            return false;
        }
        public static bool IsEmptySite(Target target) {
            // A captured or picked-up target leaves its site empty whatever its status.
            if (target.HasFlag(XTargetCaptured | XTargetPickedUp)) {
                return true;
            }
            // Can the Target be carried, and was there no original status
            if (target.CanBeCarried() && target.Status == 0) {
                // A carriable asset (crew or civilians) with status 0 also counts as empty.
                return true;
            }
            return false;
        }

    // PRIVATE:
        private string _name;
        private AssetValue _asset;
        private LinkedList<Inventory> _supply = new LinkedList<Inventory>();
        private SideValue _side;
        private Coordinate _coor;
        private Ordnance _aaa_weapon;
        private int _status;
        private int _size;
        private Coordinate _delta;
        private double _factor;
        private double _collateral;
        private uint _flags;
        /// <summary>
        /// Filled by SetFlagsTS and by Read. A new object starts with 0 here until one of them is
        /// called.
        /// </summary>
        private uint _flagsTS;             // Hold Beginning-of-Turn flags
        private double _appear_start;
        private double _appear_end;
        private double _duration;
        private double _fuel;
        private List<NodeLink> _links = new List<NodeLink>();
        private double _direction;
        private List<Coordinate> _false = new List<Coordinate>();
        private string _inject;

    // FLAGS (Bit Mask):
        // No_Longer_Exists - Salvo fired and hit.
        //                    // Resulting in no further need for existence.
        // Unknown          - Target is an enemy and has not been seen.
        // Visible          - Can target X be Seen by this but not detectable.
        // Picked_up        - Has this target been picked up.
        // Helped           - Has this target been helped to turn nonsuppressed
        // Air_Strip        - Has this bridge been shortened to a half-strip.
        // Use_Radar        - Uses Radar of Air Defense.
        // Use_Sensors      - Uses Sensors(Elint) of Air Defense.
        // Reconned         - Has this target been reconned
        // Hard             - Is this target Hard ?
        // Area             - Is this target an area attack
        // Inventory        - Is there inventory on this target
        // Disrupted        - Target is disrupted by radiation
        // Radiation        - Target Radiation Exists
        // Not_There        - The target no longer exists
        // Has_Been_Seen    - Should this target be seen somewhere else
        // CY_PRB           - Preplanned Battle Damage Assessment object
        // CY_REC           - Target is in movement was reconned earlier
        //                  - convert to CY_REC and reset flags.
        // CY_DEF           - Target is part of or was part of a sequence
        // Captured         - Target is or has been captured. Can no longer see
        // GPS_Jammer       - Can't be detected since being cloaked by GPS_J.
        // EMP              - Struck by an EM Pulse Weapon.
        // Disappeared      - Unmask because visible disappeared.
        // Pending          - Target buildup appears, then disappears.
        // CY_SPO           - Preplanned Cyber Proapatada
        // Phantom          - This is a phantom target
        // Chemical         - Target has experienced a chemical attack.
        // Has_Inject       - Has Injection data been sent
        // Detected         - Has target been detected if Phantom.
        // Classified       - Item has been Classified not disappeared.
        // CY_DIS           - Preplanned Cyber Disruption
        // CY_ATT           - Preplanned Cyber Attack

        public const uint XTargetSuppressed = 0x00000001;
        public const uint XTargetUnknown = 0x00000002;
        public const uint XTargetIsVisible = 0x00000004;
        public const uint XTargetPickedUp = 0x00000008;
        public const uint XTargetHelped = 0x00000010;
        public const uint XTargetShortStrip = 0x00000020;
        public const uint XTargetIsRadar = 0x00000040;
        public const uint XTargetIsELINT = 0x00000080;
        public const uint XTargetReconned = 0x00000100;
        public const uint XTargetIsHard = 0x00000200;
        public const uint XTargetIsArea= 0x00000400;
        public const uint XTargetInventory = 0x00000800;
        public const uint XTargetIsCYDIS1 = 0x00001000;
        public const uint XTargetRadiation = 0x00002000;
        public const uint XTargetNotThere = 0x00004000;
        public const uint XTargetHasBeenSeen = 0x00008000;
        public const uint XTargetIsCYPRB = 0x00010000;
        public const uint XTargetIsCYREC = 0x00020000;
        public const uint XTargetIsCYDEF = 0x00040000;
        public const uint XTargetCaptured = 0x00080000;
        public const uint XTargetGPSJammer = 0x00100000;
        public const uint XTargetEMPulse = 0x00200000;
        public const uint XTargetDisappeared = 0x00400000;
        public const uint XTargetPending = 0x00800000;
        public const uint XTargetIsCYSPO = 0x01000000;
        public const uint XTargetPhantom = 0x02000000;
        public const uint XTargetChemical = 0x04000000;
        public const uint XTargetHasInject = 0x08000000;
        public const uint XTargetDetected = 0x10000000;
        public const uint XTargetEMDamage = 0x20000000;
        public const uint XTargetClassified = 0x40000000;
        /// <summary>
        /// An alias for the single CYDIS bit, so the disruption checks test only that bit.
        /// </summary>
        public const uint XTargetIsCYDIS = XTargetIsCYDIS1;
        /// <summary>
        /// This is a mask of four bits. HasFlag with it is true when any one of them is set.
        /// </summary>
        public const uint XTargetIsCYATT = (XTargetIsCYDIS1|XTargetIsCYPRB|
                                            XTargetIsCYREC|XTargetIsCYSPO);
    }
}
