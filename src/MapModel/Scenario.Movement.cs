/*
 * Advances the scenario one time step at a time and loads its order-of-battle and performance
 * data. Shots in _shots fly toward their target coordinates and are resolved, dropped or kept, and
 * clouds drift with the wind. Counters act on their first order, which may be an attack, landing,
 * escort, follow or free move. Intercept orders are not moved in the per-counter pass:
 * AddIntercept queues the interceptors in the pushed list, and the list-taking AircraftUpdate
 * overload later moves them toward their targets. Crashes, the per-side airborne UAV counts in
 * _airborne_uav, landings, rescues and cargo pickups update shared counters, orders and scores,
 * and two helpers compose the text reports for shots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MapModel
{
  public partial class Scenario : Map
  {
    /// <summary>
    /// Opens the order-of-battle file under the Oob folder and fills _oob, also passing _aircrafts;
    /// returns false if the file cannot be opened or the read fails.
    /// </summary>
    bool ReadOB()
    {
      string file_name = "Oob/" + _oob_file;
      using StreamReader stream = _file_open(file_name);
      if (stream == null)
        return false;
      if (!_oob.Read(stream, _aircrafts))
        return false;
      return true;
    }

    /// <summary>
    /// Reads the performance data from the Pdt folder into _pdata. Only after a successful read are
    /// its three values copied into the Misc statics, so a failed read leaves Misc as it was.
    /// </summary>
    bool ReadPdt()
    {
      string file_name = "Pdt/" + _pdt_file;
      using StreamReader stream = _file_open(file_name);
      if (stream == null)
        return false;
      if (!_pdata.Read(stream))
        return false;
      Misc.XLowFlyingFuel = _pdata.LowFlyingFuel;
      Misc.XMachSpeed = _pdata.MachSpeed;
      Misc.XExtStealth = _pdata.ExtStealth;
      return true;
    }

    /// <summary>
    /// Shots whose update returns false are collected first and deleted after the loop, because
    /// removing them from _shots during the foreach would break the enumeration.
    /// </summary>
    void ShotUpdate(double delta, List<Shot> hits, List<Crashed> crashed)
    {
      List<Shot> remove = new List<Shot>();
      foreach (Shot shot in _shots) {
        if (!ShotUpdate(shot, delta, hits, crashed))
          remove.Add(shot);
      }
      ShotDelete(remove);
    }

    void ShotDelete(List<Shot> remove)
    {
      foreach (Shot shot in remove) {
        ShotDelete(shot);
      }
    }

    /// <summary>
    /// Removes one shot and re-points shots that target other shots. Targets above the removed
    /// index shift down by one, and targets equal to it become -1. For example, removing index 2
    /// turns a target of 5 into 4 and a target of 2 into -1. The index is looked up before RemoveAt
    /// so it still matches the list being repaired.
    /// </summary>
    void ShotDelete(Shot shot)
    {
      int index = IndexOf(shot);
      for (int jj = 0; jj < _shots.Count; ++jj) {
        Shot xshot = _shots[jj];
        if (xshot.TargetIndex == IndexValue.XShotIndex) {
          if (xshot.Target > index)
            --xshot.Target;
          else if (xshot.Target == index)
            xshot.Target = -1;
        }
      }
      _shots.RemoveAt(index);
    }

    /// <summary>
    /// Returns true to keep the shot for the next step and false to have it deleted. Some false
    /// paths resolve the shot first; others drop it silently.
    /// </summary>
    bool ShotUpdate(Shot shot, double delta, List<Shot> hits, List<Crashed> crashed)
    {
      double x = shot.Coor.X;
      double y = shot.Coor.Y;
      Ordnance ordnance = shot.Weapon;
      // A shot with Number zero is dropped without being resolved.
      if (shot.Number == 0)
        return false;
      // Shots with no ordnance, AAA and IR SAM shots do not fly; they are resolved at once.
      if (ordnance == null || ordnance.IsAAA() || ordnance.IsIRSAM()) {
        ResolveShot(shot, hits, crashed);
        return false;
      }
      if (ordnance.HasFlag(Ordnance.XIsDrone)) {
        ResolveDrone(shot);
        return false;
      }
      // Sonobuoys stay in the list unchanged on every step.
      if (ordnance.HasFlag(Ordnance.XSonobuoy))
        return true;
      Coordinate target_coor;
      if (GetTargetCoor(shot, out target_coor) == false)
        return false;
      shot.TargetCoor = target_coor;
      // The range test comes before this step's advance, so a shot that passes MaxRange is dropped
      // on the following step.
      if (shot.Range > shot.MaxRange) {
        return false;
      }
      // Speed is scaled by delta / 3600. With Speed 1800 and delta 10, dist is 5.
      double dist = shot.Speed * delta / 3600;
      shot.Range += dist;

      double delta_x = target_coor.X - x;
      double delta_y = target_coor.Y - y;

      double target_dist = Coordinate.Range(target_coor, shot.Coor);
      // Directed energy covers the whole remaining distance in one step. Range is set to that
      // distance, so the hit test below always succeeds.
      if (Ordnance.IsDirectedEnergy(ordnance)) {
        dist = target_dist;
        shot.Range = dist;
      }
      // A step that reaches or overshoots the target snaps the shot onto the target and resolves
      // it.
      if (target_dist <= dist) {
        x = target_coor.X;
        y = target_coor.Y;
        shot.Coor = Coordinate.Set(x, y);
	ResolveShot(shot, hits, crashed);
        return false;
      }
      // Moves dist along the straight line to the target. For example, from (0,0) toward (30,40),
      // target_dist is 50, and a dist of 5 gives (3,4).
      x += (delta_x * dist) / target_dist;
      y += (delta_y * dist) / target_dist;
      // A shot that would leave the map is dropped unresolved before its position is stored.
      if (x < 0 || y < 0 || x > Width || y > Height)
        return false;
      shot.Coor = Coordinate.Set(x, y);
      if (!HasLock(shot))
        return false;
      return true;
    }

    /// <summary>
    /// Picks the lock test by ordnance type. Null ordnance and any type not listed keep their lock.
    /// </summary>
    bool HasLock(Shot shot)
    {
      Ordnance ordnance = shot.Weapon;
      if (ordnance == null)
	return true;
      switch (ordnance.Type) {
      case OrdnanceValue.XAirToAir:
        return AirToAirLock(shot);
      case OrdnanceValue.XAirToGround:
        return AirToGroundLock(shot);
      case OrdnanceValue.XSurfToAir:
        return SurfToAirLock(shot);
      }
      return true;
    }

    /// <summary>
    /// Anti-radiation missiles need the target's radar to still cover the shot's position.
    /// Semi-active missiles need the shooter to still hold the target on radar; the decibel value
    /// returned through ref is discarded. Other air-to-air missiles keep their lock. An exception,
    /// such as a bad counter index, counts as a lost lock.
    /// </summary>
    bool AirToAirLock(Shot shot)
    {
      int shooter = shot.Shooter;
      int target = shot.Target;
      Ordnance ordnance = shot.Weapon;
      try {
        Counter gun = _counters[shooter];
        Counter tar = _counters[target];
        if (ordnance.HasFlag(Ordnance.XAntiRadiation))
          return Counter.InRadar(tar, shot.Coor);
        double dummy_db = 0;
        if (ordnance.HasFlag(Ordnance.XSemiActive))
          return CanRadar(gun, tar, ref dummy_db);
        return true;
      } catch {
      }
      return false;
    }

    /// <summary>
    /// Optical air-to-ground weapons need the shooter to see the target point. Losing the target
    /// coordinate, or any exception, counts as a lost lock.
    /// </summary>
    bool AirToGroundLock(Shot shot)
    {
      int shooter = shot.Shooter;
      Ordnance ordnance = shot.Weapon;
      try {
        Counter gun = _counters[shooter];
        Coordinate target_coor;
        if (GetTargetCoor(shot, out target_coor) == false)
          return false;
        if (ordnance.HasFlag(Ordnance.XOptical))
          return CanSeePoint(gun, target_coor);
        return true;
      } catch {
      }
      return false;
    }

    /// <summary>
    /// Surface-to-air shots never lose lock here.
    /// </summary>
    bool SurfToAirLock(Shot shot)
    {
      return true;
    }

    void InitClouds()
    {
      // _coverage is scaled by 10000, so 2500 gives a coverage of 0.25. Zero coverage creates no
      // clouds.
      double coverage = _coverage / 10000.0;
      if (coverage != 0) {
        double min_x = 0;
        double max_x = Width;
        double min_y = 0;
        double max_y = Height;
        double size = IScale(Cloud.CloudSize());
        // The clump direction is the wind direction plus 90 degrees, in radians. The velocity
        // grows by one tenth of the wind speed, so a wind of 20 gives 3.
        double rad_direction = (_wind.Direction + 90) * Math.PI / 180;
        double velocity = 1.0 + _wind.Speed / 10;
        Coordinate min = new Coordinate(min_x, min_y);
        Coordinate max = new Coordinate(max_x, max_y);
        Clumping clumps = new Clumping(min, max, coverage, size, 0.9, rad_direction, velocity);
        // One cloud of the scaled size is created at each coordinate the Clumping sequence yields
        // over the whole map.
        foreach (Coordinate coor in clumps) {
          Cloud cloud = new Cloud(coor, size);
          _clouds.Add(cloud);
        }
      }
    }

    /// <summary>
    /// Moves every cloud by the wind distance for delta, using the same /3600 scaling as shots. The
    /// x offset is -sin and the y offset +cos of the direction, so a direction of 90 moves clouds
    /// by -distance in x and about 0 in y. Clouds are not kept on the map.
    /// </summary>
    void CloudUpdate(double delta)
    {
      double distance = _wind.Speed * delta / 3600;
      double delta_x = -distance * Math.Sin(_wind.Direction * Math.PI / 180);
      double delta_y = distance * Math.Cos(_wind.Direction * Math.PI / 180);
      foreach (Cloud cloud in _clouds) {
	double x = cloud.Coor.X + delta_x;
	double y = cloud.Coor.Y + delta_y;
	cloud.Coor = Coordinate.Set(x, y);
      }      
    }

    void NewShot(Shot shot)
    {
      // Appending leaves the indexes of existing shots unchanged, so shots that target other shots
      // stay valid.
      _shots.Add(shot);
    }

    /// <summary>
    /// Returns true when counter would fire on target. A different side always does. On the same
    /// side, fire is possible only when one of the two has a C3 failure, they report to different
    /// superiors, the counter cannot see the target and it has an active weapon. Units without a
    /// superior then fire. Units under different top-level commands fire. Units under the same top
    /// command fire only within half the weapon's MaxRange: with MaxRange 20, at a range of 10 or
    /// less.
    /// </summary>
    bool FriendlyFire(Counter counter, Counter target)
    {
      UnitItem counter_unit = counter.Unit;
      UnitItem target_unit = target.Unit;
      if (counter_unit.Side != target_unit.Side)
        return true;
      if (counter.HasXFlag(Counter.XXC3Failure) == false && target.HasXFlag(Counter.XXC3Failure) == false)
        return false;
      Item counter_staff = counter_unit.Up;
      Item target_staff = target_unit.Up;
      if (counter_staff == target_staff)
	return false;
      if (CanSee(counter, target))
	return false;
      Ordnance ordnance = counter.ActiveOrdnance();
      if (ordnance == null)
        return false;
      if (counter_staff == null || target_staff == null)
        return true;
      while (counter_staff.Up != null) {
        counter_staff = counter_staff.Up;
      }
      while (target_staff.Up != null) {
        target_staff = target_staff.Up;
      }
      if (counter_staff != target_staff)
        return true;
      double weapon_range = ordnance.MaxRange;
      return Counter.Range(counter, target) <= weapon_range / 2;
    }

    /// <summary>
    /// A site fires on a target of its own side only when the target has a C3 failure and the site
    /// cannot see it. A target on another side returns false here.
    /// </summary>
    bool FriendlyFire(SMSite sm_site, Counter target)
    {
      UnitItem target_unit = target.Unit;
      if (sm_site.Side != target_unit.Side)
        return false;
      if (target.HasXFlag(Counter.XXC3Failure) == false)
        return false;
      if (CanSee(sm_site, target))
	return false;
      return true;
    }

    /// <summary>
    /// Looks among other same-side tanker-capable counters. One whose next order is a patrol
    /// between from and to, in either direction, is returned at once. Otherwise the nearest is
    /// returned, the first found winning ties, or null if there is none.
    /// </summary>
    Counter FindValidTanker(Counter counter, Coordinate from, Coordinate to)
    {
      SideValue side = counter.Unit.Side;
      double min_dist = Double.MaxValue;
      Counter res = null;
      foreach (Counter xcounter in _counters) {
        if (xcounter == counter)
          continue;
        if (xcounter.Unit.Side != side)
          continue;
        if (xcounter.CanTanker()) {
          LinkedListNode<Order> xnode = NextOrder(xcounter, null);
          if (xnode != null) {
            Order order = xnode.Value;
            if (order.Type == OrderValue.XPatrolOrder) {
              if ((from == order.From && to == order.To) ||
                  (from == order.To && to == order.From)) {
                return xcounter;
              }
            }
          }
          double xrange =  Coordinate.Range(counter.Coor, xcounter.Coor);
          if (xrange < min_dist) {
            min_dist = xrange;
            res = xcounter;
	  }
	}
      }
      return res;
    }

    /// <summary>
    /// Switches to cruise speed and clears every order of the counter. If a landable air base lies
    /// within 0.001 of its home, it lands there. Otherwise it goes to a landable base of its side
    /// found from its position, with carrier-capable aircraft passing true as reserve. If no base
    /// is found, the counter is left without orders.
    /// </summary>
    void ReturnToBase(Counter counter)
    {
      counter.SetSpeed(counter.CruiseSpeed);
      int index = IndexOf(counter);
      ClearOrders(index);
      double range = 0.001;
      double x = counter.Base.X;
      double y = counter.Base.Y;
      AirBase base1 = FindAirBase(counter.Base, ref range);
      if (base1 != null && base1.IsLandable()) {
	Order landorder = new Order(OrderValue.XLandOrder, x, y, 0, 0, index, 0, 0, 0, ProfileValue.XDefaultAttack);
	AddOrder(landorder, true, true);
      }
      else {
	Coordinate coor = counter.Coor;
        UnitItem unit = counter.Unit;
	Aircraft aircraft = unit.Base;
	SideValue side = unit.Side;
	bool reserve = aircraft.HasFlag(Aircraft.XCarrier);
	AirBase base2 = FindLandableAirBase(side, reserve, coor, false);
	if (base2 != null) {
	  x = base2.Coor.X;
	  y = base2.Coor.Y;
	  Order landorder = new Order(OrderValue.XLandOrder, x, y, 0, 0, index, 0, 0, 0, ProfileValue.XDefaultAttack);
	  AddOrder(landorder, true, true);
	}
      }
    }

    /// <summary>
    /// Reports damage to a counter. Zero damage adds nothing. Each report after the first starts on
    /// a new line. A target whose side is not under fog of war is named in full; otherwise a
    /// generic ship, unit or flight label is used. The unit word (%, squads, vehicles or aircraft)
    /// follows the target's type. The cause is the ordnance notation, strafing for surface targets,
    /// or dogfight. An exception ends the text wherever it occurred.
    /// </summary>
    void AirShotString(StringBuilder builder, Shot shot)
    {
      int target = shot.Target;
      int damage = shot.Damage;
      if (damage == 0)
	return;
      Ordnance ordnance = shot.Weapon;
      try {
        Counter counter = _counters[target];
	if (builder.Length != 0)
	  builder.Append("\n");
        UnitItem unit = counter.Unit;
	SideValue side = unit.Side;
	Aircraft aircraft = unit.Base;
	if (IsFOW(side) == false) {
	  builder.Append(_oob.SideString(side));
	  builder.Append(' ');
	  builder.Append(counter.Desc());
	  builder.Append(" (");
	  builder.Append(aircraft.Notation);
	  builder.Append(")");
        }
	else if (Counter.IsShip(counter)) {
          builder.Append(MsgEnemyShips);
        }
	else if (Counter.IsLand(counter)) {
          builder.Append(MsgEnemyUnits);
        }
        else {
          builder.Append(MsgEnemyFlight);
        }
        builder.Append(' ');
        builder.Append(MsgLost);
        builder.Append(damage);
	if (aircraft.IsShip()) {
          builder.Append("%");
          builder.Append(MsgTo);
        }
	else if (aircraft.IsLand() && aircraft.Class == AircraftClass.XFoot) {
	  builder.Append(MsgSquads);
          builder.Append(MsgTo);
	}
	else if (aircraft.IsLand()) {
	  builder.Append(MsgVehicles);
          builder.Append(MsgTo);
	}
        else {
          builder.Append(MsgAircraft);
          builder.Append(MsgTo);
        }
	if (ordnance != null) {
	  builder.Append(ordnance.Notation);
	}
	else if (Counter.IsSurface(counter)) {
          builder.Append(MsgStrafing);
        }
	else {
          builder.Append(MsgDogfight);
        }
      }
      catch {
      }
    }

    /// <summary>
    /// Reports a ground attack. Only shots aimed at another shot skip zero damage, so other ground
    /// shots can report 0%. Cyber and recon shots write a single message. Cargo loads report a
    /// gain. Otherwise the text gives the loss, at most one of runway, ramp or buildings, any of
    /// the AAA, GPS and radar extras, and EM damage in preference to EM pulse. For example, 30% on
    /// a runway with AAA suppressed reads MsgLost, 30, %, MsgRunway, MsgAndAAA, MsgTo and the
    /// notation.
    /// </summary>
    void GroundShotString(StringBuilder builder, Shot shot)
    {
      int damage = shot.Damage;
      if (shot.TargetIndex == IndexValue.XShotIndex && damage == 0)
	return;
      Ordnance ordnance = shot.Weapon;
      if (shot.HasFlag(Shot.XShotCyber)) {
	builder.Append(MsgCyberAttack);
	return;
      }
      if (shot.HasFlag(Shot.XShotRecon)) {
        builder.Append(MsgRecon);
        return;
      }
      if (ordnance != null && ordnance.Type == OrdnanceValue.XCargoLoad) {
	builder.Append(MsgGained);
        builder.Append(damage);
        builder.Append("%");
        return;
      }
      builder.Append(MsgLost);
      builder.Append(damage);
      builder.Append("%");
      if (shot.HasFlag(Shot.XShotRunway)) {
        builder.Append(MsgRunway);
      }
      else if (shot.HasFlag(Shot.XShotRamp)) {
              builder.Append(MsgRamp);
      }
      else if (shot.HasFlag(Shot.XShotBuildings)) {
        builder.Append(MsgBuildings);
      }
      if (shot.HasFlag(Shot.XShotAAASuppressed)) {
        builder.Append(MsgAndAAA);
      }
      if (shot.HasFlag(Shot.XShotGPSJammer)) {
        builder.Append(MsgAndGPS);
      }
      if (shot.HasFlag(Shot.XShotSMRadar)) {
         builder.Append(MsgAndRadar);
      }
      if (shot.HasFlag(Shot.XShotEMDamage)) {
        builder.Append(MsgEMDamage);
      }
      else if (ordnance != null && ordnance.HasFlag(Ordnance.XEMPulse)) {
         builder.Append(MsgEMPulse);
      }
      builder.Append(MsgTo);
      if (ordnance != null) {
	builder.Append(ordnance.Notation);
      }
      else {
	builder.Append(MsgStrafing);
      }
      if (shot.Collateral != 0) {
	builder.Append(MsgCollateral);
      }
    }

    /// <summary>
    /// Snaps coor to the known flight nearest to point, no farther than min_distance from it, and
    /// narrows min_distance to that distance. With &lt;=, a later equal-range counter replaces an
    /// earlier one.
    /// </summary>
    void QuantumCounter(Coordinate point, ref Coordinate coor, ref double min_distance)
    {
      foreach (Counter counter in _counters) {
        if (KnownFlight(counter)) {
          double dist = Coordinate.Range(counter.Coor, point);
	  if (dist <= min_distance) {
            min_distance = dist;
            coor = counter.Coor;	
	  }
	}
      }
    }

    /// <summary>
    /// Same snapping as QuantumCounter, over visible air bases. Because min_distance only shrinks,
    /// calling these methods in turn with the same variables leaves coor on the closest candidate
    /// among all of them.
    /// </summary>
    void QuantumAirBase(Coordinate point, ref Coordinate coor, ref double min_distance)
    {
      foreach (AirBase air_base in _air_bases) {
        if (VisibleAirBase(air_base)) {
          double dist = Coordinate.Range(air_base.Coor, point);
	  if (dist <= min_distance) {
            min_distance = dist;
            coor = air_base.Coor;	
	  }
	}
      }
    }

    /// <summary>
    /// Same snapping over visible SM sites.
    /// </summary>
    void QuantumSMSite(Coordinate point, ref Coordinate coor, ref double min_distance)
    {
      foreach (SMSite sm_site in _sm_sites) {
        if (VisibleSM(sm_site)) {
          double dist = Coordinate.Range(sm_site.Coor, point);
	  if (dist <= min_distance) {
            min_distance = dist;
            coor = sm_site.Coor;	
	  }
	}
      }
    }

    /// <summary>
    /// Every target with a non-zero AppearStart is flagged as not there; others are left untouched,
    /// with no flag cleared.
    /// </summary>
    void TargetHide()
    {
      foreach (Target target in _targets) {
        if (target.AppearStart != 0)
          target.AddFlag(Target.XTargetNotThere);
      }
    }

    void SMSiteHide()
    {
      foreach (SMSite sm_site in _sm_sites) {
        if (sm_site.AppearStart != 0)
          sm_site.AddFlag(SMSite.XSMNotThere);
      }
    }

    /// <summary>
    /// A tasking order is made only when the counter has the tasking flag, is not under other
    /// control and is not replenishing.
    /// </summary>
    void TaskingUpdate(Counter counter)
    {
      if (counter.HasXFlag(Counter.XXHasTasking) == false)
	return;
      if (OtherControl(counter))
	return;
      if (counter.Replenishing())
	return;
      MakeTaskingOrder(counter);
    }

    /// <summary>
    /// When no tasking is found, the flag is removed so later steps skip this work. Otherwise the
    /// counter is given a fly-to order to an interior point of its tasking area.
    /// </summary>
    void MakeTaskingOrder(Counter counter)
    {
      int index = IndexOf(counter);
      int tindex = TaskingOf(index);
      if (tindex == -1) {
        counter.DelXFlag(Counter.XXHasTasking);
        return;
      }
      Coordinate coor = _tasking[tindex].Interior();
      Order fly = new Order(OrderValue.XFlyToOrder, coor.X, coor.Y, 0, 0, index, 0, 0, 0, ProfileValue.XDefaultAttack);
      AddOrder(fly, false, true);
    }

    void AircraftUpdate(double delta, List<Crashed> crashed, List<Shot> shots, LinkedList<Counter> pushed)
    {
      foreach (Counter counter in _counters) {
        AircraftUpdate(counter, delta, crashed, shots, pushed);
      }
    }

    void AirBaseUpdate(double delta)
    {
      // The base update interval is the base size divided by time compression, so 60 over 4 gives
      // 15.
      double repeat_size = _pdata.AirBaseSize / _pdata.TimeCompression;
      foreach (AirBase air_base in _air_bases) {
        air_base.Update(delta, repeat_size);
      }
    }

    /// <summary>
    /// Moves the interceptors queued by AddIntercept, each by its first order, then clamps them to
    /// the map and runs the bingo, winchester and chaff checks.
    /// </summary>
    void AircraftUpdate(LinkedList<Counter> pushed, double delta, List<Crashed> crashed)
    {
      foreach (Counter counter in pushed) {
	LinkedListNode<Order> xnode = NextOrder(counter, null);
	if (xnode != null) {
          InterceptUpdate(counter, delta, xnode, crashed);
	}
        BoundMap(counter);
        CheckBingo(counter);
        CheckWinchester(counter);
        CheckChaff(counter);
      }
    }

    /// <summary>
    /// When the target is not interceptable, the order is removed and the counter moves freely; in
    /// a hangar, it stops and leaves the runway first. Otherwise the order's destination follows
    /// the target and the counter steers to it. On a surface target, arrival ends the order. On an
    /// air target, the counter joins formation: a same-side pair matches speeds, the counter copies
    /// the target's heading and picks an altitude, then refuelling is checked.
    /// </summary>
    void InterceptUpdate(Counter counter, double delta, LinkedListNode<Order> node, List<Crashed> crashed)
    {
      UnitItem unit = counter.Unit;
      Aircraft aircraft = unit.Base;
      SideValue side = unit.Side;
      bool is_airborne_uav = Counter.IsAirborneUAV(counter);
      Order order = node.Value;
      try {
        Counter target = _counters[order.Target];
        UnitItem tar_unit = target.Unit;
        if (target.Interceptable(side) == false) {
          _orders.Remove(node);
          if (counter.HasFlag(Counter.XInHangar)) {
            counter.SetSpeed(0);
            counter.DelFlag(Counter.XOnRunway);
          }
          if (CanMove(counter) && counter.Update(delta) == false)
            ToCrash(counter, crashed);
        }
        else {
          order.To = target.Coor;
          if (CanMove(counter)) {
            if (counter.Speed == 0)
              counter.SetSpeed(counter.CruiseSpeed);

            counter.SetHeading(target.Coor);
            if (counter.Update(delta, target.Coor) == false)
              ToCrash(counter, crashed);
            else if (counter.Coor == target.Coor) {
	      if (Counter.IsSurface(target)) {
	        _orders.Remove(node);
	      }
	      else {
                if (tar_unit.Side == unit.Side) {
                  // The faster one is set just above or below the other. A target at 400 with a
                  // counter maximum of 500 gives the counter 400.5; a target at 600 is slowed to
                  // the counter's speed minus 0.5.
                  if (target.Speed <= counter.MaximumSpeed)
                    counter.SetSpeed(target.Speed + 0.5);
                  else
                    target.SetSpeed(counter.Speed - 0.5);
                }
                counter.Direction = target.Direction;
                if (target.FlyingLOW()) {
                  counter.LowAltitude();
                }
                else if (target.FlyingHigh()) {
                  counter.HighAltitude();
                }
                else if (aircraft.HasFlag(Aircraft.XHighCeiling)) {
                  counter.LowAltitude();
                }
                else {
                  counter.HighAltitude();
                }
                CheckRefuel(counter, target, delta, node);
	      }
            }
	    else if (counter.Speed < counter.CruiseSpeed && tar_unit.Side != unit.Side) {
              counter.SetSpeed(counter.CruiseSpeed);
	    }
	    else if (tar_unit.Side == unit.Side && target.CanTanker() && counter.Speed < target.Speed && counter.Speed < counter.CruiseSpeed) {
              counter.SetSpeed(counter.CruiseSpeed);
	    }
          }
        }
      }
      catch {
        // A bad target index or any other exception makes the counter move freely for this step.
        if (CanMove(counter) && counter.Update(delta) == false)
          ToCrash(counter, crashed);
      }
      // Compares the UAV's airborne state before and after the step to adjust the side's count,
      // never taking it below zero.
      bool update_airborne_uav = Counter.IsAirborneUAV(counter);
      // A drone that crashed was already taken off the count by ToCrash.
      if (update_airborne_uav && !is_airborne_uav) {
        _airborne_uav[(int)side]++;
      }
      else if (!update_airborne_uav && is_airborne_uav && !counter.HasFlag(Counter.XCrashed) && _airborne_uav[(int)side] > 0) {
        _airborne_uav[(int)side]--;
      }
    }

    /// <summary>
    /// Clamps the counter's position to the range 0 to Width and 0 to Height. Satellites that cross
    /// an edge are also flagged off-map, but they are still clamped. Coor is written only when a
    /// value changed.
    /// </summary>
    void BoundMap(Counter counter)
    {
      Aircraft aircraft = counter.Unit.Base;
      double x = counter.Coor.X;
      double y = counter.Coor.Y;
      bool bounded = false;
      if (x < 0) {
        if (aircraft.IsSatellite())
	  counter.AddFlag(Counter.XOffMap);
	x = 0;
	bounded = true;
      }
      if (y < 0) {
        if (aircraft.IsSatellite())
	  counter.AddFlag(Counter.XOffMap);
	y = 0;
	bounded = true;
      }
      if (x > Width) {
        if (aircraft.IsSatellite())
	  counter.AddFlag(Counter.XOffMap);
	x = Width;
	bounded = true;
      }
      if (y > Height) {
        if (aircraft.IsSatellite())
	  counter.AddFlag(Counter.XOffMap);
	y = Height;
	bounded = true;
      }
      if (bounded) {
	counter.Coor = Coordinate.Set(x, y);
      }
    }

    void AircraftUpdate(Counter counter, double delta, List<Crashed> crashed, List<Shot> shots, LinkedList<Counter> pushed)
    {
      SideValue side = counter.Unit.Side;
      // These flag bits are cleared at the start of every step, before the order update.
      counter.DelFlag(0x10200u);
      bool is_airborne_uav = Counter.IsAirborneUAV(counter);
      // The pre-move position lets UpdateCounterPosition move orders and parked aircraft tied to
      // where the counter was.
      Coordinate old_coor = counter.Coor;
      LinkedListNode<Order> node = NextOrder(counter, null);
      if (node != null) {
        OrderUpdate(counter, delta, node, crashed, shots, pushed);
      }
      else if (counter.Update(delta) == false) {
        ToCrash(counter, crashed);
      }
      counter.UpdateTakeOff(delta);
      BoundMap(counter);
      UpdateCounterPosition(counter, old_coor);
      CheckBingo(counter);
      CheckWinchester(counter);
      CheckRefuel(counter, delta);
      CheckRearm(counter, delta);
      CheckChaff(counter);
      // Tasking is considered only when the counter had no order at the start of this step; the
      // new order acts from the next step.
      if (node == null)
        TaskingUpdate(counter);
      bool update_airborne_uav = Counter.IsAirborneUAV(counter);
      // A drone that crashed was already taken off the count by ToCrash.
      if (update_airborne_uav && !is_airborne_uav) {
        _airborne_uav[(int)side]++;
      }
      else if (!update_airborne_uav && is_airborne_uav && !counter.HasFlag(Counter.XCrashed) && _airborne_uav[(int)side] > 0) {
        _airborne_uav[(int)side]--;
      }
    }

    /// <summary>
    /// Used when a move fails: the counter's full Number goes to ToDrop, and the crash is recorded
    /// as a fuel loss.
    /// </summary>
    void ToCrash(Counter counter, List<Crashed> crashed)
    {
      ToDrop(counter, counter.Number, false);
      ToCrash(counter, LossValue.XFuelLoss, crashed);
    }

    /// <summary>
    /// Marks the crash, reports it in crashed and books losses for the counter's current Number.
    /// </summary>
    void ToCrash(Counter counter, LossValue loss_type, List<Crashed> crashed)
    {
      ToCrash(counter);
      crashed.Add(new Crashed(counter, loss_type));
      AircraftLosses(counter, counter.Number, loss_type);
    }

    void ToCrash(Counter counter)
    {
      SideValue side = counter.Unit.Side;
      // The airborne UAV count is taken down before SetCrashed changes the counter, so the check
      // sees its pre-crash state.
      if (Counter.IsAirborneUAV(counter) && _airborne_uav[(int)side] > 0) {
        _airborne_uav[(int)side]--;
      }
      counter.SetCrashed();
      // A crashed counter gives up its tasking and all its orders.
      if (counter.HasXFlag(Counter.XXHasTasking))
        DelTasking(counter);
      int index = IndexOf(counter);
      ClearOrders(index);
    }

    /// <summary>
    /// Land units and ships re-aim attack and cyber orders at their new position. Ships also carry
    /// along their parked aircraft and home bases. Other counters change nothing here.
    /// </summary>
    void UpdateCounterPosition(Counter counter, Coordinate old_coor)
    {
      Aircraft aircraft = counter.Unit.Base;
      if (aircraft.IsLand()) {
	UpdateAttackOrders(old_coor, counter.Coor);
	UpdateCyberOrders(old_coor, counter.Coor);
	return;
      }
      if (aircraft.IsShip()) {
	UpdateAttackOrders(old_coor, counter.Coor);
	UpdateCyberOrders(old_coor, counter.Coor);
        UpdateHangar(old_coor, counter.Coor);
	return;
      }
    }

    /// <summary>
    /// Counters with any of these flags within 0.001 of the old position move with it. Separately,
    /// any counter whose home Base is within 0.001 is rehomed, whatever its flags.
    /// </summary>
    void UpdateHangar(Coordinate coor, Coordinate new_coor)
    {
      foreach (Counter counter in Counters) {
	if (counter.HasFlag(0x14u)) {
	  if (Coordinate.Range(counter.Coor, coor) <= 0.001) {
	    counter.Coor = new_coor;
	  }
	}
	if (Coordinate.Range(counter.Base, coor) <= 0.001) {
	  counter.Base = new_coor;
	}
      }
    }

    /// <summary>
    /// Dispatches on the order type. Intercepts are only queued in pushed here, and is_following
    /// reaches only attack updates.
    /// </summary>
    void OrderUpdate(Counter counter, double delta, LinkedListNode<Order> node, List<Crashed> crashed,
			 List<Shot> shots, LinkedList<Counter> pushed, bool is_following = false)
    {
      Order order  = node.Value;
      switch (order.Type) {
        case OrderValue.XAttackOrder:
          AttackUpdate(counter, delta, node, crashed, shots, is_following);
          break;
        case OrderValue.XInterceptOrder:
          AddIntercept(pushed, order);
          break;
        case OrderValue.XLandOrder:
          LandUpdate(counter, delta, node, crashed);
          break;
        case OrderValue.XEscortOrder:
          EscortUpdate(counter, delta, node, crashed);
          break;
        case OrderValue.XFollowOrder:
          FollowUpdate(counter, delta, node, crashed, shots, pushed);
          break;
        default:
          OtherUpdate(counter, delta, node, crashed);
          break;
      }
    }

    /// <summary>
    /// Removes the order when the target has crashed, or when the target has any of these flags and
    /// the counter has none. A non-interceptable target ends the order as in an intercept. When
    /// both have flags 0x14, nothing moves. Otherwise speed is set: military if the target is
    /// faster than the counter's maximum or more than 10 away, minimum within 5, and the target's
    /// speed in between. The next order then moves the counter, with is_following true; with none,
    /// the counter moves freely.
    /// </summary>
    void FollowUpdate(Counter counter, double delta, LinkedListNode<Order> node, List<Crashed> crashed,
			 List<Shot> shots, LinkedList<Counter> pushed)
    {
      SideValue side = counter.Unit.Side;
      Order order  = node.Value;
      try {
        Counter target = Counters[order.Target];
	if (target.HasFlag(Counter.XCrashed) ||
	   (target.HasFlag(0x1014u) && !counter.HasFlag(0x1014u))) {
          _orders.Remove(node);
	}
	else if (target.Interceptable(side) == false && !(target.HasFlag(0x14u))) {
          _orders.Remove(node);
          if (counter.HasFlag(Counter.XInHangar)) {
            counter.SetSpeed(0);
            counter.DelFlag(Counter.XOnRunway);
          }
          if (CanMove(counter) && counter.Update(delta) == false)
            ToCrash(counter, crashed);
	}
	else if (target.HasFlag(0x14u) && counter.HasFlag(0x14u))
	  ;
	else {
	  order.To = target.Coor;
	  double target_speed = target.Speed;
	  double range = Coordinate.Range(counter.Coor, target.Coor);
	  if (target_speed > counter.MaximumSpeed || range > 10) {
	    counter.SetSpeed(counter.MilitarySpeed);
	  }
	  else if (range < 5) {
	    counter.SetSpeed(counter.MinimumSpeed);
	  }
	  else {
	    counter.SetSpeed(target_speed);
	  }
	  LinkedListNode<Order> next = NextOrder(counter, node);
	  if (next != null) {
            OrderUpdate(counter, delta, next, crashed, shots, pushed, true);
	  }
	  else if (CanMove(counter) && counter.Update(delta) == false)
            ToCrash(counter, crashed);
	}
      } catch {
        if (CanMove(counter) && counter.Update(delta) == false)
          ToCrash(counter, crashed);
      }
    }

    /// <summary>
    /// A target with flags 0x14 that the counter lacks turns the escort into a landing at the
    /// target's position. When both have them, nothing moves. Beyond 5, or with a target faster
    /// than military speed, the counter steers at military speed; close in, it copies the target's
    /// heading and speed.
    /// </summary>
    void EscortUpdate(Counter counter, double delta, LinkedListNode<Order> node, List<Crashed> crashed)
    {
      SideValue side = counter.Unit.Side;
      Order order  = node.Value;
      try {
        Counter target = Counters[order.Target];
	if (target.Interceptable(side) == false && !(target.HasFlag(0x14u))) {
          _orders.Remove(node);
          if (counter.HasFlag(Counter.XInHangar)) {
            counter.SetSpeed(0);
            counter.DelFlag(Counter.XOnRunway);
          }
          if (CanMove(counter) && counter.Update(delta) == false)
            ToCrash(counter, crashed);
	}
	else if (target.HasFlag(0x14u) && !(counter.HasFlag(0x14u))) {
	  order.To = target.Coor;
	  order.Type = OrderValue.XLandOrder;
	}
	else if (target.HasFlag(0x14u) && counter.HasFlag(0x14u))
	  ;
	else {
	  order.To = target.Coor;
          if (CanMove(counter)) {
	    double target_speed = target.Speed;
	    if (Counter.Range(counter, target) > 5 || target_speed > counter.MilitarySpeed) {
              counter.SetHeading(target.Coor);
              counter.SetSpeed(counter.MilitarySpeed);
	    }
	    else {
	      counter.Direction = target.Direction;
	      counter.SetSpeed(target_speed);	
	    }
            if (counter.Update(delta, target.Coor) == false)
              ToCrash(counter, crashed);
          }
	}
      }
      catch {
        if (CanMove(counter) && counter.Update(delta) == false)
          ToCrash(counter, crashed);
      }
    }

    /// <summary>
    /// The interceptor goes behind its target when the target is already queued, otherwise to the
    /// front. A bad index leaves it unqueued.
    /// </summary>
    void AddIntercept(LinkedList<Counter> pushed, Order order)
    {
      try {
        Counter interceptor = _counters[order.Aircraft];
        Counter bog = _counters[order.Target];
        LinkedListNode<Counter> bog_node = pushed.First;
        while (bog_node != null) {
          if (bog_node.Value == bog)
            break;
          bog_node = bog_node.Next;
        }
        if (bog_node != null) {
          pushed.AddLast(interceptor);
        }
        else {
          pushed.AddFirst(interceptor);
        }
      } catch {
      }
    }

    /// <summary>
    /// Steers to the landing point, restarting at cruise speed if stopped. On arrival, whatever
    /// lies within 0.001 of the point is tried in order: air base, then pickup target, then ship.
    /// If none is found, the order stays.
    /// </summary>
    void LandUpdate(Counter counter, double delta, LinkedListNode<Order> node, List<Crashed> crashed)
    {
      Order order = node.Value;
      counter.SetHeading(order.To);
      if (CanMove(counter)) {
        if (counter.Speed == 0)
          counter.SetSpeed(counter.CruiseSpeed);
        if (counter.Update(delta, order.To) == false) {
          ToCrash(counter, crashed);
          return;
        }
        if (counter.Coor == order.To) {
          double range = 0.001;
          AirBase air_base = FindAirBase(order.To, ref range);
          Target target = FindTarget(order.To, ref range, false);
          Counter ship = FindShip(order.To, ref range);
          if (air_base != null) {
            LandUpdate(counter, delta, node, air_base);
            return;
          }
          if (target != null) {
            LandUpdate(counter, node, target);
            return;
          }
          if (ship != null) {
            LandUpdate(counter, delta, node, ship);
            return;
          }
        }
      }
    }

    /// <summary>
    /// A successful landing parks the counter, clears bingo and these extended flags, sets its
    /// altitude flag, stops it and gives it a home if it had none. The base's TakeOff is set to the
    /// base delay times Number over 2: 4 with 3 aircraft gives 6. Crew are unloaded to the base.
    /// When the counter cannot land, it circles by turning 2 * delta per step.
    /// </summary>
    void LandUpdate(Counter counter, double delta, LinkedListNode<Order> node, AirBase air_base)
    {
      Aircraft aircraft = counter.Unit.Base;
      if (AirBase.CanTakeOffLand(air_base) && CanLand(counter, air_base)) {
        counter.AddFlag(Counter.XInHangar);
        counter.DelFlag(Counter.XBingo);
        counter.DelXFlag(0x16202u);
	if (air_base.HasFlag(AirBase.XBaseCarrier))
	  counter.AddFlag(Counter.XOnCarrier);
	if (aircraft.HasFlag(Aircraft.XHighCeiling))
          counter.AddFlag(Counter.XLowFlying);
        else
          counter.DelFlag(Counter.XLowFlying);
        counter.SetSpeed(0);
        if (Coordinate.IsValid(counter.Base) == false)
	  counter.Base = air_base.Coor;
	int number = counter.Number;
	air_base.TakeOff = (TakeOff(air_base) * number) / 2.0;
	_orders.Remove(node);
        if (counter.HasFlag(Counter.XHasCrew)) {
	  int pax = Counter.PaxOnBoard(counter);
	  LoadPax(counter, -pax, air_base);
        }
      }
      else {
       /* hold off */
        counter.Direction += 2 * delta;
      }
    }    

    /// <summary>
    /// Same landing on a ship. TakeOff grows by Number / 2 in integer division, so 3 aircraft add 1
    /// and a single aircraft adds 0. Crew aboard a ship that has crew score 100 * RescuePoints *
    /// AircraftDamage * pax: values of 2, 3 and 4 give 2400.
    /// </summary>
    void LandUpdate(Counter counter, double delta, LinkedListNode<Order> node, Counter ship)
    {
      UnitItem unit = counter.Unit;
      SideValue side = unit.Side;
      Aircraft aircraft = unit.Base;
      if (Counter.CanTakeOffLand(ship) && CanLand(counter, ship)) {
        counter.AddFlag(Counter.XInHangar);
        counter.DelFlag(Counter.XBingo);
        counter.DelXFlag(0x16202u);
	counter.AddXFlag(Counter.XXOnShip);
	if (aircraft.HasFlag(Aircraft.XHighCeiling))
          counter.AddFlag(Counter.XLowFlying);
        else
          counter.DelFlag(Counter.XLowFlying);
        counter.SetSpeed(0);
        Coordinate home = counter.Base;
        if (home.X == -1 || home.Y == -1)
	  counter.Base = ship.Coor;
	int number = counter.Number;
	ship.TakeOff += number / 2;
	_orders.Remove(node);
        if (counter.HasFlag(Counter.XHasCrew) && ship.HasFlag(Counter.XHasCrew)) {
	  int pax = Counter.PaxOnBoard(counter);
	  int score = 100 * _pdata.RescuePoints[(int)side] * _pdata.AircraftDamage[(int)side] * pax;
          counter.DelFlag(Counter.XHasCrew);
          counter.Carry = 0;
          _rescue[(int)side] += score;
        }
      }
      else {
       /* hold off */
        counter.Direction += 2 * delta;
      }
    }    

    /// <summary>
    /// The counter lands on the ground and the order ends, whether or not anything is picked up.
    /// </summary>
    void LandUpdate(Counter counter, LinkedListNode<Order> node, Target target)
    {
      Aircraft aircraft = counter.Unit.Base;
      counter.AddFlag(Counter.XOnGround);
      counter.SetSpeed(0);
      _orders.Remove(node);
      if (CanPickup(counter, target)) {
        // Load is 2 * Size * Status / Number, capped at the remaining capacity. Size 4, Status 1
        // and Number 2 give 4, and dec then rounds 4 * 2 / 2 to 4, leaving size 0 and marking the
        // target picked up. A cap of 3 gives dec 3 and leaves 1.
        double load = (2 * target.Size * target.Status) / counter.Number;
	if (counter.CargoCarry() + load > aircraft.Capacity) {
	  load = aircraft.Capacity - counter.CargoCarry();
	}
	counter.Carry += load;
	counter.AddFlag(Counter.XHasCrew);
	if (target.Asset == AssetValue.XCivilianAsset) {
	  counter.AddFlag(Counter.XHasPassengers);
	}
        int dec = (int)(((load * counter.Number) / (2 * target.Status)) + 0.5);
        int size = target.Size - dec;
        target.Size = size;
        if (target.Size <= 0) {
          target.AddFlag(Target.XTargetPickedUp);
        }
      }
    }    

    /// <summary>
    /// Pickup needs a carriable target, spare capacity, a counter that is empty or already carrying
    /// crew, the same side, none of flags 0x80008 and a non-zero Status. The non-zero Status keeps
    /// the division in LandUpdate defined.
    /// </summary>
    bool CanPickup(Counter counter, Target target)
    {
      UnitItem unit = counter.Unit;
      Aircraft aircraft = unit.Base;
      if (target.CanBeCarried() && counter.CargoCarry() < aircraft.Capacity) {
	if (counter.HasFlag(Counter.XHasCrew) || counter.Carry == 0) {
	  if (target.Side == unit.Side && !target.HasFlag(0x80008u)) {
	    return target.Status != 0;
          }
	}
      }
      return false;
    }
  }
}
