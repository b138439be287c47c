/*
 * Pairs a target number with an IndexValue and compares pairs by value. Read and Write move a pair
 * as two integers, converting the target between the 1-based form in the file and the 0-based form
 * kept in memory.
 */
using System;
using System.IO;

namespace MapModel
{
	public class PTarget
	{
		private int _target;
		private IndexValue _index;
		
		public PTarget(int target = 0, IndexValue index = IndexValue.XGroundIndex)
		{
			_target = target;
			_index = index;
		}
		
		public int Target
		{
			get {
				return _target;
			}
			set {
				_target = value;
			}
		}
		
		public IndexValue Index
		{
			get {
				return _index;
			}
			set {
				_index = value;
			}
		}
		
		public void Set(int target, IndexValue index)
		{
			_target = target;
			_index = index;
		}
		
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
				return false;
			PTarget other = (PTarget)obj;
			return this == other;
		}
		
		public override int GetHashCode()
		{
			// Uses the same two fields that == compares, so equal pairs hash alike.
			return _target ^ (int)_index;
		}
		
		public static bool operator ==(PTarget ptarget0, PTarget ptarget1)
		{
			// A null operand equals only another null.
			if ((object)ptarget0 == null || (object)ptarget1 == null)
				return (object)ptarget0 == (object)ptarget1;
			return ptarget0.Target == ptarget1.Target && ptarget0.Index == ptarget1.Index;
		}
		
		public static bool operator !=(PTarget ptarget0, PTarget ptarget1)
		{
			return !(ptarget0 == ptarget1);
		}
		
		public bool Read(TextReader istr)
		{
			if (!Clash.StreamIO.Read(istr, out _target))
				return false;
			int index;
			if (!Clash.StreamIO.Read(istr, out index))
				return false;
			// Example: a file value of 5 is stored as 4, and Write adds the 1 back. The index
			// integer is cast to IndexValue unchanged.
			_target--; // PLACEMENT IDS ARE 1-BASED IN FILE
			_index = (IndexValue)index;
			return true;
		}
		
		public bool Write(TextWriter ostr)
		{
			ostr.Write(_target + 1); // PLACEMENT IDS ARE 1-BASED IN FILE
			ostr.Write(' ');
			ostr.Write((int)_index);
			return true;
		}
	}
}
