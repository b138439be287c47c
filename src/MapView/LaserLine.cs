/*
 * Mutable record of one shot line on the map: a shooter and a target, each held as an integer and
 * as an IndexValue, plus a coordinate, a remaining count and a laser flag. The single constructor
 * sets every field, and each property can overwrite its field later without any check.
 */
namespace MapView
{
    public class LaserLine
    {
        private int _shooter;
        private MapModel.IndexValue _shooter_index;
        private MapModel.Coordinate _coor;
        private int _target;
        private MapModel.IndexValue _target_index;
        /// <summary>
        /// The remaining count is stored as given; nothing in this class decrements it or checks
        /// its range.
        /// </summary>
        private int _remain;
        /// <summary>
        /// The flag is stored as given; this class attaches no behaviour to either value.
        /// </summary>
        private bool _is_laser;

        public LaserLine(int shooter, MapModel.IndexValue shooter_index, MapModel.Coordinate coor, int target, MapModel.IndexValue target_index, int remain, bool is_laser)
        {
            _shooter = shooter;
            _shooter_index = shooter_index;
            _coor = coor;
            _target = target;
            _target_index = target_index;
            _remain = remain;
            _is_laser = is_laser;
        }

        public int Shooter
        {
            get { return _shooter; }
            set { _shooter = value; }
        }

        public MapModel.IndexValue ShooterIndex
        {
            get { return _shooter_index; }
            set { _shooter_index = value; }
        }

        public MapModel.Coordinate Coor
        {
            get { return _coor; }
            set { _coor = value; }
        }

        public int Target
        {
            get { return _target; }
            set { _target = value; }
        }

        public MapModel.IndexValue TargetIndex
        {
            get { return _target_index; }
            set { _target_index = value; }
        }

        public int Remain
        {
            get { return _remain; }
            set { _remain = value; }
        }

        public bool IsLaser
        {
            get { return _is_laser; }
            set { _is_laser = value; }
        }
    }
}
