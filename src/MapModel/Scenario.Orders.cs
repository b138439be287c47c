/*
 * Holds the scenario's order-side logic: scoring, passenger and cargo handling, order deletion,
 * cyber orders, shot creation, tasking, time-on-target timing and package assembly. Most methods
 * read or edit the shared Orders linked list, which is walked front to back when timing an
 * aircraft's route. Map objects are found either by a PTarget (an index plus an IndexValue kind)
 * or by searching within 0.001 of a coordinate. Passenger loads are kept on each counter as Carry,
 * equal to 200 times the passengers per aircraft, and LoadPax and RescuePoints share a factor of
 * 100 so stored and computed rescue totals agree. Some methods change a counter's Active load
 * while choosing ordnance and restore it afterwards.
 */
using System;
using System.Collections.Generic;

namespace MapModel
{
	public partial class Scenario
	{
		/// <summary>
		/// True when option shares any set bit with the stored mask; for _options 0x5 and option
		/// 0x4 the AND gives 0x4, so true, while option 0x2 gives 0 and false.
		/// </summary>
		public bool HasOption(uint option)
		{
			return (_options & option) != 0;
		}
        /// <summary>
        /// Returns the counter's range to coor as a fraction of its Secondary value, e.g. range 30
        /// with Secondary 60 gives 0.5; a Secondary of zero returns 1 instead of dividing by zero.
        /// </summary>
        public double BurnThrough(Counter counter, Coordinate coor)
        {
            double bt_range = counter.Secondary();
            if (bt_range == 0)
                return 1;
            else
                return Coordinate.Range(counter.Coor, coor) / bt_range;
        }
        public PData Parameter {
            get {return _pdata; }
        } 
        /// <summary>
        /// The four victory thresholds read fixed slots of _victory by VictoryValue; they only
        /// expose stored values and do no comparison against VPoints.
        /// </summary>
        public int MajorVictory
        {
            get { return _victory[(int)VictoryValue.XMajorVictory]; }
        }
        public int MinorVictory
        {
            get { return _victory[(int)VictoryValue.XMinorVictory]; }
        }
        public int MinorDefeat
        {
            get { return _victory[(int)VictoryValue.XMinorDefeat]; }
        }
        public int MajorDefeat
        {
            get { return _victory[(int)VictoryValue.XMajorDefeat]; }
        }
        /// <summary>
        /// Points and PointsN index a side-by-slot table; VPoints sums slots 0 to 3 of each.
        /// </summary>
        public int Points(SideValue side, int idx)
        {
            return _points[(int)side, idx];
        }
        public int PointsN(SideValue side, int idx)
        {
            return _pointsN[(int)side, idx];
        }
        /// <summary>
        /// Starts from the stored recon total for the side and adds, for each recon-carrying,
        /// uncrashed counter of that side, ReconPost percent of TargetDamage times its Carry,
        /// truncated to int. With ReconPost 50, TargetDamage 10 and Carry 4 a counter adds
        /// (int)(0.5*10*4) = 20.
        /// </summary>
        public int ReconPoints(SideValue side)
        {
            int recon = _recon[(int)side];
            double post = _pdata.ReconPost / 100.0;
            foreach (Counter counter in Counters) {
                if (counter.Unit.Side == side && 
                    counter.HasFlag(Counter.XHasRecon) &&
                    !counter.HasFlag(Counter.XCrashed)) {
                    int pax = (int)counter.Carry;
                    recon += (int)(post * _pdata.TargetDamage * pax);
                }
            }
            return recon;
        }
        public int RescuePoints(SideValue side)
        {
            int rescue = _rescue[(int)side];
            foreach (Counter counter in Counters) {
                if (counter.Unit.Side == side &&
                    counter.HasFlag(Counter.XHasCrew) &&
                    !counter.HasFlag(536870914u)) {
                    // Carry holds 200 times passengers per aircraft, so Carry*Number/2 is 100
                    // times the passengers aboard: 2 aircraft with Carry 300 hold 3 passengers and
                    // give 300. The final division by 100 removes that factor, and the stored
                    // _rescue values are already scaled by 100 in LoadPax.
                    int pax = (int)(counter.Carry * counter.Number / 2);
                    rescue += _pdata.RescuePoints[(int)side] *
                              _pdata.AircraftDamage[(int)side] * pax;
                }
            }
            // Integer division truncates toward zero once, after all credit has been summed.
            return (rescue / 100);
        }
        public int FZPoints(SideValue side)
        {
            return _fz_points[(int)side];
        }
        public int VPoints()
        {
            // Each side's score combines its own Points and PointsN slots 0 to 3 with the
            // ReconPoints, RescuePoints and FZPoints of the other side; the result is side B's
            // score minus side A's, so B at 120 and A at 80 returns 40.
            int total = (Points(SideValue.XSideA, 0) +
                         Points(SideValue.XSideA, 1) +
                         Points(SideValue.XSideA, 2) +
                         Points(SideValue.XSideA, 3) +
                         PointsN(SideValue.XSideA, 0) +
                         PointsN(SideValue.XSideA, 1) +
                         PointsN(SideValue.XSideA, 2) +
                         PointsN(SideValue.XSideA, 3) +
                         ReconPoints(SideValue.XSideB) +
                         RescuePoints(SideValue.XSideB) +
                         FZPoints(SideValue.XSideB));

            return (Points(SideValue.XSideB, 0) +
                    Points(SideValue.XSideB, 1) +
                    Points(SideValue.XSideB, 2) +
                    Points(SideValue.XSideB, 3) +
                    PointsN(SideValue.XSideB, 0) +
                    PointsN(SideValue.XSideB, 1) +
                    PointsN(SideValue.XSideB, 2) +
                    PointsN(SideValue.XSideB, 3) +
                    ReconPoints(SideValue.XSideA) +
                    RescuePoints(SideValue.XSideA) +
                    FZPoints(SideValue.XSideA) - total);

        }
        /// <summary>
        /// Removes the counter's last order and the last order of every counter holding a follow
        /// order aimed at this counter's index; counters flagged XIsCYDIS1 are left untouched.
        /// </summary>
        public void DeleteOrder(Counter counter)
        {
            if (counter.HasFlag(Counter.XIsCYDIS1))
                return;

            LinkedListNode<Order> order = LastOrder(counter);
            if (order != null)
                Orders.Remove(order);

            // Follower indices are collected first and removed in a second loop because changing
            // the Orders linked list while enumerating it would make the enumerator throw.
            List<int> followers = new List<int>();
            int n = IndexOf(counter);
            foreach (Order iter in Orders) {
                if (iter.Type == OrderValue.XFollowOrder && iter.Target == n) {
                    int aircraft = iter.Aircraft;
                    followers.Add(aircraft);
                }
            }

            foreach (int aircraft in followers) {
                try {       // needed in case escort doesn't exist
                    Counter follower = Counters[aircraft];
                    order = LastOrder(follower);
                    if (order != null)
                        Orders.Remove(order);
                }
                catch {}
            }

            // Only when the counter is left with no order and carries any bit of the tested flag
            // mask is it stopped and taken off the runway.
            if (!HasOrder(counter)) {
                if (counter.HasFlag(71700u)) {
                    counter.SetSpeed(0);
                    counter.DelFlag(Counter.XOnRunway);
                }
            }
        }
        public bool HasRescue(SideValue side)
        {
            return _has_rescue[(int)side];
        }
        /// <summary>
        /// Moves pax passengers between the counter and air_base: positive pax loads from the base,
        /// negative pax unloads to it. rescue_pts is 100 times RescuePoints times AircraftDamage
        /// times -pax, so loading gives a negative credit and unloading a positive one, matching
        /// the factor RescuePoints divides out.
        /// </summary>
        public void LoadPax(Counter counter, int pax, AirBase air_base)
        {
            SideValue side = air_base.Side;
            int rescue_pts = 100 * _pdata.RescuePoints[(int)side] *
                             _pdata.AircraftDamage[(int)side] * (-pax);

            // Runs for every load, and for unloads from counters flagged XHasPassengers.
            if (counter.HasFlag(Counter.XHasPassengers) || pax > 0) {
                int capacity = air_base.Passengers;
                int medcap = air_base.TotalMedicalCare();
                // An unload is refused with nothing changed when medcap is not -1 and the base's
                // current passengers plus those unloaded would exceed it; capacity 8, 3 unloading
                // and medcap 10 give 11, so it returns.
                if (medcap != -1 && pax <= 0 && (-pax + capacity) > medcap)
                    return;

                // The base gains unloaded passengers and loses loaded ones.
                air_base.Passengers = capacity - pax;

                int bp = Counter.PaxOnBoard(counter);
                int total_pax = bp + pax;
                int n = counter.Number;

                // Recomputes Carry as 200 times passengers per aircraft: 2 aircraft with 4 aboard
                // unloading 3 leave 1, so Carry is 100. The flag mask is cleared when the load
                // reaches zero and set otherwise.
                double medcare = 200.0 * total_pax / n;
                if (medcare == 0)
                    counter.DelFlag(536903680u);
                else
                    counter.AddFlag(536903680u);

                counter.Carry = medcare;
                // Rescue credit is booked only when the base is an evacuation base.
                if (air_base.HasFlag(AirBase.XBaseIsEvacuation))
                    _rescue[(int)side] += rescue_pts;
            }
            else {
                // Counters without flag 536870912 that are unloading store 200 times the
                // passengers per aircraft as above, and always credit rescue points.
                int bp = Counter.PaxOnBoard(counter);
                int total_pax = bp + pax;
                double medcare = 200.0 * total_pax / counter.Number;
                // Only the crew flag is cleared at zero; no flag is added for a non-zero load.
                if (medcare == 0)
                    counter.DelFlag(Counter.XHasCrew);
                counter.Carry = medcare;
                _rescue[(int)side] += rescue_pts;
            }
        }
        /// <summary>
        /// Finds an air base within 0.001 of the counter and loads there; with no base nearby the
        /// call does nothing.
        /// </summary>
        public void LoadPax(Counter counter, int pax)
        {
            double max_distance = 0.001;
            AirBase air_base = FindAirBase(counter.Coor, ref max_distance);
            if (air_base != null) {
                LoadPax(counter, pax, air_base);
            }
        }
        /// <summary>
        /// Returns how many passengers can move at the counter's base: a negative count to unload
        /// when passengers are aboard, a positive count to load otherwise, and 0 when the counter
        /// is crashed, out of the hangar, has no capacity or is away from any base.
        /// </summary>
        public int MaxPassenger(Counter counter)
        {
            Aircraft aircraft = counter.Unit.Base;
            if (counter.HasFlag(Counter.XCrashed) ||
                !counter.HasFlag(Counter.XInHangar))
                return 0;
            if (aircraft.Capacity == 0)
                return 0;
            double max_distance = 0.001;
            AirBase air_base = FindAirBase(counter.Coor, ref max_distance);
            if (air_base == null)
                return 0;

            if (counter.HasFlag(Counter.XHasPassengers)) {
                int available_pax = Counter.PaxOnBoard(counter);
                int ab_carry = air_base.Passengers;
                int medcap = air_base.TotalMedicalCare();
                // Unloading is capped by the base's free medical places, medcap minus its current
                // passengers, unless medcap is -1; with 5 aboard, medcap 10 and 7 at the base only
                // 3 may unload, and negative room returns 0.
                if (medcap != -1 && available_pax > (medcap - ab_carry)) {
                    available_pax = medcap - ab_carry;
                }

                if (available_pax < 0)
                    return 0;
                return -available_pax;
            }
            else {
                // Loading needs an empty Carry; the whole base load is offered, then cut so that
                // 200*pax/Number does not exceed Capacity: 10 waiting, 2 aircraft and Capacity 300
                // give 1000, capped to 300, so pax = 2*300/200 = 3.
                if (counter.Carry != 0)
                    return 0;
                int pax = air_base.Passengers;
                int n = counter.Number;
                double medcare = 200.0 * pax / n;
                if (medcare > aircraft.Capacity) {
                    medcare = aircraft.Capacity;
                    pax = (int)(n * medcare / 200);
                }
                return pax;
            }
        }
        /// <summary>
        /// Cargo can be loaded only by an uncrashed, hangared counter with capacity and no cargo
        /// yet, at a base whose Supply list is not empty.
        /// </summary>
        public bool CanLoadCargo(Counter counter)
        {
            Aircraft aircraft = counter.Unit.Base;
            if (counter.HasFlag(Counter.XCrashed) ||
                !counter.HasFlag(Counter.XInHangar))
                return false;
            if (aircraft.Capacity == 0 || counter.Cargo.Count != 0)
                return false;
            double max_distance = 0.001;
            AirBase air_base = FindAirBase(counter.Coor, ref max_distance);
            if (air_base == null)
                return false;
            return (air_base.Supply().Count != 0);
        }
        /// <summary>
        /// Unloading has no base or capacity check, only that the counter is uncrashed, hangared
        /// and holds cargo.
        /// </summary>
        public bool CanUnloadCargo(Counter counter)
        {
            if (counter.HasFlag(Counter.XCrashed) ||
                !counter.HasFlag(Counter.XInHangar))
                return false;

            return (counter.Cargo.Count != 0);
        }
        /// <summary>
        /// Builds one order per template in generic for this counter and appends them to the
        /// caller's list, not to Orders. A land order whose destination is (-1, -1) is pointed at
        /// the counter's home base.
        /// </summary>
        public void AddGeneric(GenericOrder generic, Counter counter, 
                               List<Order> list)
        {
            int aircraft = IndexOf(counter);
            foreach (Order item in generic.Orders) {
                Order order = new Order(item);
                order.Aircraft = aircraft;
                Coordinate coor = order.To;
                if (order.Type == OrderValue.XLandOrder) {
                    if (coor.X == -1 && coor.Y == -1)
                        order.To = counter.Base;
                }
                list.Add(order);
            }
        }
        /// <summary>
        /// Returns the generic order whose origin is nearest to coor within min_distance, or null.
        /// Because min_distance shrinks to each accepted range and the test is &lt;=, an equally
        /// near later entry replaces an earlier one.
        /// </summary>
        public GenericOrder FindGeneric(Coordinate coor, double min_distance)
        {
            GenericOrder found = null;
            foreach (GenericOrder iter in _generic) {
                double range = Coordinate.Range(iter.Origin(), coor);
                if (range <= min_distance) {
                    found = iter;
                    min_distance = range;
                }
            }
            return found;
        }
        public double NuclearTimer(SideValue side)
        {
            return _nuclear_timer[(int)side];
        }
        public int Satcom(SideValue side)
        {
            return _satcom[(int)side];
        }
        public int AirborneUAV(SideValue side)
        {
            return _airborne_uav[(int)side];
        }
        /// <summary>
        /// Resolves the PTarget to the object of its kind and forwards to the matching overload;
        /// kinds without a case, such as air counters, return false.
        /// </summary>
        public bool MakeCyberOrder(Counter counter, PTarget ptarget, 
                                   bool spoof)
        {
            int target = ptarget.Target;
            switch (ptarget.Index) {
            case IndexValue.XGroundIndex:
                return MakeCyberOrder(counter, Targets[target], spoof);
            case IndexValue.XAirBaseIndex:
                return MakeCyberOrder(counter, AirBases[target], spoof);
            case IndexValue.XRadarSiteIndex:
                return MakeCyberOrder(counter, RadarSites[target], spoof);
            case IndexValue.XSMSiteIndex:
                return MakeCyberOrder(counter, SMSites[target], spoof);
            case IndexValue.XAAASiteIndex:
                return MakeCyberOrder(counter, AAASites[target], spoof);
            case IndexValue.XCommandNodeIndex:
                return MakeCyberOrder(counter, CommandNodes[target], spoof);
            }
            return false;
        }
        /// <summary>
        /// Only acts on a counter flagged XOnGround: it clears that flag, then searches the
        /// coordinate for a target, air base, SM site, radar site, AAA site and command node in
        /// that order. The first one found loses its CYDEF flag if it belongs to the counter's side
        /// or its CYATT flag otherwise, and the search stops there.
        /// </summary>
        public void DeleteCyberOrder(Counter counter)
        {
            UnitItem unit = counter.Unit;
            if (counter.HasFlag(Counter.XOnGround)) {
                counter.DelFlag(Counter.XOnGround);
                Coordinate coor = counter.Coor;
                double nothing = 0.001;
                Target cyber_target = FindTarget(coor, ref nothing, true);
                if (cyber_target != null) {
                    if (unit.Side == cyber_target.Side)
                        cyber_target.DelFlag(Target.XTargetIsCYDEF);
                    else
                        cyber_target.DelFlag(Target.XTargetIsCYATT);
                    return;
                }
                AirBase air_base = FindAirBase(coor, ref nothing);
                if (air_base != null) {
                    if (unit.Side == air_base.Side)
                        air_base.DelFlag(AirBase.XBaseIsCYDEF);
                    else
                        air_base.DelFlag(AirBase.XBaseIsCYATT);
                    return;
                }
                SMSite sm_site = FindSMSite(coor, ref nothing, true);
                if (sm_site != null) {
                    if (unit.Side == sm_site.Side)
                        sm_site.DelFlag(SMSite.XSMIsCYDEF);
                    else
                        sm_site.DelFlag(SMSite.XSMIsCYATT);
                    return;
                }
                RadarSite radar_site = FindRadarSite(coor, ref nothing, true);
                if (radar_site != null) {
                    if (unit.Side == radar_site.Side)
                        radar_site.DelFlag(RadarSite.XRadarIsCYDEF);
                    else
                        radar_site.DelFlag(RadarSite.XRadarIsCYATT);
                    return;
                }
                AAASite aaa_site = FindAAASite(coor, ref nothing, true);
                if (aaa_site != null) {
                    if (unit.Side == aaa_site.Side)
                        aaa_site.DelFlag(AAASite.XAAAIsCYDEF);
                    else
                        aaa_site.DelFlag(AAASite.XAAAIsCYATT);
                    return;
                }
                CommandNode command_node = FindCommandNode(coor, ref nothing,
                                                           true);
                if (command_node != null) {
                    if (unit.Side == command_node.Side)
                        command_node.DelFlag(CommandNode.XNodeIsCYDEF);
                    else
                        command_node.DelFlag(CommandNode.XNodeIsCYATT);
                    return;
                }
            }
        }
        /// <summary>
        /// Resolves a link endpoint's coordinate by kind and index; an unknown kind yields a
        /// default Coordinate.
        /// </summary>
        public Coordinate LinkCoor(NodeLink link)
        {
            return LinkCoor(link.LinkTo, link.Index);
        }
        public Coordinate LinkCoor(LinkToValue value, int index)
        {
            switch (value) {
            case LinkToValue.XRadarSiteLink:
                return RadarSites[index].Coor;
            case LinkToValue.XAirBaseLink:
                return AirBases[index].Coor;
            case LinkToValue.XSMSiteLink:
                return SMSites[index].Coor;
            case LinkToValue.XAAASiteLink:
                return AAASites[index].Coor;
            case LinkToValue.XCommandNodeLink:
                return CommandNodes[index].Coor;
            case LinkToValue.XTargetLink:
                return Targets[index].Coor;
            }
            return new Coordinate();
        }
        /// <summary>
        /// Identifies what sits at to, checking ground targets first, then air bases, SM sites,
        /// radar sites, AAA sites and command nodes; the first hit fills ptarget with its index and
        /// kind. On false ptarget is left as passed in.
        /// </summary>
        public bool FindPTarget(Coordinate to, ref PTarget ptarget)
        {
            double max_distance = 0.001;
            Target target = FindTarget(to, ref max_distance, true);
            if (target != null) {
                int index = IndexOf(target);
                ptarget = new PTarget(index, IndexValue.XGroundIndex);
                return true;
            }
            AirBase air_base = FindAirBase(to, ref max_distance);
            if (air_base != null) {
                int index = IndexOf(air_base);
                ptarget = new PTarget(index, IndexValue.XAirBaseIndex);
                return true;
            }
            SMSite sm_site = FindSMSite(to, ref max_distance, true);
            if (sm_site != null) {
                int index = IndexOf(sm_site);
                ptarget = new PTarget(index, IndexValue.XSMSiteIndex);
                return true;
            }
            RadarSite radar_site = FindRadarSite(to, ref max_distance, true);
            if (radar_site != null) {
                int index = IndexOf(radar_site);
                ptarget = new PTarget(index, IndexValue.XRadarSiteIndex);
                return true;
            }
            AAASite aaa_site = FindAAASite(to, ref max_distance, true);
            if (aaa_site != null) {
                int index = IndexOf(aaa_site);
                ptarget = new PTarget(index, IndexValue.XAAASiteIndex);
                return true;
            }
            CommandNode command_node = FindCommandNode(to, ref max_distance, 
                                                       true);
            if (command_node != null) {
                int index = IndexOf(command_node);
                ptarget = new PTarget(index, IndexValue.XCommandNodeIndex);
                return true;
            }
            return false;
        }
        /// <summary>
        /// True as soon as any listed target is under cyber disruption; an empty list gives false.
        /// </summary>
        public bool HasCyberattack(List<PTarget> cyberattacks)
        {
            foreach (PTarget target in cyberattacks) {
                if (HasCyberattack(target))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Reads each kind's disruption flag; unlike HasCyberrecon, air counters are covered here.
        /// </summary>
        public bool HasCyberattack(PTarget target)
        {
            int index = target.Target;
            switch (target.Index) {
            case IndexValue.XAirBaseIndex:
                return AirBases[index].HasFlag(AirBase.XBaseIsCYDIS);
            case IndexValue.XCommandNodeIndex:
                return CommandNodes[index].HasFlag(CommandNode.XNodeIsCYDIS);
            case IndexValue.XRadarSiteIndex:
                return RadarSites[index].HasFlag(RadarSite.XRadarIsCYDIS);
            case IndexValue.XSMSiteIndex:
                return SMSites[index].HasFlag(SMSite.XSMIsCYDIS);
            case IndexValue.XGroundIndex:
                return Targets[index].HasFlag(Target.XTargetIsCYDIS);
            case IndexValue.XAAASiteIndex:
                return AAASites[index].HasFlag(AAASite.XAAAIsCYDIS);
            case IndexValue.XAirIndex:
                return Counters[index].HasFlag(Counter.XIsCYDIS);
            }
            return false;
        }
        /// <summary>
        /// Air counters never report cyber recon.
        /// </summary>
        public bool HasCyberrecon(PTarget target)
        {
            int index = target.Target;
            switch (target.Index) {
            case IndexValue.XAirBaseIndex:
                return AirBases[index].HasFlag(AirBase.XBaseIsCYREC);
            case IndexValue.XCommandNodeIndex:
                return CommandNodes[index].HasFlag(CommandNode.XNodeIsCYREC);
            case IndexValue.XRadarSiteIndex:
                return RadarSites[index].HasFlag(RadarSite.XRadarIsCYREC);
            case IndexValue.XSMSiteIndex:
                return SMSites[index].HasFlag(SMSite.XSMIsCYREC);
            case IndexValue.XGroundIndex:
                return Targets[index].HasFlag(Target.XTargetIsCYREC);
            case IndexValue.XAAASiteIndex:
                return AAASites[index].HasFlag(AAASite.XAAAIsCYREC);
            case IndexValue.XAirIndex:
                return false;
            }
            return false;
        }
        /// <summary>
        /// Builds and issues a shot from one counter at another using the counter's active load.
        /// Any exception in the block skips NewShot, though counter changes made before it remain.
        /// </summary>
        public void MakeShot(Shot shot, Counter counter, Counter target)
        {
            Aircraft aircraft = counter.Unit.Base;
            shot.Shooter = 			 IndexOf(counter);
            shot.ShooterIndex = 		 IndexValue.XAirIndex;
            shot.Coor = 			 counter.Coor;

            int active = counter.Active;
            try {
                List<Load> loads = counter.CurrentLoad();
                Ordnance ordnance = loads[active].Weapon;
                shot.SetWeapon(ordnance);

                // Rounds fired start from the smaller of the two counters' Number. Directed energy
                // and drones fire 1; a count of -1 fires one per aircraft and is never
                // decremented; otherwise the remaining count caps it. Shooter 2, target 4 and
                // count 1 give n = 1 and leave a count of 0.
                int n = target.Number;
                if (n > counter.Number)
                    n = counter.Number;
                int current = counter.Count[active];
                if (Ordnance.IsDirectedEnergy(ordnance))
                    n = 1;
                else if (ordnance.HasFlag(Ordnance.XIsDrone))
                    n = 1;
                else if (current == -1)
                    n = counter.Number;
                else if (n > current)
                    n = current;

                // Timed ordnance sets the counter's Interval to its Delay before NextLoad advances
                // the load.
                if (ordnance != null && ordnance.IsTimed())
                    counter.Interval = ordnance.Delay;
                if (current != -1)
                    counter.Count[active] = current - n;
                counter.NextLoad();
                shot.SetIncrement();
                shot.Number = n;
                shot.Target = 			IndexOf(target);
                shot.TargetIndex = 		IndexValue.XAirIndex;

                // Elevation is flagged only for land-to-land shots at higher terrain when the
                // shooter's aircraft type is not indirect.
                if (Counter.IsLand(counter) && Counter.IsLand(target) &&
                    HeightTerrain(target.Coor) > HeightTerrain(counter.Coor) && 
                    ordnance != null &&
                    !aircraft.HasFlag(Aircraft.XIndirect))
                    shot.AddFlag(Shot.XShotElevation);

                NewShot(shot);
            }
            catch {}
        }
        /// <summary>
        /// These overloads only turn the target object into its index and IndexValue kind for the
        /// general MakeShot.
        /// </summary>
        public void MakeShot(Shot shot, SMSite sm_site, Counter target)
        {
            MakeShot(shot, sm_site, IndexOf(target), IndexValue.XAirIndex);
        }
        public void MakeShot(Shot shot, SMSite sm_site, SMSite target)
        {
            MakeShot(shot, sm_site, IndexOf(target), IndexValue.XSMSiteIndex);
        }
        public void MakeShot(Shot shot, SMSite sm_site, AirBase air_base)
        {
            MakeShot(shot, sm_site, IndexOf(air_base), IndexValue.XAirBaseIndex);
        }
        public void MakeShot(Shot shot, SMSite sm_site, Target target)
        {
            MakeShot(shot, sm_site, IndexOf(target), IndexValue.XGroundIndex);
        }
        public void MakeShot(Shot shot, SMSite sm_site, Shot target)
        {
            MakeShot(shot, sm_site, IndexOf(target), IndexValue.XShotIndex);
        }
        /// <summary>
        /// Counter-fired overloads pass the same fixed true, XDefaultAttack, 0 and -1 arguments for
        /// every target kind.
        /// </summary>
        public void MakeShot(Shot shot, Counter counter, SMSite sm_site)
        {
            MakeShot(shot, counter, IndexOf(sm_site), IndexValue.XSMSiteIndex,
                     true, ProfileValue.XDefaultAttack, 0, -1);
        }
        public void MakeShot(Shot shot, Counter counter, RadarSite radar_site)
        {
            MakeShot(shot, counter, IndexOf(radar_site), IndexValue.XRadarSiteIndex,
                     true, ProfileValue.XDefaultAttack, 0, -1);
        }
        public void MakeShot(Shot shot, Counter counter, AAASite aaa_site)
        {
            MakeShot(shot, counter, IndexOf(aaa_site), IndexValue.XAAASiteIndex,
                     true, ProfileValue.XDefaultAttack, 0, -1);
        }
        public void MakeShot(Shot shot, Counter counter, AirBase air_base)
        {
            MakeShot(shot, counter, IndexOf(air_base), IndexValue.XAirBaseIndex,
                     true, ProfileValue.XDefaultAttack, 0, -1);
        }
        public void MakeShot(Shot shot, Counter counter, Target target)
        {
            MakeShot(shot, counter, IndexOf(target), IndexValue.XGroundIndex,
                     true, ProfileValue.XDefaultAttack, 0, -1);
        }
        public void MakeShot(Shot shot, Counter counter, CommandNode command_node)
        {
            MakeShot(shot, counter, IndexOf(command_node), IndexValue.XCommandNodeIndex,
                     true, ProfileValue.XDefaultAttack, 0, -1);
        }
        public void MakeShot(Shot shot, Counter counter, Shot target)
        {
            MakeShot(shot, counter, IndexOf(target), IndexValue.XShotIndex,
                     true, ProfileValue.XDefaultAttack, 0, -1);
        }
        /// <summary>
        /// Replaces any tasking already held for the same flight; an empty box only removes the old
        /// one. A non-empty box is stored and flags the counter, and unless the counter is under
        /// other control a tasking order is made, except when its last order is already a fly-to
        /// inside the box.
        /// </summary>
        public void AddTasking(Counter counter, MissionBox tasking)
        {
            int idx = TaskingOf(tasking.Flight);
            if (idx != -1)
                _tasking.RemoveAt(idx);
            if (!tasking.IsEmpty()) {
                counter.AddXFlag(Counter.XXHasTasking);
                _tasking.Add(tasking);
                if (!counter.HasFlag(Counter.XOtherControl)) {
                    LinkedListNode<Order> 	order = LastOrder(counter);
                    if (order != null) {
                        Order order_value = order.Value;
                        if (order_value.Type != OrderValue.XFlyToOrder ||
                            !tasking.Inside(order_value.To))
                            MakeTaskingOrder(counter);
                    }
                    else
                        MakeTaskingOrder(counter);
                }
            }
        }
        /// <summary>
        /// Looks up the tasking by the counter's own index and clears the tasking flag whether or
        /// not one was found.
        /// </summary>
        public void DelTasking(Counter counter)
        {
            int n = IndexOf(counter);  
            int idx = TaskingOf(n);
            if (idx != -1)
                _tasking.RemoveAt(idx);
            counter.DelXFlag(Counter.XXHasTasking);
        }
        public List<MissionBox> Tasking {get {return _tasking;}}
        /// <summary>
        /// Checks whether the counter can fire its active unguided air-to-air weapon at any enemy
        /// now: it needs a loaded, fireable, non-guided ordnance without the excluded flag bits,
        /// then returns true on the first enemy counter lacking the tested flag mask that is not
        /// flying high unless the shooter is, and that CanHit accepts.
        /// </summary>
        public bool HasIRTarget(Counter counter)
        {
            UnitItem unit = counter.Unit;
            if (counter.HasFlag(8388630u))
                return false;
            int active = counter.Active;
            if (counter.Count[active] == 0)
                return false;
            Ordnance ordnance = counter.ActiveOrdnance();
            if (ordnance == null)
                return false;
            if (!ordnance.CanFire())
                return false;
            if (!Ordnance.ToAir(ordnance))
                return false;
            if (ordnance.IsGuided() || ordnance.HasFlag(134250496u))
                return false;

            foreach (Counter target_counter in Counters) {
                UnitItem target_unit = target_counter.Unit;
                if (!target_counter.HasFlag(8388630u) &&
                    unit.Side != target_unit.Side) {
                    if (!target_counter.FlyingHigh() || counter.FlyingHigh()) {
                        if (counter.CanHit(target_counter.Coor, target_counter.Facing,
                                           target_counter.FlyingLOW(), false, false, target_counter.FlyingHigh(),
                                           target_counter.Stealth(), true)) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Counts attack orders aimed at the target's coordinate and sums their Estimate damage.
        /// With is_attack true only non-ISR missions count, with false only ISR missions, since the
        /// ISR test is compared with !is_attack.
        /// </summary>
        public void GetAttacks(PTarget ptarget, out int attacks, out int damage, 
                               out bool has_collateral, bool is_attack = true)
        {
            attacks = damage = 0;
            has_collateral = false;
            Coordinate target = Coor(ptarget);
            foreach (Order order in Orders) {
                if (order.Type == OrderValue.XAttackOrder && order.To == target) {
                    int aircraft = order.Aircraft;
                    Counter counter = Counters[aircraft];
                    // Active is saved and restored here too because Estimate returns early without
                    // restoring it when no ordnance fits.
                    int saved = counter.Active;
                    if ((counter.Mission == MissionValue.XISRMission) == (!is_attack)) {
                        attacks++;
                        damage += Estimate(ptarget, counter,
                                           ref has_collateral);
                    }
                    counter.Active = saved;
                }
            }
        }
        /// <summary>
        /// Picks ordnance for the target, returns 0 if none fits, then gathers size, status and
        /// hardness for the target kind and passes them to the lower-level Estimate. Radar and AAA
        /// sites take their sizes from the parameters and count as soft, non-area and without
        /// collateral.
        /// </summary>
        public int Estimate(PTarget ptarget, Counter counter, 
                            ref bool has_collateral)
        {
            int target_index = ptarget.Target;
            IndexValue index = ptarget.Index;
            int saved = counter.Active;
            if (!SelectShotOrdnance(counter, target_index, index))
                return 0;

            double size = 0;
            int status = 0;
            bool is_hard = false, is_area = false, hit_collateral = false;

            switch (index) {
            case IndexValue.XSMSiteIndex:
                SMSite sm_site = SMSites[target_index];
                size = sm_site.Size;
                status = sm_site.Status;
                is_hard = sm_site.HasFlag(SMSite.XSMIsHard);
                is_area = false;
                hit_collateral = false;
                break;
            case IndexValue.XRadarSiteIndex:
                RadarSite radar_site = RadarSites[target_index];
                size = _pdata.RadarSiteSize;
                status = radar_site.Status;
                break;
            case IndexValue.XAirBaseIndex:
                AirBase air_base = AirBases[target_index];
                size = _pdata.AirBaseSize;
                status = air_base.Status();
                is_hard = air_base.HasFlag(AirBase.XBaseIsHard);
                is_area = false;
                hit_collateral = false;
                break;
            case IndexValue.XCommandNodeIndex:
                CommandNode command_node = CommandNodes[target_index];
                size = _pdata.CommandNodeSize;
                status = command_node.Status;
                is_hard = command_node.HasFlag(CommandNode.XNodeIsHard);
                is_area = false;
                hit_collateral = (command_node.Collateral == 0) ? false : true;
                break;
            case IndexValue.XGroundIndex:
                Target target = Targets[target_index];
                size = target.Size;
                status = target.Status;
                is_hard = target.HasFlag(Target.XTargetIsHard);
                is_area = target.HasFlag(Target.XTargetIsArea);
                hit_collateral = (target.Collateral == 0) ? false : true;
                break;
            case IndexValue.XAAASiteIndex:
                AAASite aaa_site = AAASites[target_index];
                size = _pdata.AAASiteSize;
                status = aaa_site.Status;
                break;
            }

            int damage = Estimate(counter, size, status, is_hard, is_area,
                                  ref has_collateral);
            // has_collateral survives only for targets with a non-zero Collateral, which here
            // means command nodes and ground targets.
            if (!hit_collateral)
                has_collateral = false;

            counter.Active = saved;
            return damage;
        }
        /// <summary>
        /// Passes non-null placeholders so the full overload runs its last-order, ingress and
        /// egress capture, then discards them and keeps only the time.
        /// </summary>
        public Date TimeOnTarget(Counter counter)
        {
            Order last_order = new Order(OrderValue.XFlyToOrder, 0, 0, 0, 0,
                       -1, -1, 0, 0, ProfileValue.XDefaultAttack);
            GenericOrder ingress = new GenericOrder();
            GenericOrder egress = new GenericOrder();
            return TimeOnTarget(counter, ref last_order, ref ingress, ref egress);
        }
        /// <summary>
        /// Walks this counter's orders from the front, adding each leg's time, and returns Current
        /// advanced by the total. It stops after the first attack order, or at a patrol order that
        /// is the counter's last. last_order, ingress and egress are filled only when passed
        /// non-null: last_order gets the last leg walked, ingress the generic whose final order
        /// matches a walked leg, egress the latest such generic after the stop.
        /// </summary>
        public Date TimeOnTarget(Counter counter, ref Order last_order,
                                 ref GenericOrder ingress, ref GenericOrder egress)
        {
            Aircraft aircraft = counter.Unit.Base;

            double 			time = 0;
            double 			speed = counter.Speed;
            // A stopped counter is timed at cruise speed rather than its zero current speed.
            if (speed == 0)
                speed = counter.CruiseSpeed;
            int 			n = IndexOf(counter);
            Coordinate coor = Coordinate.Set(counter.Coor.X, counter.Coor.Y);

            LinkedListNode<Order> iter = Orders.First;
            for (; iter != null; iter = iter.Next) {
                Order order = iter.Value;
                if (order.Aircraft == n) {
                    if (last_order != null)
                        last_order = new Order(order);
                    if (ingress != null) {
                        GenericOrder generic = ToGenericOrder(order);
                        if (generic != null)
                            ingress = new GenericOrder(generic);
                    }

                    switch (order.Type) {
                    case OrderValue.XIncSpeedOrder:
                        speed = Counter.IncSpeed(speed, counter);
                        break;
                    case OrderValue.XDecSpeedOrder:
                        speed = Counter.DecSpeed(speed, counter);
                        break;
                    case OrderValue.XHoldOrder:
                        speed = counter.MinimumSpeed;
                        break;
                    case OrderValue.XPatrolOrder:
                        coor = order.From;
                        break;
                    }

                    // A patrol that is the counter's final order ends the walk before its leg is
                    // added, so it contributes no time.
                    if (order.Type == OrderValue.XPatrolOrder) {
                        if (NextOrder(counter, iter) == null)
                            break;
                    }

                    double dist = Coordinate.Range(coor, order.To);
                    // Speed is per hour, so a 60-unit leg at 300 takes 3600*60/300 = 720 seconds.
                    // Holds, and patrols with a Delay, use that Delay instead, and a hold's
                    // minimum speed reverts to cruise after it.
                    double seconds = 3600.0 * dist / speed;

                    if (order.Type == OrderValue.XPatrolOrder && order.Delay != 0) {
                        seconds = order.Delay;
                    }
                    else if (order.Type == OrderValue.XHoldOrder) {
                        seconds = order.Delay;
                    }

                    time += seconds;
                    coor = order.To;
                    if (order.Type == OrderValue.XHoldOrder) {
                        speed = counter.CruiseSpeed;
                    }
                    if (order.Type == OrderValue.XAttackOrder)
                        break;
                }
            }
            // iter is non-null only when the walk broke out early; a walk that ran to the end
            // leaves no egress scan.
            if (egress != null && iter != null) {
                while ((iter = iter.Next) != null) {
                    Order order = iter.Value;
                    if (order.Aircraft == n) {
                        GenericOrder generic = ToGenericOrder(order);
                        if (generic != null)
                            egress = new GenericOrder(generic);
                    }
                }
            }
            Date date = new Date(Current);
            date.Advance(time);
            return date;
        }
        /// <summary>
        /// Shifts the time on target by delta seconds through the last hold order before the first
        /// attack; a delay of 120 with delta -200 clamps to 0. With no such hold a positive delta
        /// inserts a new hold at the counter's position at the front of Orders, so it is walked
        /// first; a negative delta then does nothing.
        /// </summary>
        public void SetTimeOnTarget(Counter counter, double delta)
        {
            int n = IndexOf(counter);
            Order lt_order = null;
            foreach (Order order in Orders) {
                if (order.Aircraft == n) {
                    if (order.Type == OrderValue.XHoldOrder)
                        lt_order = order;
                    if (order.Type == OrderValue.XAttackOrder)
                        break;
                }
            }
            if (lt_order != null) {
                double delay = lt_order.Delay + delta;
                if (delay < 0)
                    delay = 0;
                lt_order.Delay = delay;
                return;
            }

            if (delta > 0) {
                Coordinate coor = Coordinate.Set(counter.Coor.X, counter.Coor.Y);
                Order lt_order_new = new Order(OrderValue.XHoldOrder, coor.X, coor.Y, 0, 0,
                                           n, 0, delta, 0, ProfileValue.XDefaultAttack);
                Orders.AddFirst(lt_order_new);
            }
        }
        /// <summary>
        /// Returns the first generic order whose final template the given order is an instance of,
        /// skipping empty generics; null if none matches.
        /// </summary>
        public GenericOrder ToGenericOrder(Order order)
        {
            foreach (GenericOrder iter in _generic) {
                List<Order> orders = iter.Orders;
                if (orders.Count != 0) {
                    Order last = orders[orders.Count - 1];
                    if (order.InstanceOf(last))
                        return iter;
                }
            }
            return null;
        }
        public uint Options
        {
            get { return _options; }
            set { _options = value; }
        }
        /// <summary>
        /// Appends the counter, then each uncrashed, hangared counter at the same spot whose next
        /// order follows the current leader; a follower becomes the leader for the next pass, and
        /// escorts of the leader are appended along the way. The loop ends on a pass where nobody
        /// follows. If several counters follow one leader, all are appended and the last one found
        /// leads the next pass.
        /// </summary>
        public void PackageList(Counter counter, List<Counter> list)
        {
            Coordinate coor = counter.Coor;
            int n = IndexOf(counter);
            list.Add(counter);
            while (true) {
                int leader = -1;
                foreach (Counter iter in Counters) {
                    if (iter.Coor == coor &&
                        iter.HasFlag(Counter.XInHangar) &&
                        !iter.HasFlag(Counter.XCrashed)) {
                        LinkedListNode<Order> order = NextOrder(iter);
                        if (order != null) {
                            Order order_value = order.Value;
                            if (order_value.Type == OrderValue.XFollowOrder &&
                                order_value.Target == n) {
                                list.Add(iter);
                                counter = iter;
                                leader = IndexOf(iter);
                            }
                            if (order_value.Type == OrderValue.XEscortOrder &&
                                order_value.Target == n) {
                                list.Add(iter);
                            }
                        }
                    }
                }
                if (leader == -1)
                    break;
                n = leader;
            }
        }
        /// <summary>
        /// Lists other hangared counters at the same coordinate that lack the tested flag bits and
        /// have no pending order.
        /// </summary>
        public void PackageAvail(Counter counter, List<Counter> list)
        {
            Coordinate coor = counter.Coor;
            foreach (Counter iter in Counters) {
                if (iter != counter && iter.Coor == coor &&
                    iter.HasFlag(Counter.XInHangar) &&
                    !iter.HasFlag(10u)) {
                    LinkedListNode<Order> order = NextOrder(iter);
                    if (order == null)
                        list.Add(iter);
                }
            }
        }
        /// <summary>
        /// Checks the object at to in the same kind order as FindPTarget and reports whether its
        /// status is 0; when nothing is found it returns false.
        /// </summary>
        public bool TargetDestroyed(Coordinate to)
        {
            double max_distance = 0.001;
            Target target = FindTarget(to, ref max_distance, false);
            if (target != null)
                return target.Status == 0;

            AirBase air_base = FindAirBase(to, ref max_distance);
            if (air_base != null)
                return air_base.Status() == 0;

            SMSite sm_site = FindSMSite(to, ref max_distance, false);
            if (sm_site != null)
                return sm_site.Status == 0;

            RadarSite radar_site = FindRadarSite(to, ref max_distance, false);
            if (radar_site != null)
                return radar_site.Status == 0;

            AAASite aaa_site = FindAAASite(to, ref max_distance, false);
            if (aaa_site != null)
                return aaa_site.Status == 0;

            CommandNode command_node = FindCommandNode(to, ref max_distance, false);
            return command_node != null ? command_node.Status == 0 : false;
        }
        public static List<Aircraft> Aircrafts {get {return _aircrafts;}}
        public static List<Ordnance> Ordnances {get {return _ordnances;}}
        ////////////////////////////////////////////////////////////////////////
        // Private
        ////////////////////////////////////////////////////////////////////////
        private void ToSpotted(Counter counter, bool is_iff = true)
        {
            // Clearing the not-IFF flag is optional, so a counter can be spotted without being
            // identified.
            counter.AddFlag(Counter.XIsSpotted);
            if (is_iff)
                counter.DelXFlag(Counter.XXNotIFF);
        }
        /// <summary>
        /// Marks spotted and clears the not-IFF flag only when range lies within the opposing
        /// side's IFF percentage of the band beyond Visibility: Visibility 10, max_range 50 and IFF
        /// 50 give a limit of 20, so range 25, being 15 beyond, clears it.
        /// </summary>
        private void ToSpotted(Counter counter, double max_range, double range)
        {
            SideValue other = Misc.OtherSide(counter.Unit.Side);
            counter.AddFlag(Counter.XIsSpotted);
            double db = max_range - Visibility;
            if (range - Visibility <= _pdata.IFF[(int)other] * db / 100)
                counter.DelXFlag(Counter.XXNotIFF);
        }
        /// <summary>
        /// Spreads spotting updates over successive calls: update is 1/delta truncated, at least 1,
        /// and only every update-th counter, offset by _iterator, is refreshed. With delta 0.25 and
        /// _iterator 6 the count starts at 2, so counters 2, 6, 10 and so on update; four
        /// consecutive _iterator values visit each counter once. A delta of 1 or more updates all.
        /// </summary>
        private void AllCounterUpdate(double delta)
        {
            int update = (int)(1.0 / delta);
            if (update == 0)
                update = 1;
            int iterator = _iterator % update;
            foreach (Counter counter in _counters) {
                if (iterator++ % update == 0)
                    AllSpottedUpdate(counter);
            }
        }
        /// <summary>
        /// Same staggering as AllCounterUpdate, applied to SM sites.
        /// </summary>
        private void AllSMUpdate(double delta)
        {
            int update = (int)(1.0 / delta);
            if (update == 0)
                update = 1;
            int iterator = _iterator % update;
            foreach (SMSite sm_site in _sm_sites) {
                if (iterator++ % update == 0)
                    AllSpottedUpdate(sm_site);
            }
        }
        /// <summary>
        /// Same staggering as AllCounterUpdate, applied to ground targets.
        /// </summary>
        private void AllTargetUpdate(double delta)
        {
            int update = (int)(1.0 / delta);
            if (update == 0)
                update = 1;
            int iterator = _iterator % update;
            foreach (Target target in _targets) {
                if (iterator++ % update == 0)
                    AllSpottedUpdate(target);
            }
        }
	}
}
