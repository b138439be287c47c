/*
 * Answers questions about the scenario's queued orders and in-flight shots, drives one simulation
 * tick, and decides whether a unit may fire at a given target. Orders live in one linked list
 * shared by all aircraft, and each order is matched to its aircraft by the integer index that
 * IndexOf returns. Each shot is keyed by the kind of its shooter and the shooter's index. Every
 * CanFire overload first runs a general check on the shooter, either CanFire(counter) or
 * CanFire(sm_site), and then runs target-specific tests in a fixed order. The counter-based
 * overloads write a message to the shared Desc property before they return false, and the CanFireX
 * wrappers turn that into an empty string on success or the message on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MapModel
{
    public partial class Scenario : Map
    {
        /// <summary>
        /// Resolves the counter to its index with IndexOf and defers to the index overload. Pass
        /// the node returned by an earlier call to continue searching after it.
        /// </summary>
        public LinkedListNode<Order> NextOrder(Counter counter, LinkedListNode<Order> node = null)
        {
            int aircraft = IndexOf(counter);
            return NextOrder(aircraft, node);
        }


        /// <summary>
        /// Searches forward from node.Next, or from the head when node is null, for the next order
        /// whose Aircraft equals the index. Example with orders for aircraft [3,5,3]: NextOrder(3)
        /// gives the first node, passing that node gives the third, and passing the third gives
        /// null. Feeding each result back in walks one aircraft's orders in queue order.
        /// </summary>
        public LinkedListNode<Order> NextOrder(int aircraft, LinkedListNode<Order> node = null)
        {
            if (_orders.Count == 0)
                return null;
            // A null node means start at the head, so the first call includes the first order. A
            // non-null node is skipped, so the same node is never returned twice in a row.
            if (node == null)
                node = _orders.First;
            else
                node = node.Next;
            while (node != null)
            {
                if (node.Value.Aircraft == aircraft)
                    return node;
                node = node.Next;
            }
            return null;
        }

        public LinkedListNode<Order> LastOrder(Counter counter, LinkedListNode<Order> last = null)
        {
            int index = IndexOf(counter);
            return LastOrder(index, last);
        }

        /// <summary>
        /// Walks from the head up to `last`, which is excluded, and keeps the latest match. The
        /// result is the aircraft's last order before `last`, or its last order overall when `last`
        /// is null. Example with [3,5,3,3] and `last` set to the fourth node: index 3 gives the
        /// third node.
        /// </summary>
        public LinkedListNode<Order> LastOrder(int index, LinkedListNode<Order> last = null)
        {
            if (Orders.Count == 0)
                return null;

            LinkedListNode<Order> node_out = null;
            // The loop stops on reaching `last`. If `last` is not in the list, the whole list is
            // scanned.
            for (LinkedListNode<Order> node = Orders.First; node != null && node != last; node = node.Next)
            {
                if (node.Value.Aircraft == index)
                    node_out = node;
            }
            return node_out;
        }


        /// <summary>
        /// Runs one simulation step of length delta and returns true while the scenario clock is
        /// still below _end. _builder is cleared first, so only text written by this tick's updates
        /// is appended to message.
        /// </summary>
        public bool Iteration( double delta, List<Crashed> crashed, List<Shot> hits, List<Shot> shots, ref string message)
        {
            _builder.Clear();
            // The subsystems update in a fixed sequence. Weather, bases and satellite links come
            // before aircraft, aircraft come before shots and dogfights, and detection, command
            // and timers come last. Reordering these changes what each stage sees within the tick.
            AllChaffUpdate(delta);
            CloudUpdate(delta);
            AirBaseUpdate(delta);
            SatComUpdate();
            // This list is passed to the first AircraftUpdate and then to the refueling overload.
            // Anything the first call adds is therefore handled in this same tick, with the same
            // delta.
            LinkedList<Counter> refueling = new LinkedList<Counter>();
            AircraftUpdate(delta, crashed, shots, refueling);
            AircraftUpdate(refueling, delta, crashed);
            ShotUpdate(delta, hits, crashed);
            DogfightUpdate(delta, shots);
            AAAUpdate(delta, shots);
            SMSiteUpdate(delta);
            RadarSiteUpdate(delta);
            CommandNodeUpdate(delta);
            DropUpdate();
            ArrivalUpdate();
            AllSpottedUpdate(delta);
            AllCommandUpdate(delta);
            ViolationUpdate(delta);
            PhantomUpdate(delta);
            CyberUpdate(delta);
            AdvanceNuclearTimer(delta);
            // The clock and counters advance only after every update has run, so all updates in
            // this tick work against the time at the start of the step.
            _current.Advance(delta);
            _elapsed += delta;
            _iterator++;
            message += _builder.ToString();
            // Example: SetDuration(60) at total 100 sets _end to 160. Ticks return true while the
            // total stays below 160 and return false from the first tick that reaches it.
            if (_current.Total() < _end)
                return true;
            else
                return false;
        }

        /// <summary>
        /// The end time is relative to the current clock, not absolute, so calling this again
        /// restarts the countdown from now.
        /// </summary>
        public void SetDuration(double duration)
        {
            _end = _current.Total() + duration;
        }

        /// <summary>
        /// Gives the time left before _end, clamped at zero. Example: _end 160 and total 170 give
        /// 0, not -10.
        /// </summary>
        public double Duration()
        {
            double remaining = _end - _current.Total();
            if (remaining < 0)
                return 0;
            else
                return remaining;
        }

        /// <summary>
        /// Returns the counter nearest the map centre, skipping counters whose side IsFOW reports
        /// as hidden. It returns null when no counter qualifies. The comparison is strict, so on a
        /// tie the earlier counter in _counters is kept.
        /// </summary>
        public Counter MidCounter()
        {
            Counter aircraft = null;
            Coordinate mid = new Coordinate(Width / 2, Height / 2);
            // Starting at MaxValue guarantees that the first eligible counter is taken.
            double range = Double.MaxValue;
            foreach (Counter counter in _counters)
            {
                SideValue side = counter.Unit.Side;
                if (IsFOW(side))
                    continue;
                double r = Coordinate.Range(counter.Coor, mid);
                if (r < range)
                {
                    aircraft = counter;
                    range = r;
                }
            }
            return aircraft;
        }

        public Date Current
        {
            get { return _current; }
        }

        /// <summary>
        /// Only counters with flag 20 get the extra launch checks; all others pass at once. A
        /// flagged counter fails if its Range() is zero, if it is marked not ready, if it is a UAV
        /// over the side's satellite limit, or if it carries nuclear weapons under a nuclear-hold
        /// ROE.
        /// </summary>
        private bool ValidMove( Counter counter)
        {
            SideValue side = counter.Unit.Side;
            if (counter.HasFlag(20))
            {
                if (counter.Range() == 0)
                    return false;
                if (counter.HasXFlag(Counter.XXNotReady))
                    return false;
                // A _satcom entry of -1 turns off the UAV cap for that side. Otherwise launch is
                // refused once the airborne UAV count reaches the cap. Example: cap 2 with 2
                // airborne blocks a third.
                if (_satcom[(int)side] != -1 && Counter.IsUAV(counter) && _airborne_uav[(int)side] >= _satcom[(int)side])
                    return false;
                if (Counter.HasNuclear(counter) && HasROE(XROENuclearHold, side))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// A hold order with a nonzero Delay on a hangared counter consumes delta from that delay,
        /// clamped at zero, and blocks movement this tick. Example: Delay 5 with delta 2 gives 3,
        /// then 1, then 0. On the next tick Delay is 0 and the normal checks run.
        /// </summary>
        private bool CanMove(Counter counter, Order order, double delta)
        {
            if (order.Type == OrderValue.XHoldOrder && order.Delay != 0 && counter.HasFlag(Counter.XInHangar))
            {
                double delay = order.Delay;
                delay -= delta;
                if (delay < 0.000)
                    delay = 0.000;
                order.Delay = delay;
                return false;
            }
            return CanMove(counter);
        }
        /// <summary>
        /// XOnRunway is cleared on every call and set again only when another counter is ahead in
        /// the launch queue. Counters that are not in a hangar, or that have zero speed, pass
        /// without a base lookup.
        /// </summary>
        private bool CanMove( Counter counter)
        {
            if (!ValidMove(counter))
                return false;
            counter.DelFlag(Counter.XOnRunway);
            if (!counter.HasFlag(Counter.XInHangar) || counter.Speed == 0)
                return true;
            // The 0.001 search radius finds only a base or ship at essentially the counter's own
            // position. The variable is passed by ref to both searches, so any value FindAirBase
            // writes back is what FindShip starts from.
            double range = 0.001;
            AirBase air_base = FindAirBase(counter.Coor, ref range);
            Counter ship = FindShip(counter.Coor, ref range);  //surface ship/submarine
            // When an air base and a ship are both found, the air base is used and the ship is
            // ignored.
            if (air_base != null)
            {
                if (!IsNumberOne(counter, air_base))
                {
                    counter.AddFlag(Counter.XOnRunway);   //halt launch
                    return false;
                }
                // Records where the counter launched from. The base's TakeOff is then set to the
                // per-aircraft TakeOff value times the number of aircraft. Example: 2 with a
                // flight of 4 gives 8.
                counter.Base = air_base.Coor;
                int number = counter.Number;
                air_base.TakeOff = TakeOff(air_base) * number;
            }
            else if (ship != null)
            {
                if (!IsNumberOne(counter, ship))
                {
                    counter.AddFlag(Counter.XOnRunway);   //halt launch
                    return false;
                }  
                counter.Base = ship.Coor;
                int number = counter.Number;
                ship.TakeOff = TakeOff(ship) * number;
            }
            return true;
        }


        /// <summary>
        /// Looks up the shot's target without allowing crashed aircraft, so a target carrying the
        /// excluded flags reports no coordinate.
        /// </summary>
        public bool GetTargetCoor(Shot shot, out Coordinate to)
        {
            return GetIndexCoor(shot.Target, shot.TargetIndex, out to, false);
        }
        /// <summary>
        /// Maps an index kind and value to a map coordinate. Any failed lookup is caught and
        /// reported as false with Coordinate.Invalid, so callers need no bounds checks. With
        /// get_crashed false, air counters carrying the 0x800016 flags are also rejected.
        /// </summary>
        public bool GetIndexCoor(int value, IndexValue index, out Coordinate to, bool get_crashed = false)
        {
            switch (index)
            {
                case IndexValue.XAirIndex:
                    try
                    {
                        Counter  counter = _counters[value];
                        if (!get_crashed && counter.HasFlag(0x800016))
                        {
                            to = Coordinate.Invalid;
                            return false;
                        }
                        to = counter.Coor;
                        return true;
                    }
                    catch
                    {
                        to = Coordinate.Invalid;
                        return false;
                    }
                case IndexValue.XGroundIndex:
                    try
                    {
                        Target ground_target = _targets[value];
                        to = ground_target.Coor;
                        return true;
                    }
                    catch
                    {
                        to = Coordinate.Invalid;
                        return false;
                    }
                case IndexValue.XAirBaseIndex:
                    try
                    {
                        AirBase air_base = _air_bases[value];
                        to = air_base.Coor;                 
                        return true;
                    }
                    catch
                    {
                        to = Coordinate.Invalid;
                        return false;
                    }
                case IndexValue.XSMSiteIndex:
                    try
                    {
                        SMSite sm_site = _sm_sites[value];
                        to = sm_site.Coor;
                        return true;
                    }
                    catch
                    {
                        to = Coordinate.Invalid;
                        return false;
                    }
                case IndexValue.XRadarSiteIndex:
                    try
                    {   
                        RadarSite radar_site = _radar_sites[value];
                        to = radar_site.Coor;
                        return true;
                    }
                    catch
                    {
                        to = Coordinate.Invalid;
                        return false;
                    }
                case IndexValue.XAAASiteIndex:
                    try
                    {
                        AAASite aaa_site = AAASites[value];
                        to = aaa_site.Coor;
                        return true;
                    }
                    catch
                    {
                        to = Coordinate.Invalid;
                        return false;
                    }
                case IndexValue.XCommandNodeIndex:
                    try
                    {
                        CommandNode node = CommandNodes[value];
                        to = node.Coor;
                        return true;
                    }
                    catch
                    {
                        to = Coordinate.Invalid;
                        return false;
                    }
                case IndexValue.XShotIndex:
                    // -1 is rejected up front as meaning no shot. Other values are treated as a
                    // position in _shots, which ElementAt reaches by walking the collection.
                    if (value == -1)
                    {
                        to = Coordinate.Invalid;
                        return false;
                    }
                    try
                    {
                        Shot shot = _shots.ElementAt(value);
                        to = shot.Coor;
                        return true;
                    }
                    catch
                    {
                        to = Coordinate.Invalid;
                        return false;
                    }
                default:
                    to = Coordinate.Invalid;
                    return false;
            }
        }
        /// <summary>
        /// Only counters that Counter.LowAltitude reports as low can be inside cloud. Anything
        /// higher is reported clear wherever it is.
        /// </summary>
        public bool InCloud(Counter counter)
        {
            if (!Counter.LowAltitude(counter))
                return false;
            return InCloud(counter.Coor);
        }
        /// <summary>
        /// True when any cloud contains the point. With no clouds it always returns false.
        /// </summary>
        public bool InCloud(Coordinate coor)
        {
            foreach (Cloud cloud in _clouds)
            {
                if (cloud.Inside(coor))
                    return true;
            }
            return false;
        }
        public double Visibility
        {
            get { return _visibility; }
            set { _visibility = value; }
        }

        /// <summary>
        /// Matches on the order's Target, not its Aircraft. This asks whether the counter is being
        /// intercepted, not whether it is intercepting.
        /// </summary>
        public bool HasIntercept( Counter counter)
        {
            int index = IndexOf(counter);
            foreach (Order order in _orders)
            {
                if (order.Type == OrderValue.XInterceptOrder && order.Target == index)
                    return true;
            }
            return false;
        }
        public bool HasOrder(Counter counter)
        {
            int index = IndexOf(counter);
            return HasOrder(index);
        }
        public bool HasOrder(int index)
        {
            foreach (Order order in _orders)
            {
                if (order.Aircraft == index)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Only the counter's first land order decides the result. It returns true when that order
        /// has no target (Target == -1) and false when it lands on something specific. Later land
        /// orders are not examined.
        /// </summary>
        public bool HasLandOrder(Counter counter)
        {
            int index = IndexOf(counter);
            foreach (Order order in _orders)
            {
                if (order.Type == OrderValue.XLandOrder && order.Aircraft == index)
                    return order.Target == -1;
            }
            return false;
        }
        /// <summary>
        /// True when any land order for this counter has exactly this destination.
        /// </summary>
        public bool HasLandOrder(Counter counter, Coordinate coor)
        {
            int index = IndexOf(counter);
            foreach (Order order in _orders)
            {
                if (order.Type == OrderValue.XLandOrder && order.Aircraft == index && order.To == coor)
                    return true;
            }
            return false;
        }
        public bool HasInterceptOrder( Counter counter)
        {
            int index = IndexOf(counter);
            foreach (Order order in _orders)
            {
                if (order.Type == OrderValue.XInterceptOrder && order.Aircraft == index)
                    return true;
            }
            return false;
        }
        public bool HasEscortOrder( Counter counter)
        {
            int index = IndexOf(counter);
            foreach (Order order in _orders)
            {
                if (order.Type == OrderValue.XEscortOrder && order.Aircraft == index)
                    return true;
            }
            return false;
        }
        public bool HasAttackOrder(Counter counter)
        {
            int index = IndexOf(counter);
            foreach (Order order in _orders)
            {
                if (order.Type == OrderValue.XAttackOrder && order.Aircraft == index)
                    return true;
            }
            return false;
        }
        public bool HasAttackOrder(Counter counter, Coordinate coor)
        {
            int index = IndexOf(counter);
            foreach (Order order in _orders)
            {
                if (order.Type == OrderValue.XAttackOrder && order.Aircraft == index && order.To == coor)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// The counter's first attack or land order decides the result, which is whether that
        /// order's destination equals coor. Later attack or land orders are not looked at.
        /// </summary>
        public bool HasLiftOrder(Counter counter, Coordinate coor)
        {
            int index = IndexOf(counter);
            foreach (Order order in _orders)
            {
                if (order.Type == OrderValue.XAttackOrder || order.Type == OrderValue.XLandOrder)
                {
                    if (order.Aircraft == index)
                        return order.To == coor;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns true when the aircraft has any patrol order, or when it has a hold order with
        /// tasking. It also returns true when its hold order sits at its current position and is
        /// its last order, or when it has no orders at all. Example: a lone hold at the counter's
        /// position gives true, while an attack followed by a hold elsewhere gives false.
        /// </summary>
        public bool IsNotDoingAnything(Counter counter)
        {
            bool has_orders = false;
            int index = IndexOf(counter);
            for (LinkedListNode<Order> node = Orders.First; node != null; node = node.Next)
            {
                Order order = node.Value;
                if (order.Type == OrderValue.XPatrolOrder && order.Aircraft == index)
                    return true;
                // NextOrder from this node checks that nothing else is queued for the counter
                // after the hold, so the aircraft is parked at its final point.
                if (order.Type == OrderValue.XHoldOrder && order.Aircraft == index &&
                        (order.To == counter.Coor && NextOrder(counter, node) == null))
                    return true;
                if (order.Type == OrderValue.XHoldOrder && order.Aircraft == index && counter.HasXFlag(Counter.XXHasTasking))
                    return true;
                if (order.Aircraft == index)
                    has_orders = true;
            }
            return !has_orders;
        }
        /// <summary>
        /// Applies the same tests as IsNotDoingAnything except the tasking check. An aircraft with
        /// no orders at all also returns true.
        /// </summary>
        public bool HasPatrolOrder(Counter counter)
        {
            bool has_orders = false;
            int index = IndexOf(counter);
            for (LinkedListNode<Order> node = _orders.First; node != null; node = node.Next)
            {
                Order order = node.Value;
                if (order.Type == OrderValue.XPatrolOrder && order.Aircraft == index)
                    return true;
                if (order.Type == OrderValue.XHoldOrder && order.Aircraft == index &&
                        (order.To == counter.Coor && NextOrder(counter, node) == null))
                    return true;
                if (order.Aircraft == index)
                    has_orders = true;
            }
            return !has_orders;
        }
        /// <summary>
        /// Unlike HasPatrolOrder, this returns true only when a patrol order actually exists.
        /// </summary>
        public bool HasPatrolOrderOnly(Counter counter)
        {
            int index = IndexOf(counter);
            foreach (Order order in _orders)
            {
                if (order.Type == OrderValue.XPatrolOrder && order.Aircraft == index)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// True when a hold or attack order at the counter's current position is its final order,
        /// meaning it has arrived. Also true when the aircraft has no orders.
        /// </summary>
        public bool HasFlyToOrder(Counter counter)
        {
            bool has_orders = false;
            int index = IndexOf(counter);
            for (LinkedListNode<Order> node = _orders.First; node != null; node = node.Next)
            {
                Order order = node.Value;
                OrderValue type = order.Type;
                if (type == OrderValue.XHoldOrder || type == OrderValue.XAttackOrder)
                {
                    if (order.Aircraft == index && order.To == counter.Coor && NextOrder(counter, node) == null)
                        return true;
                }
                if (order.Aircraft == index)
                    has_orders = true;
            }
            return !has_orders;
        }
        /// <summary>
        /// A patrol order anywhere, or a hold or attack order at the current position, qualifies
        /// only when it is the aircraft's last order. Having no orders also gives true.
        /// </summary>
        public bool HasFlyToPatrolOrder(Counter counter)
        {
            bool has_orders = false;
            int index = IndexOf(counter);
            for (LinkedListNode<Order> node = _orders.First; node != null; node = node.Next)
            {
                Order order = node.Value;
                OrderValue type = order.Type;
                if (type == OrderValue.XPatrolOrder || ((type == OrderValue.XHoldOrder || type == OrderValue.XAttackOrder) && order.To == counter.Coor))
                {
                    if (order.Aircraft == index && NextOrder(counter, node) == null)
                        return true;
                }
                if (order.Aircraft == index)
                    has_orders = true;
            }
            return !has_orders;
        }
        public bool HasTankerOrder(Counter counter)
        {
            int index = IndexOf(counter);
            foreach (Order order in _orders)
            {
                if (IsTankerOrder(order) && order.Aircraft == index)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// An intercept order counts as a tanker order when its target counter is on the shooter's
        /// side and CanTanker reports true. A bad index in either _counters lookup is caught and
        /// gives false.
        /// </summary>
        public bool IsTankerOrder(Order order)
        {
            if (order.Type != OrderValue.XInterceptOrder)
                return false;
            int my_index = order.Aircraft;
            try
            {
                UnitItem my_unit = _counters[my_index].Unit;
                int partner_index = order.Target;
                Counter partner = _counters[partner_index];
                UnitItem partner_unit = partner.Unit;
                return my_unit.Side == partner_unit.Side && partner.CanTanker();
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// True when any intercept order names this counter as its target. The side is not
        /// considered here.
        /// </summary>
        public bool IsTankerTarget(Counter counter)
        {
            int index = IndexOf(counter);
            foreach (Order order in _orders)
            {
                if (order.Type == OrderValue.XInterceptOrder && order.Target == index)
                    return true;
            }
            return false;
        }



        /// <summary>
        /// The first shot found from this site decides the result. It returns true when that shot
        /// is aimed at a different counter, meaning the site is already engaged elsewhere.
        /// CanFire(SMSite, Counter) uses this to refuse a new engagement.
        /// </summary>
        public bool HasShot(SMSite sm_site, Counter counter)
        {
            int sm_site_index = IndexOf(sm_site);
            foreach (Shot shot in _shots)
            {
                if (shot.ShooterIndex == IndexValue.XSMSiteIndex && shot.Shooter == sm_site_index)
                {
                    int counter_index = IndexOf(counter);
                    return shot.Target != counter_index;
                }
            }
            return false;
        }
        public bool HasShot(SMSite sm_site)
        {
            int index = IndexOf(sm_site);
            foreach (Shot shot in _shots)
            {
                if (shot.ShooterIndex == IndexValue.XSMSiteIndex && shot.Shooter == index)
                    return true;
            }
            return false;
        }
        public bool HasShot(Counter counter)
        {
            int index = IndexOf(counter);
            foreach (Shot shot in _shots)
            {
                if (shot.ShooterIndex == IndexValue.XAirIndex && shot.Shooter == index)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Sorts this counter's outstanding air-index shots by whether each target is a surface
        /// unit. Targets that cannot be looked up are skipped, and both outputs start false.
        /// </summary>
        public void HasShot(Counter counter, out bool has_air, out bool has_surf)
        {
            has_air = has_surf = false;
            int index = IndexOf(counter);
            foreach (Shot shot in _shots)
            {
                if (shot.ShooterIndex == IndexValue.XAirIndex && shot.Shooter == index && shot.TargetIndex == IndexValue.XAirIndex)
                {
                    try
                    {
                        int target_index = shot.Target;
                        Counter target = _counters[target_index];
                        if (Counter.IsSurface(target))
                            has_surf = true;
                        else
                            has_air = true;
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Detects shots fired by this counter at other shots rather than at units.
        /// </summary>
        public bool HasShotShot(Counter counter)
        {
            int index = IndexOf(counter);
            foreach (Shot shot in _shots)
            {
                if (shot.ShooterIndex == IndexValue.XAirIndex && shot.Shooter == index && shot.TargetIndex == IndexValue.XShotIndex)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// A shot counts as slow when its weapon is a launched bomb, or when its speed is nonzero
        /// and no faster than the firer's cruise speed. Example: cruise 500 with a shot at 450 is
        /// slow. A speed of 0 is never counted as slow by speed.
        /// </summary>
        public bool HasSlowShot(Counter counter)
        {
            int index = IndexOf(counter);
            foreach (Shot shot in _shots)
            {
                Ordnance weapon = shot.Weapon;
                Double speed = shot.Speed;
                double cruise_speed = counter.CruiseSpeed;
                if (shot.ShooterIndex == IndexValue.XAirIndex && shot.Shooter == index)
                {
                    if ((weapon != null && weapon.HasXFlag(Ordnance.XXLaunchedBomb)) || (speed != 0 && speed <= cruise_speed))
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// CanFire(Counter, Counter) uses this to allow only one semi-active shot in flight per
        /// counter.
        /// </summary>
        public bool HasSemiActiveShot(Counter counter)
        {
            int index = IndexOf(counter);
            foreach (Shot shot in _shots)
            {
                Ordnance weapon = shot.Weapon;
                if (shot.ShooterIndex == IndexValue.XAirIndex && shot.Shooter == index && weapon !=null && weapon.HasFlag(Ordnance.XSemiActive))
                    return true;
            }
            return false;
        }
        public bool HasOpticalShot(Counter counter)
        {
            int index = IndexOf(counter);
            foreach (Shot shot in _shots)
            {
                Ordnance weapon = shot.Weapon;
                if (shot.ShooterIndex == IndexValue.XAirIndex && shot.Shooter == index && weapon != null && weapon.HasFlag(Ordnance.XOptical))
                    return true;
            }
            return false;
        }


        /// <summary>
        /// Runs the target-independent checks in a fixed order: status flags, then ordnance and
        /// ammunition, then ROE, timing and cloud. The first failure sets Desc and returns false,
        /// so the order decides which message appears. Desc is left unchanged on success.
        /// </summary>
        public bool CanFire(Counter counter)
        {
            SideValue side = counter.Unit.Side;
            if (counter.HasXFlag(Counter.XXRadiation))
            {
                Desc = MsgFireRadiation;
                return false;
            }
            if (counter.HasXFlag(Counter.XXEMPulse))
            {
                Desc = MsgFireEMPulse;
                return false;
            }
            if (counter.HasXFlag(Counter.XXOutOfCom))
            {
                Desc = MsgFireOutOfCom;
                return false;
            }
            if (counter.HasFlag(Counter.XCrashed))
            {
                Desc = MsgFireCrashed;
                return false;
            }
            if (counter.HasFlag(Counter.XOffMap))
            {
                Desc = MsgFireOffMap;
                return false;
            }
            if (counter.HasFlag(0x000014))
            {
                Desc = MsgFireOnGround;
                return false;
            }
            if (counter.HasFlag(Counter.XIsRefueling))
            {
                Desc = MsgFireIsRefueling;
                return false;
            }
            // CanFire overloads that call this method first rely on this null check, so they can
            // use ActiveOrdnance without testing it again.
            Ordnance ordnance = counter.ActiveOrdnance();
            if (ordnance == null)
            {
                Desc = MsgFireNone;
                return false;
            }
            int active = counter.Active;
            // Refuses when the loaded count in the active slot has run out.
            if (counter.Count[active] == 0)
            {
                Desc = MsgFireCount;
                return false;
            }
            if (!ordnance.CanFire())
            {
                Desc = MsgFireCanFire;
                return false;
            }
            if (HasROE(XROENoFirstFire, side))
            {
                Desc = MsgFireFirstFire;
                return false;
            }
            if (ordnance.HasFlag(Ordnance.XNuclear) && HasROE(XROENuclearHold, side))
            {
                Desc = MsgFireNuclearHold;
                return false;
            }

            // Timed ordnance may fire only while the counter's Interval is zero.
            if (ordnance.IsTimed() && counter.Interval != 0)
            {
                Desc = MsgFireTimed;
                return false;
            }
            // Laser ordnance cannot be used while the shooter itself is in cloud.
            if (ordnance.HasFlag(Ordnance.XLaser) && InCloud(counter))
            {
                Desc = MsgFireLaserCloud;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns an empty string when firing is allowed, otherwise the reason stored in Desc.
        /// </summary>
        private String CanFireX( Counter counter, Counter target)
        {
            if (CanFire(counter, target))
                return "";
            else
                return Desc;
        }

        /// <summary>
        /// Checks firing at another counter. The general checks run first, then the target's state,
        /// platform type, friendliness, altitude, domain against ordnance, engagement envelope,
        /// sensors and ROE. Each failure sets a distinct Desc.
        /// </summary>
        public bool CanFire(Counter counter, Counter target)
        {
            UnitItem my_unit = counter.Unit;
            Aircraft my_base = my_unit.Base;
            SideValue my_side = my_unit.Side;
            UnitItem target_unit = target.Unit;
            Aircraft target_base = target_unit.Base;

            if (!CanFire(counter))
                return false;
            if (target.HasFlag(0x800016))
            {
                Desc = MsgFireToGround;
                return false;
            }
            // Satellites can only engage satellites, and non-satellites only non-satellites.
            if (my_base.IsSatellite() != target_base.IsSatellite())
            {
                Desc = MsgFireSatellite;
                return false;
            }
            if (target_base.IsCyber())
            {
                Desc = MsgFireCyber;
                return false;
            }
            Ordnance ordnance = counter.ActiveOrdnance();
            if (ordnance == null)
            {
                Desc = MsgFireNone;
                return false;
            }
            // A sonobuoy aimed at the shooter itself is a drop at its own position. It is allowed
            // only over water and skips every remaining target check.
            if (ordnance.HasFlag(Ordnance.XSonobuoy) && counter == target)
            {
                if (Area(counter.Coor) != AreaValue.XWaterArea)
                {
                    Desc = MsgFireSonobuoy;
                    return false;
                }
                return true;
            }
            // Here a false result from FriendlyFire blocks the shot.
            if (!FriendlyFire(counter, target))
            {
                Desc = MsgFireFriendly;
                return false;
            }
            if (my_side != target_unit.Side && target.HasXFlag(Counter.XXNotIFF))
            {
                Desc = MsgFireIFF;
                return false;
            }
            // A shooter below a high-flying target needs XCanFireHigh ordnance and must not be
            // flagged low-flying.
            if (target.FlyingHigh() && !counter.FlyingHigh())
            {
                if (!ordnance.HasFlag(Ordnance.XCanFireHigh) || counter.HasFlag(Counter.XLowFlying))
                {
                    Desc = MsgFireHigh;
                    return false;
                }
            }
            // Land targets need surface or directed-energy ordnance and refuse ASW-capable
            // ordnance. Ship targets need the same ordnance types, and unless the shooter is a
            // submarine, ASW capability must match the target. An ASW weapon against a surface
            // ship is refused, and so is a non-ASW weapon against a submarine. All other targets
            // need air-capable ordnance.
            if (Counter.IsLand(target))
            {
                if (!Ordnance.ToSurface(ordnance) && !Ordnance.IsDirectedEnergy(ordnance))
                {
                    Desc = MsgFireLand;
                    return false;
                }
                if (ordnance.HasFlag(Ordnance.XASWCapable))
                {
                    Desc = MsgFireASW;
                    return false;
                }
            }
            else if (Counter.IsShip(target))
            {
                if (!Ordnance.ToSurface(ordnance) && !Ordnance.IsDirectedEnergy(ordnance))
                {
                    Desc = MsgFireShip;
                    return false;
                }
                else if (!Counter.IsSubmarine(counter) && Counter.IsSubmarine(target) != ordnance.HasFlag(Ordnance.XASWCapable))
                {
                    Desc = MsgFireSubmarine;
                    return false;
                }
            }
            else if (!Ordnance.ToAir(ordnance))
            {
                Desc = MsgFireAir;
                return false;
            }
         
            if (ordnance.HasFlag(Ordnance.XLaser) && ordnance.HasFlag(Ordnance.XAntiBallistic))
            {
                Desc = MsgFireLaserABM;
                return false;
            }
            if (HasSemiActiveShot(counter))
            {
                Desc = MsgFireSemiActive;
                return false;
            }
            // Tells CanHit that a non-submarine shooter is attacking a submarine.
            bool asw = Counter.IsSubmarine(target) && !Counter.IsSubmarine(counter);
            if (!counter.CanHit(target.Coor, target.Facing, target.FlyingLOW(), asw, Counter.IsShip(target), target.FlyingHigh(), target.Stealth(), true))
            {
                Desc = MsgFireOutOfEnv;
                return false;
            }
            // Anti-radiation weapons need the shooter's position to be inside the target's radar
            // coverage.
            if (ordnance.HasFlag(Ordnance.XAntiRadiation) && !Counter.InRadar(target, counter.Coor))
            {
                Desc = MsgFireAntiRadiation;
                return false;
            }
            // detect receives CanRadar's output only because the call needs it; the value is not
            // read afterwards.
            double detect = 0; 
            if (ordnance.HasFlag(Ordnance.XSemiActive) && !CanRadar(counter, target, ref detect))
            {
                Desc = MsgFireSemiRadar;
                return false;
            }
            // Under the no-beyond-visual-range ROE, the target must be flagged visible.
            if (HasROE(XROENoFireBVR, my_side) && !target.HasFlagTS(Counter.XIsVisible))
            {
                Desc = MsgFireBVR;
                return false;
            }
            if (!ordnance.IsGuided() && counter.FlyingNOE())
            {
                Desc = MsgFireNOE;
                return false;
            }
            if (ordnance.HasFlag(Ordnance.XSwarm) && !CanSee(counter, target))
            {
                Desc = MsgFireNoSee;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks a counter attacking a surface-to-missile site. A site that VisibleSM rejects
        /// fails without Desc being updated.
        /// </summary>
        public bool CanFire(Counter counter, SMSite sm_site)
        {
            UnitItem my_unit = counter.Unit;
            Aircraft my_base = my_unit.Base;
            SideValue my_side = my_unit.Side;

            if (!CanFire(counter))
                return false;
            if (!VisibleSM(sm_site))
                return false;
            if (my_side == sm_site.Side)
            {
                Desc = MsgFireSide;
                return false;
            }
            Ordnance ordnance = counter.ActiveOrdnance();
            // ordnance cannot be null here, because CanFire(counter) already refused a counter
            // with no active ordnance.
            if (!Ordnance.ToSurface(ordnance) && !Ordnance.IsDirectedEnergy(ordnance))
            {
                Desc = MsgFireLand;
                return false;
            }
            if (ordnance.HasFlag(Ordnance.XAntiRadiation) && !sm_site.IsSAM())
            {
                Desc = MsgFireAntiRadiation;
                return false;
            }
            if (!counter.CanHit(sm_site.Coor, 0, false, false, false, false, 0, false))
            {
                Desc = MsgFireOutOfEnv;
                return false;
            }
            // A land-based shooter can fire beyond _pdata.Horizon only when its base has
            // XIndirect. A low-flying non-ship shooter cannot fire beyond the horizon at all.
            // Example: horizon 20 and range 25 triggers whichever rule applies.
            double range = Coordinate.Range(counter.Coor, sm_site.Coor);
            if (Counter.IsLand(counter) && range > _pdata.Horizon && !my_base.HasFlag(Aircraft.XIndirect))
            {
                Desc = MsgFireIndirect;
                return false;
            }
            if (!Counter.IsShip(counter) && counter.FlyingLOW() && range > _pdata.Horizon )
            {
                Desc = MsgFireHorizon;
                return false;
            }
            if (HasROE(XROENoFirstFire, my_side))
            {
                Desc = MsgFireFirstFire;
                return false;
            }
            if (ordnance.HasFlag(Ordnance.XNuclear) && HasROE(XROENuclearHold, my_side))
            {
                Desc = MsgFireNuclearHold;
                return false;
            }
            // Once this branch is reached, the decision for anti-radiation ordnance is final. It
            // is refused when the site has VisibilityMask set, and otherwise allowed without the
            // naval, mobility, cloud and spotted checks below.
            if (ordnance.HasFlag(Ordnance.XAntiRadiation))
            {
                if (sm_site.HasFlag( SMSite.VisibilityMask))
                {
                    Desc = MsgFireAntiRadiation;
                    return false;
                }
                else
                    return true;
            }
            if (ordnance.HasFlag(Ordnance.XNavalOnly) && !sm_site.HasFlag(0x002400))
            {
                Desc = MsgFireShip;
                return false;
            }
            if (ordnance.HasXFlag(Ordnance.XXFixedOnly) && sm_site.HasFlag(SMSite.XSMIsMobile))
            {
                Desc = MsgFireNoMobile;
                return false;
            }
            if (ordnance.HasFlag(Ordnance.XLaser) && InCloud(sm_site.Coor))
            {
                Desc = MsgFireLaserToCloud;
                return false;
            }
            // The spotted check runs last, so an unspotted site reports earlier reasons first.
            if (!sm_site.HasFlagTS(SMSite.XSMSpotted))
            {
                    Desc = "Target is not spotted";
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Wraps the coordinate overload and returns an empty string on success, otherwise Desc.
        /// </summary>
        public string CanFireX(Counter counter, SideValue side, Coordinate to, bool has_radar, bool is_asw, bool is_naval, bool is_moving)
        {
            if (CanFire(counter, side, to, has_radar, is_asw, is_naval, is_moving))
                return "";
            else
                return Desc;
        }
        public string CanFireX(Counter counter, SMSite sm_site)
        {
            if (CanFire(counter, sm_site))
                return "";
            else
                return Desc;
        }
        /// <summary>
        /// Checks an attack on a bare coordinate, using target traits supplied by the caller
        /// instead of a target object. A target on the shooter's own side is refused. Range is
        /// measured from the counter to `to`.
        /// </summary>
        public bool CanFire(Counter counter, SideValue side, Coordinate to, bool has_radar, bool is_asw, bool is_naval, bool is_moving)
        {
            UnitItem my_unit = counter.Unit;
            Aircraft my_base = my_unit.Base;
            if (!CanFire(counter))
                return false;
            if (my_unit.Side == side)
            {
                Desc = MsgFireSide;
                return false;
            }
            Ordnance ordnance = counter.ActiveOrdnance();
            if (!Ordnance.ToSurface(ordnance) && !Ordnance.IsDirectedEnergy(ordnance))
            {
                Desc = MsgFireLand;
                return false;
            }
            if (ordnance.HasFlag(Ordnance.XAntiRadiation) && !has_radar)
            {
                Desc = MsgFireAntiRadiation;
                return false;
            }
            if (!counter.CanHit(to, 0, false, is_asw, is_naval, false, 0, is_moving))
            {
                Desc = MsgFireOutOfEnv;
                return false;
            }
            double range = Coordinate.Range(counter.Coor, to);
            if (Counter.IsLand(counter) && range  > _pdata.Horizon && !my_base.HasFlag(Aircraft.XIndirect))
            {
                Desc = MsgFireIndirect;
                return false;
            }
            if (!Counter.IsShip(counter) && counter.FlyingLOW() && range > _pdata.Horizon)
            { 
                Desc = MsgFireHorizon;
                return false;
            }
            if (ordnance.HasFlag(Ordnance.XLaser) && InCloud(to))
            {
                Desc = MsgFireLaserToCloud;
                return false;
            }
            if (ordnance.HasFlag(Ordnance.XSwarm) && !CanSeePoint(counter, to))
            {
                Desc = MsgFireNoSee;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Checks whether a counter can engage an in-flight shot. The firing side comes from
        /// GetFiringSide, and the shooter needs air-capable ordnance. The rules depend on the shot:
        /// low-flying shots need a ship or a Doppler-equipped base, surface-bound shots need
        /// anti-ballistic ordnance, and other missiles can only be met by ordnance with zero speed.
        /// </summary>
        public bool CanFire(Counter counter, Shot shot)
        {
            UnitItem my_unit = counter.Unit;
            Aircraft my_base = my_unit.Base;
            Ordnance ordnance = counter.ActiveOrdnance();
            if (!CanFire(counter))
                return false;
            if (my_unit.Side == GetFiringSide(shot))
            {

                Desc = MsgFireFriendly;
                return false;
            }
            if (!Ordnance.ToAir(ordnance))
            {
                Desc = MsgFireAir;
                return false;
            }
            Ordnance target = shot.Weapon;
            if (target == null)
            {
                Desc = MsgFireNone;
                return false;
            }
            if (target.HasXFlag(Ordnance.XXLowFlying))
            {
                if (!Counter.IsShip(counter) && !my_base.HasFlag(Aircraft.XHasDoppler))
                {
                    Desc = MsgFireLowFlying;
                    return false;
                }
                // Counts the shooter as very low when it flies low or its base is a helicopter,
                // and passes this to CanFireCruise.
                bool vlow = counter.FlyingLOW() || my_base.IsCopter();
                if (!Ordnance.CanFireCruise(ordnance, vlow))
                {
                    Desc = MsgFireCruise;
                    return false;
                }
            }
            else if (Ordnance.ToSurface(target))   
            {
                if (!ordnance.HasFlag(Ordnance.XAntiBallistic))
                {
                    Desc = MsgFireAntiBallistic;
                    return false;
                }
            }
            else if (ordnance.Speed != 0)
            {
                Desc = MsgFireMissiles;
                return false;
            }
            // The interceptor must be strictly faster than the shot. Example: ordnance 800 against
            // a shot at 900 is refused. Ordnance with speed 0 skips this test.
            if (ordnance.Speed != 0 && ordnance.Speed <= target.Speed)
            {
                Desc = MsgFireSpeed;
                return false;
            }
            Coordinate to = shot.Coor;
            if (!counter.CanHit(to, 0, false, false, false, false, 0, true))
            {
                Desc = MsgFireOutOfEnv;
                return false;
            }
            double range = Coordinate.Range(counter.Coor, to);
            if (counter.FlyingLOW() && range  > _pdata.Horizon)
            {
                Desc = MsgFireHorizon;
                return false;
            }
            // The cloud test applies only to low-flying shots, and it looks at the shot's
            // position, not the shooter's.
            if (ordnance.HasFlag(Ordnance.XLaser) && InCloud(to) && target.HasXFlag(Ordnance.XXLowFlying))
            {
                Desc = MsgFireLaserToCloud;
                return false;
            }
            return true;
        }
           
        /// <summary>
        /// Checks a site's own readiness and returns only a bool, without writing Desc. A site with
        /// no Number or Effect, radar out, blocking flag masks, a blocking ROE, a positive Delay,
        /// or a cyber pod without CYDEF cannot fire.
        /// </summary>
        public bool CanFire(SMSite sm_site)
        {
            SideValue side = sm_site.Side;
            Ordnance ordnance = sm_site.Weapon;

            if (sm_site.Number == 0)
                return false;
            if (sm_site.Effect() == 0)
                return false;
            if (sm_site.HasFlag(SMSite.XSMRadarOut))
                return false;
            if (sm_site.HasFlag(0x300000))
                return false;
            if (HasROE(XROENoFirstFire, side))
                return false;
            if (ordnance.HasFlag(Ordnance.XNuclear) && HasROE(XROENuclearHold, side))
                return false;
            if (sm_site.Delay > 0)
                return false;
            if (sm_site.HasFlagTS(SMSite.XSMIsCyberPod) && !sm_site.HasFlag(SMSite.XSMIsCYDEF))
                return false;
            if (sm_site.HasFlag(0x081200) || sm_site.HasXFlag(SMSite.XXSMChemical))
                return false;
            return true;
        }
        /// <summary>
        /// Checks a site against a counter. SAMs take only non-surface targets, and other sites
        /// take only surface targets. Optical weapons with line of sight return true at once and
        /// skip the minimum-range and radar tests. Otherwise the range must be at least MinRange,
        /// and then SAMs need radar contact while other sites need the range within MaxRange.
        /// </summary>
        public bool CanFire(SMSite sm_site, Counter counter)
        {
            Ordnance ordnance = sm_site.Weapon;
            SideValue side = sm_site.Side;
            UnitItem my_unit = counter.Unit;
            Aircraft my_base = my_unit.Base;

            if (!CanFire(sm_site))
                return false;
            if (my_unit.Side != side && counter.HasXFlag(Counter.XXNotIFF))
                return false;
            // In this overload a true result from FriendlyFire blocks the shot.
            if (FriendlyFire(sm_site, counter))
                return false;
            if (my_base.IsSatellite())
                return false;
            if (sm_site.IsSAM() && Counter.IsSurface(counter))
                return false;
            if (!sm_site.IsSAM() && !Counter.IsSurface(counter))
                return false;
            // Refuses when the site's first shot found is aimed at a different counter.
            if (HasShot(sm_site, counter))
                return false;
            // InSAMExclusion is consulted only for airborne targets.
            if (!Counter.IsSurface(counter) && InSAMExclusion(sm_site, counter))
                return false;
            if (HasROE(XROENoFireBVR, side) && !counter.HasFlagTS( Counter.XIsVisible))
                return false;
            if (counter.FlyingHigh() && !ordnance.HasFlag(Ordnance.XCanFireHigh))
                return false;
            if (ordnance.HasFlag(Ordnance.XLowAltitude) && !Counter.LowAltitude(counter))
                return false;
            if (ordnance.HasFlag(Ordnance.XOptical) && CanSee(sm_site, counter) && !sm_site.HasFlag(SMSite.XSMRadarOut))
                return true;
            double range = Coordinate.Range(sm_site.Coor, counter.Coor);
            if (range < sm_site.MinRange())
                return false;
            double detect = 0;
            if (sm_site.IsSAM())
                return CanRadar(sm_site, counter, ref detect);
            else
                return range <= sm_site.MaxRange();
        }
          
        /// <summary>
        /// Checks one site firing on another. The weapon must reach the surface and the sides must
        /// differ. The range must lie within the ordnance's inclusive limits; for example, with
        /// MinRange 5 and MaxRange 40, a range of 40 passes and 41 fails.
        /// </summary>
        public bool CanFire(SMSite sm_site, SMSite target)
        {
            Ordnance ordnance = sm_site.Weapon;
            SideValue side = sm_site.Side;
            if (!CanFire(sm_site))
                return false;
            if (!Ordnance.ToSurface(ordnance))
                return false;
            if (side == target.Side)
                return false;

            double range = Coordinate.Range(sm_site.Coor, target.Coor);
            return ordnance.MinRange <= range && range <= ordnance.MaxRange;
        }


    }
}
