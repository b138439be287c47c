/*
 * Obstruction whose default size is the fixed 26 that CloudSize reports; Read and Write carry only
 * the centre coordinate, so a cloud's size is not stored in text.
 */
using System.IO;
using Clash;

namespace MapModel
{
	public class Cloud : Obstruction
	{
        private const int XCloudSize = 26;

        public Cloud() : base(XCloudSize)
		{
		}

        public Cloud(Coordinate coor, double size) : base(coor,size)
		{
		}

        public bool Read(TextReader istr)
        {
	        return _coor.Read(istr);
        }

        public void Write(TextWriter ostr)
        {
            _coor.Write(ostr);
        }

        static public int CloudSize()
        {
            return XCloudSize;
        }
    }
}
