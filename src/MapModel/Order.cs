/*
 * Holds records exchanged as whitespace-separated text: Order is one instruction for an aircraft,
 * GenericOrder a named, side-owned list of orders, and Shot one weapon firing with its shooter,
 * target and outcome. Each Read takes a file version number and falls back to defaults for fields
 * older files lack. Each Write always emits the full current layout, so anything written is read
 * back at a version that includes every field. Identifiers are kept 0-based in memory and written
 * 1-based. Shot also keeps a static counter that numbers shots across all instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Clash;

namespace MapModel
{
    public class Order
	{
        /// <summary>
        /// Display names returned by OrderString and FlagsString.
        /// </summary>
        const string MsgFlyTo        = "Fly To";
        const string MsgPatrol       = "Patrol";
        const string MsgAttack       = "Attack";
        const string MsgLand         = "Land";
        const string MsgIntercept    = "Intercept";
        const string MsgEscort       = "Escort";
        const string MsgFollow       = "Follow";
        const string MsgChaff        = "Chaff";
        const string MsgFlyHigh      = "Fly High";
        const string MsgFlyLow       = "Fly Low";
        const string MsgHold         = "Hold";
        const string MsgIncSpeed     = "Increase Speed";
        const string MsgDecSpeed     = "Decrease Speed";
        const string MsgUnknown      = "Unknown";
        const string MsgRunway       = "Runways";
        const string MsgRamp         = "Ramps";
        const string MsgBuildings    = "Buildings";
        const string MsgRefueling    = "Refueling";
        const string MsgFullLoad     = "Full Load";

        /// <summary>
        /// Bit flags for Order.Flags: FlagsString names the first three and the last two, but not
        /// the three delivery bits.
        /// </summary>
        public const uint XOrderRunway    = (1 << 0);
        public const uint XOrderRamp      = (1 << 1);
        public const uint XOrderBuildings = (1 << 2);
        public const uint XDeliverShallow = (1 << 3);
        public const uint XDeliverSteep   = (1 << 4);
        public const uint XDeliverLoft    = (1 << 5);
        public const uint XOrderRefueling = (1 << 6);
        public const uint XOrderFullLoad  = (1 << 7);

        /// <summary>
        /// Negative values for Order.Load; constructors and reads older than version 60 set
        /// XDefaultLoad.
        /// </summary>
        public const int XStrafingLoad = -2;
        public const int XDefaultLoad  = -1;

        OrderValue _type;
        Coordinate _to;
        Coordinate _from;
        /// <summary>
        /// Aircraft and target ids are 0-based here; -1 is the constructor default, written to the
        /// stream as 0.
        /// </summary>
        int        _aircraft;
        int        _target;

        double     _delay;
        uint       _flags;
        ProfileValue     _profile;
        int        _load;
        /// <summary>
        /// One shared builder reused by DelayString and cleared on each call.
        /// </summary>
        static StringBuilder _builder = new StringBuilder();

        /// <summary>
        /// Load is not a parameter and always starts at XDefaultLoad; set it afterwards through the
        /// Load property if needed.
        /// </summary>
        public Order(OrderValue type = OrderValue.XFlyToOrder, double x_to = 0.0, double y_to = 0.0, double x_from = 0.0, double y_from = 0.0, int aircraft = -1, int target = -1, double delay = 0.0, uint flags = 0, ProfileValue profile = ProfileValue.XDefaultAttack)
        {
            _type     = type;
            _to.X     = x_to;
            _to.Y     = y_to;
            _from.X   = x_from;
            _from.Y   = y_from;
            _aircraft = aircraft;
            _target   = target;
            _delay    = delay;
            _flags    = flags;
            _profile  = profile;
            _load     = XDefaultLoad;

        }
        
        /// <summary>
        /// Copies every field, Load included, one by one through the properties.
        /// </summary>
        public Order(Order order)
        {
            _type    = order.Type;
            _to.X    = order.To.X;
            _to.Y    = order.To.Y;
            _from.X  = order.From.X;
            _from.Y  = order.From.Y;
            _aircraft = order.Aircraft;
            _target   = order.Target;
            _delay    = order.Delay;
            _flags    = order.Flags;
            _profile  = order.Profile;
            _load     = order.Load;
        }

        public OrderValue Type
        {
            get {return _type;}
            set {_type = value;}
        }

        public Coordinate To
        {
            get {return _to;}
            set {_to = value;}
        }

        public Coordinate From
        {
            get {return _from;}
            set {_from = value;}
        }

        public int Aircraft
        {
            get {return _aircraft;}
            set {_aircraft = value;}
        }

        public int Target
        {
            get {return _target;}
            set {_target = value;}
        }

        public double Delay
        {
            get {return _delay;}
            set {_delay = value;}
        }

        public uint Flags
        {
            get {return _flags;}
            set {_flags = value;}
        }

        public bool HasFlag(uint flag)
        {
            return (_flags & flag) != 0;
        }

        public ProfileValue Profile
        {
            get {return _profile;}
            set {_profile = value;}
        }

        public int Load
        {
            get {return _load;}
            set {_load = value;}
        }

        /// <summary>
        /// Matches on type, endpoints, target, delay, flags and profile but ignores Aircraft and
        /// Load. The same order given to two aircraft, or with different loads, therefore counts as
        /// the same instance.
        /// </summary>
        public bool InstanceOf(Order order)
        {
            return _type == order.Type && _to == order.To && _from == order.From && _target == order.Target && _delay == order.Delay && _flags == order.Flags && _profile == order.Profile;
        }

        /// <summary>
        /// Field order: type, to, from, aircraft, target, then delay (version 5+), flags (11+),
        /// profile (19+) and load (60+). Absent fields become 0, 0, profile value 0 and
        /// XDefaultLoad. A false return leaves the order partly filled.
        /// </summary>
        public bool Read(TextReader istr, int version)
        {
            int n;
            if (! StreamIO.Read(istr,out n))
                return false;
            if (! _to.Read(istr))
                return false;
            if (! _from.Read(istr))
                return false;
            if (! StreamIO.Read(istr,out _aircraft))
                return false;
            if (! StreamIO.Read(istr,out _target))
                return false;
            // Stream ids are 1-based: a stored 0 becomes -1, and a stored 3 becomes 2.
            _aircraft -= 1;
            _target -= 1;
            _type = (OrderValue)n;
            if (version >= 5) {
                if (! StreamIO.Read(istr,out _delay))
                    return false;
            }
            else
                _delay = 0;
            _flags = 0;
            if (version >= 11 && ! StreamIO.Read(istr,out _flags))
                return false;
            int m = 0;
            if (version >= 19 && ! StreamIO.Read(istr,out m))
                return false;
            _profile = (ProfileValue)m;
            _load = XDefaultLoad;
            if (version >= 60 && !StreamIO.Read(istr,out _load))
                return false;
            return true;
        }

        /// <summary>
        /// Writes every field regardless of version, in the order Read consumes them at version 60
        /// or later, with ids shifted back to 1-based. Separators are single spaces and no newline
        /// is written; the method always returns true.
        /// </summary>
        public bool Write(TextWriter ostr)
        {
            ostr.Write((int)_type);
            ostr.Write(' ');
            _to.Write(ostr);
            ostr.Write(' ');
            _from.Write(ostr);
            ostr.Write(' ');
            ostr.Write(_aircraft+1);
            ostr.Write(' ');
            ostr.Write(_target+1);
            ostr.Write(' ');
            ostr.Write(_delay);
            ostr.Write(' ');
            ostr.Write(_flags);
            ostr.Write(' ');
            ostr.Write((int)_profile);
            ostr.Write(' ');
            ostr.Write(_load);
            return true;
        }

        static public string OrderString(OrderValue type)
        {
            switch (type) 
            {
                case OrderValue.XFlyToOrder:
                    return MsgFlyTo;
                case OrderValue.XPatrolOrder :
                    return MsgPatrol;
                case OrderValue.XAttackOrder:
                    return MsgAttack;
                case OrderValue.XLandOrder:
                    return MsgLand;
                case OrderValue.XInterceptOrder:
                    return MsgIntercept;
                case OrderValue.XEscortOrder:
                    return MsgEscort;
                case OrderValue.XFollowOrder:
                    return MsgFollow;
                case OrderValue.XChaffOrder:
                    return MsgChaff;
                case OrderValue.XFlyHighOrder:
                    return MsgFlyHigh;
                case OrderValue.XFlyLowOrder:
                    return MsgFlyLow;
                case OrderValue.XHoldOrder:
                    return MsgHold;
                case OrderValue.XIncSpeedOrder:
                    return MsgIncSpeed;
                case OrderValue.XDecSpeedOrder:
                    return MsgDecSpeed;
            }
            return MsgUnknown;
        }

        /// <summary>
        /// With several bits set, only the first in the order runway, ramp, buildings, refueling,
        /// full load is named: flags 0x05 give Runways. Delivery bits alone give an empty string.
        /// </summary>
        static public string FlagsString(uint flags)
        {
            if ((flags & XOrderRunway) != 0)
                return MsgRunway;
            if ((flags & XOrderRamp) != 0)
                return MsgRamp;
            if ((flags & XOrderBuildings) != 0)
                return MsgBuildings;
            if ((flags & XOrderRefueling) != 0)
                return MsgRefueling;
            if ((flags & XOrderFullLoad) != 0)
                return MsgFullLoad;
            return "";
        }

        /// <summary>
        /// Formats seconds as minutes:seconds, truncating fractions: 125.7 gives 2 minutes and 5
        /// seconds, shown as "2:05".
        /// </summary>
        static public string DelayString(double delay)
        {
            _builder.Clear();
            int minutes = (int)(delay/60);
            int seconds = (int)(delay - 60*minutes);
            _builder.AppendFormat("{0}:{1:00}",minutes,seconds);
            return _builder.ToString();
        }

	}

    /// <summary>
    /// Named list of orders belonging to one side, serialised as a header line followed by one
    /// indented line per order.
    /// </summary>
    public class GenericOrder
    {
        string _name;
        SideValue _side;
        List<Order> _orders = new List<Order>();

        public GenericOrder()
        {
            _side = SideValue.XNoSide;
        }

        public GenericOrder(string name, SideValue side, List<Order> orders)
        {
            _name = name; _side = side; _orders = orders;
        }
        
        /// <summary>
        /// Copies name and side but shares the same List&lt;Order&gt; object, so adding or removing
        /// orders through either instance changes both.
        /// </summary>
        public GenericOrder(GenericOrder order)
        {
            _name = order.Name; _side = order.Side; _orders = order.Orders;
        }

        public string Name { 
            get {return _name;} 
            set {_name = value;}
        }

        public SideValue Side { 
            get {return _side;} 
            set {_side = value;}
        }

        public List<Order> Orders { 
            get {return _orders;}
            set {_orders = value;}
        }

        /// <summary>
        /// The origin is the destination of the first order; an empty list gives
        /// Coordinate.Invalid.
        /// </summary>
        public Coordinate Origin()
        {
            if (_orders.Count == 0)
                return Coordinate.Invalid;
            try {
                return _orders[0].To;
            }
            catch {
                return Coordinate.Invalid;
            }
        }

        /// <summary>
        /// The header holds side and order count, one separator character, then the rest of the
        /// line as the name; each order follows. Name and list are cleared first, so a failed read
        /// leaves only the orders read so far.
        /// </summary>
        public bool Read(TextReader istr, int version)
        {
            _name = "";
            _orders.Clear();
            int n, m;
            if (! StreamIO.Read(istr,out n) || ! StreamIO.Read(istr,out m))
                return false;
            _side = (SideValue)n;
            // Consumes the single space Write places after the count, so ReadLine returns the name
            // without that separator; spaces within the name survive because the rest of the line
            // is taken whole.
            istr.Read();
            _name = istr.ReadLine();
            // Orders are read with the same version number as the list header.
            while (m-- > 0) 
            {
                Order order = new Order();
                if (! order.Read(istr,version))
                    return false;
                _orders.Add(order);
            }
            return true;
        }

        /// <summary>
        /// The header line holds side, count and name, with the count taken from the list so it
        /// matches the orders written. Each order is indented four spaces on its own line.
        /// </summary>
        public bool Write(TextWriter ostr)
        {
            ostr.Write((int)_side);
            ostr.Write(' ');
            ostr.Write(_orders.Count);
            ostr.Write(' ');
            ostr.WriteLine(_name);
            foreach (Order order in _orders)
            {
                ostr.Write("    ");
                if (! order.Write(ostr))
                    return false;
                ostr.WriteLine();
            }
            return true;
        }
    }

    /// <summary>
    /// One firing event: the shooter (id plus index kind), where it fired from, the weapon and how
    /// many, the target, and the resulting damage, collateral and flags. Each shot carries an
    /// Increment drawn from a counter shared by all Shot instances.
    /// </summary>
    public class Shot
    {
        /// <summary>
        /// Bit flags for Shot flags, set with AddFlag and cleared with DelFlag.
        /// </summary>
        public const uint XShotAAADefense = (1 << 0);
        public const uint XShotSMRadar    = (1 << 1);
        public const uint XShotAAASuppressed = (1 << 2);
        public const uint XShotRecon     = (1 << 3);
        public const uint XShotRunway     = (1 << 4);
        public const uint XShotRamp      = (1 << 5);
        public const uint XShotBuildings = (1 << 6);
        public const uint XShotNOE       = (1 << 7);
        public const uint XShotCyber     = (1 << 8);
        public const uint XShotGPSJammer     = (1 << 9);
        public const uint XShotLasered     = (1 << 10);
        public const uint XShotEMDamage     = (1 << 11);
        public const uint XShotElevation     = (1 << 12);

        int        _player_id ;
        int        _increment;
        int        _shooter;
        IndexValue _shooter_index;
        Coordinate _coor;
        uint       _flags;
        Ordnance   _weapon;
        int        _number;
        double     _range;
        double     _max_range;
        double     _speed;
        int        _target;
        IndexValue _target_index;
        int        _damage;
        int        _collateral;
        ProfileValue        _profile;
        Coordinate _target_coor;
        /// <summary>
        /// Next increment to hand out; it is static, so every Shot in the process draws from one
        /// sequence.
        /// </summary>
        static int _max_increment;

        public Shot()
        {
            _player_id  = Misc.XPlayerId;
            _increment  = 0;
            _shooter    = 0;
            _shooter_index = IndexValue.XAirIndex;
            _weapon     = null;
            _range      = _max_range = _speed = 0.0;
            _target     = 0;
            _target_index = IndexValue.XAirIndex;
            _damage     = 0;
            _collateral = 0;
            _flags      = 0;
            _profile       = ProfileValue.XDefaultAttack;
        }

        public int PlayerId
        {
            get {return _player_id;}
            set {_player_id = value;}
        }

        public int Increment
        {
            get {return _increment;}
        }

        /// <summary>
        /// Takes the current counter value and then advances it: with _max_increment at 4, this
        /// shot gets 4 and the next gets 5.
        /// </summary>
        public void SetIncrement()
        {
            _increment = _max_increment++;
        }

        public int Shooter
        {
            get {return _shooter;}
            set {_shooter = value;}
        }

        public IndexValue ShooterIndex
        {
            get {return _shooter_index;}
            set {_shooter_index = value;}
        }

        public Coordinate Coor
        {
            get {return _coor;}
            set {_coor = value;}
        }

        public Ordnance Weapon
        {
            get {return _weapon;}
        }
    
        /// <summary>
        /// Copies the weapon's maximum range and speed into this shot's own values, which the
        /// setters can later change on their own. A null weapon leaves the previous range and speed
        /// unchanged.
        /// </summary>
        public void SetWeapon(Ordnance weapon)
        {
            _weapon = weapon;
            if (weapon != null) {
                _max_range = weapon.MaxRange;
                _speed = weapon.Speed;
            }
        }

        public int Number
        {
            get {return _number;}
            set {_number = value;}
        }

        public double Range
        {
            get {return _range;}
            set {_range = value;}
        }

        public double MaxRange
        {
            get {return _max_range;}
            set {_max_range = value;}
        }

        public double Speed
        {
            get {return _speed;}
            set {_speed = value;}
        }

        public IndexValue TargetIndex
        {
            get {return _target_index;}
            set {_target_index = value;}
        }

        public int Target
        {
            get {return _target;}
            set {_target = value;}
        }

        public int Damage
        {
            get {return _damage;}
            set {_damage=value;}
        }

        public int Collateral
        {
            get {return _collateral;}
            set {_collateral = value;}
        }

        public bool HasFlag(uint flag)
        {
            return ((_flags & flag) != 0);
        }

        public void AddFlag(uint flag)
        {
            _flags |= flag;
        }

        public void DelFlag(uint flag)
        {
            _flags &= ~flag;
        }

        public ProfileValue Profile
        {
            get {return _profile;}
            set {_profile = value;}
        }

        public Coordinate TargetCoor
        {
            get {return _target_coor;}
            set {_target_coor = value;}
        }

        /// <summary>
        /// Field order: shooter, shooter index, coordinate, weapon notation, number, range, target,
        /// target index, damage, collateral (version 38+), flags, profile (20+), player id and
        /// increment (22+), then max range and speed (55+). The indices are read as integers first
        /// and cast only once everything else has succeeded.
        /// </summary>
        public bool Read(TextReader istr, List<Ordnance> ordnance, int version)
        {
            if (! StreamIO.Read(istr,out _shooter))
                return false;
            // Shooter and target ids are stored 1-based and kept 0-based here.
            _shooter--;
            int n;
            if (! StreamIO.Read(istr,out n))
                return false;
            if (! _coor.Read(istr))
                return false;
            string s;
            if (! StreamIO.Read(istr,out s))
                return false;
            if (! StreamIO.Read(istr,out _number))
                return false;
            if (! StreamIO.Read(istr,out _range))
                return false;
            if (! StreamIO.Read(istr,out _target))
                return false;
            _target--;
            int m;
            if (! StreamIO.Read(istr,out m))
                return false;
            if (! StreamIO.Read(istr,out _damage))
                return false;
            _collateral  = 0;
            if (version >= 38 && ! StreamIO.Read(istr,out _collateral))
                return false;
            if (! StreamIO.Read(istr,out _flags))
                return false;
            _profile = ProfileValue.XDefaultAttack;
            if (version >= 20) {
                int k;
                if (! StreamIO.Read(istr,out k))
                    return false;
                _profile = (ProfileValue)k;
            }
            if (version >= 22) {
                if (! StreamIO.Read(istr,out _player_id))
                    return false;
                if (! StreamIO.Read(istr,out _increment))
                    return false;
                // Keeps the shared counter above every loaded increment: after loading shots with
                // increments 3 and 7 it is 8, so the next SetIncrement gives 8.
                if (_increment >= _max_increment)
                    _max_increment = _increment + 1;
            }
            else {
                // Older files carry no increment, so each loaded shot takes the next number in
                // load order.
                _player_id = Misc.XPlayerId;
                _increment = _max_increment++;
            }
            // The weapon is resolved from its notation against the supplied ordnance list;
            // resolving it here lets older files take range and speed from it.
            _weapon = Ordnance.ToOrdnance(s,ordnance);
            if (version >= 55) {
                if (! StreamIO.Read(istr,out _max_range))
                    return false;
                if (! StreamIO.Read(istr,out _speed))
                    return false;
            }
            else if (_weapon != null) {
                _max_range = _weapon.MaxRange;
                _speed = _weapon.Speed;
            }
            _shooter_index = (IndexValue)n;
            _target_index = (IndexValue)m;
            return true;
        }

        /// <summary>
        /// Writes the fields in the order Read takes them, each index right after its id.
        /// </summary>
        public bool Write(TextWriter ostr)
        {
            ostr.Write(_shooter+1);
            ostr.Write(' ');
            ostr.Write((int)_shooter_index);
            ostr.Write(' ');
            _coor.Write(ostr);
            ostr.Write(' ');
            // A missing weapon is written as None; on reading, that text goes to
            // Ordnance.ToOrdnance like any other notation.
            if (_weapon == null)
                ostr.Write("None");
            else
                ostr.Write(_weapon.Notation);
            ostr.Write(' ');
            ostr.Write(_number);
            ostr.Write(' ');
            ostr.Write(_range);
            ostr.Write(' ');
            ostr.Write(_target+1);
            ostr.Write(' ');
            ostr.Write((int)_target_index);
            ostr.Write(' ');
            ostr.Write(_damage);
            ostr.Write(' ');
            ostr.Write(_collateral);
            ostr.Write(' ');
            ostr.Write(_flags);
            ostr.Write(' ');
            ostr.Write((int)_profile);
            ostr.Write(' ');
            ostr.Write(_player_id);
            ostr.Write(' ');
            ostr.Write(_increment);
            ostr.Write(' ');
            ostr.Write(_max_range);
            ostr.Write(' ');
            ostr.Write(_speed);
            return true;
        }

        /// <summary>
        /// Six index kinds count as ground: ground units, air bases, SM sites, radar sites, AAA
        /// sites and command nodes. Any other index, the air index included, gives false.
        /// </summary>
        static public bool IsGroundIndex(IndexValue index)
        {
            switch (index) {
                case IndexValue.XGroundIndex:
                case IndexValue.XAirBaseIndex:
                case IndexValue.XSMSiteIndex:
                case IndexValue.XRadarSiteIndex:
                case IndexValue.XAAASiteIndex:
                case IndexValue.XCommandNodeIndex:
                    return true;
            }
            return false;
        }
    }
}
