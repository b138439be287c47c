/*
 * Holds small scenario records: a flight's rectangular area, a side-tagged delta with a timestamp,
 * a link from indices to a unit, a loss entry, a crew drop, and a flight arrival. Apart from
 * Crashed, each record reads and writes its fields as space-separated text in a fixed order. The
 * fields go through StreamIO and the Read and Write methods of Coordinate, Date and UnitItem. Read
 * methods overwrite fields in place as they go and return false at the first field that fails, so
 * a failed read can leave a record partly updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Clash;

namespace MapModel
{
    /// <summary>
    /// Rectangle tagged with a flight number; the full constructor stores UpperLeft as the minimum
    /// corner and LowerRight as the maximum corner.
    /// </summary>
    public class MissionBox
    {
        private int _flight;
        private Coordinate _upper_left;
        private Coordinate _lower_right;

        // A new empty rectangle
        public MissionBox(int flight = 0) {
            _flight = flight;
        }

        // A new rectangle
        public MissionBox(int flight, Coordinate upper_left, Coordinate lower_right)  {
            _flight = flight;
            // Normalizes the corners whatever order they are passed in, e.g. (5,2) and (1,8)
            // become upper_left (1,2) and lower_right (5,8); Inside and Interior rely on this
            // order.
            double s_min_x = Math.Min(upper_left.X, lower_right.X);
            double s_min_y = Math.Min(upper_left.Y, lower_right.Y);
            double s_max_x = Math.Max(upper_left.X, lower_right.X);
            double s_max_y = Math.Max(upper_left.Y, lower_right.Y);

            _upper_left = Coordinate.Set(s_min_x, s_min_y);
            _lower_right = Coordinate.Set(s_max_x, s_max_y);
        }

        public int Flight { get { return _flight; } }

        public Coordinate UpperLeft { get { return _upper_left; } }

        public Coordinate LowerRight { get { return _lower_right; } }

        //Input
        public bool Read(TextReader istr) {
            // Takes both corners exactly as they appear in the stream, after the flight number,
            // without the min/max step the constructor applies.
            if (! StreamIO.Read(istr, out _flight)) return false;
            if (! _upper_left.Read(istr)) return false;
            if (! _lower_right.Read(istr)) return false;
            return true;
        }

        public bool Write(TextWriter ostr) {
            ostr.Write(_flight);
            ostr.Write(' ');
            _upper_left.Write(ostr);
            ostr.Write(' ');
            _lower_right.Write(ostr);
            return true;
        }

        // True if Point is inside rectangle
        public bool Inside(Coordinate coor) {
            // Bounds are inclusive, so with corners (1,2) and (5,8) the edge point (5,2) counts as
            // inside.
            return (_upper_left.X <= coor.X) && (_upper_left.Y <= coor.Y)
                    && (coor.X <= _lower_right.X) && (coor.Y <= _lower_right.Y);
        }

        // A random point inside rectangle
        public Coordinate Interior() {
            // Width and height are each scaled by a separate Misc.Randomm call, so x and y vary
            // independently.
            double dx = _lower_right.X - _upper_left.X;
            double dy = _lower_right.Y - _upper_left.Y;
            return new Coordinate(
                _upper_left.X + Misc.Randomm() * dx,
                _upper_left.Y + Misc.Randomm() * dy
            );
        }

        // True if rectangle has no volume
        public bool IsEmpty() {
            // True only when both corners are equal under Coordinate's ==; a box with zero width
            // but nonzero height is not reported empty.
            return _upper_left == _lower_right;
        }
    }

    public class SatcomVar
    {
        private int _delta;
        private SideValue _side;
        private Date _when;

        // A new empty variation
        public SatcomVar() {
            _delta = 0;
            _side = SideValue.XSideA;
            _when = new Date(1900, 1, 1, 0, 0, 0);
        }

        // A new variation
        public SatcomVar(int delta, SideValue side, Date when) {
            _delta = delta;
            _side = side;
            _when = when;
        }

        public int Delta {
            get { return _delta; }
            set { _delta = value; }
        }

        public SideValue Side {
            get { return _side; }
            set { _side = value; }
        }

        public Date When {
            get { return _when; }
            set { _when = value; }
        }

        //Input
        public bool Read(TextReader istr) {
            int x;
            // Order on the stream is delta, side as an integer, then date; the side is assigned
            // only after the date has been read.
            if (! StreamIO.Read(istr, out _delta)) return false;
            if (! StreamIO.Read(istr, out x)) return false;
            if (! _when.Read(istr)) return false;
            // The integer is cast to SideValue with no range check.
            _side = (SideValue) x;
            return true;
        }

        public bool Write(TextWriter ostr) {
            ostr.Write(_delta);
            ostr.Write(' ');
            ostr.Write((int) _side);
            ostr.Write(' ');
            _when.Write(ostr);
            return true;
        }
    }

    public class DroneLink {
        private int _index;
        private int _drone_index;
        private UnitItem _unit;

        public DroneLink(int index = 0, int drone_index = 0, UnitItem unit = null) {
            _index = index;
            _drone_index = drone_index;
            _unit = unit;
        }

        public int Index {
            get { return _index; }
            set { _index = value; }
        }

        public int DroneIndex {
            get { return _drone_index; }
            set { _drone_index = value; }
        }

        public UnitItem Unit {
            get { return _unit; }
            set { _unit = value; }
        }

        //Input
        public bool Read(TextReader istr, List<Aircraft> aircraft, int version) {
            // Reads index, drone index and a side token, which Misc.ToSide converts. The next
            // string read overwrites that token and is not used. The UnitItem built with the
            // converted side then reads the rest of the record.
            if (! StreamIO.Read(istr, out _index)) return false;
            if (! StreamIO.Read(istr, out _drone_index)) return false;
            string side;
            if (! StreamIO.Read(istr, out side)) return false;
            SideValue s = Misc.ToSide(side);
            if (! StreamIO.Read(istr, out side)) return false;
            UnitItem unit = new UnitItem(s, null);
            if (! unit.Read(istr, aircraft, version)) return false;
            // _unit is replaced only after the unit read succeeds; a failed read leaves the
            // previous unit in place.
            _unit = unit;
            return true;
        }

        /// <summary>
        /// Writes the two indices and then the unit, passing 0 as UnitItem.Write's second argument;
        /// _unit must be non-null here.
        /// </summary>
        public bool Write(TextWriter ostr) {
            ostr.Write(_index);
            ostr.Write(' ');
            ostr.Write(_drone_index);
            ostr.Write(' ');
            if (! _unit.Write(ostr, 0)) return false;
            return true;
        }
    }

    /// <summary>
    /// Pairs a Counter with a loss kind; it has no setters and no serialization.
    /// </summary>
    public class Crashed {
        private Counter _aircraft;
        private LossValue _loss_type;

        // A new history of a loss
        public Crashed(Counter aircraft = null, LossValue loss_type = LossValue.XAALoss) {
            _aircraft = aircraft;
            _loss_type = loss_type;
        }

        public Counter Aircraft { get { return _aircraft; } }

        public LossValue LossType { get { return _loss_type; } }
    }

    public class Drop {
        private int _crew;
        private SideValue _side;
        private Coordinate _coor;
        private Date _when;

        // A new empty drop
        public Drop() {
            _crew = 0;
            _side = SideValue.XNoSide;
            _when = new Date(1900, 1, 1, 0, 0, 0);
        }

        // A new drop
        public Drop(int crew, SideValue side, double x_coor, double y_coor, Date when) {
            _crew = crew;
            _side = side;
            _coor = Coordinate.Set(x_coor, y_coor);
            _when = when;
        }

        public int Crew { get { return _crew; } }

        public SideValue Side { get { return _side; } }

        public Coordinate Coor { get { return _coor; } }

        public Date When { get { return _when; } }

        //Input
        public bool Read(TextReader istr) {
            int s;
            if (! StreamIO.Read(istr, out _crew)) return false;
            if (! StreamIO.Read(istr, out s)) return false;
            if (! _coor.Read(istr)) return false;
            _side = (SideValue) s;
            // Only XNoSide and XSideB are accepted. Any other value returns false before the date
            // is read, with _side already holding the rejected value.
            if ((_side != SideValue.XNoSide) && (_side != SideValue.XSideB)) return false;
            if (! _when.Read(istr)) return false;
            return true;
        }

        public bool Write(TextWriter ostr) {
            ostr.Write(_crew);
            ostr.Write(' ');
            ostr.Write((int) _side);
            ostr.Write(' ');
            _coor.Write(ostr);
            ostr.Write(' ');
            // Returns Date.Write's result, unlike the other Write methods, which return true
            // unconditionally.
            return _when.Write(ostr);
        }
    }

    // =======================
    // Arrival: aircraft flight return
    // =======================

    public class Arrival {
        /// <summary>
        /// Both constants are bit 0 (value 1), so the all-flags mask and the done flag are the same
        /// value.
        /// </summary>
        public const uint XArrivalDone = 1u << 0;
        public const uint XArrivalAll = 1u << 0;

        private int _flight;
        private Coordinate _where;
        private Date _when = new Date(1900, 1, 1, 0, 0, 0);
        private uint _flags;

        public Arrival()
        {
        }

        public Arrival(int flight, double x_coor, double y_coor, Date when) {
            _flight = flight;
            _where = Coordinate.Set(x_coor, y_coor);
            _when = when;
            _flags = 0;
        }

        public int Flight {
            get { return _flight; }
            set { _flight = value; }
        }

        public Coordinate Where {
            get { return _where; }
            set { _where = value; }
        }

        public Date When {
            get { return _when; }
            set { _when = value; }
        }

        /// <summary>
        /// True when any bit of the given mask is set in _flags.
        /// </summary>
        public bool HasFlag(uint flag) {
            return (_flags & flag) != 0;
        }

        public uint Flags {
            get { return _flags; }
            set { _flags = value; }
        }

        /// <summary>
        /// Sets the given bits and leaves the others as they are.
        /// </summary>
        public void AddFlag(uint flag) {
            _flags |= flag;
        }

        public void DelFlag(uint flag) {
            // Clears the given bits and leaves the others as they are.
            _flags &= ~flag;
        }

        //Input
        public bool Read(TextReader istr, int version) {
            if (! StreamIO.Read(istr, out _flight)) return false;
            // The flight number is one-based in the stream and zero-based in memory, e.g. 3 on
            // file becomes 2; Write adds 1 back.
            _flight--;
            _flags = 0;
            // Flags appear only from version 16 on and are masked to XArrivalDone, so 5 on file
            // becomes 1. Older streams leave the flags at 0.
            if (version >= 16) {
                if (! StreamIO.Read(istr, out _flags)) return false;
                _flags &= XArrivalDone;
            }
            if (! _where.Read(istr)) return false;
            if (! _when.Read(istr)) return false;
            return true;
        }

        /// <summary>
        /// Always writes the flags field, so the output follows the version-16 layout whatever
        /// version was read.
        /// </summary>
        public bool Write(TextWriter ostr) {
            ostr.Write(_flight + 1);
            ostr.Write(' ');
            ostr.Write(_flags);
            ostr.Write(' ');
            _where.Write(ostr);
            ostr.Write(' ');
            _when.Write(ostr);
            return true;
        }
    }
}
