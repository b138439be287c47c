/*
 * Runs the per-tick air and cyber rules of a scenario: chaff laying, pairing opposing aircraft
 * into dogfight shots, no-fly-zone scoring, copying orders to followers, launching drones, the
 * nuclear-hold timer, cyber flag changes on sites, and decoy coordinates around phantom objects.
 * Update methods take a time step delta and thin their work in one of two ways: they stagger
 * counters across ticks using _iterator, or they fire on a random draw compared with delta divided
 * by a duration. Orders, DroneLinks and shots refer to counters by their integer position in
 * Counters, which is why new drones are only ever appended. Cyber state is a set of CYPRB, CYREC,
 * CYSPO, CYDIS and CYDEF flags: MakeCyberOrder sets them when a counter acts on a site,
 * CyberAttack promotes CYPRB to CYREC by chance, and CyberFree drops sites back to CYPRB, with
 * CyberFree running first each tick.
 */
namespace MapModel {
    using System;
    using System.IO;
    using System.Collections.Generic;

    public partial class Scenario : Map {
        /// <summary>
        /// Mask that makes a counter skip chaff laying in CheckChaff and no-fly checks in
        /// ViolationUpdate.
        /// </summary>
        private const uint ChaffFlags = 8388626u;
        /// <summary>
        /// Mask tested on both sides of a dogfight: a counter carrying it is never picked as a
        /// target in CanDogfight and never starts a dogfight in DogfightUpdate.
        /// </summary>
        private const uint DogFlags = 8388630u;
        /// <summary>
        /// A zero-delay patrol order carrying this mask survives CheckPreviousOrders; without it
        /// the patrol is removed.
        /// </summary>
        private const uint XOrderFlags = 64u;
        /// <summary>
        /// Added to or removed from attacker counters based at an air base by CyberBaseToggle,
        /// depending on whether the base is CYDIS.
        /// </summary>
        private const uint CyberBaseFlags = 3221225472u;

        /// <summary>
        /// Lays at most one chaff cloud per call. The counter must be dispensing, still carry
        /// chaff, not carry ChaffFlags, not be under OtherControl, not fly low, and not already sit
        /// in a cloud.
        /// </summary>
        private void CheckChaff(Counter c) {
            if (!c.HasFlag(Counter.XIsDispensing)) {
                return;
            }

            if (c.TotalChaff() == 0) {
                return;
            }

            if (c.HasFlag(ChaffFlags)) {
                return;
            }

            if (OtherControl(c)) {
                return;
            }

            if (c.FlyingLOW()) {
                return;
            }

            if (InChaff(c)) {
                return;
            }

            // The cloud takes the dispenser's side and is placed at the Counter.Tail point for
            // 1.5. InChaff checks the point for 2.0, so the spacing of clouds depends on those two
            // distances.
            SideValue side = c.Unit.Side;
            Coordinate coor;
            Counter.Tail(c, out coor, 1.5);
            // ChaffTime is scaled by 60 to give the base duration. The lifetime is a random
            // fraction of it plus half of it: with ChaffTime 2, max is 120, and a draw of 0.25
            // gives 30 + 60 = 90.
            double max = _pdata.ChaffTime * 60.0;
            double t = Misc.Randomm()*max + 0.5*max;           
            Chaff chaff = new Chaff(coor.X, coor.Y, t, side, false);
            _chaffing.AddLast(chaff);
            // The dispensing flag is dropped as soon as the last chaff is used, so later calls
            // return at the first check rather than the second.
            c.UseChaff();
            if (c.TotalChaff() == 0) {
                c.DelFlag(Counter.XIsDispensing);
            }

            // Laying chaff inside a spray zone of the dispenser's side costs points per aircraft:
            // 4 aircraft in a 5-point zone add -20 to that side's fly-zone score.
            FlyZone fz = InFlyZone(c.Coor, side);
            if (fz != null && fz.Value == ZoneValue.XSprayZone) {
                int points = c.Number * fz.Points;
                AddFZPoints(side, -points);
            }
        }

        /// <summary>
        /// True when the counter's Counter.Tail point for 2.0 lies inside any cloud in Chaffing.
        /// This stops a counter laying a new cloud while it is still inside an earlier one.
        /// </summary>
        private bool InChaff(Counter c)
        {
            Coordinate coor;
            Counter.Tail(c, out coor, 2.0);
            foreach (Chaff chaff in Chaffing) {
                if (chaff.Inside(coor)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Decides whether c1 may open a dogfight on c2. They must be on opposite sides, share the
        /// exact coordinate, fly in the same altitude band and agree on being satellites, and
        /// neither may be a surface counter.
        /// </summary>
        private bool CanDogfight(Counter c1, Counter c2) {
            UnitItem ui1 = c1.Unit;
            Aircraft ac1 = ui1.Base;

            UnitItem ui2 = c2.Unit;
            Aircraft ac2 = ui2.Base;

            if (c2.HasFlag(DogFlags)) {
                return false;
            }

            if (ui1.Side == ui2.Side) {
                return false;
            }

            if (c1.Coor != c2.Coor) {
                return false;
            }

            if (c1.FlyingHigh() != c2.FlyingHigh()) {
                return false;
            }

            if (ac1.IsSatellite() != ac2.IsSatellite()) {
                return false;
            }

            if (Counter.IsSurface(c1) || Counter.IsSurface(c2)) {
                return false;
            }

            // A counter counts as low if it flies low or its aircraft has a low ceiling. A low c1
            // cannot engage a target that is not low, but a high c1 can still engage a low target.
            bool low1 = c1.FlyingLOW() || ac1.HasFlag(Aircraft.XLowCeiling);
            bool low2 = c2.FlyingLOW() || ac2.HasFlag(Aircraft.XLowCeiling);
            if (!low2 && low1) {
                return false;
            }

            // Only c1's side is checked for the no-first-fire ROE, so a side under it never opens
            // a dogfight here, even though its counters can still be chosen as targets.
            if (HasROE(XROENoFirstFire, ui1.Side)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fills the shot as an air-to-air engagement with no weapon. The number engaged is the
        /// smaller of the two flights: 4 attackers against 2 targets gives 2.
        /// </summary>
        private void MakeDogfight(Shot shot, Counter c1, Counter c2) {
            shot.SetIncrement();
            shot.Shooter = IndexOf(c1);
            shot.ShooterIndex = IndexValue.XAirIndex;
            shot.Coor = c1.Coor;
            shot.SetWeapon(null);
            int num = c2.Number;
            if (num > c1.Number){ 
                num = c1.Number;
            }
            shot.Number = num;
            shot.Target = IndexOf(c2);
            shot.TargetIndex = IndexValue.XAirIndex;
            // Opening a dogfight drops the attacker's tanks and spends one unit of Cannon before
            // the shot is queued with NewShot.
            c1.DropTanks();
            c1.Cannon--;
            NewShot(shot);
        }
        
        /// <summary>
        /// Checks each counter once every iter ticks, where iter is (int)(2.0 / delta). With delta
        /// 0.5, iter is 4; a delta above 2 gives 0, which is raised to 1 so every counter is
        /// checked every tick.
        /// </summary>
        private void DogfightUpdate(double delta, List<Shot> shots) {
            int iter = (int)(2.0 / delta);
            if (iter == 0) {
                iter = 1;
            }
            // The phase starts at _iterator % iter and advances once per counter, so checks are
            // spread across ticks. With iter 4 and _iterator 6, t starts at 2, and counters at
            // positions 2, 6, 10 are checked on this tick.
            int t = _iterator % iter;
            foreach (Counter counter in Counters) {
                if ((t++%iter == 0) 
                        && !counter.HasFlag(DogFlags)
                        && !OtherControl(counter)
                        && counter.CanDogfight())
                {
                    DogfightUpdate(counter, shots);
                }
            }
        }

        /// <summary>
        /// Picks the first counter in Counters that c can dogfight, marks c as in a dogfight and
        /// adds a single shot; one check never produces more than one shot for c. If no target
        /// qualifies, any dogfight flag left from an earlier check is cleared.
        /// </summary>
        private void DogfightUpdate(Counter c, List<Shot> shots) {
            foreach (Counter target in Counters) {
                if (CanDogfight(c, target)) {
                    c.AddFlag(Counter.XInDogfight);
                    Shot shot = new Shot();
                    MakeDogfight(shot, c, target);
                    shots.Add(shot);
                    return;                    
                }
            }
            if (c.HasFlag(Counter.XInDogfight)) {
                c.DelFlag(Counter.XInDogfight);
            }
        }

        /// <summary>
        /// Reads and discards lines up to and including {EndAI}, or to end of input. It accepts the
        /// empty block that WriteAIParameters emits.
        /// </summary>
        private void ReadAIParameters(TextReader istr)
        {
            string line;
            while ((line = istr.ReadLine()) != null && line != "{EndAI}") {
            }
        }

        /// <summary>
        /// Reads and discards lines up to and including {EndScoreList}, or to end of input,
        /// matching the empty block written by WriteScoreList.
        /// </summary>
        private void ReadScoreList(TextReader istr)
        {
            string line;
            while ((line = istr.ReadLine()) != null && line != "{EndScoreList}") {
            }           
        }

        /// <summary>
        /// Writes an empty AI block, so a saved file keeps the markers that ReadAIParameters looks
        /// for.
        /// </summary>
        private void WriteAIParameters(TextWriter ostr)
        {
            ostr.WriteLine("{BeginAI}");
            ostr.WriteLine("{EndAI}");
        }

        private void WriteScoreList(TextWriter ostr)
        {
            ostr.WriteLine("{BeginScoreList}");
            ostr.WriteLine("{EndScoreList}");
        }

        /// <summary>
        /// Requires the air base to allow take-off and landing, then defers to FirstOrder.
        /// </summary>
        private bool IsNumberOne(Counter c, AirBase ab) {
            if (!AirBase.CanTakeOffLand(ab)) {
                return false;
            }
            return FirstOrder(c);
        }

        /// <summary>
        /// Same test as the air base overload, but the landing place is a ship counter.
        /// </summary>
        private bool IsNumberOne(Counter c, Counter ship) {
            if (!Counter.CanTakeOffLand(ship)) {
                return false;
            }
            return FirstOrder(c);
        }

        /// <summary>
        /// Decides whether c goes first among attackers: a counter with zero Range never does.
        /// Otherwise the shared Orders list is walked from the front.
        /// </summary>
        private bool FirstOrder(Counter c) {
            if (c.Range() == 0.0) {
                return false;
            }

            LinkedListNode<Order> t = Orders.First;
            while (t != null) {
                Order order = t.Value;
                int i = order.Aircraft;
                Counter c2;
                try {
                    c2 = Counters[i];
                    // The first order found for c settles the answer: c is first unless that order
                    // follows or escorts a counter marked as an attacker.
                    if (c2 == c) {
                        if (order.Type == OrderValue.XFollowOrder
                                || order.Type == OrderValue.XEscortOrder)
                        {
                            // Following a member of the same squadron does not count
                            int j = order.Target;
                            // An invalid target index throws inside this inner try, and the order
                            // is then treated as first.
                            try {
                                Counter c3 = Counters[j];
                                if (c3.HasFlag(Counter.XIsAttacker)) {
                                    return false;
                                }
                            } catch {
                            }
                        } 
                        return true;
                    }
                    // An earlier order of another attacker that can move counts against c when it
                    // is not a delayed hold, is not a follow or escort, is that aircraft's next
                    // order, and that aircraft is within 0.001 of c. In that case the other
                    // aircraft goes first.
                    if (c2.HasFlag(Counter.XIsAttacker) && ValidMove(c2)) {
                        if (order.Type != OrderValue.XHoldOrder
                                || order.Delay == 0.0)
                        {
                            if (order.Type != OrderValue.XFollowOrder
                                    && order.Type != OrderValue.XEscortOrder 
                                    && Coordinate.Range(c2.Coor, c.Coor) < 0.001 
                                    && t == NextOrder(i, null)) 
                            {
                                return false;
                            }
                        }
                    }
                } catch {
                }
                // If c has no order at all, the walk ends here and c counts as first.
                t = t.Next;
            }

            return true;
        }

        /// <summary>
        /// Staggers no-fly checks the same way as DogfightUpdate but with period (int)(1.0 /
        /// delta). Counters skipped by the continue do not advance t, so they do not shift the
        /// phase of the others.
        /// </summary>
        private void ViolationUpdate(double delta) {
            int iter = (int)(1.0 / delta);
            if (iter == 0) {
                iter = 1;
            }
            int t = _iterator % iter;
            foreach (Counter counter in Counters) {
                Aircraft ac = counter.Unit.Base;
                if (counter.HasFlag(ChaffFlags)
                        || ac.IsSatellite()
                        || OtherControl(counter))
                {
                    continue;
                }
                if ((t++%iter == 0)) {
                    ViolationUpdate(counter);
                }
            }
        }

        /// <summary>
        /// Returns true only when the violation flag changes. Points are charged on entering a
        /// no-fly zone of the counter's side, and not again while the counter stays inside.
        /// </summary>
        private bool ViolationUpdate(Counter c) {
            SideValue side = c.Unit.Side;
            FlyZone zone = InFlyZone(c.Coor, side);
            if (c.HasFlag(Counter.XViolation)) {
                // Leaving the zone, or standing in a zone of another kind, clears the flag so that
                // a later entry is charged again. Surface counters are cleared here too, although
                // they are never flagged by this method.
                if (zone == null || zone.Value != ZoneValue.XNoFlyZone) {
                    c.DelFlag(Counter.XViolation);
                    return true; 
                }
            } else {
                if (!Counter.IsSurface(c) && zone != null 
                        && zone.Value == ZoneValue.XNoFlyZone)
                {
                    c.AddFlag(Counter.XViolation);
                    // The charge is points per aircraft: a flight of 3 in a 10-point zone adds 30
                    // to its own side's score.
                    int points = c.Number * zone.Points;
                    AddFZPoints(side, points);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// _fz_points is indexed by the side's enum value, so each side in SideValue needs a slot.
        /// ViolationUpdate adds to it and CheckChaff subtracts from it.
        /// </summary>
        private void AddFZPoints(SideValue side, int points) {
            _fz_points[(int)side] += points;
        }

        /// <summary>
        /// Clears orders that a new order replaces for this aircraft. The last order is dropped if
        /// it is a follow or escort, or a zero-delay patrol without XOrderFlags.
        /// </summary>
        private void CheckPreviousOrders(Counter c, int aircraft_idx, Order order) {
            LinkedListNode<Order> t = LastOrder(aircraft_idx, null);
            if (t != null) {
                Order order1 = t.Value;
                switch (order1.Type) {
                    case OrderValue.XPatrolOrder:
                        if (order1.Delay == 0.0 && !order1.HasFlag(XOrderFlags))
                        {
                            Orders.Remove(t);
                        }
                        break;
                    case OrderValue.XEscortOrder:
                    case OrderValue.XFollowOrder:
                        Orders.Remove(t);
                        break;
                    default:
                        break;
                }
            }

            // A pending fly-to aimed at the spot the counter already occupies is removed, since
            // there is nowhere left to fly.
            t = NextOrder(aircraft_idx, null);
            if (t != null) {
                Order order1 = t.Value;
                OrderValue type = order1.Type;
                if (type == OrderValue.XFlyToOrder) {
                    Coordinate coor = order1.To;
                    if (c.Coor == coor) {
                        Orders.Remove(t);
                    }
                }
            }
            // If no orders remain, the counter is turned toward the new order's destination and
            // sped up to cruise speed when slower. A counter already faster keeps its speed.
            if (!HasOrder(aircraft_idx)) {
                c.SetHeading(order.To);
                if (c.Speed < c.CruiseSpeed) {
                    c.SetSpeed(c.CruiseSpeed);
                }
            }
        }

        /// <summary>
        /// Places the order just before the first follow order whose target is this order's
        /// aircraft, so the leader's order comes ahead of its followers in the list. With no such
        /// follower, the order is appended.
        /// </summary>
        private void InsertFollow(Order order) {
            int aircraft_idx = order.Aircraft;
            LinkedListNode<Order> t = Orders.First;
            while (t != null) {
                Order order1 = t.Value;
                OrderValue type = order1.Type;
                int j = order1.Target;
                if (type == OrderValue.XFollowOrder && j == aircraft_idx) {
                    Orders.AddBefore(t, order);
                    return;
                }
                t = t.Next;
            }
            Orders.AddLast(order);
        }

        /// <summary>
        /// Iterates over a copy because EstablishFollow appends to Orders, and changing a
        /// LinkedList while enumerating it throws.
        /// </summary>
        private void EstablishFollow() {
            foreach (Order order in new List<Order>(Orders)) {
                if (order.Type == OrderValue.XFollowOrder) {
                    EstablishFollow(order);
                }
            }
        }

        /// <summary>
        /// Sends the follower toward the leader's current position, then copies every order of the
        /// leader except follow and escort orders to the follower. Copies keep the leader's order
        /// data and differ only in Aircraft.
        /// </summary>
        private void EstablishFollow(Order order) {
            AddFollowFlyTo(order);
            int follower = order.Aircraft;
            int leader = order.Target;
            // The snapshot is taken after the fly-to is added, but that fly-to belongs to the
            // follower and is not copied. Orders appended in the loop are not revisited.
            foreach (Order order1 in new List<Order>(Orders)) {
                if (order1.Aircraft == leader
                        && order1.Type != OrderValue.XFollowOrder 
                        && order1.Type != OrderValue.XEscortOrder)
                {
                    Order new_order = new Order(order1);
                    new_order.Aircraft = follower;
                    Orders.AddLast(new_order);
                }             
            }
        }

        /// <summary>
        /// Adds a fly-to for the follower at the leader's current coordinates and sets the
        /// follower's speed to the leader's. An invalid leader index throws and nothing is added.
        /// </summary>
        private void AddFollowFlyTo(Order order) {
            int follower = order.Aircraft;
            int leader = order.Target;
            try {
                Counter leader_ctr = Counters[leader];
                Order fly_to = new Order(OrderValue.XFlyToOrder,
                         leader_ctr.Coor.X, leader_ctr.Coor.Y, 0.0, 0, follower, -1, 0.0, 0, ProfileValue.XDefaultAttack);
                Orders.AddLast(fly_to);
                Counters[follower].SetSpeed(leader_ctr.Speed);
            } catch {
            }
        }

        /// <summary>
        /// Copies an order given to an aircraft down to every counter that follows it, recursing
        /// through chains of followers. Nodes are walked by hand, so appending while walking is
        /// allowed and appended nodes are reached later in the same walk.
        /// </summary>
        private void CheckFollow(Order order, bool immediate) {
            int target = order.Aircraft;
            LinkedListNode<Order> t = Orders.First;
            while (t != null) {
                Order order1 = t.Value;
                OrderValue itype = order1.Type;
                if (itype == OrderValue.XFollowOrder) {
                    int j = order1.Target;
                    if (j == target) {
                        int follower = order1.Aircraft;
                        try {
                            Counter fctr = Counters[follower];
                            // With immediate set, a follower without an attack order loses all of
                            // its orders that come after this follow order. It then gets a fly-to
                            // toward the leader's current position, which is passed on to its own
                            // followers.
                            if (immediate && !HasAttackOrder(fctr)) {
                                LinkedListNode<Order> t1 = t.Next;
                                while (t1 != null) { 
                                    // The next node is saved before any removal, because a removed
                                    // node's Next is no longer usable for the walk.
                                    LinkedListNode<Order> t2 = t1.Next;
                                    if (t1.Value.Aircraft == follower) {
                                        Orders.Remove(t1);
                                    }
                                    t1 = t2;
                                }                             
                                Counter tctr = Counters[target];
                                Order ors = new Order(OrderValue.XFlyToOrder,
                                         tctr.Coor.X, tctr.Coor.Y, 0.0, 0, follower, -1, 0.0, 0, ProfileValue.XDefaultAttack);
                                Orders.AddLast(ors);
                                CheckFollow(ors, immediate);
                            }
                            // The follower gets its own copy of the order, is marked as an
                            // attacker when the copy is an attack order on a real target, and the
                            // copy is passed on without the immediate step.
                            Order order2 = new Order(order);
                            order2.Aircraft = follower;
                            Orders.AddLast(order2);
                            CheckAttacker(order2);
                            CheckFollow(order2, false); // No immediate for subsequent links
                        } catch{
                        }
                    }
                }
                t = t.Next;
            }
        }

        /// <summary>
        /// An attack order marks its aircraft as an attacker only when FindTarget finds a target
        /// within 0.001 of the order's destination. It returns true in that case.
        /// </summary>
        private bool CheckAttacker(Order order1) {
            if (order1.Type == OrderValue.XAttackOrder) {
                double range = 0.001;
                Target t = FindTarget(order1.To, ref range, false);
                if (t != null) {
                    int follower = order1.Aircraft;
                    try {
                        Counter fctr = Counters[follower];
                        fctr.AddFlag(Counter.XIsAttacker);
                        return true;
                    } catch {
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Launches a drone when an air counter fires a weapon. Shots under other control, from
        /// non-air shooters or without a weapon are ignored.
        /// </summary>
        private void ResolveDrone(Shot shot)
        {
            if (OtherControl(shot)) {
                return;
            }
            if (shot.ShooterIndex != IndexValue.XAirIndex) {
                return;
            }
            Ordnance ord = shot.Weapon;
            if (ord == null) {
                return;
            }
            int drone_launcher = shot.Shooter;
            Counter launcher = Counters[drone_launcher];
            // Only the first off-map drone linked to this launcher whose aircraft notation equals
            // the weapon's notation is launched, so each shot places at most one drone.
            foreach (DroneLink link in DroneLinks) {
                if (link.Index == drone_launcher) {
                    int drone_index = link.DroneIndex;
                    Counter c = Counters[drone_index];
                    Aircraft ac = c.Unit.Base;
                    if (c.HasFlag(Counter.XOffMap) && ord.Notation == ac.Notation) 
                    {
                        c.DelFlag(Counter.XOffMap);
                        // The drone appears at the shot's coordinate, heads for the target
                        // coordinate when GetTargetCoor finds one, flies at cruise speed, and
                        // flies low if its launcher is flying low.
                        c.Coor = shot.Coor;
                        Coordinate coor;
                        if (GetTargetCoor(shot, out coor)) {
                            c.SetHeading(coor);
                        }
                        c.SetSpeed(c.CruiseSpeed);
                        if (launcher.HasFlag(Counter.XLowFlying)) {
                            c.LowAltitude();
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The count is read before the loop, so drones appended during it are not visited. Off-map
        /// counters, which include all drones made here, never get drones of their own.
        /// </summary>
        private void MakeDrones() {
            int n = Counters.Count;
            for (int i = 0; i < n; ++i) {
                Counter c = Counters[i];
                if (c.HasFlag(Counter.XOffMap)) {
                    continue;
                }
                MakeDrones(c);
            }
        }

        /// <summary>
        /// Makes drones for each load whose weapon is flagged as a drone.
        /// </summary>
        private void MakeDrones(Counter c) {
            foreach (Load ld in c.CurrentLoad()) {
                if (ld.Weapon.HasFlag(Ordnance.XIsDrone))
                {
                    MakeDrones(c, ld);
                }
            }
        }
        
        /// <summary>
        /// Creates ld.Number single-aircraft drone counters for the load's aircraft type, each with
        /// its own order-of-battle index. If no aircraft matches the weapon's notation, none are
        /// made.
        /// </summary>
        private void MakeDrones(Counter c, Load ld) {        
            Ordnance ord = ld.Weapon;
            Aircraft ac = FindAircraft(ord.Notation);
            if (ac == null) {
                return;
            }
            SideValue side = c.Unit.Side;
            int drone_launcher = IndexOf(c);
            OB ob = OrderOfBattle;
            for (int i = 0; i < ld.Number; ++i) {
                UnitItem ui = new UnitItem(side, null);
                ui.Index = ob.NewIndex();
                ui.Name = ac.Notation;
                ui.Base = ac;
                ui.Number = 1;
                Counter drone = new Counter(ui);
                drone.Number = 1;
                // Drones start off the map and wait there until ResolveDrone places one at a shot.
                drone.AddFlag(Counter.XOffMap);
                if (ord.HasXFlag(Ordnance.XXLowFlying)) {
                    drone.LowAltitude();
                }
                Counters.Add(drone);
                // The index is taken right after Add because DroneLinks stores positions in
                // Counters; this holds only while counters are appended at the end and not
                // reordered.
                int drone_index = Counters.Count - 1;
                DroneLink link = new DroneLink(drone_launcher, drone_index, ui);
                DroneLinks.Add(link);
                ob.OrgList.Add(ui);
            }
        }

        /// <summary>
        /// Linear search returning the first aircraft whose notation matches, or null.
        /// </summary>
        private Aircraft FindAircraft(string name) {
            foreach (Aircraft ac in _aircrafts) {
                if (ac.Notation == name) {
                    return ac;
                }
            }
            return null;
        }

        /// <summary>
        /// Counts each side's nuclear timer down by delta and stops it at zero. For example, 0.3
        /// with delta 0.5 gives -0.2, which is set to 0.
        /// </summary>
        private void AdvanceNuclearTimer(double delta)
        {
            for (int i = 0; i < 2; ++i) {
                SideValue side = (SideValue)i;
                if (_nuclear_timer[(int)side] > 0.0) {
                    _nuclear_timer[(int)side] -= delta;
                    if (_nuclear_timer[(int)side] < 0.0) {
                        _nuclear_timer[(int)side] = 0.0;
                    }
                }
                // A zero timer under the timer ROE removes that side's nuclear hold. This also
                // runs on every later tick while the timer stays at zero.
                if (_nuclear_timer[(int)side] == 0.0
                        && HasROE(XROENuclearTimer, side))
                {
                    DelROE(XROENuclearHold, side);                         
                }
            }         
        }

        /// <summary>
        /// Moves the counter onto the target and updates the target's cyber flags. It returns true
        /// only when a non-spoof action moves an enemy target to CYDIS.
        /// </summary>
        private bool MakeCyberOrder(Counter counter, Target target, bool spoof) {
            if (counter.HasFlag(Counter.XOnGround)
                    && counter.Coor != target.Coor)
            {
                // A counter already sitting at another object has its old cyber order deleted
                // first. This must happen before Coor is overwritten, since the test uses the old
                // position.
                DeleteCyberOrder(counter);
            }
            bool explode = false;
            UnitItem ui = counter.Unit;
            counter.AddFlag(Counter.XOnGround);
            counter.Coor = target.Coor;
            // Acting on an own-side target marks it CYDEF and moves CYREC back to CYPRB.
            if (ui.Side == target.Side) {
                target.AddFlag(Target.XTargetIsCYDEF);
                if (target.HasFlag(Target.XTargetIsCYREC)) {
                    target.DelFlag(Target.XTargetIsCYREC);
                    target.AddFlag(Target.XTargetIsCYPRB);
                }
            } else {
                // An enemy target that passes the combined CYREC|CYSPO test loses both flags and
                // becomes CYSPO when spoofing or CYDIS otherwise. One that fails the test only
                // becomes CYPRB.
                if (target.HasFlag(Target.XTargetIsCYREC | Target.XTargetIsCYSPO))
                {
                    target.DelFlag(Target.XTargetIsCYREC | Target.XTargetIsCYSPO);
                    if (spoof) {
                        target.AddFlag(Target.XTargetIsCYSPO);
                    } else {
                        target.AddFlag(Target.XTargetIsCYDIS);
                        explode = true;
                    }
                } else {
                    target.AddFlag(Target.XTargetIsCYPRB);
                }
            }
            return explode;
        }

        /// <summary>
        /// Same rules as the Target overload, applied to an air base. Each change that clears CYREC
        /// or sets CYSPO or CYDIS then updates the counters based there through CyberBaseToggle.
        /// </summary>
        private bool MakeCyberOrder(Counter counter, AirBase ab, bool spoof) {
            if (counter.HasFlag(Counter.XOnGround)
                    && counter.Coor != ab.Coor)
            {
                DeleteCyberOrder(counter);
            }
            bool explode = false;
            UnitItem ui = counter.Unit;
            counter.AddFlag(Counter.XOnGround);
            counter.Coor = ab.Coor;
            if (ui.Side == ab.Side) {
                ab.AddFlag(AirBase.XBaseIsCYDEF);
                if (ab.HasFlag(AirBase.XBaseIsCYREC)) {
                    ab.DelFlag(AirBase.XBaseIsCYREC);
                    ab.AddFlag(AirBase.XBaseIsCYPRB);
                    CyberBaseToggle(ab);
                }
            } else {
                if (ab.HasFlag(AirBase.XBaseIsCYREC | AirBase.XBaseIsCYSPO)) {
                    ab.DelFlag(AirBase.XBaseIsCYREC | AirBase.XBaseIsCYSPO);
                    if (spoof) {
                        ab.AddFlag(AirBase.XBaseIsCYSPO);
                        CyberBaseToggle(ab);
                    } else {
                        ab.AddFlag(AirBase.XBaseIsCYDIS);
                        CyberBaseToggle(ab);
                        explode = true;
                    }
                } else {
                    ab.AddFlag(AirBase.XBaseIsCYPRB);
                }
            }
            return explode;
        }

        /// <summary>
        /// Same rules as the Target overload, applied to a radar site.
        /// </summary>
        private bool MakeCyberOrder(Counter counter, RadarSite rs, bool spoof) {
            if (counter.HasFlag(Counter.XOnGround)
                    && counter.Coor != rs.Coor)
            {
                DeleteCyberOrder(counter);
            }
            bool explode = false;
            UnitItem ui = counter.Unit;
            counter.AddFlag(Counter.XOnGround);
            counter.Coor = rs.Coor;
            if (ui.Side == rs.Side) {
                rs.AddFlag(RadarSite.XRadarIsCYDEF);
                if (rs.HasFlag(RadarSite.XRadarIsCYREC)) {
                    rs.DelFlag(RadarSite.XRadarIsCYREC);
                    rs.AddFlag(RadarSite.XRadarIsCYPRB);
                }
            } else {
                if (rs.HasFlag(RadarSite.XRadarIsCYREC | RadarSite.XRadarIsCYSPO)) {
                    rs.DelFlag(RadarSite.XRadarIsCYREC | RadarSite.XRadarIsCYSPO);
                    if (spoof) {
                        rs.AddFlag(RadarSite.XRadarIsCYSPO);
                    } else {
                        rs.AddFlag(RadarSite.XRadarIsCYDIS);
                        explode = true;
                    }
                } else {
                    rs.AddFlag(RadarSite.XRadarIsCYPRB);
                }
            }
            return explode;
        }

        /// <summary>
        /// Same rules as the Target overload, applied to a command node.
        /// </summary>
        private bool MakeCyberOrder(Counter counter, CommandNode cn, bool spoof) {
            if (counter.HasFlag(Counter.XOnGround)
                    && counter.Coor != cn.Coor)
            {
                DeleteCyberOrder(counter);
            }
            bool explode = false;
            UnitItem ui = counter.Unit;
            counter.AddFlag(Counter.XOnGround);
            counter.Coor = cn.Coor;
            if (ui.Side == cn.Side) {
                cn.AddFlag(CommandNode.XNodeIsCYDEF);
                if (cn.HasFlag(CommandNode.XNodeIsCYREC)) {
                    cn.DelFlag(CommandNode.XNodeIsCYREC);
                    cn.AddFlag(CommandNode.XNodeIsCYPRB);
                }
            } else {
                if (cn.HasFlag(CommandNode.XNodeIsCYREC | CommandNode.XNodeIsCYSPO)) {
                    cn.DelFlag(CommandNode.XNodeIsCYREC | CommandNode.XNodeIsCYSPO);
                    if (spoof) {
                        cn.AddFlag(CommandNode.XNodeIsCYSPO);
                    } else {
                        cn.AddFlag(CommandNode.XNodeIsCYDIS);
                        explode = true;
                    }
                } else {
                    cn.AddFlag(CommandNode.XNodeIsCYPRB);
                }
            }
            return explode;
        }

        /// <summary>
        /// Same rules as the Target overload, applied to an AAA site.
        /// </summary>
        private bool MakeCyberOrder(Counter counter, AAASite aaa, bool spoof) {
            if (counter.HasFlag(Counter.XOnGround)
                    && counter.Coor != aaa.Coor)
            {
                DeleteCyberOrder(counter);
            }
            bool explode = false;
            UnitItem ui = counter.Unit;
            counter.AddFlag(Counter.XOnGround);
            counter.Coor = aaa.Coor;
            if (ui.Side == aaa.Side) {
                aaa.AddFlag(AAASite.XAAAIsCYDEF);
                if (aaa.HasFlag(AAASite.XAAAIsCYREC)) {
                    aaa.DelFlag(AAASite.XAAAIsCYREC);
                    aaa.AddFlag(AAASite.XAAAIsCYPRB);
                }
            } else {
                if (aaa.HasFlag(AAASite.XAAAIsCYREC | AAASite.XAAAIsCYSPO)) {
                    aaa.DelFlag(AAASite.XAAAIsCYREC | AAASite.XAAAIsCYSPO);
                    if (spoof) {
                        aaa.AddFlag(AAASite.XAAAIsCYSPO);
                    } else {
                        aaa.AddFlag(AAASite.XAAAIsCYDIS);
                        explode = true;
                    }
                } else {
                    aaa.AddFlag(AAASite.XAAAIsCYPRB);
                }
            }
            return explode;
        }

        /// <summary>
        /// Same rules as the Target overload, applied to an SM site.
        /// </summary>
        private bool MakeCyberOrder(Counter counter, SMSite sm, bool spoof) {
            if (counter.HasFlag(Counter.XOnGround)
                    && counter.Coor != sm.Coor)
            {
                DeleteCyberOrder(counter);
            }
            bool explode = false;
            UnitItem ui = counter.Unit;
            counter.AddFlag(Counter.XOnGround);
            counter.Coor = sm.Coor;
            if (ui.Side == sm.Side) {
                sm.AddFlag(SMSite.XSMIsCYDEF);
                if (sm.HasFlag(SMSite.XSMIsCYREC)) {
                    sm.DelFlag(SMSite.XSMIsCYREC);
                    sm.AddFlag(SMSite.XSMIsCYPRB);
                }
            } else {
                if (sm.HasFlag(SMSite.XSMIsCYREC | SMSite.XSMIsCYSPO)) {
                    sm.DelFlag(SMSite.XSMIsCYREC | SMSite.XSMIsCYSPO);
                    if (spoof) {
                        sm.AddFlag(SMSite.XSMIsCYSPO);
                    } else {
                        sm.AddFlag(SMSite.XSMIsCYDIS);
                        explode = true;
                    }
                } else {
                    sm.AddFlag(SMSite.XSMIsCYPRB);
                }
            }
            return explode;
        }

        /// <summary>
        /// Reads the base's CYDIS, CYREC and CYSPO flags and copies them onto the counters based
        /// there.
        /// </summary>
        private void CyberBaseToggle(AirBase ab) {
            bool attack = ab.HasFlag(AirBase.XBaseIsCYDIS);
            bool recon = ab.HasFlag(AirBase.XBaseIsCYREC);
            bool spoof = ab.HasFlag(AirBase.XBaseIsCYSPO);
            CyberBaseToggle(ab.Coor, attack, recon, spoof);
        }

        /// <summary>
        /// Matches counters by Base coordinate. Any of the three states sets XXIsCYREC, XXIsCYSPO
        /// mirrors spoof alone, and only attackers get CyberBaseFlags, which are present exactly
        /// while the base is under attack.
        /// </summary>
        private void CyberBaseToggle(Coordinate coor, bool attack, bool recon, bool spoof) {
            foreach (Counter counter in Counters) {
                if (counter.Base == coor) {
                    if (recon | spoof | attack) {
                        counter.AddXFlag(Counter.XXIsCYREC);
                    } else {
                        counter.DelXFlag(Counter.XXIsCYREC);
                    }
                    if (spoof) {
                        counter.AddXFlag(Counter.XXIsCYSPO);
                    } else {
                        counter.DelXFlag(Counter.XXIsCYSPO);
                    }
                    if (counter.HasFlag(Counter.XIsAttacker)) {
                        if (attack) {
                            counter.AddFlag(CyberBaseFlags);
                        } else {
                            counter.DelFlag(CyberBaseFlags);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Free runs before attack, so a site freed to CYPRB this tick can be promoted to CYREC
        /// again in the same tick unless it is CYDEF.
        /// </summary>
        private void CyberUpdate(double delta) {
            CyberFree(delta);
            CyberAttack(delta);
        }

        /// <summary>
        /// Each kind of site and target is freed independently, in a fixed order, with separate
        /// random draws.
        /// </summary>
        private void CyberFree(double delta) {
            CyberAAASiteFree(delta);
            CyberAirBaseFree(delta);
            CyberCommandNodeFree(delta);
            CyberRadarSiteFree(delta);
            CyberSMSiteFree(delta);
            CyberTargetFree(delta);
        }

        /// <summary>
        /// A node that is CYREC or CYSPO, or CYDIS while CYDEF, recovers with chance delta /
        /// CyberDur per tick: with delta 1 and CyberDur 20 that is 5%. A zero duration means it
        /// never recovers.
        /// </summary>
        private void CyberCommandNodeFree(double delta) {
            foreach (CommandNode cn in CommandNodes) {
                SideValue side = cn.Side;
                if (cn.HasFlag(CommandNode.XNodeIsCYREC | CommandNode.XNodeIsCYSPO)
                        || (cn.HasFlag(CommandNode.XNodeIsCYDIS)
                            && cn.HasFlag(CommandNode.XNodeIsCYDEF)))
                {
                    if (_pdata.CyberDur[(int)side] != 0.0
                            && Misc.Randomm() < delta / _pdata.CyberDur[(int)side])
                    {
                        // Recovery clears all four state flags and leaves only CYPRB. CYDEF is not
                        // cleared, so CyberAttack still skips a defended site afterwards.
                        cn.DelFlag(CommandNode.XNodeIsCYSPO | CommandNode.XNodeIsCYREC
                                | CommandNode.XNodeIsCYPRB | CommandNode.XNodeIsCYDIS);
                        cn.AddFlag(CommandNode.XNodeIsCYPRB);
                        new PTarget(IndexOf(cn), IndexValue.XCommandNodeIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Same recovery rule as CyberCommandNodeFree, applied to radar sites, using the duration
        /// of the site's own side.
        /// </summary>
        private void CyberRadarSiteFree(double delta) {
            foreach (RadarSite rs in RadarSites) {
                SideValue side = rs.Side;
                if (rs.HasFlag(RadarSite.XRadarIsCYREC | RadarSite.XRadarIsCYSPO)
                        || (rs.HasFlag(RadarSite.XRadarIsCYDIS)
                            && rs.HasFlag(RadarSite.XRadarIsCYDEF)))
                {
                    if (_pdata.CyberDur[(int)side] != 0.0
                            && Misc.Randomm() < delta / _pdata.CyberDur[(int)side])
                    {
                        rs.DelFlag(RadarSite.XRadarIsCYSPO | RadarSite.XRadarIsCYREC
                                | RadarSite.XRadarIsCYPRB | RadarSite.XRadarIsCYDIS);
                        rs.AddFlag(RadarSite.XRadarIsCYPRB);
                        new PTarget(IndexOf(rs), IndexValue.XRadarSiteIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Same recovery rule as CyberCommandNodeFree, applied to SM sites.
        /// </summary>
        private void CyberSMSiteFree(double delta) {
            foreach (SMSite sm in SMSites) {
                SideValue side = sm.Side;
                if (sm.HasFlag(SMSite.XSMIsCYREC | SMSite.XSMIsCYSPO)
                        || (sm.HasFlag(SMSite.XSMIsCYDIS)
                            && sm.HasFlag(SMSite.XSMIsCYDEF)))
                {
                    if (_pdata.CyberDur[(int)side] != 0.0
                            && Misc.Randomm() < delta / _pdata.CyberDur[(int)side])
                    {
                        sm.DelFlag(SMSite.XSMIsCYSPO | SMSite.XSMIsCYREC
                                | SMSite.XSMIsCYPRB | SMSite.XSMIsCYDIS);
                        sm.AddFlag(SMSite.XSMIsCYPRB);
                        new PTarget(IndexOf(sm), IndexValue.XSMSiteIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Same recovery rule as CyberCommandNodeFree, applied to AAA sites.
        /// </summary>
        private void CyberAAASiteFree(double delta) {
            foreach (AAASite aaa in AAASites) {
                SideValue side = aaa.Side;
                if (aaa.HasFlag(AAASite.XAAAIsCYREC | AAASite.XAAAIsCYSPO)
                        || (aaa.HasFlag(AAASite.XAAAIsCYDIS)
                            && aaa.HasFlag(AAASite.XAAAIsCYDEF)))
                {
                    if (_pdata.CyberDur[(int)side] != 0.0
                            && Misc.Randomm() < delta / _pdata.CyberDur[(int)side])
                    {
                        aaa.DelFlag(AAASite.XAAAIsCYSPO | AAASite.XAAAIsCYREC
                                | AAASite.XAAAIsCYPRB | AAASite.XAAAIsCYDIS);
                        aaa.AddFlag(AAASite.XAAAIsCYPRB);
                        new PTarget(IndexOf(aaa), IndexValue.XAAASiteIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Same recovery rule as CyberCommandNodeFree, applied to ground targets.
        /// </summary>
        private void CyberTargetFree(double delta) {
            foreach (Target target in Targets) {
                SideValue side = target.Side;
                if (target.HasFlag(Target.XTargetIsCYREC | Target.XTargetIsCYSPO)
                        || (target.HasFlag(Target.XTargetIsCYDIS)
                            && target.HasFlag(Target.XTargetIsCYDEF)))
                {
                    if (_pdata.CyberDur[(int)side] != 0.0
                            && Misc.Randomm() < delta / _pdata.CyberDur[(int)side])
                    {
                        target.DelFlag(Target.XTargetIsCYSPO | Target.XTargetIsCYREC
                                | Target.XTargetIsCYPRB | Target.XTargetIsCYDIS);
                        target.AddFlag(Target.XTargetIsCYPRB);
                        new PTarget(IndexOf(target), IndexValue.XGroundIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Same recovery rule as CyberCommandNodeFree, applied to air bases. Based counters are
        /// then updated, which clears their cyber marks.
        /// </summary>
        private void CyberAirBaseFree(double delta) {
            foreach (AirBase ab in AirBases) {
                SideValue side = ab.Side;
                if (ab.HasFlag(AirBase.XBaseIsCYREC | AirBase.XBaseIsCYSPO)
                        || (ab.HasFlag(AirBase.XBaseIsCYDIS)
                            && ab.HasFlag(AirBase.XBaseIsCYDEF)))
                {
                    // For example, with delta 0.5 and CyberDur 10, the draw must fall below 0.05.
                    if (_pdata.CyberDur[(int)side] != 0.0
                            && Misc.Randomm() < delta / _pdata.CyberDur[(int)side])
                    {
                        ab.DelFlag(AirBase.XBaseIsCYSPO | AirBase.XBaseIsCYREC
                                | AirBase.XBaseIsCYPRB | AirBase.XBaseIsCYDIS);
                        ab.AddFlag(AirBase.XBaseIsCYPRB);
                        // The toggle runs after the flags change, so the counters based here pick
                        // up the freed state.
                        CyberBaseToggle(ab);
                        new PTarget(IndexOf(ab), IndexValue.XAirBaseIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Each object kind gets its own random promotion pass, in a fixed order.
        /// </summary>
        private void CyberAttack(double delta) {
            CyberAAASiteAttack(delta);
            CyberCommandNodeAttack(delta);
            CyberAirBaseAttack(delta);
            CyberRadarSiteAttack(delta);
            CyberSMSiteAttack(delta);
            CyberTargetAttack(delta);
        }

        /// <summary>
        /// An undefended, CYPRB AAA site that belongs to a side becomes CYREC with chance delta /
        /// CyberDis per tick. A zero CyberDis means it is never promoted.
        /// </summary>
        private void CyberAAASiteAttack(double delta) {
            foreach (AAASite aaa in AAASites) {
                SideValue side = aaa.Side;
                if (aaa.HasFlag(AAASite.XAAAIsCYPRB)
                        && !aaa.HasFlag(AAASite.XAAAIsCYDEF)
                        && side != SideValue.XNoSide 
                        && _pdata.CyberDis[(int)side] != 0.0
                        && Misc.Randomm() < delta/_pdata.CyberDis[(int)side])
                {
                    aaa.DelFlag(AAASite.XAAAIsCYPRB);
                    aaa.AddFlag(AAASite.XAAAIsCYREC);
                    new PTarget(IndexOf(aaa), IndexValue.XAAASiteIndex);
                }
            }
        }

        /// <summary>
        /// Same promotion rule as CyberAAASiteAttack, applied to command nodes.
        /// </summary>
        private void CyberCommandNodeAttack(double delta) {
            foreach (CommandNode cn in CommandNodes) {
                SideValue side = cn.Side;
                if (cn.HasFlag(CommandNode.XNodeIsCYPRB)
                        && !cn.HasFlag(CommandNode.XNodeIsCYDEF)
                        && side != SideValue.XNoSide
                        && _pdata.CyberDis[(int)side] != 0.0
                        && Misc.Randomm() < delta / _pdata.CyberDis[(int)side])
                {
                    cn.DelFlag(CommandNode.XNodeIsCYPRB);
                    cn.AddFlag(CommandNode.XNodeIsCYREC);
                    new PTarget(IndexOf(cn), IndexValue.XCommandNodeIndex);
                }
            }
        }

        /// <summary>
        /// Same promotion rule as CyberAAASiteAttack, applied to radar sites.
        /// </summary>
        private void CyberRadarSiteAttack(double delta) {
            foreach (RadarSite rs in RadarSites) {
                SideValue side = rs.Side;
                if (rs.HasFlag(RadarSite.XRadarIsCYPRB)
                        && !rs.HasFlag(RadarSite.XRadarIsCYDEF)
                        && side != SideValue.XNoSide
                        && _pdata.CyberDis[(int)side] != 0.0
                        && Misc.Randomm() < delta / _pdata.CyberDis[(int)side])
                {
                    rs.DelFlag(RadarSite.XRadarIsCYPRB);
                    rs.AddFlag(RadarSite.XRadarIsCYREC);
                    new PTarget(IndexOf(rs), IndexValue.XRadarSiteIndex);
                }
            }
        }

        /// <summary>
        /// Same promotion rule as CyberAAASiteAttack, applied to SM sites.
        /// </summary>
        private void CyberSMSiteAttack(double delta) {
            foreach (SMSite sm in SMSites) {
                SideValue side = sm.Side;
                if (sm.HasFlag(SMSite.XSMIsCYPRB)
                        && !sm.HasFlag(SMSite.XSMIsCYDEF)
                        && side != SideValue.XNoSide
                        && _pdata.CyberDis[(int)side] != 0.0
                        && Misc.Randomm() < delta / _pdata.CyberDis[(int)side])
                {
                    sm.DelFlag(SMSite.XSMIsCYPRB);
                    sm.AddFlag(SMSite.XSMIsCYREC);
                    new PTarget(IndexOf(sm), IndexValue.XSMSiteIndex);
                }
            }
        }

        /// <summary>
        /// Same promotion rule as CyberAAASiteAttack, applied to ground targets.
        /// </summary>
        private void CyberTargetAttack(double delta) {
            foreach (Target target in Targets) {
                SideValue side = target.Side;
                if (target.HasFlag(Target.XTargetIsCYPRB)
                        && !target.HasFlag(Target.XTargetIsCYDEF)
                        && side != SideValue.XNoSide 
                        && _pdata.CyberDis[(int)side] != 0.0
                        && Misc.Randomm() < delta / _pdata.CyberDis[(int)side])
                {
                    target.DelFlag(Target.XTargetIsCYPRB);
                    target.AddFlag(Target.XTargetIsCYREC);
                    new PTarget(IndexOf(target), IndexValue.XGroundIndex);
                }
            }
        }

        /// <summary>
        /// Same promotion rule as CyberAAASiteAttack, applied to air bases. Based counters then get
        /// XXIsCYREC through CyberBaseToggle.
        /// </summary>
        private void CyberAirBaseAttack(double delta) {
            foreach (AirBase ab in AirBases) {
                SideValue side = ab.Side;
                if (ab.HasFlag(AirBase.XBaseIsCYPRB)
                        && !ab.HasFlag(AirBase.XBaseIsCYDEF)
                        && side != SideValue.XNoSide
                        && _pdata.CyberDis[(int)side] != 0.0
                        && Misc.Randomm() < delta / _pdata.CyberDis[(int)side])
                {
                    ab.DelFlag(AirBase.XBaseIsCYPRB);
                    ab.AddFlag(AirBase.XBaseIsCYREC);
                    CyberBaseToggle(ab);
                    new PTarget(IndexOf(ab), IndexValue.XAirBaseIndex);
                }
            }
        }

        /// <summary>
        /// Refreshes decoy coordinate lists for each kind of object that can carry a phantom flag.
        /// </summary>
        private void PhantomUpdate(double delta)
        {
            PhantomCounterUpdate(delta);
            PhantomNodeUpdate(delta);
            PhantomRadarUpdate(delta);
            PhantomSMUpdate(delta);
            PhantomBaseUpdate(delta);
            PhantomTargetUpdate(delta);
        }

        /// <summary>
        /// Counters without the phantom flag lose their decoys at once. Flagged ones refresh when
        /// their list is empty or, otherwise, with chance delta/4 per tick, so delta 1 gives 25%.
        /// </summary>
        private void PhantomCounterUpdate(double delta) {
            double factor = delta/4.0;
            foreach (Counter c in Counters) {
                if (!c.HasXFlag(Counter.XXPhantom)) {
                    c.False.Clear();
                    continue;
                }
                if (c.False.Count == 0 || Misc.Randomm() < factor) {
                    PhantomUpdate(c.Coor, c.False);
                }
            }
        }

        /// <summary>
        /// Same decoy rule as PhantomCounterUpdate, applied to command nodes.
        /// </summary>
        private void PhantomNodeUpdate(double delta) {
            double factor = delta/4.0;
            foreach (CommandNode cn in CommandNodes) {
                if (!cn.HasFlag(CommandNode.XNodePhantom)) {
                    cn.False.Clear();
                    continue;
                }
                if (cn.False.Count == 0 || Misc.Randomm() < factor) {
                    PhantomUpdate(cn.Coor, cn.False);
                }
            }
        }

        /// <summary>
        /// Same decoy rule as PhantomCounterUpdate, applied to radar sites.
        /// </summary>
        private void PhantomRadarUpdate(double delta) {
            double factor = delta/4.0;
            foreach (RadarSite rs in RadarSites) {
                if (!rs.HasFlag(RadarSite.XRadarPhantom)) {
                    rs.False.Clear();
                    continue;
                }
                if (rs.False.Count == 0 || Misc.Randomm() < factor) {
                    PhantomUpdate(rs.Coor, rs.False);
                }
            }
        }

        /// <summary>
        /// Same decoy rule as PhantomCounterUpdate, applied to SM sites.
        /// </summary>
        private void PhantomSMUpdate(double delta) {
            double factor = delta/4.0;
            foreach (SMSite sm in SMSites) {
                if (!sm.HasFlag(SMSite.XSMPhantom)) {
                    sm.False.Clear();
                    continue;
                }
                if (sm.False.Count == 0 || Misc.Randomm() < factor) {
                    PhantomUpdate(sm.Coor, sm.False);
                }
            }
        }

        /// <summary>
        /// Same decoy rule as PhantomCounterUpdate, applied to air bases.
        /// </summary>
        private void PhantomBaseUpdate(double delta) {
            double factor = delta/4.0;
            foreach (AirBase ab in AirBases) {
                if (!ab.HasFlag(AirBase.XBasePhantom)) {
                    ab.False.Clear();
                    continue;
                }
                if (ab.False.Count == 0 || Misc.Randomm() < factor) {
                    PhantomUpdate(ab.Coor, ab.False);
                }
            }
        }

        /// <summary>
        /// Same decoy rule as PhantomCounterUpdate, applied to ground targets.
        /// </summary>
        private void PhantomTargetUpdate(double delta) {
            double factor = delta/4.0;
            foreach (Target target in Targets) {
                if (!target.HasFlag(Target.XTargetPhantom)) {
                    target.False.Clear();
                    continue;
                }
                if (target.False.Count == 0 || Misc.Randomm() < factor) {
                    PhantomUpdate(target.Coor, target.False);
                }
            }
        }

        /// <summary>
        /// Each call changes the list by a single step. An empty list is filled with 2 plus a
        /// scaled draw, so a draw of 0.7 gives 2 + 2 = 4 decoys.
        /// </summary>
        private void PhantomUpdate(Coordinate coor, List<Coordinate> list) {
            int n = list.Count;
            if (n == 0) {
                int howmany = 2 + (int)(Misc.Randomm() * 3);
                while (howmany-- > 0) {
                    list.Add(NewFalse(coor));
                }
                return;
            }
            // Above six entries, a random entry is always removed; at six or fewer, a coin flip
            // picks removal or adding one. Changed only here, a list grows by one at most per call
            // and never holds more than seven.
            if (n > 6 || Misc.Randomm() < 0.5) {
                int which = (int)(Misc.Randomm()*n);
                list.RemoveAt(which);
                return;
            }
            list.Add(NewFalse(coor));
        }

        /// <summary>
        /// Offsets each axis by distance minus twice a draw times distance. With a draw of 0.25 the
        /// offset is distance - 0.5 * distance, which is half the distance in the positive
        /// direction.
        /// </summary>
        private Coordinate NewFalse(Coordinate coor) {
            double distance = 4.0 * IScale(16.0);
            double x = coor.X + ((distance - 2.0 * Misc.Randomm() * distance));
            double y = coor.Y + ((distance - 2.0 * Misc.Randomm() * distance));
            return new Coordinate(x, y);
        }

        /// <summary>
        /// Looks up the command node above the given link. No node means false; otherwise the
        /// result is the node's HasFlag test on the combined CYSPO|CYREC|CYDIS mask.
        /// </summary>
        private bool CyberSeen(LinkToValue value, int index) {
            CommandNode cn = HigherCommand(value, index);
            if (cn == null) {
                return false;
            }
            return cn.HasFlag(CommandNode.XNodeIsCYSPO | CommandNode.XNodeIsCYREC | CommandNode.XNodeIsCYDIS);
        }

        /// <summary>
        /// Counts each SM site's Delay down by delta, stops it at zero, and leaves a zero or
        /// negative Delay unchanged. It then runs the appear and position updates, in that order.
        /// </summary>
        private void SMSiteUpdate(double delta)
        {
            foreach (SMSite sm in SMSites) {
                double tup = sm.Delay;
                if (tup > 0.0) {
                    tup -= delta;
                    if (tup < 0.0) {
                        tup = 0.0;
                    }
                    sm.Delay = tup;
                }
                SMSiteUpdateAppear(delta, sm);
                SMSiteUpdatePosition(delta, sm);
            }
        }

        /// <summary>
        /// Advances the position of each radar site by delta.
        /// </summary>
        private void RadarSiteUpdate(double delta) {
            foreach (RadarSite rs in RadarSites) {
                RadarSiteUpdatePosition(delta, rs);
            }
        }

        /// <summary>
        /// Advances the position of each command node by delta.
        /// </summary>
        private void CommandNodeUpdate(double delta) {
            foreach (CommandNode cn in CommandNodes) {
                CommandNodeUpdatePosition(delta, cn);
            }
        }
    }
}
