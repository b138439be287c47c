/*
 * Keeps an order of battle as a tree. Compound nodes (air forces, wings, organizations) own
 * ordered child lists, and squadron leaves name an aircraft type and a count. OB holds the
 * top-level nodes, two side labels, a format version and a running next-free index, and reads or
 * writes the whole tree as indented text with each compound's children between Begin and End
 * lines. Reading goes from OB.Read through Item.NewItem, which picks the node type from a
 * one-letter code, into each node's own Read, which recurses for children. Copy and CopyIn
 * duplicate subtrees and renumber clashing indices from the same counter NewIndex uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Clash;

namespace MapModel
{
    // Order of battle: air forces, wings, squadrons and organizations
    public class Item
    {
        // Constants

        public const string MsgAirForce = "Air Force";
        public const string MsgWing = "Wing";
        public const string MsgSquadron = "Squadron";
        public const string MsgOrganization = "Organization";
        public const string MsgUnknown = "Unknown";
        public const int NumberAirCategories = 3;
        public const int NumberCategories = 4;

        // Members

        protected int _index;
        protected SideValue _side;
        protected CategoryValue _category;
        protected int _training;
        protected string _name;
        protected int _color;

        // Attributes

        protected Item _up;

        /// <summary>
        /// Skips the single separator character that NameWrite puts before the name, then takes the
        /// rest of the line as the name, so a name may contain spaces but must end its line.
        /// </summary>
        protected bool NameRead(TextReader istr)
        {
            istr.Read();
            _name = istr.ReadLine();
            return true;
        }

        /// <summary>
        /// The leading space is the character NameRead discards, so the name round-trips unchanged.
        /// </summary>
        protected bool NameWrite(TextWriter ostr)
        {
            ostr.Write(' ');
            ostr.WriteLine(_name);
            return true;
        }

        public Item(SideValue side = SideValue.XNoSide, CategoryValue category = CategoryValue.XNoCategory,
            Item up = null)
        {
            _side = side;
            _category = category;
            // Training 4 is the level that TrainingCode maps to 'C' and TrainingMod to 1.0, which
            // are also the results both give for any unknown level.
            _training = 4;
            _up = up;
            // An index of -1 marks a node that has not been numbered yet; Read, Copy or the Index
            // setter assign the real one.
            _index = -1;
            _name = "";
            // Color stays -1 unless set; only CompoundItem writes and reads it, and reading it
            // requires format version 2 or later.
            _color = -1;
        }

        // Properties
        public int Index { get { return _index; } set { _index = value; } }
        public CategoryValue Category { get { return _category; } set { _category = value; } }
        public SideValue Side { get { return _side; } set { _side = value; } }
        public string Name { get { return _name; } set { _name = value; } }

        public int Training { get { return _training; } set { _training = value; } }
        /// <summary>
        /// Parent node, or null for a top-level node; Write uses null here to decide whether to
        /// emit the side token.
        /// </summary>
        public Item Up { get { return _up; } set { _up = value; } }

        public int Color { get { return _color; } set { _color = value; } }

        // Methods

        public bool IsAbove(Item item)
        {
            // Walks from item up through its parents and returns true if this node is item itself
            // or any ancestor of it. Example: for a squadron under a wing under an air force, the
            // air force, the wing and the squadron itself each return true for that squadron.
            for (; item != null; item = item.Up)
                if (item == this) return true;
            return false;
        }

        public virtual bool IsUnit() { return false; }

        /// <summary>
        /// A plain item has no children to search; CompoundItem and UnitItem override this with
        /// real lookups.
        /// </summary>
        public virtual Item FromIndex(int index) { return null; }

        /// <summary>
        /// For a leaf the highest index in its subtree is its own; CompoundItem takes the maximum
        /// over its children.
        /// </summary>
        public virtual int MaxIndex() { return _index; }

        public virtual void SetAllSide(SideValue side) { _side = side; }

        public virtual void SetTraining(int training) { _training = training; }

        /// <summary>
        /// Turns every non-squadron category into organization, while squadrons keep theirs;
        /// CompoundItem applies this down its whole subtree.
        /// </summary>
        public virtual void SetOrgCategory()
        {
            if (_category != CategoryValue.XSquadronValue)
                _category = CategoryValue.XOrganizationValue;
        }

        public virtual bool Read(TextReader istr, List<Aircraft> aircraft, int version) { return true; }

        public virtual bool Write(TextWriter ostr, int margin)
        {
            return true;
        }

        /// <summary>
        /// Writes four spaces per level, so margin 2 gives eight spaces; zero or a negative margin
        /// writes nothing.
        /// </summary>
        public static void Indent(TextWriter ostr, int margin)
        {
            while (margin-- > 0) ostr.Write("    ");
        }

        /// <summary>
        /// Maps the one-letter codes that Write emits to node types: F, W and O build compound
        /// nodes of that category, and S builds a squadron. Any other text gives null, which every
        /// caller here treats as a read failure. Matching is case-sensitive.
        /// </summary>
        public static Item NewItem(SideValue side, string buffer, Item up)
        {
            if (buffer == "F") return new CompoundItem(side, CategoryValue.XAirForceValue, up);
            if (buffer == "W") return new CompoundItem(side, CategoryValue.XWingValue, up);
            if (buffer == "S") return new UnitItem(side, up);
            if (buffer == "O") return new CompoundItem(side, CategoryValue.XOrganizationValue, up);
            return null;
        }

        /// <summary>
        /// Any category outside the four known ones, including XNoCategory, gives the Unknown
        /// label.
        /// </summary>
        public static string CategoryString(CategoryValue category)
        {
            switch (category)
            {
                case CategoryValue.XAirForceValue: return MsgAirForce;
                case CategoryValue.XWingValue: return MsgWing;
                case CategoryValue.XSquadronValue: return MsgSquadron;
                case CategoryValue.XOrganizationValue: return MsgOrganization;
                default: return MsgUnknown;
            }
        }

        /// <summary>
        /// Maps training levels 6 down to 1 onto the letters A to F; any other value falls back to
        /// 'C', the letter of the default level 4.
        /// </summary>
        public static char TrainingCode(int training)
        {
            switch (training)
            {
                case 6:
                    return 'A';
                case 5:
                    return 'B';
                case 4:
                    return 'C';
                case 3:
                    return 'D';
                case 2:
                    return 'E';
                case 1:
                    return 'F';
            }
            return 'C';
        }

        /// <summary>
        /// Multiplier per training level. Example: level 3 gives 0.75 and level 6 gives 2.0; any
        /// level outside 1 to 6 gives 1.0, the same as level 4.
        /// </summary>
        public static double TrainingMod(int level)
        {
            switch (level)
            {
                case 6:
                    return 2.0;
                case 5:
                    return 1.5;
                case 4:
                    return 1.0;
                case 3:
                    return 0.75;
                case 2:
                    return 0.5;
                case 1:
                    return 0.25;
            }
            return 1.0;
        }
    }

    /// <summary>
    /// A node with an ordered child list; writing keeps that order, and Preceeds relies on it.
    /// </summary>
    public class CompoundItem : Item
    {
        // Constructors
        public CompoundItem(SideValue side, CategoryValue category, Item up)
            : base(side, category, up)
        {
        }

        // Properties
        public List<Item> OrgList { get { return _org_list; } }

        // Methods

        public override Item FromIndex(int index)
        {
            // Pre-order, depth-first search: this node first, then each child subtree in list
            // order. If an index occurs twice, the first match wins.
            if (index == _index) return this;
            foreach (var item in _org_list)
            {
                var found = item.FromIndex(index);
                if (found != null) return found;
            }
            return null;
        }

        public override bool Read(TextReader istr, List<Aircraft> aircraft, int version)
        {
            // Field order after the code letter is index, training, color (from version 2), then
            // the name to the end of the line; the code letter and any side token were already
            // consumed by the caller.
            if (!StreamIO.Read(istr, out _index) || !StreamIO.Read(istr, out _training)) return false;
            if ((version >= 2) && !StreamIO.Read(istr, out _color)) return false;
            NameRead(istr);
            String label;
            // The child block must open with Begin; each following token is a child's code letter
            // until End, and the loop also stops at the first token that cannot be read.
            if (!StreamIO.Read(istr, out label) || (label != "Begin")) return false;
            while (StreamIO.Read(istr, out label) && (label != "End"))
            {
                var item = NewItem(_side, label, this);
                if (item == null) return false;
                // Outside organizations, a child whose category value is lower than the parent's
                // is rejected; organization nodes accept any child category. The check runs before
                // the child is read, so none of its data is consumed.
                if ((_category != CategoryValue.XOrganizationValue) && (item.Category < _category)) return false;
                if (!item.Read(istr, aircraft, version)) return false;
                // A child is added only after a successful read, so on failure it is dropped and
                // the parent keeps only the earlier siblings.
                _org_list.Add(item);
            }
            return true;
        }

        public override bool Write(TextWriter ostr, int margin)
        {
            Indent(ostr, margin);
            // Only top-level nodes carry the side token, which matches OB.Read reading a side
            // before each top-level code; children get their parent's side through NewItem when
            // read.
            if (_up == null)
            {
                ostr.Write(Misc.FromSide(_side));
                ostr.Write(' ');
            }
            switch (_category)
            {
                case CategoryValue.XAirForceValue:
                    ostr.Write("F");
                    break;
                case CategoryValue.XWingValue:
                    ostr.Write("W");
                    break;
                case CategoryValue.XSquadronValue:
                    ostr.Write("S");
                    break;
                case CategoryValue.XOrganizationValue:
                    ostr.Write("O");
                    break;
                default:
                    ostr.Write("X");
                    break;
            }
            ostr.Write(' ');
            ostr.Write(_index);
            ostr.Write(' ');
            ostr.Write(_training);
            ostr.Write(' ');
            // Color is written whatever the version; OB.Write always stamps format version 2,
            // under which Read expects it.
            ostr.Write(_color);
            NameWrite(ostr);
            // Begin and End sit one level deeper than the node line, and the children are written
            // at that same deeper level.
            Indent(ostr, margin + 1);
            ostr.Write("Begin\n");
            foreach (var item in _org_list) item.Write(ostr, margin + 1);
            Indent(ostr, margin + 1);
            ostr.Write("End\n");
            return true;
        }

        /// <summary>
        /// Example: node 3 with children 5 and 9, where 9 has a child 12, gives 12.
        /// </summary>
        public override int MaxIndex()
        {
            var index = _index;
            foreach (var item in _org_list)
            {
                var child_index = item.MaxIndex();
                if (child_index > index) index = child_index;
            }
            return index;
        }

        /// <summary>
        /// Compares positions in this node's direct child list only. It returns true when item0
        /// comes before item1, when item0 is found but item1 is not, or when both are the same
        /// node. It returns false when item1 comes first or when neither is a direct child.
        /// </summary>
        public bool Preceeds(Item item0, Item item1)
        {
            foreach (var item in _org_list)
            {
                if (item == item0) return true;
                if (item == item1) return false;
            }
            return false;
        }

        public override void SetAllSide(SideValue side)
        {
            base.SetAllSide(side);
            foreach (var item in _org_list) item.SetAllSide(side);
        }

        public override void SetTraining(int training)
        {
            base.SetTraining(training);
            foreach (var item in _org_list) item.SetTraining(training);
        }

        public override void SetOrgCategory()
        {
            base.SetOrgCategory();
            foreach (var item in _org_list) item.SetOrgCategory();
        }

        /// <summary>
        /// The child list this node owns; after Read or Copy, each child's Up points back to this
        /// node.
        /// </summary>
        private List<Item> _org_list = new List<Item>();
    }

    public class UnitItem : Item
    {
        private Aircraft _base;
        private int _number;

        // Constructors

        public UnitItem(SideValue side, Item up)
            : base(side, CategoryValue.XSquadronValue, up)
        {
            _base = null;
            _number = 0;
        }

        /// <summary>
        /// Copies only the aircraft type and count; side, category, parent, index, name and
        /// training all take the base defaults (no side, no category, null, -1, empty, 4).
        /// </summary>
        public UnitItem(UnitItem unit)
            : base(SideValue.XNoSide, CategoryValue.XNoCategory, null)
        {
            _base = unit.Base;
            _number = unit.Number;
        }

        public Aircraft Base { get { return _base; } set { _base = value; } }

        public int Number { get { return _number; } set { _number = value; } }

        /// <summary>
        /// Field order after the S code is index, aircraft notation, number, training, then the
        /// name to the end of the line, with no color and no child block. A notation that
        /// Aircraft.ToAircraft cannot resolve fails the read.
        /// </summary>
        public override bool Read(TextReader istr, List<Aircraft> aircraft, int version)
        {
            if (!StreamIO.Read(istr, out _index)) return false;
            String label;
            if (!StreamIO.Read(istr, out label)) return false;
            _base = Aircraft.ToAircraft(label, aircraft);
            if (_base == null) return false;
            if (!StreamIO.Read(istr, out _number) ||
                !StreamIO.Read(istr, out _training)) return false;
            // The same single-separator skip as NameRead, before taking the rest of the line as
            // the name.
            istr.Read();
            _name = istr.ReadLine();
            return true;
        }

        public override bool Write(TextWriter ostr, int margin)
        {
            Indent(ostr, margin);
            if (_up == null)
            {
                ostr.Write(Misc.FromSide(_side));
                ostr.Write(' ');
            }
            ostr.Write('S');
            ostr.Write(' ');
            ostr.Write(_index);
            ostr.Write(' ');
            // The notation is the token Read passes to Aircraft.ToAircraft, so the aircraft type
            // round-trips through it.
            ostr.Write(_base.Notation);
            ostr.Write(' ');
            ostr.Write(_number);
            ostr.Write(' ');
            ostr.Write(_training);
            ostr.Write(' ');
            ostr.WriteLine(_name);
            return true;
        }

        public override bool IsUnit() { return true; }

        public override Item FromIndex(int index)
        {
            return (_index == index) ? this : null;
        }

        /// <summary>
        /// Counts each aircraft of class XLgPlane as 4, each XLgCopter as 2 and any other class as
        /// 1. Example: 3 XLgPlane aircraft give 12.
        /// </summary>
        public static int UnitFootprint(UnitItem unit)
        {
            var aircraft = unit.Base;
            var number = unit.Number;
            switch (aircraft.Class)
            {
                case AircraftClass.XLgPlane:
                    return 4 * number;
                case AircraftClass.XLgCopter:
                    return 2 * number;
            }
            return number;
        }
    }

    public class OB
    {
        // Version Info

        private const int NewVersion = 2;

        // Members

        private int _version;
        /// <summary>
        /// Acts as the next free index: NewIndex hands it out and increments it, and Copy keeps it
        /// above every index it assigns or preserves.
        /// </summary>
        private int _max_index;
        /// <summary>
        /// Labels for the two sides, each read as a whole line; SideString indexes them by the
        /// side's integer value.
        /// </summary>
        private string[] _side_string = new string[2];
        private List<Item> _org_list = new List<Item>();

        public OB()
        {
            // A new OB reports version 1 until Clear or Read sets it; Clear uses the current
            // format version instead.
            _version = 1;
            _max_index = 0;
            _side_string[0] = _side_string[1] = "";
        }

        public void Clear()
        {
            _version = NewVersion;
            _max_index = 0;
            _side_string[0] = _side_string[1] = "";
            _org_list.Clear();
        }

        public List<Item> OrgList { get { return _org_list; } }

        public int Version { get { return _version; } }

        public int MaxIndex
        {
            get { return _max_index; }
            set { _max_index = value; }
        }

        public int NewIndex()
        {
            // Post-increment: with _max_index at 7 this returns 7 and leaves 8.
            return _max_index++;
        }

        public bool Read(TextReader istr, List<Aircraft> aircraft)
        {
            // Clearing first means a failed read leaves only what was parsed before the failure.
            Clear();
            if (!StreamIO.Read(istr, out _version) ||
                !StreamIO.Read(istr, out _max_index)) return false;
            // Discards the rest of the line that holds the max index, so the next two ReadLine
            // calls return the whole side-label lines.
            istr.ReadLine();
            _side_string[0] = istr.ReadLine();
            _side_string[1] = istr.ReadLine();
            String buffer;
            while (StreamIO.Read(istr, out buffer))
            {
                // Each top-level entry starts with a side token followed by a code letter; the
                // loop ends when no further token can be read.
                var side = Misc.ToSide(buffer);
                if (side == SideValue.XNoSide) return false;
                if (!StreamIO.Read(istr, out buffer)) return false;
                var item = Item.NewItem(side, buffer, null);
                if (item == null) return false;
                if (!item.Read(istr, aircraft, _version))
                {
                    if (!item.IsUnit()) _org_list.Add(item); // for diagnostics
                    return false;
                }
                _org_list.Add(item);
            }
            Console.WriteLine("Successful Oob.Read");
            return true;
        }

        /// <summary>
        /// Fills aircraft[side] with each aircraft type used by that side's squadrons, without
        /// duplicates. The caller must supply one list per side index, and the lists are appended
        /// to, not cleared.
        /// </summary>
        public static void GetAircraftList(OB oob, List<Aircraft>[] aircraft)
        {
            foreach (var item in oob.OrgList)
                GetAircraftList(item, aircraft);
        }

        public static void GetAircraftList(Item item, List<Aircraft>[] aircraft)
        {
            // A squadron adds its type under its own side; any other node is cast to CompoundItem
            // and recursed into.
            if (item.IsUnit())
            {
                var unit = (UnitItem)item;
                var base_aircraft = unit.Base;
                var side = (int)unit.Side;
                if (!aircraft[side].Contains(base_aircraft))
                    aircraft[side].Add(base_aircraft);
            }
            else
            {
                foreach (var child in ((CompoundItem)item).OrgList)
                    GetAircraftList(child, aircraft);
            }
        }

        public static bool IsIncluded(Aircraft aircraft, OB oob)
        {
            foreach (var item in oob.OrgList)
                if (IsIncluded(aircraft, item)) return true;
            return false;
        }

        /// <summary>
        /// True if any squadron in the subtree uses exactly this aircraft type; the search stops at
        /// the first match.
        /// </summary>
        public static bool IsIncluded(Aircraft aircraft, Item item)
        {
            if (item.IsUnit())
            {
                var unit = (UnitItem)item;
                return aircraft == unit.Base;
            }
            foreach (var child in ((CompoundItem)item).OrgList)
                if (IsIncluded(aircraft, child)) return true;
            return false;
        }


        public bool Write(TextWriter ostr)
        {
            // Always stamps the current format version rather than the one read, so a file read as
            // version 1 is written back in the version 2 layout, with colors.
            ostr.WriteLine(NewVersion);
            ostr.WriteLine(_max_index);
            ostr.WriteLine(_side_string[0]);
            ostr.WriteLine(_side_string[1]);
            // Top-level nodes start at margin 0, and each writes its own side token.
            foreach (var item in _org_list) item.Write(ostr, 0);
            return true;
        }

        public Item CopyIn(Item item)
        {
            // Raising _max_index past the source subtree's highest index means every renumbered
            // copy gets an index above any index the source uses. Example: source indices up to 9
            // with _max_index 4 give 10, so the first clash becomes 10.
            var index = item.MaxIndex();
            if (_max_index <= index) _max_index = index + 1;
            return Copy(item, true);
        }

        /// <summary>
        /// Deep-copies a subtree without attaching it, so the caller must add the result to a list.
        /// The top copy keeps the source's parent, and each child copy gets the new compound as
        /// parent. With increment, an index already present in this OB is replaced by the next free
        /// one; otherwise the index is kept and _max_index is raised past it.
        /// </summary>
        public Item Copy(Item item, bool increment)
        {
            var side = item.Side;
            var category = item.Category;
            var up = item.Up;
            if (item.IsUnit())
            {
                var unit = (UnitItem)item;
                // The copy constructor does not carry side, name or training from the source unit,
                // so they are set here, with the category and, for the top copy, the parent.
                var unit_copy = new UnitItem(unit);
                unit_copy.Side = side;
                unit_copy.Category = category;
                unit_copy.Up = up;
                unit_copy.Name = unit.Name;
                unit_copy.Training = unit.Training;
                // FromIndex searches only nodes already in this OB, not the copies being built.
                // Example: with _max_index 10 and source index 3 already present, the copy gets 10
                // and _max_index becomes 11; a source index 12 that is not present is kept and
                // _max_index becomes 13.
                if (increment && (FromIndex(unit.Index) != null))
                    unit_copy.Index = _max_index++;
                else
                {
                    unit_copy.Index = unit.Index;
                    if (_max_index <= unit.Index) _max_index = unit.Index + 1;
                }
                return unit_copy;
            }
            var compound = (CompoundItem)item;
            var compound_copy = new CompoundItem(side, category, up);
            compound_copy.Name = compound.Name;
            compound_copy.Training = compound.Training;
            if (increment && (FromIndex(item.Index) != null))
                compound_copy.Index = _max_index++;
            else
            {
                compound_copy.Index = item.Index;
                if (_max_index <= item.Index) _max_index = item.Index + 1;
            }
            // Children are copied after the parent's index is settled, in list order, so
            // renumbering follows pre-order.
            foreach (var child in compound.OrgList)
            {
                var child_copy = Copy(child, increment);
                child_copy.Up = compound_copy;
                compound_copy.OrgList.Add(child_copy);
            }
            return compound_copy;
        }

        /// <summary>
        /// Searches the top-level trees in list order and returns the first node with that index,
        /// or null.
        /// </summary>
        public Item FromIndex(int index)
        {
            foreach (var item in _org_list)
            {
                var found = item.FromIndex(index);
                if (found != null) return found;
            }
            return null;
        }

        public string SideString(SideValue side)
        {
            // XNoSide, or a side whose label is empty, gives Unknown.
            return (side == SideValue.XNoSide || _side_string[(int)side] == "") ? "Unknown" : _side_string[(int)side];
        }
    }
}
