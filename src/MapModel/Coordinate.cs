/*
 * A mutable 2D point with exact equality, text input and output as two space-separated numbers,
 * and -1 as the invalid marker.
 */
namespace MapModel {
public struct Coordinate {
	public Coordinate(double x, double y) { _x = x; _y = y; }
	/// <summary>
	/// Every call overwrites the shared static XTemp and returns it; being a struct, the caller
	/// gets a copy.
	/// </summary>
	public static Coordinate Set(double x, double y) {
		XTemp.X = x;
		XTemp.Y = y;
		return XTemp;
	}
	public override bool Equals(object obj) {
		//Check for null and compare run-time types.
		if ((obj == null) || (this.GetType() != obj.GetType())) return false;
		Coordinate p = (Coordinate)obj;
		return (this == p);
	}
	public static bool operator ==(Coordinate coor1, Coordinate coor2) {
		return coor1.X == coor2.X && coor1.Y == coor2.Y;
	}
	public static bool operator !=(Coordinate coor1, Coordinate coor2) {
		return !(coor1 == coor2);
	}
	public override int GetHashCode() {
		// Truncates each axis before XOR, so (2.7, 3.1) hashes to 2 ^ 3 = 1; points equal under ==
		// hash alike.
		return ((int)X) ^ ((int)Y);
	}
	public bool Read(System.IO.TextReader istr) {
		// Reads x then y, the order Write emits; a failure on y leaves _x already overwritten.
		if (!Clash.StreamIO.Read(istr, out _x) || !Clash.StreamIO.Read(istr, out _y)) {
			return false;
		}
		return true;
	}
	public bool Write(System.IO.TextWriter ostr) {
		ostr.Write(this._x);
		ostr.Write(' ');
		ostr.Write(this._y);
		return true;
	}
	public double X { get { return this._x; } set { this._x = value; } }
	public double Y { get { return this._y; } set { this._y = value; } }
	static Coordinate XTemp = new Coordinate(-1, -1);
	public static Coordinate Invalid = new Coordinate(-1, -1);

	public static double Range(Coordinate a, Coordinate b) {
		return Misc.Range(a.X, a.Y, b.X, b.Y);
	}
	public static bool IsValid(Coordinate coor) {
		// Either axis at -1 counts as invalid, so (-1, 5) fails.
		return coor.X != -1 && coor.Y != -1;
	}
	double _x;
	double _y;
}
}
