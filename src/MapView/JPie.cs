/*
 * Immutable pairing of a map coordinate with a fractional value, both fixed at construction and
 * readable only through getters.
 */
namespace MapView
{
    public class JPie
    {
        private MapModel.Coordinate _coor;
        private double _fraction;

        /// <summary>
        /// Fraction starts at zero and the coordinate keeps its type default.
        /// </summary>
        public JPie()
        {
            _fraction = 0.0;
        }

        public JPie(MapModel.Coordinate coor, double fraction)
        {
            _coor = coor;
            _fraction = fraction;
        }

        public MapModel.Coordinate Coor
        {
            get { return _coor; }
        }

        public double Fraction
        {
            get { return _fraction; }
        }
    }
}
