namespace MapView
{
    /// <summary>
    /// Point in map miles. A struct, so copies never share their coordinates; Set changes both in
    /// place.
    /// </summary>
    public struct Point
    {
        // member data

        private double _x;

        private double _y;

        public Point(double x, double y)
        {
            _x=x;

            _y=y;
        }

        public double X
        {
            get
            {
                return _x;
            }

            set
            {
                _x = value;
            }
        }

        public double Y
        {
            get
            {
                return _y;
            }

            set
            {
                _y = value;
            }
        }

        public void Set(double x, double y)
        {
            _x=x;

            _y=y;
        }
    }
}
