/*
 * Immutable pairing of a map coordinate with a burn-out value, fixed at construction and readable
 * only through getters.
 */
namespace MapView
{
    public class MTrail
    {
        private MapModel.Coordinate _coor;
        private double _burn_out;

        /// <summary>
        /// Burn-out starts at zero and the coordinate keeps its type default.
        /// </summary>
        public MTrail()
        {
            _burn_out = 0.0;
        }

        public MTrail(MapModel.Coordinate coor, double burn_out)
        {
            _coor = coor;
            _burn_out = burn_out;
        }

        public MapModel.Coordinate Coor
        {
            get { return _coor; }
        }

        public double BurnOut
        {
            get { return _burn_out; }
        }
    }
}
