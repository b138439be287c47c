using System;
using System.Collections.Generic;

namespace MapModel
{
    public partial class Scenario : Map
    {
        /// <summary>
        /// Moves each target by a random amount within its X,Y delta, so a scenario does not put
        /// its targets on the same spots in every game. A move that would leave the map, cross
        /// between water and land, or land on another object is dropped and the target stays.
        /// </summary>
        private void DeltaTargets()
        {
            foreach (Target target in _targets)
            {
                Coordinate new_coor;
                if (DeltaCoor(target.Coor, target.Delta, out new_coor))
                {
                    // Attack and land orders of the scenario that aim at the target follow it.
                    UpdateAttackOrders(target.Coor, new_coor);
                    target.Coor = new_coor;
                }
            }
        }

        /// <summary>
        /// The same random placement as DeltaTargets, for the missile sites.
        /// </summary>
        private void DeltaSMSites()
        {
            foreach (SMSite sm_site in _sm_sites)
            {
                Coordinate new_coor;
                if (DeltaCoor(sm_site.Coor, sm_site.Delta, out new_coor))
                {
                    UpdateAttackOrders(sm_site.Coor, new_coor);
                    sm_site.Coor = new_coor;
                }
            }
        }

        /// <summary>
        /// Draws a point uniformly in [-delta, delta] on each axis around coor. A zero delta, a
        /// point off the map, a change between water and land, or a spot already taken gives
        /// false.
        /// </summary>
        private bool DeltaCoor(Coordinate coor, Coordinate delta, out Coordinate new_coor)
        {
            new_coor = coor;
            if (delta.X == 0 && delta.Y == 0)
                return false;
            double x = coor.X + (2 * Misc.Randomm() - 1) * delta.X;
            double y = coor.Y + (2 * Misc.Randomm() - 1) * delta.Y;
            new_coor = new Coordinate(x, y);
            // A point off the map is refused before Area, which cannot look it up.
            if (x < 0 || y < 0 || x > Width || y > Height)
                return false;
            bool old_water = Area(coor) == AreaValue.XWaterArea;
            bool new_water = Area(new_coor) == AreaValue.XWaterArea;
            return old_water == new_water && !IsColocated(new_coor);
        }

        /// <summary>
        /// At the start of a scenario every timed arrival is pending again, and its flight stays off
        /// the map until ArrivalUpdate brings it in.
        /// </summary>
        private void ClearArrivals()
        {
            foreach (Arrival arrival in _arrivals)
            {
                arrival.DelFlag(Arrival.XArrivalDone);
                // An arrival whose flight index matches no counter is left alone.
                try
                {
                    _counters[arrival.Flight].AddFlag(Counter.XOffMap);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// A pending arrival whose time has come puts its flight on the map at the arrival point
        /// and is marked done, so it happens once.
        /// </summary>
        private void ArrivalUpdate()
        {
            foreach (Arrival arrival in _arrivals)
            {
                if (arrival.HasFlag(Arrival.XArrivalDone) || !(arrival.When <= _current))
                    continue;
                arrival.AddFlag(Arrival.XArrivalDone);
                try
                {
                    Counter counter = _counters[arrival.Flight];
                    counter.DelFlag(Counter.XOffMap);
                    counter.Coor = arrival.Where;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Chaff clouds age by delta and vanish when their time is used up; the others are checked
        /// for being seen by the other side.
        /// </summary>
        private void AllChaffUpdate(double delta)
        {
            LinkedListNode<Chaff> next;
            for (LinkedListNode<Chaff> node = _chaffing.First; node != null; node = next)
            {
                // Next is saved before the node may be removed.
                next = node.Next;
                Chaff chaff = node.Value;
                chaff.Time -= delta;
                if (chaff.Time <= 0)
                    _chaffing.Remove(node);
                else
                    SpottedUpdate(chaff);
            }
        }

        /// <summary>
        /// The AAA of AAA sites, targets, air bases, missile sites, radar sites and command nodes
        /// fires at an enemy flight in range. Each gun gets its turn about once every 2.0 time
        /// units, with the same staggering as DogfightUpdate, and engages one flight per turn.
        /// </summary>
        private void AAAUpdate(double delta, List<Shot> shots)
        {
            int iter = (int)(2.0 / delta);
            if (iter == 0)
                iter = 1;
            int t = _iterator % iter;
            for (int i = 0; i < _aaa_sites.Count; ++i)
            {
                AAASite aaa_site = _aaa_sites[i];
                if (t++ % iter == 0 && !aaa_site.HasFlag(AAASite.XAAASuppressed))
                    AAAUpdate(i, IndexValue.XAAASiteIndex, aaa_site.Side, aaa_site.Coor, aaa_site.Weapon, aaa_site.Range(), shots);
            }
            for (int i = 0; i < _targets.Count; ++i)
            {
                Target target = _targets[i];
                // Targets that have not appeared yet, or have gone, do not fire.
                if (t++ % iter == 0 && !target.HasFlag(Target.XTargetSuppressed | Target.XTargetNotThere | Target.XTargetDisappeared))
                    AAAUpdate(i, IndexValue.XGroundIndex, target.Side, target.Coor, target.AAAWeapon, target.AAARange(), shots);
            }
            for (int i = 0; i < _air_bases.Count; ++i)
            {
                AirBase air_base = _air_bases[i];
                if (t++ % iter == 0 && !air_base.HasFlag(AirBase.XBaseSuppressed))
                    AAAUpdate(i, IndexValue.XAirBaseIndex, air_base.Side, air_base.Coor, air_base.AAAWeapon, air_base.AAARange(), shots);
            }
            for (int i = 0; i < _sm_sites.Count; ++i)
            {
                SMSite sm_site = _sm_sites[i];
                if (t++ % iter == 0 && !sm_site.HasFlag(SMSite.XSMSuppressed | SMSite.XSMNotThere | SMSite.XSMDisappeared))
                    AAAUpdate(i, IndexValue.XSMSiteIndex, sm_site.Side, sm_site.Coor, sm_site.AAAWeapon, sm_site.AAARange(), shots);
            }
            for (int i = 0; i < _radar_sites.Count; ++i)
            {
                RadarSite radar_site = _radar_sites[i];
                if (t++ % iter == 0 && !radar_site.HasFlag(RadarSite.XRadarSuppressed))
                    AAAUpdate(i, IndexValue.XRadarSiteIndex, radar_site.Side, radar_site.Coor, radar_site.AAAWeapon, radar_site.AAARange(), shots);
            }
            for (int i = 0; i < _command_nodes.Count; ++i)
            {
                CommandNode command_node = _command_nodes[i];
                if (t++ % iter == 0 && !command_node.HasFlag(CommandNode.XNodeSuppressed))
                    AAAUpdate(i, IndexValue.XCommandNodeIndex, command_node.Side, command_node.Coor, command_node.AAAWeapon, command_node.AAARange(), shots);
            }
        }

        /// <summary>
        /// One AAA gun fires a single round at the first enemy flight it may engage: airborne,
        /// spotted by the gun's side, vulnerable to AAA at its altitude and within range. The
        /// round resolves on the tick it is made, like every AAA shot.
        /// </summary>
        private void AAAUpdate(int shooter, IndexValue index, SideValue side, Coordinate coor,
                               Ordnance weapon, double range, List<Shot> shots)
        {
            if (weapon == null || range <= 0 || side == SideValue.XNoSide)
                return;
            if (HasROE(XROENoFirstFire, side))
                return;
            foreach (Counter counter in _counters)
            {
                // Interceptable covers the crashed, parked and off-map states and, for an enemy,
                // being spotted at the start of the turn.
                if (counter.Unit.Side == side || !counter.Interceptable(side))
                    continue;
                if (!Counter.IsAircraft(counter))
                    continue;
                if (!counter.AAAVulnerable() || Coordinate.Range(coor, counter.Coor) > range)
                    continue;
                Shot shot = new Shot();
                shot.SetIncrement();
                shot.Shooter = shooter;
                shot.ShooterIndex = index;
                shot.Coor = coor;
                shot.SetWeapon(weapon);
                shot.Number = 1;
                shot.Target = IndexOf(counter);
                shot.TargetIndex = IndexValue.XAirIndex;
                // Ground fire is scaled by the aircraft's own vulnerability to AAA.
                shot.AddFlag(Shot.XShotAAADefense);
                NewShot(shot);
                shots.Add(shot);
                return;
            }
        }

        /// <summary>
        /// Downed crews whose signal time has come become crew targets of their own side where
        /// they came down, to be picked up by a rescue flight.
        /// </summary>
        private void DropUpdate()
        {
            LinkedListNode<Drop> next;
            for (LinkedListNode<Drop> node = _drops.First; node != null; node = next)
            {
                next = node.Next;
                Drop drop = node.Value;
                if (!(drop.When <= _current))
                    continue;
                Target crew = new Target(Target.AssetName(AssetValue.XCrewAsset), AssetValue.XCrewAsset,
                                         drop.Side, drop.Coor.X, drop.Coor.Y, null, drop.Crew);
                _targets.Add(crew);
                if (_builder.Length != 0)
                    _builder.Append("\n");
                _builder.Append(MsgDownedCrew);
                _drops.Remove(node);
            }
        }

        /// <summary>
        /// Under the search-and-rescue option, the crews of number lost aircraft of a manned flight
        /// come down where the flight is, one crew per aircraft, whether it was shot down
        /// (from_shot) or ran out of fuel. Ships, land units, satellites and unmanned aircraft drop
        /// no crews. The drop is dated now, so the next DropUpdate turns it into a crew target.
        /// </summary>
        private void ToDrop(Counter counter, int number, bool from_shot)
        {
            Aircraft aircraft = counter.Unit.Base;
            if (!HasOption(XOptSearchRescue) || number <= 0)
                return;
            if (!Counter.IsAircraft(counter) || aircraft.HasFlag(Aircraft.XUnmanned))
                return;
            if (counter.HasFlag(Counter.XCrashed | Counter.XOffMap))
                return;
            Coordinate coor = counter.Coor;
            _drops.AddLast(new Drop(number, counter.Unit.Side, coor.X, coor.Y, new Date(_current)));
        }

        /// <summary>
        /// An airborne flight turns bingo once its remaining range no longer exceeds the distance to
        /// its home base, or to the nearest base it could land at when it has no home. The flag is
        /// cleared by landing or by air refuelling, not here.
        /// </summary>
        private void CheckBingo(Counter counter)
        {
            Aircraft aircraft = counter.Unit.Base;
            if (!Counter.IsAircraft(counter) || counter.HasFlag(Counter.XBingo))
                return;
            if (counter.HasFlag(Counter.XCrashed | Counter.XOnGround | Counter.XInHangar | Counter.XOffMap))
                return;
            double distance = counter.BaseDistance();
            if (distance < 0)
            {
                // The carrier flag is passed to the search as in ReturnToBase.
                AirBase air_base = FindLandableAirBase(counter.Unit.Side, aircraft.HasFlag(Aircraft.XCarrier), counter.Coor, false);
                if (air_base == null)
                    return;
                distance = Coordinate.Range(counter.Coor, air_base.Coor);
            }
            if (counter.Range() <= distance)
                counter.AddFlag(Counter.XBingo);
        }

        /// <summary>
        /// A flight turns winchester when it carries weapons and all of them are spent. Loads that
        /// cannot fire (pods, tanks, cargo) do not count. Rearming clears the flag.
        /// </summary>
        private void CheckWinchester(Counter counter)
        {
            bool has_weapon = false;
            int n = 0;
            foreach (Load load in counter.CurrentLoad())
            {
                Ordnance weapon = load.Weapon;
                if (weapon != null && weapon.CanFire())
                {
                    if (counter.Count[n] != 0)
                        return;
                    has_weapon = true;
                }
                ++n;
            }
            if (has_weapon)
                counter.AddFlag(Counter.XWinchester);
        }

        /// <summary>
        /// Fly To, Patrol, Chaff, Fly High, Fly Low, Hold, Increase Speed and Decrease Speed. The
        /// counter flies to the order's point, where a point order takes effect and ends. A hold
        /// waits out its delay at the point, and ends only when another order follows. A patrol
        /// turns back at each end of its leg.
        /// </summary>
        private void OtherUpdate(Counter counter, double delta, LinkedListNode<Order> node, List<Crashed> crashed)
        {
            Order order = node.Value;
            // This also counts down the delay of a hold order given to a parked counter.
            if (!CanMove(counter, order, delta))
                return;
            // A counter already on the point does not move first, so an order at a parked
            // counter's own spot does not make it take off.
            if (counter.Coor != order.To || order.Type == OrderValue.XPatrolOrder)
            {
                if (counter.Speed == 0)
                    counter.SetSpeed(counter.CruiseSpeed);
                counter.SetHeading(order.To);
                if (counter.Update(delta, order.To) == false)
                {
                    ToCrash(counter, crashed);
                    return;
                }
                if (order.Type == OrderValue.XPatrolOrder)
                {
                    PatrolUpdate(counter, delta, node);
                    return;
                }
                // Holding starts on the tick after the point is reached.
                if (counter.Coor != order.To || order.Type == OrderValue.XHoldOrder)
                    return;
            }
            switch (order.Type)
            {
                case OrderValue.XHoldOrder:
                    // An airborne counter circles the point at minimum speed, burning fuel, while
                    // the delay runs down. A parked one has had its delay counted by CanMove.
                    if (!counter.HasFlag(Counter.XInHangar))
                    {
                        counter.SetSpeed(counter.MinimumSpeed);
                        if (counter.Update(delta, order.To) == false)
                        {
                            ToCrash(counter, crashed);
                            return;
                        }
                        double delay = order.Delay - delta;
                        order.Delay = (delay < 0) ? 0 : delay;
                    }
                    if (order.Delay != 0 || NextOrder(counter, node) == null)
                        return;
                    if (!counter.HasFlag(Counter.XInHangar))
                        counter.SetSpeed(counter.CruiseSpeed);
                    break;
                case OrderValue.XChaffOrder:
                    counter.AddFlag(Counter.XIsDispensing);
                    break;
                case OrderValue.XFlyHighOrder:
                    counter.HighAltitude();
                    break;
                case OrderValue.XFlyLowOrder:
                    counter.LowAltitude();
                    break;
                case OrderValue.XIncSpeedOrder:
                    counter.IncSpeed();
                    break;
                case OrderValue.XDecSpeedOrder:
                    counter.DecSpeed();
                    break;
            }
            _orders.Remove(node);
        }

        /// <summary>
        /// A patrol flies its leg back and forth by swapping its ends each time the far end is
        /// reached. On a refuelling leg a tanker ends its patrol once it has no fuel left to give
        /// and another order follows, and a bingo receiver is sent to the tanker serving that leg.
        /// </summary>
        private void PatrolUpdate(Counter counter, double delta, LinkedListNode<Order> node)
        {
            Order order = node.Value;
            // A patrol with a delay lasts that long; without one it lasts until it is replaced.
            if (order.Delay != 0)
            {
                double delay = order.Delay - delta;
                if (delay <= 0)
                {
                    _orders.Remove(node);
                    return;
                }
                order.Delay = delay;
            }
            if (counter.Coor == order.To)
            {
                Coordinate to = order.From;
                order.From = order.To;
                order.To = to;
            }
            if (!order.HasFlag(Order.XOrderRefueling))
                return;
            if (counter.CanTanker())
            {
                if (!counter.HasTankerFuel() && NextOrder(counter, node) != null)
                    _orders.Remove(node);
                return;
            }
            if (!counter.HasFlag(Counter.XBingo) || HasTankerOrder(counter))
                return;
            Counter tanker = FindValidTanker(counter, order.From, order.To);
            if (tanker != null && CanRefuel(counter, tanker) && tanker.HasTankerFuel())
            {
                // The intercept goes ahead of the patrol, which resumes once refuelling is done.
                Order refuel = new Order(OrderValue.XInterceptOrder, tanker.Coor.X, tanker.Coor.Y, 0, 0,
                                         IndexOf(counter), IndexOf(tanker), 0, 0, ProfileValue.XDefaultAttack);
                _orders.AddBefore(node, refuel);
            }
        }

        /// <summary>
        /// The flight flies to the attack point and, once there, fires at what it finds: a target,
        /// air base, missile site, radar site, AAA site, command node or surface unit, in that
        /// order. An ISR flight makes a recon pass instead. A flight that follows a leader keeps
        /// the speed the follow order gave it. The order ends after the attack, or when nothing is
        /// left to attack; a flight that cannot fire yet stays over the point while this is its
        /// last order.
        /// </summary>
        private void AttackUpdate(Counter counter, double delta, LinkedListNode<Order> node, List<Crashed> crashed,
                                  List<Shot> shots, bool is_following)
        {
            Order order = node.Value;
            Coordinate to = order.To;
            if (!CanMove(counter, order, delta))
                return;
            if (!is_following && counter.Speed == 0)
                counter.SetSpeed(counter.CruiseSpeed);
            counter.SetHeading(to);
            if (counter.Update(delta, to) == false)
            {
                ToCrash(counter, crashed);
                return;
            }
            if (counter.Coor != to)
                return;
            int target;
            IndexValue index;
            if (!FindAttackTarget(counter, to, out target, out index))
            {
                _orders.Remove(node);
                return;
            }
            bool is_attack = counter.Mission != MissionValue.XISRMission;
            int load = order.Load;
            bool can_fire;
            if (!is_attack)
            {
                // Shots at units never take the recon path, so no recon pass is made over one.
                can_fire = counter.CanRecon(true) && index != IndexValue.XAirIndex;
            }
            else
            {
                // The order's own load is tried first, then any load able to hit the target, then
                // the guns.
                can_fire = false;
                if (load >= 0 && load < counter.CurrentLoad().Count)
                {
                    counter.Active = load;
                    can_fire = CanAttack(counter, counter.ActiveOrdnance(), load, target, index);
                }
                if (!can_fire && load != Order.XStrafingLoad)
                {
                    load = Order.XDefaultLoad;
                    can_fire = SelectShotOrdnance(counter, target, index);
                }
                if (!can_fire && counter.CanStrafe())
                {
                    load = Order.XStrafingLoad;
                    can_fire = true;
                }
            }
            if (can_fire)
            {
                Shot shot = new Shot();
                MakeShot(shot, counter, target, index, is_attack, order.Profile, order.Flags, load);
                shots.Add(shot);
                _orders.Remove(node);
            }
            else if (NextOrder(counter, node) != null)
            {
                _orders.Remove(node);
            }
        }

        /// <summary>
        /// Finds what the flight may attack at the point, within 0.001 as for landing, trying the
        /// kinds in the order the player's attack order tries them, then surface units.
        /// </summary>
        private bool FindAttackTarget(Counter counter, Coordinate to, out int target, out IndexValue index)
        {
            double range = 0.001;
            Target ground_target = FindTarget(to, ref range, true);
            if (ground_target != null && CanAttack(counter, ground_target))
            {
                target = IndexOf(ground_target);
                index = IndexValue.XGroundIndex;
                return true;
            }
            range = 0.001;
            AirBase air_base = FindAirBase(to, ref range);
            if (air_base != null && CanAttack(counter, air_base))
            {
                target = IndexOf(air_base);
                index = IndexValue.XAirBaseIndex;
                return true;
            }
            range = 0.001;
            SMSite sm_site = FindSMSite(to, ref range, true);
            if (sm_site != null && CanAttack(counter, sm_site))
            {
                target = IndexOf(sm_site);
                index = IndexValue.XSMSiteIndex;
                return true;
            }
            range = 0.001;
            RadarSite radar_site = FindRadarSite(to, ref range, true);
            if (radar_site != null && CanAttack(counter, radar_site))
            {
                target = IndexOf(radar_site);
                index = IndexValue.XRadarSiteIndex;
                return true;
            }
            range = 0.001;
            AAASite aaa_site = FindAAASite(to, ref range, true);
            if (aaa_site != null && CanAttack(counter, aaa_site))
            {
                target = IndexOf(aaa_site);
                index = IndexValue.XAAASiteIndex;
                return true;
            }
            range = 0.001;
            CommandNode command_node = FindCommandNode(to, ref range, true);
            if (command_node != null && CanAttack(counter, command_node))
            {
                target = IndexOf(command_node);
                index = IndexValue.XCommandNodeIndex;
                return true;
            }
            foreach (Counter surface in _counters)
            {
                if (surface != counter && Counter.IsSurface(surface) &&
                    Coordinate.Range(surface.Coor, to) <= 0.001 && CanAttack(counter, surface))
                {
                    target = IndexOf(surface);
                    index = IndexValue.XAirIndex;
                    return true;
                }
            }
            target = -1;
            index = IndexValue.XGroundIndex;
            return false;
        }

        /// <summary>
        /// Fires the counter at target of the given index kind. With is_attack false it is a recon
        /// pass: no ordnance, and the counter then carries its recon. Otherwise load picks the
        /// ordnance: XStrafingLoad strafes with the guns, a slot number fires that slot, and
        /// XDefaultLoad fires the active slot. The rounds follow Estimate: the whole slot, capped
        /// at one per aircraft for ranged weapons, one for anti-radiation weapons, one per aircraft
        /// for timed ones. A default profile is taken from the delivery flags, else from the
        /// weapon. Any exception inside, such as an empty load list, abandons the shot silently.
        /// </summary>
        public void MakeShot(Shot shot, Counter counter, int target, IndexValue index,
                             bool is_attack, ProfileValue profile, uint flags, int load)
        {
            shot.Shooter = IndexOf(counter);
            shot.ShooterIndex = IndexValue.XAirIndex;
            shot.Coor = counter.Coor;
            shot.Target = target;
            shot.TargetIndex = index;
            if (counter.FlyingNOE())
                shot.AddFlag(Shot.XShotNOE);
            if (!is_attack)
            {
                shot.SetIncrement();
                shot.SetWeapon(null);
                shot.Number = counter.Number;
                shot.AddFlag(Shot.XShotRecon);
                counter.AddFlag(Counter.XHasRecon);
                NewShot(shot);
                return;
            }
            if ((flags & Order.XOrderRunway) != 0)
                shot.AddFlag(Shot.XShotRunway);
            if ((flags & Order.XOrderRamp) != 0)
                shot.AddFlag(Shot.XShotRamp);
            if ((flags & Order.XOrderBuildings) != 0)
                shot.AddFlag(Shot.XShotBuildings);
            if (profile == ProfileValue.XDefaultAttack)
            {
                if ((flags & Order.XDeliverLoft) != 0)
                    profile = ProfileValue.XLoftAttack;
                else if ((flags & Order.XDeliverSteep) != 0)
                    profile = ProfileValue.XSteepAttack;
                else if ((flags & Order.XDeliverShallow) != 0)
                    profile = ProfileValue.XShallowAttack;
            }
            if (load == Order.XStrafingLoad)
            {
                // Strafing uses the guns; the flag keeps the flight from strafing again until it
                // has rearmed.
                shot.SetIncrement();
                shot.SetWeapon(null);
                shot.Number = counter.Number;
                counter.AddFlag(Counter.XHasStrafed);
                NewShot(shot);
                return;
            }
            if (load >= 0)
                counter.Active = load;
            int active = counter.Active;
            try
            {
                Ordnance ordnance = counter.CurrentLoad()[active].Weapon;
                int current = counter.Count[active];
                int n = (current == -1) ? 1 : current;
                if (ordnance.MaxRange != 0 && n > counter.Number)
                    n = counter.Number;
                if (ordnance.HasFlag(Ordnance.XAntiRadiation))
                    n = 1;
                if (ordnance.IsTimed())
                    n = counter.Number;
                if (current != -1 && n > current)
                    n = current;
                if (n <= 0)
                    return;
                if (ordnance.IsTimed())
                    counter.Interval = ordnance.Delay;
                if (current != -1)
                    counter.Count[active] = current - n;
                // NextLoad runs only after the rounds are deducted from the slot that fired.
                counter.NextLoad();
                shot.SetIncrement();
                shot.SetWeapon(ordnance);
                shot.Number = n;
                shot.Profile = (profile == ProfileValue.XDefaultAttack) ? Ordnance.DefaultProfile(ordnance) : profile;
                NewShot(shot);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Makes the first load able to attack the target the active one, like SetAntiShot does
        /// for shots. An airdroppable load also serves an own-side target. A counter with a fixed
        /// load only checks its active load. When no load fits, Active is restored and the result
        /// is false.
        /// </summary>
        protected bool SelectShotOrdnance(Counter counter, int target, IndexValue index)
        {
            // A counter with guns only has no load to select.
            int n_loads = counter.CurrentLoad().Count;
            if (n_loads == 0)
                return false;
            int save = counter.Active;
            // An active load that is empty loses the fixed-load flag, so the search below tries
            // every load.
            if (counter.Count[save] <= 0)
                counter.DelFlag(Counter.XAIFixedLoad);
            bool own_side = Side(new PTarget(target, index)) == counter.Unit.Side;
            if (counter.HasFlag(Counter.XAIFixedLoad))
                return CanShoot(counter, save, target, index, own_side);
            for (int i = 0; i < n_loads; ++i)
            {
                if (CanShoot(counter, i, target, index, own_side))
                {
                    counter.Active = i;
                    return true;
                }
            }
            counter.Active = save;
            return false;
        }

        /// <summary>
        /// Whether load slot active may be fired at the target: for an own-side target only a
        /// non-empty airdroppable load, otherwise what CanAttack allows.
        /// </summary>
        private bool CanShoot(Counter counter, int active, int target, IndexValue index, bool own_side)
        {
            Ordnance ordnance = counter.SelectOrdnance(active);
            if (own_side)
                return ordnance != null && ordnance.HasFlag(Ordnance.XAirDroppable) && counter.Count[active] != 0;
            return CanAttack(counter, ordnance, active, target, index);
        }

        /// <summary>
        /// A missile site holds its fire at an air target while a friendly airborne flight is
        /// within the SAM exclusion distance of it. With the default distance of 0 this covers a
        /// friendly flight on the very same spot, such as one in a dogfight with it.
        /// </summary>
        private bool InSAMExclusion(SMSite sm_site, Counter counter)
        {
            double exclusion = _pdata.SAMExclusion;
            foreach (Counter friend in _counters)
            {
                if (friend.Unit.Side != sm_site.Side || Counter.IsSurface(friend))
                    continue;
                if (friend.HasFlag(Counter.XCrashed | Counter.XOnGround | Counter.XInHangar | Counter.XOffMap))
                    continue;
                if (Coordinate.Range(friend.Coor, counter.Coor) <= exclusion)
                    return true;
            }
            return false;
        }
    }
}
