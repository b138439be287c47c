/*
 * Tracks one counter on the map: a flight of _number units of one UnitItem, with position,
 * heading, speed, fuel, per-slot ordnance counts, cargo and bit flags, and answers what that
 * flight can do. Most queries walk CurrentLoad(), the load list that _loadout picks from the
 * unit's aircraft, alongside the parallel _count array, so the two must stay the same length;
 * Clear, ResetLoadout and ReadLoads fill or rebuild _count for that reason. Update advances
 * facing, timers, fuel and position each tick, and TopRange ties fuel burn to speed and cargo.
 * Read consumes the field order Write emits and accepts older layouts by version. The static
 * helpers answer the same kind of questions for a given counter through its unit's Aircraft.
 */
using Clash;
using System;
using System.Collections.Generic;
using System.IO;

namespace MapModel
{
public class Counter
{
    /// <summary>
    /// Passing no unit gives an empty _count and makes Clear take its zeroing branch.
    /// </summary>
    public Counter(UnitItem unit = null)
    {
        _unit = unit;
        _speed = _minimum_speed = _cruise_speed = _maximum_speed = 0;
        _loadout = 0;

        if (_unit != null)
        {
            // _loadout is still 0 here, so _count is sized for the first load list before Clear's
            // InitCount writes into it.
            int n = CurrentLoad().Count;
            _count = new int[n];
        }
        _mission = MissionValue.XNoMission;
        _lastOrder = -1000;
        Clear();
    }
    /// <summary>
    /// Resets the counter to a fresh state for its current unit. Name, flags, position, base,
    /// heading and timers are wiped; speeds come from the aircraft type; _number becomes the unit's
    /// full strength; slot counts are refilled to full loads and fuel to MaximumFuel. _loadout and
    /// the length of _count are left as they are, so InitCount relies on _count already matching
    /// CurrentLoad().
    /// </summary>
    public void Clear()
    {
        _name = "";
        // Only the live flag words are zeroed; the TS snapshots keep their old values until
        // SetFlagsTS or Read refreshes them.
        _flags = _xflags = _auto = 0;
        _coor = Coordinate.Invalid;
        _base = Coordinate.Invalid;
        _carry = 0;
        _direction = _facing = 0;
        _active = 0;
        _interval = _take_off = 0;

        if (_unit != null)
        {
            Aircraft aircraft = _unit.Base;

            _speed = aircraft.CruiseSpeed;
            _minimum_speed = aircraft.MinimumSpeed();
            _cruise_speed = aircraft.CruiseSpeed;
            _military_speed = aircraft.MilitarySpeed();
            _maximum_speed = aircraft.MaximumSpeed;

            _number = _unit.Number;

            // InitCount has to come before InitFuel, because MaximumFuel adds drop-tank fuel only
            // for tank slots whose count is nonzero.
            InitCount();
            InitFuel();
        }
        else
        {
            // Without a unit, only speed, number, fuel and cannon are zeroed; the speed bands keep
            // their earlier values, which the constructor sets to 0.
            _speed = 0;
            _number = 0;
            _fuel = 0;
            _cannon = 0;
        }

        _cargo.Clear();

        // The default mission is chosen last, so MissionClass.DefaultMission receives the counter
        // after every field above has been reset.
        SetDefaultMission();
    }

    // general
    public double Speed
    {
        get { return _speed; }
    }
    public double TakeOff
    {
        get { return _take_off; }
        set { _take_off = value; }
    }
    public double Interval
    {
        get { return _interval; }
        set { _interval = value; }
    }
    /// <summary>
    /// Moves to another slot only when the active one is empty. The search goes forward cyclically,
    /// skipping the active slot itself, and stops at the first slot that has a nonzero count and an
    /// ordnance whose CanFire() is true. For example, with four slots and slot 2 empty, the search
    /// checks slots 3, 0 and 1 in that order. If none qualifies, _active stays on the empty slot.
    /// </summary>
    public void NextLoad()
    {
        if (Count[_active] == 0)
        {
            int n = CurrentLoad().Count;
            int next = (_active + 1) % n;
            while (next != _active)
            {
                Ordnance ordnance = SelectOrdnance(next);
                if (Count[next] != 0 && ordnance != null && ordnance.CanFire())
                {
                    Active = next;
                    break;
                }
                next = (next + 1) % n;
            }
        }
    }
    public Ordnance ActiveOrdnance()
    {
        return SelectOrdnance(_active);
    }
    /// <summary>
    /// Returns null for an index outside the current load list, for a null Load entry, or if
    /// anything in the lookup throws. Callers therefore must handle null instead of catching
    /// exceptions.
    /// </summary>
    public Ordnance SelectOrdnance(int select)
    {
        try
        {
            List<Load> loads = CurrentLoad();
            if (select < 0 || select >= loads.Count)
                return null;
            Load load = loads[select];
            if (load == null)
                return null;
            return load.Weapon;
        }
        catch
        {
        }
        return null;
    }
    public void SetSpeed(double speed)
    {
        // Slowing down clears the extended bingo mark, as climbing to high altitude does.
        if (speed < _speed)
            DelXFlag(XXBingo);

        // The check is on any chaff-pod slot in the loadout, because MaxChaff counts capacity, not
        // what is left. Such a counter is held at military speed; for example, a request of 800
        // with military 600 becomes 600. This cap comes first, so a counter with chaff never
        // reaches the DropTanks call below.
        if (speed > MilitarySpeed && MaxChaff() != 0)
            speed = MilitarySpeed;

        // Going above military speed jettisons the droppable tanks and trims fuel to internal
        // capacity. This happens before the final clamp to MaximumSpeed.
        if (speed > MilitarySpeed)
            DropTanks();

        if (speed > MaximumSpeed)
            speed = MaximumSpeed;

        _speed = speed;
    }
    public double MinimumSpeed
    {
        get { return _minimum_speed; }
        set { _minimum_speed = value; }
    }
    public double CruiseSpeed
    {
        get { return _cruise_speed; }
        set { _cruise_speed = value; }
    }
    public double MilitarySpeed
    {
        get { return _military_speed; }
        set { _military_speed = value; }
    }
    public double MaximumSpeed
    {
        get { return _maximum_speed; }
        set { _maximum_speed = value; }
    }
    public double Carry
    {
        get { return _carry; }
        set { _carry = value; }
    }

    // initialize
    private void InitCount()
    {
        int n = 0;
        foreach (Load load in CurrentLoad())
        {
            Ordnance ordnance = load.Weapon;

            int w = load.Number;
            if (ordnance.Type == OrdnanceValue.XChaffPod)
                w *= 10;

            _count[n++] = (w == -1) ? -1 : _number * w;
        }
    }
    private void InitFuel()
    {
        _fuel = MaximumFuel();
    }

    // range
    public double MaximumFuel()
    {
        double fuel = _unit.Base.Fuel;

        int n = 0;
        foreach (Load load in CurrentLoad())
        {
            Ordnance weapon = load.Weapon;
            if (weapon.Type == OrdnanceValue.XFuelTank && Count[n] != 0)
                fuel += weapon.MaxRange;
            ++n;
        }

        return fuel;
    }
    /// <summary>
    /// Returns the aircraft's load list at index _loadout, the list that every per-slot loop pairs
    /// with _count. An index past the end returns the shared _empty_load list. A negative index
    /// makes the list indexer throw into the catch, which also returns _empty_load, so callers
    /// always get a list, possibly an empty one.
    /// </summary>
    public List<Load> CurrentLoad()
    {
        List<List<Load>> loads = _unit.Base.Loads;
        if (_loadout >= loads.Count)
            return _empty_load;
        try
        {
            return loads[_loadout];
        }
        catch
        {
        }
        return _empty_load;
    }
    public List<Coordinate> False
    {
        get { return _false; }
        set { _false = value; }
    }
    /// <summary>
    /// Returns the unit's parent item, or the unit itself when it has no parent.
    /// </summary>
    public Item Org()
    {
        Item org = _unit.Up;
        if (org == null)
            org = _unit;
        return org;
    }
    public void SetDefaultMission()
    {
        _mission = MissionClass.DefaultMission(this);
    }

    // properties
    public string Name
    {
        get { return _name; }
        set { _name = value; }
    }
    public UnitItem Unit
    {
        get { return _unit; }
        set { _unit = value; }
    }
    /// <summary>
    /// Each flag test returns true when any bit of the mask is set. The constants are distinct
    /// single bits, so a mask built with + or | asks whether any of them is set.
    /// </summary>
    public bool HasFlag(uint flag)
    {
        return (_flags & flag) != 0;
    }
    /// <summary>
    /// Reads the snapshot taken by SetFlagsTS or Read, not the live flag word.
    /// </summary>
    public bool HasFlagTS(uint flag)
    {
        return (_flagsTS & flag) != 0;
    }
    public void AddFlag(uint flag)
    {
        _flags |= flag;
    }
    public void DelFlag(uint flag)
    {
        _flags &= ~flag;
    }
    public uint Flags
    {
        get { return _flags; }
        set { _flags = value; }
    }
    public bool HasXFlag(uint xflag)
    {
        return (_xflags & xflag) != 0;
    }
    public bool HasXFlagTS(uint xflag)
    {
        return (_xflagsTS & xflag) != 0;
    }
    public void AddXFlag(uint xflag)
    {
        _xflags |= xflag;
    }
    public void DelXFlag(uint xflag)
    {
        _xflags &= ~xflag;
    }
    public uint XFlags
    {
        get { return _xflags; }
        set { _xflags = value; }
    }
    /// <summary>
    /// Copies both live flag words into the snapshots that HasFlagTS and HasXFlagTS read. Later
    /// changes to the live words don't show through the TS checks until the next call; for example,
    /// Interceptable keeps seeing the spotted bit as it was when the snapshot was taken.
    /// </summary>
    public void SetFlagsTS()
    {
        _flagsTS = _flags;
        _xflagsTS = _xflags;
    }
    public bool HasAuto(uint lauto)
    {
        return (_auto & lauto) != 0;
    }
    public void AddAuto(uint lauto)
    {
        _auto |= lauto;
    }
    public void DelAuto(uint lauto)
    {
        _auto &= ~lauto;
    }
    public uint Auto
    {
        get { return _auto; }
        set { _auto = value; }
    }
    public int[] Count
    {
        get { return _count; }
        set { _count = value; }
    }
    public bool FlyingHigh()
    {
        // True for a high-ceiling type unless it has been ordered low with XLowFlying.
        return _unit.Base.HasFlag(Aircraft.XHighCeiling) && !HasFlag(XLowFlying);
    }
    public bool FlyingLow()
    {
        Aircraft aircraft = _unit.Base;
        // Surface units always count as low. An aircraft counts as low only when XLowFlying is
        // set, the Aircraft.HasFlag test on the TFR plus high-ceiling mask is false, and the type
        // is not a helicopter.
        return aircraft.IsSurface() || (HasFlag(XLowFlying) && !aircraft.HasFlag(Aircraft.XHasTFR + Aircraft.XHighCeiling) && !aircraft.IsCopter());
    }
    public bool FlyingNOE()
    {
        return _unit.Base.CanNOE() && HasFlag(XLowFlying);
    }
    public bool FlyingLOW()
    {
        // True for either low band; LowFlyingFuel uses it to decide whether range is cut.
        return FlyingLow() || FlyingNOE();
    }
    public MissionValue Mission
    {
        get { return _mission; }
        set { _mission = value; }
    }

    // functions
    public void ReduceLoad(int damage)
    {
        // damage is a number of aircraft lost out of _number; ordnance and cargo each lose the
        // same share.
        ReduceLoads(damage);
        ReduceCargo(damage);
    }
    /// <summary>
    /// Removes each slot's share for the lost aircraft: loss = damage * count / _number, and the
    /// fractional part becomes the chance of losing one more. For example, damage 1, count 6 and
    /// _number 4 give a loss of 1.5: one round is lost for sure, and a second when Misc.Randomm()
    /// returns less than 0.5. _number is read as the flight size before the loss. Slots at -1 are
    /// skipped, so they stay at -1.
    /// </summary>
    private void ReduceLoads(int damage)
    {
        int n = CurrentLoad().Count;
        for (int i = 0; i < n; ++i)
        {
            int count = Count[i];
            if (count == -1)
                continue;
            try
            {
                double loss = (double)damage * count / _number;
                int lost = (int)loss;
                if (Misc.Randomm() < loss - lost)
                    ++lost;
                Count[i] = count - lost;
            }
            catch
            {
            }
        }
    }
    /// <summary>
    /// Uses the same proportional rounding as ReduceLoads, but a partial loss of the flight can't
    /// wipe out a whole cargo item. For example, with number 1, _number 2 and damage 1, the loss is
    /// 0.5; if it rounds up to 1, it equals number while damage differs from _number, so nothing is
    /// lost. When damage equals _number, the whole item can go.
    /// </summary>
    private void ReduceCargo(int damage)
    {
        foreach (Inventory inventory in _cargo)
        {
            int number = inventory.Number;
            double loss = (double)damage * number / _number;
            int lost = (int)loss;
            if (Misc.Randomm() < loss - lost)
                ++lost;
            if (lost != 0 && lost == number && damage != _number)
                --lost;
            inventory.Number = number - lost;
        }
    }
    /// <summary>
    /// Switches to another load list and rebuilds _count to its length. Slots of air-to-air,
    /// air-to-ground, chaff and fuel-tank ordnance start at 0; these are the same four types
    /// ReturnToInventory hands back to a supply. Every other slot is filled to _number *
    /// load.Number, with -1 kept as -1. Fuel is not recomputed here.
    /// </summary>
    public void ResetLoadout(int loadout)
    {
        _loadout = loadout;
        int n = CurrentLoad().Count;
        _count = new int[n];
        for (int i = 0; i < CurrentLoad().Count; ++i)
        {
            Load load = CurrentLoad()[i];
            Ordnance ordnance = load.Weapon;
            int w = load.Number;

            // special
            switch (ordnance.Type)
            {
            case OrdnanceValue.XAirToAir:
            case OrdnanceValue.XAirToGround:
            case OrdnanceValue.XChaffPod:
            case OrdnanceValue.XFuelTank:
                _count[i] = 0;
                continue;
            }

            _count[i] = (w == -1) ? -1 : _number * w;
        }
    }

    // read/write
    public bool Read(TextReader istr, OB oob, List<Ordnance> ordnances, int version)
    {
        // Clear runs first, still against the unit held before the read. Fields then follow the
        // order Write emits them, starting with the unit's index in the OB. Blocks added to the
        // format are gated by version: speed bands from 34, interval and take-off from 47,
        // extended flags and cargo from 25, mission from 5, and cannon from 58. Older files fall
        // back to the aircraft's figures or the default mission. Any failed read returns false and
        // leaves the counter partly filled.
        Clear();

        int n;
        if (!StreamIO.Read(istr, out n) ||
            !StreamIO.Read(istr, out _number) ||
            !StreamIO.Read(istr, out _active) ||
            !StreamIO.Read(istr, out _loadout) ||
            !_coor.Read(istr) ||
            !StreamIO.Read(istr, out _speed))
            return false;

        // スピード
        if (version >= 34)
        {
            if (!StreamIO.Read(istr, out _minimum_speed) ||
                !StreamIO.Read(istr, out _cruise_speed) ||
                !StreamIO.Read(istr, out _military_speed) ||
                !StreamIO.Read(istr, out _maximum_speed))
                return false;
        }

        // 作戦
        if (version >= 47)
        {
            if (!StreamIO.Read(istr, out _interval) ||
                !StreamIO.Read(istr, out _take_off))
                return false;
        }

        // フライト
        if (!StreamIO.Read(istr, out _fuel) ||
            !_base.Read(istr) ||
            !StreamIO.Read(istr, out _carry) ||
            !StreamIO.Read(istr, out _direction) ||
            !StreamIO.Read(istr, out _flags))
            return false;

        // The snapshots start equal to the loaded flags, and facing starts on the heading, so
        // UpdateFacing has nothing to turn until the heading changes.
        _flagsTS = _flags;
        _facing = _direction;

        if (version >= 25)
        {
            if (!StreamIO.Read(istr, out _xflags))
                return false;
        }
        _xflagsTS = _xflags;

        // AI
        if (!StreamIO.Read(istr, out _auto))
            return false;

        // ユニット
        Item item = oob.FromIndex(n);
        // The index must name a unit item; a missing entry or a non-unit item fails the whole
        // read.
        if (item == null || !item.IsUnit())
            return false;

        // The new unit is bound only here, so the cannon and speed fallbacks below read the
        // aircraft just loaded.
        _unit = (UnitItem)item;

        // 砲
        Aircraft aircraft = _unit.Base;
        if (version >= 58)
        {
            if (!StreamIO.Read(istr, out _cannon))
                return false;
        }
        else
        {
            // Files before version 58 carry no cannon count, so the type's full cannon figure is
            // used.
            _cannon = aircraft.Cannon;
        }

        // スピード
        if (_minimum_speed == 0)
        {
            // The minimum speed is still zero when the file stored zero, or when it has no speed
            // block and Clear ran with no earlier unit. In those cases all four bands come from
            // the newly bound aircraft type.
            _minimum_speed = aircraft.MinimumSpeed();
            _cruise_speed = aircraft.CruiseSpeed;
            _military_speed = aircraft.MilitarySpeed();
            _maximum_speed = aircraft.MaximumSpeed;
        }

        // A cyber unit never stays marked as hangared after loading.
        if (aircraft.IsCyber())
            DelFlag(XInHangar);

        // Caps the flight size at the unit's current strength, so a saved count larger than the
        // unit is trimmed.
        if (_number > _unit.Number)
            _number = _unit.Number;

        // ミッション
        if (version >= 5)
        {
            int mission;
            if (!StreamIO.Read(istr, out mission))
                return false;
            // The mission is stored as the integer value of MissionValue and cast back without a
            // range check.
            _mission = (MissionValue)mission;
        }
        else
        {
            SetDefaultMission();
        }

        // ReadLoads sizes _count from CurrentLoad(), so _loadout must already hold the value read
        // above.
        if (!ReadLoads(istr))
            return false;

        if (version >= 25)
        {
            if (!ReadCargo(istr, ordnances))
                return false;
        }

        // Write puts one space before a non-empty name. That space is skipped here, and the rest
        // of the line, inner spaces included, becomes the name; an empty name leaves just the line
        // end, so ReadLine gives an empty string.
        if (istr.Peek() == ' ')
            istr.Read();
        _name = istr.ReadLine();

        return true;
    }
    /// <summary>
    /// Starts from full loads for the current loadout, then overwrites them with the saved counts.
    /// All n saved values are read even when the loadout has fewer slots; the extras are discarded
    /// so the stream stays aligned for the cargo that follows. Each value is capped at the slot's
    /// full load, with chaff at ten per pod, and a slot whose load number is -1 is forced to -1.
    /// For example, 2 per aircraft with _number 3 and a saved 9 stores 6.
    /// </summary>
    private bool ReadLoads(TextReader istr)
    {
        List<Load> loads = CurrentLoad();
        int len = loads.Count;
        _count = new int[len];
        InitCount();

        int n;
        if (!StreamIO.Read(istr, out n))
            return false;

        for (int i = 0; i < n; ++i)
        {
            int w;
            if (!StreamIO.Read(istr, out w))
                return false;

            if (i >= len)
                continue;
            try
            {
                Load load = loads[i];
                Ordnance ordnance = load.Weapon;

                int cnt = load.Number;
                if (ordnance.Type == OrdnanceValue.XChaffPod)
                    cnt *= 10;

                if (cnt == -1)
                    w = -1;
                else if (w > cnt * _number)
                    w = cnt * _number;

                _count[i] = w;
            }
            catch
            {
            }
        }

        return true;
    }
    private bool ReadCargo(TextReader istr, List<Ordnance> ordnances)
    {
        // Reads a count, then that many Inventory records, appended to the cargo list that Clear
        // emptied at the start of Read.
        int n;
        if (!StreamIO.Read(istr, out n))
            return false;
        for (int i = 0; i < n; ++i)
        {
            Inventory inventory = new Inventory(0, null);
            if (!inventory.Read(istr, ordnances))
                return false;
            _cargo.AddLast(inventory);
        }
        return true;
    }
    public bool Write(TextWriter ostr)
    {
        // Writes the newest layout on one line, always including every version-gated block, in the
        // order Read consumes it. It ends with the name and a line break. It returns false only
        // when an inventory record fails to write.
        ostr.Write(_unit.Index);
        ostr.Write(' ');
        ostr.Write(_number);
        ostr.Write(' ');
        ostr.Write(_active);
        ostr.Write(' ');
        ostr.Write(_loadout);
        ostr.Write(' ');
        _coor.Write(ostr);
        ostr.Write(' ');
        ostr.Write(_speed);

        // スピード
        ostr.Write(' ');
        ostr.Write(_minimum_speed);
        ostr.Write(' ');
        ostr.Write(_cruise_speed);
        ostr.Write(' ');
        ostr.Write(_military_speed);
        ostr.Write(' ');
        ostr.Write(_maximum_speed);

        // 作戦
        ostr.Write(' ');
        ostr.Write(_interval);
        ostr.Write(' ');
        ostr.Write(_take_off);

        // フライト
        ostr.Write(' ');
        ostr.Write(_fuel);
        ostr.Write(' ');
        _base.Write(ostr);
        ostr.Write(' ');
        ostr.Write(_carry);
        ostr.Write(' ');
        ostr.Write(_direction);
        ostr.Write(' ');
        ostr.Write(_flags);
        ostr.Write(' ');
        ostr.Write(_xflags);

        // AI
        ostr.Write(' ');
        ostr.Write(_auto);

        // 砲
        ostr.Write(' ');
        ostr.Write(_cannon);

        // ミッション
        ostr.Write(' ');
        ostr.Write((int)_mission);

        if (!WriteLoads(ostr))
            return false;

        if (!WriteCargo(ostr))
            return false;

        if (_name != "")
            ostr.Write(' ');
        ostr.WriteLine(_name);

        return true;
    }
    private bool WriteLoads(TextWriter ostr)
    {
        // Writes the slot count of the current load list, then that many entries of _count, so
        // _count must be at least as long as CurrentLoad().
        int n = CurrentLoad().Count;
        ostr.Write(' ');
        ostr.Write(n);
        for (int i = 0; i < n; ++i)
        {
            ostr.Write(' ');
            ostr.Write(_count[i]);
        }
        return true;
    }
    private bool WriteCargo(TextWriter ostr)
    {
        ostr.Write(' ');
        ostr.Write(_cargo.Count);
        foreach (Inventory inventory in _cargo)
        {
            ostr.Write(' ');
            if (!inventory.Write(ostr))
                return false;
        }
        return true;
    }

    // 空中作戦
    public bool CanTanker()
    {
        // Either a tanker type or any buddy pod in the loadout lets the counter give fuel. Pods
        // count by presence, not by remaining count.
        if (_unit.Base.HasFlag(Aircraft.XTanker))
            return true;
        foreach (Load load in CurrentLoad())
        {
            if (load.Weapon.Type == OrdnanceValue.XBuddyPod)
                return true;
        }
        return false;
    }
    public bool CanJam()
    {
        // Either a jamming type or any self-protection jamming pod in the loadout qualifies,
        // counted by presence.
        if (_unit.Base.IsJamming())
            return true;
        foreach (Load load in CurrentLoad())
        {
            if (load.Weapon.Type == OrdnanceValue.XSOJPod)
                return true;
        }
        return false;
    }
    public bool CanCyber()
    {
        // Only a cyber pod in the current loadout qualifies, counted by presence, whatever its
        // remaining count.
        foreach (Load load in CurrentLoad())
        {
            if (load.Weapon.Type == OrdnanceValue.XCyberPod)
                return true;
        }
        return false;
    }
    public bool HasTankerFuel()
    {
        Aircraft aircraft = _unit.Base;
        // A counter with XIsCYDIS2 set can't give fuel at all.
        if (HasFlag(XIsCYDIS2))
            return false;
        // Units without the tanker flag, or with XFuelUsable, give from their own fuel; other
        // tankers track transferred fuel in _carry up to capacity.
        if (!aircraft.HasFlag(Aircraft.XTanker) || aircraft.HasFlag(Aircraft.XFuelUsable))
            return _fuel > 0;
        return _carry < aircraft.Capacity;
    }
    public void UseTankerFuel(double amount)
    {
        // This must make the same choice as HasTankerFuel: fuel-givers draw from their own _fuel,
        // while dedicated tankers add to _carry. HasTankerFuel compares _carry with Capacity, and
        // CargoCarry adds it to the load that shortens TopRange.
        if (!_unit.Base.HasFlag(Aircraft.XTanker) || _unit.Base.HasFlag(Aircraft.XFuelUsable))
            _fuel -= amount;
        else
            _carry += amount;
    }
    public bool CanGroundAttack()
    {
        // True for a slot with rounds left whose ordnance is either flagged XEMPulse or
        // air-to-ground, excluding mines; mines are handled by CanMine.
        int n = 0;
        foreach (Load load in CurrentLoad())
        {
            Ordnance weapon = load.Weapon;
            if (weapon.HasFlag(Ordnance.XEMPulse) || weapon.Type == OrdnanceValue.XAirToGround)
            {
                if (!weapon.IsMine() && Count[n] != 0)
                    return true;
            }
            ++n;
        }
        return false;
    }
    public bool CanMine(bool is_land)
    {
        // Water mines count only when is_land is false, and land mines only when it is true. Both
        // need a nonzero count.
        int n = 0;
        foreach (Load load in CurrentLoad())
        {
            Ordnance weapon = load.Weapon;
            if (weapon.HasFlag(Ordnance.XWaterMine) && !is_land && Count[n] != 0)
                return true;
            if (weapon.HasFlag(Ordnance.XLandMine) & is_land && Count[n] != 0)
                return true;
            ++n;
        }
        return false;
    }
    public int TotalChaff()
    {
        // Sums what is left in every chaff-pod slot. InitCount fills these slots at ten per pod
        // per aircraft.
        int chaff = 0;

        int n = 0;
        foreach (Load load in CurrentLoad())
        {
            if (load.Weapon.Type == OrdnanceValue.XChaffPod)
                chaff += Count[n];
            n++;
        }

        return chaff;
    }
    public int MaxChaff()
    {
        // Ten per pod from load.Number, not multiplied by _number. SetSpeed only tests it against
        // zero.
        int chaff = 0;

        int n = 0;
        foreach (Load load in CurrentLoad())
        {
            if (load.Weapon.Type == OrdnanceValue.XChaffPod)
                chaff += 10 * load.Number;
            n++;
        }

        return chaff;
    }
    public void UseChaff()
    {
        // Takes one from the first chaff slot whose count is positive. Slots at 0 or -1 are passed
        // over, and nothing changes when all of them are empty.
        int n = 0;
        foreach (Load load in CurrentLoad())
        {
            if (load.Weapon.Type == OrdnanceValue.XChaffPod && Count[n] > 0)
            {
                Count[n]--;
                break;
            }
            ++n;
        }
    }
    public bool CanRecon(bool has_recon = true, bool any_load = false)
    {
        // With has_recon set, a counter already marked XHasRecon answers false before anything
        // else. Otherwise a recon type qualifies. So does a recon pod in the current loadout, or,
        // with any_load, in any of the type's loadouts. Pods count by presence, not by remaining
        // count.
        Aircraft aircraft = _unit.Base;
        if (has_recon && HasFlag(XHasRecon))
            return false;
        if (aircraft.HasFlag(Aircraft.XRecon))
            return true;

        if (any_load)
        {
            // from Unit
            foreach (List<Load> loads in aircraft.Loads)
            {
                foreach (Load load in loads)
                {
                    if (load.Weapon.HasFlag(Ordnance.XReconPod))
                        return true;
                }
            }
        }
        else
        {
            // from Counter
            foreach (Load load in CurrentLoad())
            {
                if (load.Weapon.HasFlag(Ordnance.XReconPod))
                    return true;
            }
        }

        return false;
    }
    public bool CanStrafe()
    {
        // Strafing needs a type that can strafe and is allowed only once; LowAmmo treats
        // XHasStrafed as needing rearming.
        return _unit.Base.HasFlag(Aircraft.XCanStrafe) && !HasFlag(XHasStrafed);
    }
    public bool CanNonSMAttack()
    {
        int n = 0;
        foreach (Load load in CurrentLoad())
        {
            Ordnance weapon = load.Weapon;
            // Counts only loaded air-to-ground weapons without the anti-radiation flag.
            if (weapon.Type == OrdnanceValue.XAirToGround && !weapon.HasFlag(Ordnance.XAntiRadiation) && Count[n] != 0)
                return true;
            ++n;
        }
        return false;
    }
    public bool CanIntercept()
    {
        // Walks the slots in order. The first air-to-ground slot with rounds ends the walk with
        // false, and the first loaded air-to-air slot ends it with true, so the answer depends on
        // which comes first. If neither is found, having any air-to-ground slot at all, even an
        // empty one, gives false; otherwise CanDogfight decides. For example, [AAM 2, AGM 4] gives
        // true, [AGM 4, AAM 2] gives false, and [AGM 0] gives false.
        bool no_ground = false;

        int n = 0;
        foreach (Load load in CurrentLoad())
        {
            Ordnance weapon = load.Weapon;
            if (weapon.Type == OrdnanceValue.XAirToGround)
            {
                no_ground = true;
                if (Count[n] != 0)
                    return false;
            }
            if (weapon.Type == OrdnanceValue.XAirToAir && Count[n] != 0)
                return true;
            ++n;
        }

        return no_ground ? false : CanDogfight();
    }
    public bool CanDogfight()
    {
        // Needs a nonzero base attack value. Types fitted with a cannon also need rounds left in
        // _cannon; gunless types pass on attack alone.
        Aircraft aircraft = _unit.Base;
        return aircraft.Attack() != 0 && (aircraft.Cannon == 0 || _cannon != 0);
    }

    // target
    public Coordinate Coor
    {
        get { return _coor; }
        set { _coor = value; }
    }
    public Coordinate Base
    {
        get { return _base; }
        set { _base = value; }
    }
    public double Direction
    {
        get { return _direction; }
        set { _direction = value; }
    }
    public double Fuel
    {
        get { return _fuel; }
        set { _fuel = value; }
    }
    public double Facing
    {
        get { return _facing; }
        set { _facing = value; }
    }
    public void SetHeading(Coordinate to)
    {
        // Converts the offset to a bearing in degrees between 0 and 360, with 0 toward decreasing
        // Y and 90 toward increasing X. For example, dx 1, dy 0 gives atan2(1, 0) = 90; dx -1, dy
        // 0 gives -90, wrapped to 270; and dx 0, dy 1 gives 180. When the target is the current
        // position, the heading is left unchanged.
        double dx = to.X - _coor.X;
        double dy = to.Y - _coor.Y;
        if (dx != 0 || dy != 0)
        {
            double atan2 = Math.Atan2(dx, -dy);
            _direction = 180 * atan2 / Math.PI;
            if (_direction < 0)
            {
                _direction += 360;
            }
        }
    }
    private void UpdateFacing(double delta)
    {
        // Turns _facing toward _direction by 360 * delta / period degrees, the shorter way round.
        // A full circle takes 12 time units for the default aircraft class and 6 for any other.
        double period = (_unit.Base.Class == default(AircraftClass)) ? 12 : 6;
        if (_facing != _direction)
        {
            // turn is +1 when the direction lies less than 180 degrees clockwise of the facing:
            // facing is in [direction - 180, direction), or at or past direction + 180 after wrap.
            // Otherwise turn is -1.
            int turn = ((_direction - 180 <= _facing && _facing < _direction) || _direction + 180 <= _facing) ? 1 : -1;
            _facing += turn * 360 * delta / period;
            if (_facing > 360)
                _facing -= 360;
            if (_facing < 0)
                _facing += 360;
            // Recomputing the side after the step detects an overshoot; if the sign flipped,
            // facing snaps to the direction. For example, with direction 90, facing 80, delta 1
            // and period 6, turn is +1 and facing becomes 140; the rule now gives -1, so facing is
            // set to 90.
            int after = ((_direction - 180 <= _facing && _facing < _direction) || _direction + 180 <= _facing) ? 1 : -1;
            if (turn != after)
                _facing = _direction;
        }
    }
    public bool Update(double delta)
    {
        return Update(delta, Coordinate.Invalid);
    }
    public bool Update(double delta, Coordinate coor)
    {
        // Advances the counter by delta. Facing and the interval timer always tick; then a
        // crashed, off-map or stopped counter returns true without moving. Otherwise it leaves its
        // ground, hangar and carrier states, burns fuel and moves along _direction. It returns
        // false only when a non-ship runs out of fuel; a ship that runs dry returns true without
        // moving.
        Aircraft aircraft = _unit.Base;
        SideValue side = _unit.Side;
        UpdateFacing(delta);
        // Interval counts down at half rate while the unit has no command, and is clamped at zero.
        if (_interval > 0)
        {
            _interval -= HasXFlag(XXNoCommand) ? 0.5 * delta : delta;
            if (_interval < 0)
                _interval = 0;
        }
        // XCrashed + XOffMap forms a two-bit mask, so either state stops all movement.
        if (HasFlag(XCrashed + XOffMap) || _speed == 0)
            return true;
        // A counter leaving the hangar takes its heading at once instead of turning toward it.
        if (HasFlag(XInHangar))
            _facing = _direction;

        DelFlag(XOnGround + XInHangar + XOnCarrier + XNoAmmo);

        // The distance for this step is speed times delta over 3600; for example, speed 600 and
        // delta 60 give 10.
        double dist = _speed * delta / 3600;

        // fuel
        if (!aircraft.IsSatellite() && !aircraft.IsLand())
        {
            // Burns the share of a full internal load that dist represents at the current
            // TopRange, so a faster or heavier counter burns more per distance. For example, Fuel
            // 8000, TopRange 800 and dist 10 burn 100. Satellites and land units burn nothing. The
            // burn is also added to the side's running total in Misc.XFuelExpended.
            double df = aircraft.Fuel * dist / TopRange();
            Misc.XFuelExpended[(int)side] += df;
            _fuel -= df;
            if (_fuel < 0)
            {
                if (!aircraft.IsShip())
                    return false;
                return true;
            }
        }

        // move
        if (coor.X != -1 && coor.Y != -1 && Coordinate.Range(coor, Coor) <= dist)
        {
            _coor = coor;
            return true;
        }
        // Moves along the same bearing convention as SetHeading: 0 degrees decreases Y, 90
        // increases X.
        double dx = dist * Math.Sin(Math.PI * _direction / 180);
        double dy = -dist * Math.Cos(Math.PI * _direction / 180);
        _coor.X += dx;
        _coor.Y += dy;
        return true;
    }

    // Range
    public double MaxRange()
    {
        // Divides the type's range by Misc.XLowFlyingFuel when LowFlyingFuel holds. MinRange
        // applies the same rule to the range that TopRange reaches at maximum speed.
        double r = _unit.Base.MaxRange;
        if (LowFlyingFuel())
            r /= Misc.XLowFlyingFuel;
        return r;
    }
    public double MinRange()
    {
        double r = _unit.Base.MinRange;
        if (LowFlyingFuel())
            r /= Misc.XLowFlyingFuel;
        return r;
    }
    public double TopRange()
    {
        Aircraft aircraft = _unit.Base;

        // mr is the range at cruise speed and nr the range at maximum speed; the result blends the
        // two by current speed.
        double mr = MaxRange();
        double nr = MinRange();
        double maximum = MaximumSpeed;
        double cruise = CruiseSpeed;

        // Cargo shortens the cruise-end range by up to three quarters of its gap to nr, in
        // proportion to the load. For example, mr 1000, nr 400 and half capacity carried reduce mr
        // by 3 * 0.5 * 600 / 4 = 225, to 775.
        if (aircraft.Capacity != 0)
        {
            double carry = CargoCarry();
            double r = carry / aircraft.Capacity;
            // 損耗率3/4
            mr -= 3 * r * (mr - nr) / 4;
        }

        // When maximum equals cruise, there is no band to blend across and the weight below would
        // divide by zero, so the load-adjusted mr is returned.
        double weight;

        // 一定速度
        if (maximum == cruise)
            return mr;

        // weight is 0 at cruise speed and 1 at maximum speed. Speeds below cruise give a negative
        // weight and a range above mr, while speed 0 is treated as cruise. For example, cruise
        // 500, maximum 900, speed 700, mr 775 and nr 400 give weight 0.5 and a range of 587.5.
        weight = (_speed - cruise) / (maximum - cruise);
        if (_speed == 0)
            weight = 0;

        return mr * (1 - weight) + nr * weight;
    }
    public double CargoCarry()
    {
        // Gives the load per aircraft: total cargo weight (item count times ordnance Explosive)
        // divided by _number, plus _carry, which is treated as already per aircraft. For example,
        // 2 aircraft with 4 items of Explosive 500 and _carry 200 give 4 * 500 / 2 + 200 = 1200.
        // An empty flight returns 0 before the division.
        if (_number == 0)
            return 0;

        double cargo = 0;

        foreach (Inventory inventory in _cargo)
        {
            Ordnance ordnance = inventory.Weapon;
            cargo += inventory.Number * ordnance.Explosive;
        }

        cargo /= _number;
        cargo += _carry;

        return cargo;
    }
    private bool LowFlyingFuel()
    {
        // Helicopters and propeller types keep their normal range when low; for others, either low
        // band triggers the cut.
        Aircraft aircraft = _unit.Base;

        // いずれも低空低燃費しない
        if (aircraft.IsCopter() || aircraft.HasFlag(Aircraft.XProp))
            return false;

        return FlyingLOW();
    }
    public double Range()
    {
        // Gives TopRange scaled by the fraction of internal fuel left; fuel above internal, from
        // drop tanks, yields more than TopRange. For example, fuel 3000 of 6000 with TopRange 800
        // gives 400. A type with no fuel reports 0.
        Aircraft aircraft = _unit.Base;
        if (aircraft.Fuel == 0)
            return 0;
        return TopRange() * _fuel / aircraft.Fuel;
    }
    public void SetRange(double range)
    {
        // Inverse of Range: sets fuel so that Range() returns range, for example 400 with TopRange
        // 800 and Fuel 6000 sets 3000. A zero TopRange leaves fuel untouched.
        Aircraft aircraft = _unit.Base;

        double top = TopRange();
        if (top != 0)
        {
            double fuel = aircraft.Fuel;
            _fuel = fuel * range / top;
        }
    }

    // sensors
    public double Radar()
    {
        // Gives zero under the EMP or radiation effects; otherwise the type's radar scaled by the
        // StatusOf percentage. Surface units keep the whole value, low flight halves it and NOE
        // quarters it. FlyingLow is tested first, so a counter that is both low and NOE gets the
        // half.
        Aircraft aircraft = _unit.Base;

        if (HasXFlag(XXEMPulse | XXRadiation))
            return 0;

        double radar = aircraft.Radar * StatusOf(this) / 100;

        if (aircraft.IsSurface())
            return radar;

        if (FlyingLow())
            return radar / 2;
        else if (FlyingNOE())
            return radar / 4;

        return radar;
    }

    public int Active
    {
        get { return _active; }
        set { _active = value; }
    }
    public int ActiveTS
    {
        get { return _activeTS; }
        set { _activeTS = value; }
    }
    public int Loadout
    {
        get { return _loadout; }
    }
    public void LowAltitude()
    {
        if (!HasFlag(XLowFlying))
        {
            AddFlag(XLowFlying);
        }
    }
    public void HighAltitude()
    {
        if (HasFlag(XLowFlying))
        {
            DelFlag(XLowFlying);
            DelXFlag(XXBingo);
        }
    }
    public string Desc()
    {
        // Returns the counter's own name when one is set, otherwise the unit's name.
        if (_name != "")
            return _name;
        return _unit.Name;
    }

    // count
    public int Number
    {
        get { return _number; }
        set { _number = value; }
    }
    public int Cannon
    {
        get { return _cannon; }
        set { _cannon = value; }
    }

    // cargo
    public LinkedList<Inventory> Cargo
    {
        get { return _cargo; }
        set { _cargo = value; }
    }

    // interceptable
    public bool Interceptable(SideValue side)
    {
        // A counter can be intercepted by side when it is airborne on the map, meaning none of the
        // crashed, ground, hangar or off-map bits is set. It must also belong to that side or have
        // been spotted as of the last flag snapshot.
        return !HasFlag(XCrashed | XOnGround | XInHangar | XOffMap) && (_unit.Side == side || HasFlagTS(XIsSpotted));
    }

    // Speed
    public void IncSpeed()
    {
        // Both speed steps go through SetSpeed, so the chaff cap, tank dropping and maximum clamp
        // apply.
        double speed = IncSpeed(_speed, this);
        SetSpeed(speed);
    }
    public void DecSpeed()
    {
        double speed = DecSpeed(_speed, this);
        SetSpeed(speed);
    }

    // killed
    public void SetCrashed()
    {
        // Stops and grounds the counter. The on-ground bit is added only when it isn't hangared,
        // so a hangar kill stays in the hangar state.
        _fuel = 0;
        _speed = 0;
        _direction = _facing = 0;
        DelFlag(XLowFlying);
        AddFlag(XCrashed);
        if (!HasFlag(XInHangar))
            AddFlag(XOnGround);
    }

    // active radar
    public bool CanRadar(Coordinate coor, double stealth, bool low_flying, double horizon)
    {
        // Tries the forward radar at the current facing first. Types with a tail sensor then try
        // the secondary sensor looking backwards at facing + 180. Both ranges are scaled by
        // StatusOf.
        Aircraft aircraft = _unit.Base;
        double rs = StatusOf(this) / 100.0;

        // Radar
        double radar = aircraft.Radar * rs;
        if (CanRadar(coor, stealth, low_flying, radar,
            aircraft.RadAngle, _facing, horizon))
            return true;

        // Secondary
        double secondary = aircraft.Secondary * rs;
        if (aircraft.IsTail() && CanRadar(coor, stealth, low_flying, secondary,
            aircraft.SecAngle, _facing + 180, horizon))
            return true;

        return false;
    }
    /// <summary>
    /// Checks one sensor cone. Effective range is radar * (1 - stealth); for example, 100 km
    /// against stealth 0.75 gives 25. A ship's range against a low target is capped at the horizon.
    /// Own NOE flight divides it by four; own low flight, or a low target seen by a type without
    /// Doppler, divides it by two. The target must then be within range and inside rad_angle around
    /// direction.
    /// </summary>
    public bool CanRadar(Coordinate coor, double stealth,
        bool low_flying, double radar, double rad_angle, double direction,
        double horizon)
    {
        // A counter with XIsCYDIS2 set detects nothing on its own radar.
        if (HasFlag(XIsCYDIS2))
            return false;

        Aircraft aircraft = _unit.Base;

        // distance
        double dist = Coordinate.Range(_coor, coor);

        // effective range (km)
        double eff_range = radar * (1 - stealth);

        // 低空
        if (aircraft.IsShip())
        {
            if (low_flying && eff_range > horizon)
                eff_range = horizon;
        }
        else if (FlyingNOE())
        {
            eff_range /= 4;
        }
        else if (FlyingLow() ||
                (low_flying && !aircraft.HasFlag(Aircraft.XHasDoppler)))
        {
            eff_range /= 2;
        }

        if (dist > eff_range)
            return false;

        return Misc.InAngle(direction, rad_angle, _coor, coor);
    }
    public double Stealth()
    {
        Aircraft aircraft = _unit.Base;

        // Any loaded external store multiplies the type's stealth by Misc.XExtStealth.
        if (HasExternal())
            return Misc.XExtStealth * aircraft.Stealth;

        return aircraft.Stealth;
    }
    public double Secondary() // eff range, km
    {
        // Gives zero under the EMP or radiation effects. Otherwise the type's secondary range is
        // scaled by StatusOf, and each jamming pod slot adds its share per aircraft, count *
        // MaxRange / _number. For example, 2 aircraft with a pod count of 2 and MaxRange 50 add
        // 50.
        Aircraft aircraft = _unit.Base;

        if (HasXFlag(XXEMPulse | XXRadiation))
            return 0;

        double eff = aircraft.Secondary * StatusOf(this) / 100;

        int n = 0;
        foreach (Load load in CurrentLoad())
        {
            Ordnance weapon = load.Weapon;
            if (weapon.Type == OrdnanceValue.XSOJPod)
            {
                int s = Count[n];
                eff += s * weapon.MaxRange / _number;
            }
            n++;
        }

        return eff;
    }
    public double SecAngle()
    {
        // Returns the wider of the type's angle and that of any jamming pod in the loadout,
        // counted by presence.
        double angle = _unit.Base.SecAngle;

        foreach (Load load in CurrentLoad())
        {
            Ordnance weapon = load.Weapon;
            if (weapon.Type == OrdnanceValue.XSOJPod && angle < weapon.Angle)
                angle = weapon.Angle;
        }

        return angle;
    }
    public double IRSTAngle()
    {
        // Returns the widest angle among IRST pods in the loadout, or 0 without one. Pods count by
        // presence.
        double angle = 0;

        foreach (Load load in CurrentLoad())
        {
            Ordnance weapon = load.Weapon;
            if (weapon.HasFlag(Ordnance.XIRSTPod) && angle < weapon.Angle)
                angle = weapon.Angle;
        }

        return angle;
    }
    public double IRSTMax() // eff range, km
    {
        if (HasXFlag(XXEMPulse | XXRadiation))
            return 0;

        // Takes the longest reach among IRST pods; with no pod, the result stays 0.
        double max = 0;

        foreach (Load load in CurrentLoad())
        {
            Ordnance weapon = load.Weapon;
            if (weapon.HasFlag(Ordnance.XIRSTPod) && max < weapon.MaxRange)
                max = weapon.MaxRange;
        }

        return max;
    }
    public double IRSTMin() // eff range, km
    {
        if (HasXFlag(XXEMPulse | XXRadiation))
            return 0;

        // Also takes the largest MinRange among IRST pods, starting from 0.
        double min = 0;

        foreach (Load load in CurrentLoad())
        {
            Ordnance weapon = load.Weapon;
            if (weapon.HasFlag(Ordnance.XIRSTPod) && min < weapon.MinRange)
                min = weapon.MinRange;
        }

        return min;
    }

    public void DropTanks()
    {
        // Empties only fuel-tank slots marked XLoadShouldDrop. It then trims fuel to internal
        // capacity, so the fuel held in those tanks is lost.
        Aircraft aircraft = _unit.Base;

        int n = 0;
        foreach (Load load in CurrentLoad())
        {
            Ordnance weapon = load.Weapon;
            if (weapon.Type == OrdnanceValue.XFuelTank && load.HasFlag(Load.XLoadShouldDrop))
                Count[n] = 0;
            ++n;
        }

        // adjust fuel after droping drop tanks
        if (_fuel > aircraft.Fuel)
            _fuel = aircraft.Fuel;
    }
    public void RestoreTanks()
    {
        // Refills every fuel-tank slot, droppable or not, to _number * load.Number, then fills
        // fuel to MaximumFuel. The counts must be restored first for MaximumFuel to include the
        // tanks.
        int n = 0;
        foreach (Load load in CurrentLoad())
        {
            Ordnance weapon = load.Weapon;
            if (weapon.Type == OrdnanceValue.XFuelTank)
                Count[n] = _number * load.Number;
            ++n;
        }
        InitFuel();
    }
    public bool HasTanks()
    {
        // True only while some tank slot still has a nonzero count.
        int n = 0;
        foreach (Load load in CurrentLoad())
        {
            Ordnance weapon = load.Weapon;
            if (weapon.Type == OrdnanceValue.XFuelTank && Count[n] != 0)
                return true;
            ++n;
        }
        return false;
    }
    public bool HasExternal()
    {
        // Any loaded slot that is droppable, stealth-reducing or a fuel tank counts as external;
        // Stealth uses this.
        int n = 0;
        foreach (Load load in CurrentLoad())
        {
            if (Count[n] != 0)
            {
                Ordnance weapon = load.Weapon;
                if (load.HasFlag(Load.XLoadShouldDrop | Load.XLoadReduceStealth) || weapon.Type == OrdnanceValue.XFuelTank)
                    return true;
            }
            ++n;
        }
        return false;
    }

    // other
    public bool CanFire()
    {
        // Surface units can fire with any nonzero slot. Aircraft need a loaded surface-attack
        // weapon with nonzero speed, or any loaded air-attack weapon. Slots at -1 count as loaded.
        Aircraft aircraft = _unit.Base;

        int n = 0;
        foreach (Load load in CurrentLoad())
        {
            Ordnance weapon = load.Weapon;

            // land or ship
            if (aircraft.IsSurface())
            {
                // 発射できる
                if (Count[n] != 0)
                    return true;
            }
            else
            {
                // 対地弾
                if (Ordnance.ToSurface(weapon) && Count[n] != 0 && weapon.Speed != 0)
                    return true;

                // 対空弾
                if (Ordnance.ToAir(weapon) && Count[n] != 0)
                    return true;
            }

            ++n;
        }

        return false;
    }
    public bool HasFLIR()
    {
        // Pods count by presence in the loadout, not by remaining count; HasEMP below works the
        // same way.
        foreach (Load load in CurrentLoad())
        {
            if (load.Weapon.HasFlag(Ordnance.XFLIRPod))
                return true;
        }
        return false;
    }
    public bool HasEMP()
    {
        foreach (Load load in CurrentLoad())
        {
            if (load.Weapon.HasFlag(Ordnance.XEMPulse))
                return true;
        }
        return false;
    }
    public double ECM()
    {
        Aircraft aircraft = _unit.Base;

        // Returns a multiplier: 1 minus the type's ECM value, times the HitProb of each ECM pod.
        // For example, ECM 0.2 with one pod of HitProb 0.5 gives 0.8 * 0.5 = 0.4. Pods count by
        // presence.
        double ecm = 1 - aircraft.ECM;
        foreach (Load load in CurrentLoad())
        {
            Ordnance weapon = load.Weapon;
            if (weapon.Type == OrdnanceValue.XECMPod)
                ecm *= weapon.HitProb;
        }
        return ecm;
    }
    public double Attack()
    {
        // Each gun pod is combined as an independent chance. For example, base 0.3 and a pod of
        // 0.5 give 1 - 0.7 * 0.5 = 0.65.
        double attack = _unit.Base.Attack();

        foreach (Load load in CurrentLoad())
        {
            Ordnance weapon = load.Weapon;
            if (weapon.Type == OrdnanceValue.XGunPod)
                attack = 1 - (1 - attack) * (1 - weapon.HitProb);
        }

        return attack;
    }
    public void SetMaxAAMRange(bool is_ship, bool is_sub)
    {
        // Chooses the loaded slot with the longest MaxRange that suits the target: surface weapons
        // for ships, air weapons otherwise. ASW capability must match is_sub, and XXFixedOnly
        // weapons are excluded. Ties keep the earlier slot, and with no match _active is
        // unchanged.
        if (CurrentLoad().Count == 0)
            return;

        // An empty active slot releases XAIFixedLoad; while that flag holds, the current selection
        // is kept. The same rule opens the two selectors below.
        if (Count[_active] <= 0)
            DelFlag(XAIFixedLoad);
        if (HasFlag(XAIFixedLoad))
            return;

        double max_range = 0;
        List<Load> loads = CurrentLoad();
        int len = loads.Count;
        for (int i = 0; i < len; ++i) {
            try {
                Ordnance weapon = loads[i].Weapon;
                if (Count[i] != 0 && weapon.MaxRange > max_range)
                {
                    if ((is_ship ? Ordnance.ToSurface(weapon) : Ordnance.ToAir(weapon)) &&
                        is_sub == weapon.HasFlag(Ordnance.XASWCapable) &&
                        !weapon.HasXFlag(Ordnance.XXFixedOnly))
                    {
                        max_range = weapon.MaxRange;
                        _active = i;
                    }
                }
            } catch {
            }
        }
    }
    public void SetMaxATGRange(bool is_asw = false)
    {
        // Chooses the loaded surface-attack slot with the longest MaxRange whose ASW flag matches
        // is_asw. Ties keep the earlier slot, and with no match _active is unchanged.
        if (Count[_active] <= 0)
            DelFlag(XAIFixedLoad);
        if (HasFlag(XAIFixedLoad))
            return;

        double max_range = 0;
        List<Load> loads = CurrentLoad();
        int len = loads.Count;
        for (int i = 0; i < len; ++i) {
            try {
                Ordnance weapon = loads[i].Weapon;
                if (Count[i] != 0 && weapon.MaxRange > max_range &&
                    Ordnance.ToSurface(weapon) &&
                    weapon.HasFlag(Ordnance.XASWCapable) == is_asw)
                {
                    max_range = weapon.MaxRange;
                    _active = i;
                }
            } catch {
            }
        }
    }
    /// <summary>
    /// Chooses the loaded air-to-air slot with the shortest MaxRange that CanHit confirms can reach
    /// the target, using its range from OrdnanceMaxRange. Without such a slot, _active is
    /// unchanged.
    /// </summary>
    public void SetMinAAMRange(Coordinate coor, double heading,
        bool flying_low, bool flying_high, double stealth)
    {
        if (Count[_active] <= 0)
            DelFlag(XAIFixedLoad);
        if (HasFlag(XAIFixedLoad))
            return;

        double min_range = double.MaxValue;

        List<Load> loads = CurrentLoad();
        int len = loads.Count;
        for (int i = 0; i < len; ++i) {
            try {
                Ordnance weapon = loads[i].Weapon;
                // 対地弾除外
                if (Count[i] != 0 && weapon.MaxRange < min_range &&
                    weapon.Type == OrdnanceValue.XAirToAir &&
                    CanHit(weapon, coor, heading,
                        flying_low, false, false, flying_high,
                        stealth, OrdnanceMaxRange(this, weapon), true))
                {
                    min_range = weapon.MaxRange;
                    _active = i;
                }
            } catch {
            }
        }
    }
    /// <summary>
    /// Tests the active slot's ordnance with its status-scaled range from OrdnanceMaxRange. A slot
    /// whose load.Number is 0 answers false; that is the per-aircraft capacity, not the remaining
    /// count. An active index outside the list falls into the catch and also answers false.
    /// </summary>
    public bool CanHit(Coordinate coor, double target = 0,
        bool flying_low = false, bool is_asw = false, bool is_naval = false,
        bool flying_high = false, double stealth = 0, bool is_moving = false)
    {
        List<Load> loads = CurrentLoad();
        if (loads.Count == 0)
            return false;

        // origin
        try {
            Load load = loads[_active];
            if (load.Number == 0)
                return false;

            Ordnance ordnance = load.Weapon;
            double status = OrdnanceMaxRange(this, ordnance);
            return CanHit(ordnance, coor, target,
                        flying_low, is_asw, is_naval, flying_high,
                        stealth, status, is_moving);
        } catch { }

        return false;
    }
    /// <summary>
    /// Hands the counter's own position, facing and submarine status to Ordnance.CanHit along with
    /// the target details.
    /// </summary>
    public bool CanHit(Ordnance ordnance, Coordinate coor, double target,
        bool flying_low, bool is_asw, bool is_naval, bool flying_high,
        double stealth, double status, bool is_moving)
    {
        Aircraft aircraft = _unit.Base;
        return ordnance.CanHit(coor, _coor, _facing, target,
            is_asw, is_naval, flying_high,
            stealth, status, aircraft.IsSubmarine(), is_moving);
    }
    public int Footprint()
    {
        // Large planes take four places each and large helicopters two; for example, 3 large
        // planes give 12. Any other class takes one place per unit.
        switch(_unit.Base.Class)
        {
        case AircraftClass.XLgPlane:
            return 4 * _number;
        case AircraftClass.XLgCopter:
            return 2 * _number;
        default:
            return _number;
        }
    }
    public bool HasFootInfantry()
    {
        int n = 0;
        foreach (Load load in CurrentLoad())
        {
            Ordnance weapon = load.Weapon;
            // Only non-airdroppable infantry counts, and only with a nonzero count.
            if (weapon.HasFlag(Ordnance.XInfantry) && !weapon.HasFlag(Ordnance.XAirDroppable) && Count[n] != 0)
                return true;
            ++n;
        }
        return false;
    }
    public bool FiringTimed()
    {
        Ordnance ordnance = ActiveOrdnance();
        // True when the active slot holds a timed ordnance, other than an EMP one, with rounds
        // left.
        return ordnance != null && ordnance.IsTimed() && !ordnance.HasFlag(Ordnance.XEMPulse) && Count[_active] != 0;
    }
    public double CyberRange()
    {
        // Sums the cyber range per aircraft over cyber-pod slots, count * MaxRange / _number. -1
        // marks a counter with no range, for example when every pod slot is empty.
        double range = 0;

        int n = 0;
        foreach (Load load in CurrentLoad())
        {
            Ordnance weapon = load.Weapon;
            if (weapon.Type == OrdnanceValue.XCyberPod)
            {
                int s = Count[n];
                range += s * weapon.MaxRange / _number;
            }
            n++;
        }

        return (range == 0) ? -1 : range;
    }
    public bool AAAVulnerable()
    {
        // The order of checks matters: helicopters are always vulnerable. After that, NOE and high
        // flight are safe and low flight is exposed. Cruising counters are exposed only with a
        // low-ceiling type.
        Aircraft aircraft = _unit.Base;

        if (aircraft.IsCopter())
            return true;

        if (FlyingNOE())
            return false;
        if (FlyingHigh())
            return false;
        if (FlyingLow())
            return true;

        // cruise
        return aircraft.HasFlag(Aircraft.XLowCeiling);
    }
    public double RangeAtMax()
    {
        // Scales the raw type ranges by fuel fraction; unlike Range, these ignore cargo, low
        // flight and actual speed. Both assume a nonzero type fuel.
        Aircraft aircraft = _unit.Base;
        return aircraft.MinRange * _fuel / aircraft.Fuel;
    }
    public double RangeAtCruise()
    {
        Aircraft aircraft = _unit.Base;
        return aircraft.MaxRange * _fuel / aircraft.Fuel;
    }
    public bool CanStrikeShip(bool is_sub)
    {
        int n = 0;
        foreach (Load load in CurrentLoad())
        {
            Ordnance weapon = load.Weapon;
            // XXFixedOnly weapons are skipped; against a submarine, the weapon must also be ASW
            // capable.
            if (weapon.Type == OrdnanceValue.XAirToGround && !weapon.HasXFlag(Ordnance.XXFixedOnly))
            {
                if (!is_sub || weapon.HasFlag(Ordnance.XASWCapable))
                {
                    if (Count[n] != 0)
                        return true;
                }
            }
            ++n;
        }
        return false;
    }
    public bool Replenishing()
    {
        // Only a hangared counter can be replenishing; it is while fuel is below MaximumFuel or
        // ammunition is low.
        if (!HasFlag(XInHangar))
            return false;
        if (_fuel < MaximumFuel())
            return true;
        return LowAmmo();
    }
    public bool LowAmmo()
    {
        // Having strafed counts as needing rearming. Otherwise the result is true when any slot
        // with a fireable ordnance holds less than a full load of _number * load.Number.
        if (HasFlag(XHasStrafed))
            return true;
        int n = 0;
        foreach (Load load in CurrentLoad())
        {
            Ordnance weapon = load.Weapon;
            int number = load.Number;
            if (weapon.CanFire() && Count[n] < _number * number)
                return true;
            ++n;
        }
        return false;
    }
    public void DropOrdnance()
    {
        // Empties every droppable slot of any type and leaves fuel alone, unlike DropTanks.
        int n = 0;
        foreach (Load load in CurrentLoad())
        {
            if (load.HasFlag(Load.XLoadShouldDrop))
                Count[n] = 0;
            ++n;
        }
    }
    public double BaseDistance()
    {
        // Returns -1 when the base has -1 in either coordinate, meaning no base is set.
        if (Base.X == -1 || Base.Y == -1)
            return -1;
        return Coordinate.Range(Coor, Base);
    }
    public int Pax()
    {
        Aircraft aircraft = _unit.Base;
        // An explicit passenger figure wins. Otherwise capacity is divided by Misc.XLbsPerPax and
        // truncated.
        if (aircraft.Pax != 0)
            return aircraft.Pax;
        return (int)(aircraft.Capacity / Misc.XLbsPerPax);
    }
    public bool SetSonobuoy()
    {
        // Selects the first sonobuoy slot with a nonzero count as the active slot; it returns
        // false and keeps _active when there is none.
        int n = 0;
        foreach (Load load in CurrentLoad())
        {
            Ordnance weapon = load.Weapon;
            if (Count[n] != 0 && weapon.HasFlag(Ordnance.XSonobuoy))
            {
                _active = n;
                return true;
            }
            n++;
        }
        return false;
    }
    public void UpdateTakeOff(double delta)
    {
        // Counts the take-off timer down and clamps it at zero; CanTakeOffLand waits for it to
        // reach zero.
        if (_take_off > 0)
        {
            _take_off -= delta;
            if (_take_off < 0)
                _take_off = 0;
        }
    }

    // static
    public static double IncSpeed(double speed, Counter counter)
    {
        // Steps to the next band above the given speed: from below cruise to cruise, from below
        // military to military, otherwise to maximum. For example, with cruise 500, military 700
        // and maximum 900, 550 goes to 700 and 700 goes to 900.
        if (speed < counter.CruiseSpeed)
            return counter.CruiseSpeed;
        else if (speed < counter.MilitarySpeed)
            return counter.MilitarySpeed;
        else
            return counter.MaximumSpeed;
    }
    public static double DecSpeed(double speed, Counter counter)
    {
        // Mirrors IncSpeed downwards: with the same bands, 800 goes to 700, 700 to 500, and 500 or
        // less to the minimum.
        if (speed > counter.MilitarySpeed)
            return counter.MilitarySpeed;
        else if (speed > counter.CruiseSpeed)
            return counter.CruiseSpeed;
        else
            return counter.MinimumSpeed;
    }
    public static string RefuelingSuffix(Counter counter)
    {
        // A non-tanker that can still give fuel, through a buddy pod, shows " (p)". Otherwise an
        // empty string is returned when the combined receptacle flag test fails. Types that pass
        // add b for a boom receptacle and p for a probe, for example " (bp)" for both.
        Aircraft aircraft = counter.Unit.Base;
        if (counter.CanTanker() && !aircraft.HasFlag(Aircraft.XTanker))
            return " (p)";
        if (!aircraft.HasFlag(Aircraft.XBoomRecep + Aircraft.XProbeDrogue))
            return "";
        string suffix = " (";
        if (aircraft.HasFlag(Aircraft.XBoomRecep))
            suffix += "b";
        if (aircraft.HasFlag(Aircraft.XProbeDrogue))
            suffix += "p";
        suffix += ")";
        return suffix;
    }
    public static bool IsAircraft(Counter counter)
    {
        return counter.Unit.Base.IsAircraft();
    }
    public static bool IsSatellite(Counter counter)
    {
        return counter.Unit.Base.IsSatellite();
    }
    public static bool IsCyber(Counter counter)
    {
        return counter.Unit.Base.IsCyber();
    }
    public static bool IsShip(Counter counter)
    {
        return counter.Unit.Base.IsShip();
    }
    public static bool IsLand(Counter counter)
    {
        return counter.Unit.Base.IsLand();
    }
    public static bool IsSurface(Counter counter)
    {
        Aircraft aircraft = counter.Unit.Base;
        return aircraft.IsLand() || aircraft.IsShip();
    }
    public static bool IsCarrier(Counter counter)
    {
        return counter.Unit.Base.IsCarrier();
    }
    public static bool IsSubmarine(Counter counter)
    {
        return counter.Unit.Base.IsSubmarine();
    }
    public static string SecondaryDesc(Counter counter)
    {
        // The first matching flag wins, in the order shown. A type with only a secondary range
        // gets the jamming label, and one with none gets an empty string.
        Aircraft aircraft = counter.Unit.Base;
        if (aircraft.HasFlag(Aircraft.XGroundRadar))
            return MsgGround;
        if (aircraft.HasFlag(Aircraft.XTailRadar))
            return MsgTail;
        if (aircraft.HasFlag(Aircraft.XELINT))
            return MsgELINT;
        if (aircraft.HasFlag(Aircraft.XIsASW))
            return MsgASW;
        if (aircraft.HasFlag(Aircraft.XCOMJAM))
            return MsgCOMJAM;
        if (aircraft.Secondary != 0)
            return MsgJamming;
        return "";
    }
    public static double OrdnanceMaxRange(Counter counter, Ordnance ordnance)
    {
        // Returns 0 for a null ordnance; otherwise the ordnance's range scaled by StatusOf.
        // Launched bombs then scale it by launch speed over bomb speed, with launch speed capped
        // at Misc.XMachSpeed, and divide it by four when the carrier flies low. For example, a
        // bomb of speed 1000 released at 500 keeps half its range.
        if (ordnance == null)
            return 0;

        // range
        double range = ordnance.MaxRange * StatusOf(counter) / 100;

        // airRelativeSpeed
        if (ordnance.HasXFlag(Ordnance.XXLaunchedBomb))
        {
            double speed = counter.Speed;
            if (speed > Misc.XMachSpeed)
                speed = Misc.XMachSpeed;
            if (ordnance.Speed != 0)
                range *= speed / ordnance.Speed;
            if (counter.HasFlag(Counter.XLowFlying))
                range /= 4;
        }

        return range;
    }
    public static int StatusOf(Counter counter)
    {
        // Only ships lose status, which is the percentage of capacity left unused by cargo. For
        // example, capacity 1000 and carry 250 give 75. A remainder that truncates to 0 while some
        // capacity is still free becomes 1: carry 995 gives 0.5, which becomes 1. Other units and
        // zero-capacity ships report 100.
        Aircraft aircraft = counter.Unit.Base;
        if (!aircraft.IsShip())
            return 100;

        double capacity = aircraft.Capacity;
        if (capacity == 0)
            return 100;

        double carry = counter.CargoCarry();
        int status = (int)(100 * (capacity - carry) / capacity);
        if (status == 0 && carry < capacity)
            status = 1;
        return status;
    }
    public static int SizeOf(Counter counter)
    {
        // The square root of capacity, truncated; for example, capacity 1000 gives 31.
        return (int)Math.Sqrt(counter.Unit.Base.Capacity);
    }
    public static bool HasAirDropLoad(Counter counter)
    {
        // Needs an airdroppable ordnance in a slot with a nonzero count; cargo is checked
        // separately by HasAirDropCargo.
        int n = 0;
        foreach (Load load in counter.CurrentLoad())
        {
            if (load.Weapon.HasFlag(Ordnance.XAirDroppable) && counter.Count[n] != 0)
                return true;
            ++n;
        }
        return false;
    }
    public static bool HasAirDropCargo(Counter counter)
    {
        // Any airdroppable item in cargo qualifies, whatever its count.
        foreach (Inventory inventory in counter.Cargo)
        {
            if (inventory.Weapon.HasFlag(Ordnance.XAirDroppable))
                return true;
        }
        return false;
    }
    public static bool IsUAV(Counter counter)
    {
        Aircraft aircraft = counter.Unit.Base;
        // Satellites and cyber units never count as UAVs, even when flagged unmanned.
        if (aircraft.IsSatellite() || aircraft.IsCyber())
            return false;
        return aircraft.HasFlag(Aircraft.XUnmanned);
    }
    public static bool IsAirborneUAV(Counter counter)
    {
        if (!IsUAV(counter))
            return false;
        // A UAV out of communication, or one that is down, hangared or off map, doesn't count as
        // airborne.
        if (counter.HasXFlag(XXOutOfCom))
            return false;
        return !counter.HasFlag(XCrashed | XOnGround | XInHangar | XOffMap);
    }
    public static bool InRadar(Counter counter, Coordinate coor)
    {
        // Unlike the instance Radar method, this ignores altitude and the EMP or radiation
        // effects. It does exclude counters that are down, hangared, refueling or off map.
        if (counter.HasFlag(XCrashed | XOnGround | XInHangar | XIsRefueling | XOffMap))
            return false;

        Aircraft aircraft = counter.Unit.Base;

        // Range of Radar
        double dist = Coordinate.Range(counter.Coor, coor);
        if (dist > aircraft.Radar * StatusOf(counter) / 100)
            return false;

        // Angle of Radar
        double angle = aircraft.RadAngle;
        return Misc.InAngle(counter.Facing, angle, counter.Coor, coor);
    }
    public static double Range(Counter counter0, Counter counter1)
    {
        return Coordinate.Range(counter0.Coor, counter1.Coor);
    }
    public static bool LowAltitude(Counter counter)
    {
        Aircraft aircraft = counter.Unit.Base;

        // Satellites and cyber units are never low. Surface units, helicopters and low-ceiling
        // types always are. Other types are low only when ordered low without a high ceiling.
        if (aircraft.Class == AircraftClass.XSatellite ||
            aircraft.Class == AircraftClass.XCyber)
            return false;

        if (aircraft.IsSurface() || aircraft.IsCopter() || aircraft.HasFlag(Aircraft.XLowCeiling))
            return true;
        return counter.HasFlag(XLowFlying) && !aircraft.HasFlag(Aircraft.XHighCeiling);
    }
    public static bool CanTakeOffLand(Counter ship)
    {
        return ship.TakeOff <= 0;
    }
    public static bool NeedToSpot(Counter counter)
    {
        // A counter needs spotting until it is spotted, and again whenever its XXNotIFF bit is
        // set.
        return !counter.HasFlag(XIsSpotted) || counter.HasXFlag(XXNotIFF);
    }
    public static void ToVisible(Counter counter)
    {
        // Marks the counter spotted and visible and clears XXNotIFF, so NeedToSpot turns false.
        // ToELINT below also clears XXNotIFF.
        counter.AddFlag(XIsSpotted + XIsVisible);
        counter.DelXFlag(XXNotIFF);
    }
    public static void ToELINT(Counter counter)
    {
        counter.AddFlag(XIsELINT);
        counter.DelXFlag(XXNotIFF);
    }
    public static bool HasC3Radar(Counter counter)
    {
        Aircraft aircraft = counter.Unit.Base;
        // Counts as C3 radar when the radar has range and covers at least half a circle.
        return aircraft.Radar != 0 && aircraft.RadAngle >= 180;
    }
    public static bool HasNuclear(Counter counter)
    {
        int n = 0;
        foreach (Load load in counter.CurrentLoad())
        {
            // Only slots with a nonzero count are checked, and a null ordnance is skipped.
            if (counter.Count[n] != 0)
            {
                Ordnance ordnance = load.Weapon;
                if (ordnance != null && ordnance.HasFlag(Ordnance.XNuclear))
                    return true;
            }
            ++n;
        }
        return false;
    }
    public static bool HasWMD(Counter counter)
    {
        int n = 0;
        foreach (Load load in counter.CurrentLoad())
        {
            if (counter.Count[n] != 0 && Ordnance.IsWMD(load.Weapon))
                return true;
            ++n;
        }
        return false;
    }
    public static bool IsHQOf(Counter first, Counter second)
    {
        // Works only for land units. The first must be an HQ type. It heads the second when both
        // share the same parent item. It also does when the second is itself an HQ whose parent's
        // parent is the first's parent.
        if (!IsLand(first) || !IsLand(second))
            return false;
        UnitItem unit0 = first.Unit;
        Aircraft aircraft0 = unit0.Base;
        Item upper0 = unit0.Up;
        UnitItem unit1 = second.Unit;
        Aircraft aircraft1 = unit1.Base;
        Item upper1 = unit1.Up;
        if (!aircraft0.HasFlag(Aircraft.XHQ))
            return false;
        if (upper0 == upper1)
            return true;
        if (aircraft1.HasFlag(Aircraft.XHQ) && upper1 != null && upper1.Up == upper0)
            return true;
        return false;
    }
    public static int PaxOnBoard(Counter counter)
    {
        // Takes the carried weight for the whole flight (Carry per aircraft times Number), divides
        // it by Misc.XLbsPerPax and rounds half up.
        return (int)(counter.Carry * counter.Number / Misc.XLbsPerPax + 0.5);
    }
    public static void Tail(Counter counter, out Coordinate coor, double distance)
    {
        // Places the point distance behind the counter along its heading, the reverse of Update's
        // movement: heading 0 puts it at larger Y, heading 90 at smaller X.
        double x = counter.Coor.X;
        double y = counter.Coor.Y;
        double dir = counter.Direction;
        x -= distance * Math.Sin(Math.PI * dir / 180);
        y += distance * Math.Cos(Math.PI * dir / 180);
        coor = Coordinate.Set(x, y);
    }
    public static bool HasInventory(Counter counter,
        List<Load> loads, LinkedList<Inventory> supply)
    {
        // Unlimit Ammo
        if (supply.Count == 0)
            return true;

        // A load is met when the supply's stock plus what the counter already carries of that
        // ordnance reaches load.Number; one short load fails the whole check. Loads that share an
        // ordnance are each checked against the same total, not summed.
        foreach (Load load in loads)
        {
            Ordnance ordnance = load.Weapon;
            int n = load.Number;
            if (Inventory.InventoryCount(ordnance, supply)
                + InventoryCount(ordnance, counter) < n)
                return false;
        }

        return true;
    }
    public static int InventoryCount(Ordnance weapon, Counter counter)
    {
        // Adds the counts of every current slot whose ordnance compares equal with == to weapon.
        int count = 0;
        for (int i = 0; i < counter.CurrentLoad().Count; ++i)
        {
            Load load = counter.CurrentLoad()[i];
            int n = counter.Count[i];
            if (load.Weapon == weapon)
                count += n;
        }
        return count;
    }
    public static void ReturnToInventory(Counter counter,
        LinkedList<Inventory> supply)
    {
        // Unlimit Ammo
        if (supply.Count == 0)
            return;

        // Hands the remaining count of each air-to-air, air-to-ground, chaff and fuel-tank slot
        // back to the supply; these are the four types ResetLoadout starts at zero. The counter's
        // own counts are not cleared here.
        for (int i = 0; i < counter.CurrentLoad().Count; ++i)
        {
            Load load = counter.CurrentLoad()[i];
            int n = counter.Count[i];
            Ordnance weapon = load.Weapon;
            switch (weapon.Type)
            {
            case OrdnanceValue.XAirToAir:
            case OrdnanceValue.XAirToGround:
            case OrdnanceValue.XChaffPod:
            case OrdnanceValue.XFuelTank:
                Inventory.AddToInventory(n, weapon, supply);
                break;
            default:
                continue;
            }
        }
    }

    // counter
    private string _name;

    // item
    private UnitItem _unit;

    // positional
    private Coordinate _coor;

    // parameter
    private double _speed;
    /// <summary>
    /// These speed bands drive IncSpeed, DecSpeed and the range blend in TopRange. Clear takes them
    /// from the aircraft type, and Read takes them from the file when present.
    /// </summary>
    private double _minimum_speed;
    private double _cruise_speed;
    private double _military_speed;
    private double _maximum_speed;
    /// <summary>
    /// The live flag words are changed through Add and Del. The TS copies are snapshots taken by
    /// SetFlagsTS and Read.
    /// </summary>
    private uint _flags;
    private uint _flagsTS;
    private uint _xflags;
    private uint _xflagsTS;
    private uint _auto;

    // flight
    private double _fuel;
    /// <summary>
    /// _direction is the ordered heading in degrees; _facing is the current one, which UpdateFacing
    /// turns toward it and which radar cones use.
    /// </summary>
    private double _direction;
    private double _facing;
    private Coordinate _base;
    /// <summary>
    /// Weight carried per aircraft outside the cargo list, and for dedicated tankers the fuel
    /// already passed on; CargoCarry adds it to the load.
    /// </summary>
    private double _carry;

    // count
    private int _number;
    /// <summary>
    /// Remaining rounds per slot of CurrentLoad(), for the whole flight; -1 is kept unscaled. It
    /// must be at least as long as the current load list for the loops and for WriteLoads.
    /// </summary>
    private int[] _count = new int[0];

    // cargo
    private LinkedList<Inventory> _cargo = new LinkedList<Inventory>();

    // operation
    private MissionValue _mission;

    // load
    private int _loadout;

    // ordnance
    private int _active;
    private int _activeTS;

    // ship
    private double _interval;
    /// <summary>
    /// Countdown in the same time units as Update's delta; CanTakeOffLand allows take-off and
    /// landing once it reaches zero.
    /// </summary>
    private double _take_off;

    // cannon
    private int _cannon;

    // false raid points
    private List<Coordinate> _false = new List<Coordinate>();

    // scenario condition
    protected double _lastOrder;

    // special negative load pylons
    private List<Load> _empty_load = new List<Load>();

    /// <summary>
    /// Labels returned by SecondaryDesc.
    /// </summary>
    const string MsgJamming = "Jamming";
    const string MsgGround = "Ground Radar";
    const string MsgELINT = "ELINT";
    const string MsgASW = "ASW";
    const string MsgCOMJAM = "COMJAM";
    const string MsgTail = "Tail";

    // Counter::flags
    public const uint XIsSpotted     = 0x00000001; // unit is spotted by enemy
    public const uint XCrashed       = 0x00000002; // 撃墜された機体
    public const uint XOnGround      = 0x00000004; // 地上に待機
    public const uint XOtherControl  = 0x00000008; // controlled by other counter
    public const uint XInHangar      = 0x00000010; // hangared
    public const uint XBingo         = 0x00000020; // fuel == 0
    public const uint XWinchester    = 0x00000040; // ordnance == 0
    public const uint XLowFlying     = 0x00000080; // low-flying,NOE
    public const uint XHasStrafed    = 0x00000100; // メインターゲットに精密照準したことがある
    public const uint XHasRefueled   = 0x00000200; // 燃料補給に利用したことがある
    public const uint XIsVisible     = 0x00000400; // displayed by side and sensors
    public const uint XOnCarrier     = 0x00000800; // on the carrier
    public const uint XOnRunway      = 0x00001000; // on the runway
    public const uint XIsAttacker    = 0x00002000;
    public const uint XHasRecon      = 0x00004000; // has any recon pod
    public const uint XHasCrew       = 0x00008000;
    public const uint XIsRefueling   = 0x00010000; // do refuel
    public const uint XIsDispensing  = 0x00020000; // do dispense
    public const uint XIsELINT       = 0x00040000; // detected by ELINT
    public const uint XHasFired      = 0x00080000; // 交戦中あるいは交戦した機体(FAC)
    public const uint XInDogfight    = 0x00100000; // 交戦中
    public const uint XNoAmmo        = 0x00200000; // 弾切れ
    public const uint XViolation     = 0x00400000;
    public const uint XOffMap        = 0x00800000;
    public const uint XIsPool        = 0x01000000; // 空中プール
    public const uint XAIAssigned    = 0x02000000;
    public const uint XAITargeted    = 0x04000000;
    public const uint XAIMission     = 0x08000000;
    public const uint XAIFixedLoad   = 0x10000000;
    public const uint XHasPassengers = 0x20000000;
    public const uint XIsCYDIS1      = 0x40000000;
    public const uint XIsCYDIS2      = 0x80000000;
    /// <summary>
    /// Both XIsCYDIS1 and XIsCYDIS2 bits together, so a HasFlag test on it matches either one.
    /// </summary>
    public const uint XIsCYDIS       = 0xc0000000;
    public const uint VisibleFlagMask = XIsSpotted | XIsVisible | XIsELINT; // rebuilt each spotting pass

    // Counter::xflags
    public const uint XXIsCYREC         = 0x00000001;
    public const uint XXOutOfCom        = 0x00000002;
    public const uint XXNotReady        = 0x00000004;
    public const uint XXNotIFF          = 0x00000008;
    public const uint XXRadiation       = 0x00000010;
    public const uint XXIsCYSPO         = 0x00000020;
    public const uint XXPhantom         = 0x00000040;
    public const uint XXOnShip          = 0x00000080;
    public const uint XXEMPulse         = 0x00000100;
    public const uint XXBingo           = 0x00000200;
    public const uint XXEMDamage        = 0x00000400;
    public const uint XXPackageLead     = 0x00000800;
    public const uint XXPackageMember   = 0x00001000;
    public const uint XXDetected        = 0x00002000;
    public const uint XXClassified      = 0x00004000;
    public const uint XXNoCommand       = 0x00008000;
    public const uint XXC3Failure       = 0x00010000;
    public const uint XXOwnSpotted      = 0x00020000;
    public const uint XXWaitingCargo    = 0x00040000;
    public const uint XXLoadingCargo    = 0x00080000;
    public const uint XXHasTasking      = 0x00100000;
    public const uint XXIsRoped         = 0x00200000;
    public const uint XXActiveOrders    = 0x00400000;
    public const uint InvisibleFlagMask = XXDetected | XXC3Failure; // rebuilt each spotting pass

    // Counter::auto
    public const uint XAutoFire         = 0x00000001;
    public const uint XAutoReturn       = 0x00000002;
    public const uint XAutoIntercept    = 0x00000004;
    public const uint XAutoNoChaff      = 0x00000008;
    public const uint XAutoNoLow        = 0x00000010;
    public const uint XAutoRescue       = 0x00000020;
    public const uint XAutoRefuel       = 0x00000040;
    public const uint XAutoControl      = 0x00000080;
}
}
