/*
 * Holds ordered map coordinates in linked lists and answers geometric questions about them. A Path
 * tests whether a point lies within a tolerance of one of its points or of a segment between them.
 * A Contour treats its points as a closed ring and tests points for inclusion by counting edge
 * crossings. Both read and write themselves as a count followed by that many coordinates, through
 * StreamIO and MapCoor's own Read and Write, so Write's output has the layout Read expects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Clash;

namespace MapModel
{
	public class Path : LinkedList<MapCoor>
	{
		public Path()
			: base()
		{
		}

		/// <summary>
		/// Returns true at the first stored point within tolerance of coor under MapCoor.Distance;
		/// an empty path gives false.
		/// </summary>
		private bool NearCoor(MapCoor coor, int tolerance)
		{
			foreach (MapCoor map_coor in this)
			{
				if (MapCoor.Distance(map_coor, coor) <= tolerance)
				{
					coor = map_coor;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Walks every segment, starting with the one from the last point back to the first, and
		/// returns true at the first segment the point lies near. Horizontal and vertical segments
		/// compare the perpendicular offset; e.g. segment (0,5)-(10,5), point (4,7), tolerance 2: x
		/// 4 lies in 0..10 and |5-7| = 2, so true.
		/// </summary>
		private bool InterPath(MapCoor coor, int tolerance)
		{
			LinkedListNode<MapCoor> last_node = Last;
			if (last_node == null)
			{
				return false;
			}

			MapCoor last_coor = last_node.Value;
			foreach (MapCoor map_coor in this)
			{
				if (last_coor.Y == map_coor.Y) // same y, horizontal
				{
					double x = coor.X;
					double y = last_coor.Y;
					if (Math.Min(last_coor.X, map_coor.X) <= x && x <= Math.Max(last_coor.X, map_coor.X) &&
					   Math.Abs(y - coor.Y) <= tolerance)
					{
						coor = new MapCoor(x, y);
						return true;
					}
				}
				else if (last_coor.X == map_coor.X) // same x, vertical
				{
					double x = last_coor.X;
					double y = coor.Y;
					if (Math.Min(last_coor.Y, map_coor.Y) <= y && y <= Math.Max(last_coor.Y, map_coor.Y) &&
					   Math.Abs(x - coor.X) <= tolerance)
					{
						coor = new MapCoor(x, y);
						return true;
					}
				}
				else // analytical y = ax + b
				{
					// Neither dx nor dy is zero here, so the slope is finite and nonzero. x is
					// where the line reaches the point's height, and y then reproduces coor.Y, so
					// diff is in effect the horizontal gap; x must also fall within the segment's
					// X span.
					double a = (map_coor.Y - last_coor.Y) / (map_coor.X - last_coor.X);
					double x = ((coor.Y - last_coor.Y) / a) + last_coor.X;
					double y = ((x - last_coor.X) * a) + last_coor.Y;
					double diff = Math.Abs(x - coor.X) + Math.Abs(y - coor.Y);
					if (Math.Min(last_coor.X, map_coor.X) <= x && x <= Math.Max(last_coor.X, map_coor.X) &&
					   diff <= tolerance)
					{
						coor = new MapCoor((int)(x + 0.5), (int)(y + 0.5));
						return true;
					}
				}
				last_coor = map_coor;
			}
			return false;
		}

		/// <summary>
		/// Checks the stored points first, then the segments between them.
		/// </summary>
		public bool NearPath(MapCoor coor, int tolerance)
		{
			if (NearCoor(coor, tolerance))
			{
				return true;
			}
			return InterPath(coor, tolerance);
		}

		/// <summary>
		/// Empties the list before reading; a failed read returns false and keeps the coordinates
		/// read so far. A count of zero or less yields an empty list and true.
		/// </summary>
		public bool Read(TextReader istr)
		{
			Clear();
			int count;
			if (!StreamIO.Read(istr, out count))
			{
				return false;
			}
			while (count-- > 0)
			{
				MapCoor coor = new MapCoor(0, 0); // buffer
				if (!coor.Read(istr))
				{
					return false;
				}
				AddLast(coor);
			}
			return true;
		}

		public bool Write(TextWriter ostr)
		{
			ostr.Write(Count);
			foreach (MapCoor coor in this)
			{
				ostr.Write(' ');
				if (!coor.Write(ostr))
				{
					return false;
				}
			}
			return true;
		}
	}
	
	//--------------------------------------------------

	public class Contour : LinkedList<MapCoor>
	{
		public Contour()
			: base()
		{
		}

		/// <summary>
		/// Closes the ring explicitly by appending the first coordinate when it differs from the
		/// last; an empty contour is left as is.
		/// </summary>
		private void Complete()
		{
			LinkedListNode<MapCoor> first_node = First;
			LinkedListNode<MapCoor> last_node = Last;
			if (first_node != null && last_node != null)
			{
				MapCoor first_coor = first_node.Value;
				MapCoor last_coor = last_node.Value;
				if (first_coor != last_coor)
				{
					AddLast(first_coor);
				}
			}
		}

		public bool Read(TextReader istr)
		{
			Clear();
			int count;
			if (!Clash.StreamIO.Read(istr, out count))
			{
				return false;
			}
			while (count-- > 0)
			{
				MapCoor coor = new MapCoor(0, 0);
				if (!coor.Read(istr))
				{
					return false;
				}
				AddLast(coor);
			}
			return true;
		}

		public bool Write(TextWriter ostr)
		{
			ostr.Write(Count);
			foreach (MapCoor coor in this)
			{
				ostr.Write(' ');
				if (!coor.Write(ostr))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Even-odd crossing test: counts the edges that a ray from the point toward +X crosses,
		/// starting with the closing edge from the last point to the first. Horizontal edges are
		/// skipped, and the half-open Y range (min, max] keeps a vertex shared by two edges from
		/// counting twice. E.g. square (0,0),(10,0),(10,10),(0,10) with point (5,5): only edge
		/// (10,0)-(10,10) counts, and a count of 1 is odd, so the point is inside.
		/// </summary>
		public bool Inside(MapCoor coor)
		{
			int count = 0;
			LinkedListNode<MapCoor> last_node = Last;
			if (last_node == null) // bogus
			{
				return false;
			}

			MapCoor last_coor = last_node.Value;
			foreach (MapCoor map_coor in this)
			{
				if (coor.Y > Math.Min(last_coor.Y, map_coor.Y) &&
					coor.Y <= Math.Max(last_coor.Y, map_coor.Y) &&
					coor.X <= Math.Max(last_coor.X, map_coor.X) &&
					last_coor.Y != map_coor.Y)
				{
					double x = (coor.Y - last_coor.Y) * (map_coor.X - last_coor.X) / (map_coor.Y - last_coor.Y) + last_coor.X;
					if (last_coor.X == map_coor.X || coor.X <= x)
					{
						++count;
					}
				}
				last_coor = map_coor;
			}
			return (count % 2 == 1);
		}

		/// <summary>
		/// True when every point of the other contour lies on the same side of this one, all inside
		/// or all outside; an empty contour gives true.
		/// </summary>
		public bool Nested(Contour contour)
		{
			bool first = false;
			bool status = false;
			foreach (MapCoor map_coor in contour)
			{
				if (!first)
				{
					status = Inside(map_coor);
					first = true;
				}
				else if (Inside(map_coor) != status)
				{
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Judges the whole contour by its first point only; an empty contour is never inside.
		/// </summary>
		public bool Inside(Contour contour)
		{
            LinkedListNode<MapCoor> first_node = contour.First;
            if (first_node == null)
            {
                return false;
            }

            return Inside(first_node.Value);
        }
	}
}
