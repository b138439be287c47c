/*
 * Holds a wind direction and speed and reads or writes them through StreamIO as two numbers in
 * that order, separated by a space on output.
 */
using System.IO;
using Clash;

namespace MapModel
{
    public class WindVector
    {
        private double _direction;
        private double _speed;

        public WindVector(double direction = 0, double speed = 0)
        {
            _direction = direction;
            _speed = speed;
        }

        public double Direction { get { return _direction; } set { _direction = value; } }

        public double Speed { get { return _speed; } set { _speed = value; } }

        /// <summary>
        /// Reads directly into the fields through out arguments, so a failed speed read leaves the
        /// direction already replaced.
        /// </summary>
        public bool Read(TextReader istr)
        {
            if (!StreamIO.Read(istr, out _direction))
            {
                return false;
            }
            if (!StreamIO.Read(istr, out _speed))
            {
                return false;
            }
            return true;
        }

        public bool Write(TextWriter ostr)
        {
            ostr.Write(_direction);
            ostr.Write(' ');
            ostr.Write(_speed);
            return true;
        }
    }
}
