using System.IO;
using System.Collections.Generic;

namespace MapModel
{
	// Inventory -- supply item
	public class Inventory
	{
		public Inventory (int number = 0, Ordnance weapon = null)
		{
			_number = number;
			_weapon = weapon;
		}

		//	Attributes

		private int		_number;										// pieces
		private Ordnance	_weapon;									// ordnance

		//  Properties

		public int Number
		{																// pieces
			get { return _number; }
			set { _number = value; }
		}

		public Ordnance Weapon
		{																// ordnance
			get { return _weapon; }
			set { _weapon = value; }
		}

		//  Stream I/O

		public bool Read (TextReader istr, List<Ordnance> ordnance)
		{																// read in
			// The count comes first and the notation second, matching Write.
			if (!Clash.StreamIO.Read (istr, out _number)) return false;

			string buffer;
			if (!Clash.StreamIO.Read (istr, out buffer)) return false;

			_weapon = Ordnance.ToOrdnance(buffer, ordnance);
			// An unknown notation fails the read, although _number has already been overwritten.
			if (_weapon == null) return false;

			return true;											// done
		}

		public bool Write (TextWriter ostr)
		{																// write out
			ostr.Write (_number);
			ostr.Write (' ');
			// Needs a non-null weapon. No newline is written, so the caller separates entries.
			ostr.Write (_weapon.Notation);

			return true;											// done
		}

		// Services

		public static void AddToInventory (int number, Ordnance weapon, LinkedList<Inventory> supply)
		{																// add to inventory
			foreach (Inventory inventory in supply)						// existing?
			{
				// Matches on the same object, not on notation, so the weapons must come from the
				// same list.
				if (inventory.Weapon == weapon)
				{
					inventory.Number += number;							// add to inventory
					return;
				}
			}
																		// not existing...
			Inventory newinv = new Inventory (number, weapon);			// add new
			supply.AddLast (newinv);
		}

		public static int TakeFromInventory (int number, Ordnance weapon, LinkedList<Inventory> supply, bool remove = false)
		{																// take from inventory
																		// insufficient supply?
																		// return number actually took
			for (LinkedListNode<Inventory> node = supply.First; node != null; node = node.Next)
			{
				Inventory inv = node.Value;

				if (inv.Weapon == weapon)
				{
					// Clamps to what is there, so stock never goes negative; the return value says
					// how much was actually taken.
					if (inv.Number < number) number = inv.Number;
					inv.Number -= number;

					if (remove && inv.Number == 0)						// remove weapon from inventory if specified
					{
						// Removes only when asked; otherwise an empty entry stays in the list.
						supply.Remove(node);
					}

					return number;
				}
			}

			return 0;														// not in inventory
		}

		public static bool HasInInventory (Ordnance weapon, LinkedList<Inventory> supply)
		{																// has in inventory?
			foreach (Inventory inventory in supply)
			{
				if (inventory.Weapon == weapon) return inventory.Number != 0;
			}

			// A weapon with no entry at all counts as available, yet InventoryCount gives 0 for
			// it.
			return true;
		}

		public static int InventoryCount (Ordnance weapon, LinkedList<Inventory> supply)
		{																// inventory count in supply
			foreach (Inventory inventory in supply)
			{
				if (inventory.Weapon == weapon) return inventory.Number;
			}

			return 0;
		}
	}
}
