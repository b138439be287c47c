/*
 * Answers the scenario's rule queries over its collections of missile sites, radar sites, air
 * bases, command nodes, ground targets, AAA sites, counters and shots: whether something can fire,
 * attack, land or refuel, which object lies nearest a point, and the side, position, name or radar
 * status of an indexed reference. Objects are reached either directly or as an integer index
 * paired with an IndexValue that picks the collection; index lookups catch any exception and fall
 * back to false, XNoSide, Coordinate.Invalid or an empty string. The attack checks run in stages:
 * each per-object overload screens status, cyber and side rules, then hands off to the index
 * overload, which tries each current load against the per-ordnance test. The Find methods share
 * one convention: the ref distance is the search radius going in and the distance to the match
 * coming out.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace MapModel
  {
  public partial class Scenario : Map
  {
    #region Methods

    /// <summary>
    /// Checks run in a fixed order and the first failure returns false: base readiness from the
    /// one-argument overload, side, surface capability, radar for anti-radiation weapons, ASW
    /// match, the range window, and finally the swarm limits. target_side holds the site's own
    /// side, so the side check refuses a point that belongs to the firing site's own side.
    /// </summary>
    public bool	CanFire(SMSite sm_site, SideValue side, Coordinate to, bool has_radar, bool is_asw)	{
      SideValue   target_side = sm_site.Side;
      Ordnance ordnance    = sm_site.Weapon;

      if (!CanFire(sm_site)) return false;
      if (target_side == side) return false;
      if (!Ordnance.ToSurface(ordnance)) return false;
      if (ordnance.HasFlag(Ordnance.XAntiRadiation) && !has_radar) return false;
      // The ASW flag must equal is_asw exactly. An ASW weapon is refused against a non-ASW target,
      // and a non-ASW weapon is refused against an ASW target.
      if (ordnance.HasFlag(Ordnance.XASWCapable) != is_asw) return false;

      double    range = Coordinate.Range(sm_site.Coor, to);

      // Only strict comparisons reject, so a range exactly equal to MaxRange or MinRange still
      // passes.
      if (range > ordnance.MaxRange) return false;
      if (range < ordnance.MinRange) return false;

      // Swarm weapons also need the point within Visibility, the site outside cloud and the site's
      // radar working, on top of the normal range window.
      if (ordnance.HasFlag(Ordnance.XSwarm)) {
        if (range > Visibility || InCloud(sm_site.Coor) || sm_site.HasFlag(SMSite.XSMRadarOut))
          return false;
      }

      return true;
    }

    /// <summary>
    /// Decides whether a SAM site can intercept a shot in flight. A low-flying shot needs a guided
    /// interceptor. Any other shot must be surface-to-surface and needs an anti-ballistic
    /// interceptor. After that come the speed, side, horizon and range tests.
    /// </summary>
    public bool	CanFire(SMSite sm_site, Shot shot)	{

      SideValue side  = sm_site.Side;
      Ordnance sm     = sm_site.Weapon;
      Ordnance ordnance = shot.Weapon;

      if (!CanFire(sm_site)) return false;
      if (!sm_site.IsSAM()) return false;
      // A shot without a weapon cannot be assessed, so it is refused before any of its flags are
      // read.
      if (ordnance == null) return false;

      if (ordnance.HasXFlag(Ordnance.XXLowFlying)) {
        if (!sm.IsGuided()) return false;
      }
      else {
        if (!sm.HasFlag(Ordnance.XAntiBallistic)) return false;
        if (ordnance.Type != OrdnanceValue.XSurfToSurf) return false;
      }

      // An interceptor speed of 0 skips this test. Otherwise the interceptor must be strictly
      // faster: 900 against 800 passes, and 800 against 800 fails.
      if (sm.Speed != 0 && sm.Speed <= ordnance.Speed) return false;

      // A site never engages a shot fired by its own side. When the shooter index cannot be
      // resolved, GetFiringSide yields XNoSide, which passes this test unless the site's side is
      // also XNoSide.
      if (side == GetFiringSide(shot)) return false;

      double range = Coordinate.Range(sm_site.Coor, shot.Coor);

      // A low-flying shot beyond _pdata.Horizon is refused even when it lies inside the
      // interceptor's MaxRange.
      if (ordnance.HasXFlag(Ordnance.XXLowFlying) && range > _pdata.Horizon) return false;
      if (range > sm.MaxRange) return false;
      if (range < sm.MinRange) return false;

      return true;
    }

    /// <summary>
    /// Adds one rule to RefuelMatch: a tanker flagged XIsCYDIS1 cannot refuel, even when the two
    /// aircraft types are compatible.
    /// </summary>
    public bool	CanRefuel(Counter counter, Counter tanker)	{
      return RefuelMatch(counter, tanker) && !tanker.HasFlag(Counter.XIsCYDIS1);
    }

    /// <summary>
    /// Compares the receiver's aircraft type with the tanker's aircraft type. The receiver must be
    /// air-refuelable and the tanker counter must be able to act as a tanker; the equipment tests
    /// follow.
    /// </summary>
    public bool	RefuelMatch(Counter counter, Counter tanker)	{
      UnitItem unit = counter.Unit;
      UnitItem tank = tanker.Unit;

      Aircraft         aircraft = unit.Base;
      Aircraft         craft    = tank.Base;

      if (!aircraft.HasFlag(Aircraft.XAirRefuel) || !tanker.CanTanker()) return false;
      // A helicopter receiver can only take fuel from a helicopter or propeller tanker.
      if (aircraft.IsCopter() && !craft.IsCopter() && !craft.HasFlag(Aircraft.XProp)) return false;
      if (aircraft.HasFlag(Aircraft.XBoomRecep) && !craft.HasFlag(Aircraft.XBoomRecep)) return false;
      // A probe-drogue receiver is refused only when the tanker lacks the drogue flag and also has
      // a boom. A tanker with neither flag still matches.
      if (aircraft.HasFlag(Aircraft.XProbeDrogue) && !craft.HasFlag(Aircraft.XProbeDrogue) && craft.HasFlag(Aircraft.XBoomRecep))
             return false;

      return true;
    }

    /// <summary>
    /// Shots aimed at an air index are formatted by AirShotString. Every other target index,
    /// whether valid or not, goes to GroundShotString.
    /// </summary>
    public void	ShotString(StringBuilder builder, Shot shot)	{
      if (shot.TargetIndex == IndexValue.XAirIndex)
         AirShotString(builder, shot);

      else GroundShotString(builder, shot);
    }

    public bool	OverWater(Counter counter)	{
      return Area(counter.Coor) == AreaValue.XWaterArea;
    }

    /// <summary>
    /// The comparison uses &lt;=, so a later base at the same distance replaces an earlier one, and
    /// on ties the last base in _air_bases wins. When nothing lies within min_distance the result
    /// is null and min_distance is unchanged. Unlike the side-aware overload below, this one
    /// ignores side and visibility.
    /// </summary>
    public AirBase	FindAirBase(Coordinate coor, ref double min_distance)	{
      AirBase bse = null;

      foreach (AirBase air_base in _air_bases)	{
        double range = Coordinate.Range(air_base.Coor, coor);

        if (range <= min_distance)	{
          bse = air_base;
          min_distance = range;
        }
      }

      return bse;
    }

    /// <summary>
    /// Same radius convention as FindAirBase. A site outside the radius never changes min_distance.
    /// A site inside the radius is skipped unless find_all is true or VisibleSM accepts it.
    /// </summary>
    public SMSite	FindSMSite(Coordinate coor, ref double min_distance, bool find_all=false)	{
      SMSite sm_site = null;

      foreach (SMSite sm in _sm_sites)	{
        double range = Coordinate.Range(sm.Coor, coor);

        if (range <= min_distance)	{
          if (find_all || VisibleSM(sm))	{
            sm_site = sm;
            min_distance = range;
          }
        }
      }

      return sm_site;
    }

    /// <summary>
    /// Nearest radar site within min_distance. Unless find_all is true, only sites accepted by
    /// VisibleRadarSite are considered.
    /// </summary>
    public RadarSite	FindRadarSite(Coordinate coor, ref double min_distance, bool find_all=false)
      {
      RadarSite radar_site = null;

      foreach (RadarSite radar in _radar_sites)	{
        double range = Coordinate.Range(radar.Coor, coor);

        if (range <= min_distance)	{
          if (find_all || VisibleRadarSite(radar))	{
            radar_site = radar;
            min_distance = range;
          }
        }
      }

      return radar_site;
    }

    /// <summary>
    /// Nearest command node within min_distance. Unless find_all is true, only nodes accepted by
    /// VisibleCommandNode are considered.
    /// </summary>
    public CommandNode	FindCommandNode(Coordinate coor, ref double min_distance, bool find_all=false)
      {
      CommandNode command_node = null;

      foreach (CommandNode node in _command_nodes)
        {
        double range = Coordinate.Range(node.Coor, coor);

        if (range <= min_distance)
          {
          if (find_all || VisibleCommandNode(node))
            {
            command_node = node;
            min_distance = range;
            }
          }
        }

      return command_node;
    }

    /// <summary>
    /// AAA visibility is tested inline rather than through a Visible helper. A site counts when its
    /// side is not under fog of war or when it carries the spotted flag.
    /// </summary>
    public AAASite	FindAAASite(Coordinate coor, ref double min_distance, bool find_all=false)	{
      AAASite aaa_site = null;

      foreach (AAASite aaa in _aaa_sites)	{
        SideValue   side = aaa.Side;

        double range = Coordinate.Range(aaa.Coor, coor);

        if (range <= min_distance)	{
          if (find_all || !IsFOW(side) || aaa.HasFlag(AAASite.XAAASpotted))	{
            aaa_site = aaa;
            min_distance = range;
          }
        }
      }

      return aaa_site;
    }

    /// <summary>
    /// Only counters that Counter.IsShip accepts are measured. No side or visibility filter
    /// applies, so any side's ship can be returned.
    /// </summary>
    public Counter	FindShip(Coordinate coor, ref double min_distance)	{
      Counter nearest = null;

      foreach (Counter counter in _counters)	{
        if (Counter.IsShip(counter))	{
          double range = Coordinate.Range(counter.Coor, coor);

          if (range <= min_distance)	{
            nearest = counter;
            min_distance = range;
          }
        }
      }
      return nearest;
    }

    /// <summary>
    /// The radius starts at double.MaxValue, so this returns the nearest visible base of the given
    /// side, or null if there is none. Carrier bases are skipped unless is_carrier is true.
    /// </summary>
    public AirBase	FindAirBase(SideValue side, bool is_carrier, Coordinate coor)	{
      double range = double.MaxValue;
      AirBase air_base = null;

      foreach (AirBase bse in _air_bases)	{
        if (bse.Side == side)	{
          double checked_range = Coordinate.Range(bse.Coor, coor);

          if (checked_range <= range && VisibleAirBase(bse))	{
            if(!bse.HasFlag(AirBase.XBaseCarrier) || is_carrier)	{
              air_base = bse;
              range = checked_range;
            }
          }
        }
      }

      return air_base;
    }

    /// <summary>
    /// Considers only evacuation bases of the side. Unlike FindAirBase, it applies no visibility
    /// test.
    /// </summary>
    public AirBase	FindAirBaseEvacuation(SideValue side, bool is_carrier, Coordinate coor)	{
      double range = double.MaxValue;
      AirBase air_base = null;

      foreach (AirBase bse in _air_bases)	{
        if (bse.HasFlag(AirBase.XBaseIsEvacuation) && bse.Side == side)	{
          double checked_range = Coordinate.Range(bse.Coor, coor);

          if (checked_range <= range)	{
            if (!bse.HasFlag(AirBase.XBaseCarrier) || is_carrier)	{
              air_base = bse;
              range = checked_range;
            }
          }
        }
      }

      return air_base;
    }

    /// <summary>
    /// Combines the FindAirBase filters with IsLandable. When need_evac is false, any landable base
    /// qualifies, and when it is true, only evacuation bases qualify.
    /// </summary>
    public AirBase	FindLandableAirBase(SideValue side, bool is_carrier, Coordinate coor, bool need_evac)	{
      double range = double.MaxValue;
      AirBase air_base = null;

      foreach (AirBase bse in _air_bases)	{
        if (bse.Side == side)	{
          double checked_range = Coordinate.Range(bse.Coor, coor);

          if (checked_range <= range && VisibleAirBase(bse))	{
            if (bse.IsLandable())	{
              if (!need_evac || bse.HasFlag(AirBase.XBaseIsEvacuation))	{
                if (!bse.HasFlag(AirBase.XBaseCarrier) || is_carrier)	{
                  air_base = bse;
                  range = checked_range;
                }
              }
            }
          }
        }
      }

      return air_base;
    }

    /// <summary>
    /// Nearest ground target within min_distance. Unless find_all is true, targets must pass
    /// VisibleTarget.
    /// </summary>
    public Target	FindTarget(Coordinate coor, ref double min_distance, bool find_all=false)	{
      Target target = null;

      foreach (Target tgt in _targets)	{
        double range = Coordinate.Range(tgt.Coor, coor);

        if (range <= min_distance)	{
          if (find_all || VisibleTarget(tgt))	{
            target = tgt;
            min_distance = range;
          }
        }
      }

      return target;
    }

    /// <summary>
    /// Capacity is the base's Capacity scaled by its Ramp percentage, truncated after the division.
    /// For example, Capacity 20 and Ramp 75 give 1500 / 100 = 15, and Ramp 33 gives 660 / 100 = 6.
    /// </summary>
    public bool	CanLand(Counter counter, AirBase air_base)	{
      Aircraft aircraft = counter.Unit.Base;

      if (!CouldLand(counter, air_base)) return false;

      int  capacity = (int)(air_base.Capacity * air_base.Ramp) / 100;

      // The incoming footprint plus the footprint already hangared at the base must fit. For
      // example, with capacity 15 and 12 already inside, a footprint of 4 gives 16 and is refused.
      if (counter.Footprint() + TotalInHangar(air_base.Coor) > capacity) return false;
      // The carrier runway check comes before the helicopter shortcut, so even a helicopter cannot
      // land on a carrier base whose Runway is below 50.
      if (air_base.HasFlag(AirBase.XBaseCarrier) && air_base.Runway < 50) return false;
      if (aircraft.IsCopter()) return true;
      // For fixed-wing aircraft, a Runway below 10 refuses everyone. A Runway from 10 to 24
      // accepts only aircraft flagged XCarrier.
      if (air_base.Runway < 10) return false;
      if (air_base.Runway < 25 && !aircraft.HasFlag(Aircraft.XCarrier)) return false;
      return true;
    }

    /// <summary>
    /// Tests only side and aircraft kind, with no capacity or runway state. CanLand calls it first,
    /// and the remaining checks follow there.
    /// </summary>
    public bool	CouldLand(Counter counter, AirBase air_base)
      {
      UnitItem unit = counter.Unit;
      Aircraft aircraft    = unit.Base;

      if (air_base.Side != unit.Side) return false;
      // At a carrier base, helicopters always pass this test. Other aircraft must satisfy the flag
      // test on XVTOL + XCarrier.
      if (air_base.HasFlag(AirBase.XBaseCarrier) && !aircraft.HasFlag(Aircraft.XVTOL + Aircraft.XCarrier) &&
          !aircraft.IsCopter()) return false;
      return true;
    }

    /// <summary>
    /// The ship's hangar capacity is the sum of its aircraft and helicopter slots, measured against
    /// the footprint already hangared at the ship's coordinate. The ship's status must be at least
    /// 50.
    /// </summary>
    public bool	CanLand(Counter counter, Counter ship)
      {
      Aircraft aircraft = ship.Unit.Base;

      if (!CouldLand(counter, ship)) return false;

      int capacity = aircraft.Aircrafts + aircraft.Helicopters;
      if (counter.Footprint() + TotalInHangar(ship.Coor) > capacity) return false;
      if (Counter.StatusOf(ship) < 50) return false;
      return true;
    }

    public bool	CouldLand(Counter counter, Counter ship)
      {
      UnitItem unit = counter.Unit;
      Aircraft aircraft    = unit.Base;
      UnitItem other  = ship.Unit;
      Aircraft ship_unit   = other.Base;

      if (other.Side != unit.Side) return false;
      if (!aircraft.HasFlag(Aircraft.XVTOL + Aircraft.XCarrier) && !aircraft.IsCopter()) return false;
      // A ship with no fixed-wing slots accepts helicopters only.
      if (ship_unit.Aircrafts == 0 && !aircraft.IsCopter()) return false;
      return true;
    }

    /// <summary>
    /// The 0.001 radius looks for a target effectively at the given point. find_all keeps its
    /// default of false, so hidden targets are ignored, and no visible target there means landing
    /// is refused.
    /// </summary>
    public bool	CanLand(Counter counter, Coordinate coor)
      {
      double distance = 0.001;
      Target target      = FindTarget(coor, ref distance);

      if (target == null) return false;
      return CanLand(counter, target);
    }

    /// <summary>
    /// Helicopters can always land. Water-capable aircraft can land on water, and STOL aircraft can
    /// land on a carrier target.
    /// </summary>
    public bool	CanLand(Counter counter, Target target)	{
      Aircraft aircraft = counter.Unit.Base;

      if (aircraft.IsCopter()) return true;
      if (Area(target.Coor) == AreaValue.XWaterArea && aircraft.HasFlag(Aircraft.XCanWater)) return true;
      if (target.HasFlag(Target.XTargetShortStrip) && aircraft.HasFlag(Aircraft.XCarrier)) return true;
      return false;
    }

    /// <summary>
    /// Sums the Footprint of hangared counters, skipping crashed counters and counters under other
    /// control. Matching uses exact coordinate equality, not a range, so a counter just off the
    /// point is not counted.
    /// </summary>
    public int	TotalInHangar(Coordinate coor)	{
      int total = 0;

      foreach (Counter counter in _counters)	{
        if (counter.HasFlag(Counter.XInHangar) && !counter.HasFlag(Counter.XCrashed|Counter.XOtherControl))
          {
          if (counter.Coor == coor) total += counter.Footprint();
          }
      }

      return total;
    }

    /// <summary>
    /// Uses the same filter as TotalInHangar but sums each counter's Number instead of its
    /// Footprint.
    /// </summary>
    public int	TotalAtHangar(Coordinate coor)	{
      int total = 0;

      foreach (Counter counter in _counters)	{
        if (counter.HasFlag(Counter.XInHangar) && !counter.HasFlag(Counter.XCrashed|Counter.XOtherControl))
          {
          if (counter.Coor == coor) total += counter.Number;
          }
      }

      return total;
    }

    /// <summary>
    /// The side's take-off factor is scaled by 200 minus the runway effect, over 100. For example,
    /// an effect of 100 and a factor of 30 give 30. A carrier doubles that to 60, and a hard base
    /// doubles it again to 120.
    /// </summary>
    public double TakeOff(AirBase air_base)	{
      SideValue side = air_base.Side;
      double takeoff = (200 - air_base.RunwayEffect()) * _pdata.TakeOff[(int)side] / 100.0;

      if (air_base.HasFlag(AirBase.XBaseCarrier)) takeoff += takeoff;
      if (air_base.HasFlag(AirBase.XBaseIsHard)) takeoff += takeoff;
      return takeoff;
    }

    /// <summary>
    /// Ship status takes the place of the runway effect, and the result is always doubled. For
    /// example, status 100 and factor 30 give 100 × 30 / 100 × 2 = 60.
    /// </summary>
    public double TakeOff(Counter ship)	{
      SideValue side = ship.Unit.Side;

      return (200 - Counter.StatusOf(ship)) * _pdata.TakeOff[(int)side] / 100.0 * 2;
    }

    /// <summary>
    /// The result stays at the current time unless the counter's next order is a hold, in which
    /// case it is advanced by that order's delay.
    /// </summary>
    public Date TakeoffTime(Counter counter)	{
      Date time = new Date(Current);
      var node = NextOrder(counter);

      if (node == null) return time;
      Order order = node.Value;
      if (order.Type != OrderValue.XHoldOrder) return time;
      double   delay = order.Delay;

      time.Advance(delay);
      return time;
    }

    /// <summary>
    /// Collects hangared counters within 0.001 of the point, leaving out counters whose side is
    /// under fog of war. Unlike TotalInHangar, it does not exclude crashed counters or counters
    /// under other control.
    /// </summary>
    public List<Counter> InHangar(Coordinate coor)	{
      List<Counter>  list    = new List<Counter>();

      foreach (Counter counter in _counters)	{
        SideValue side = counter.Unit.Side;

        if (!IsFOW(side) && Coordinate.Range(counter.Coor, coor) <= 0.001 &&
            counter.HasFlag(Counter.XInHangar)) list.Add(counter);
      }

      return list;
    }

    public bool	CanAttack(Counter counter, Target target)	{
      UnitItem unit = counter.Unit;
      Aircraft aircraft    = unit.Base;

      if (counter.HasXFlag(Counter.XXRadiation|Counter.XXOutOfCom)) return false;
      if (target.HasFlag(Target.XTargetNotThere|Target.XTargetCaptured|Target.XTargetPickedUp)) return false;
      // An enemy target flagged as unknown cannot be attacked. Unknown friendly targets are still
      // considered.
      if (unit.Side != target.Side && target.HasFlagTS(Target.XTargetUnknown)) return false;

      // Cyber units follow their own rules. Against their own side, they can work any target that
      // is not a cyber defence. A probe target requires the unit to sit on the same coordinate.
      // Any other enemy target is valid unless it is flagged CYDIS or CYDEF.
      if (aircraft.IsCyber())
      {
        if (unit.Side == target.Side) return !target.HasFlag(Target.XTargetIsCYDEF);
        if (target.HasFlag(Target.XTargetIsCYPRB)) return target.Coor == counter.Coor;
        return !target.HasFlag(Target.XTargetIsCYDIS|Target.XTargetIsCYDEF);
      }

      // A non-cyber unit can act on a friendly target only when it carries an air-drop load or
      // air-drop cargo.
      if (unit.Side == target.Side)
        return Counter.HasAirDropLoad(counter) || Counter.HasAirDropCargo(counter);

      // Strafing is enough against any target except a bare location. Locations, and units that
      // cannot strafe, fall through to the per-weapon check.
      if (counter.CanStrafe() && target.Asset != AssetValue.XLocationAsset) return true;

      return CanAttack(counter, IndexOf(target), IndexValue.XGroundIndex);
    }

    /// <summary>
    /// Same staging as the ground-target overload. Missile sites that have disappeared, are under
    /// other control or are not there are refused first. Unlike ground targets, friendly sites are
    /// always refused for non-cyber units.
    /// </summary>
    public bool	CanAttack(Counter counter, SMSite sm_site)	{
      UnitItem unit = counter.Unit;
      Aircraft aircraft    = unit.Base;

      if (counter.HasXFlag(Counter.XXRadiation|Counter.XXOutOfCom)) return false;
      if (sm_site.HasFlagTS(SMSite.XSMDisappeared) || sm_site.HasFlag(SMSite.XSMOtherControl|SMSite.XSMNotThere)) return false;

      if (aircraft.IsCyber())
      {
        if (unit.Side == sm_site.Side) return !sm_site.HasFlag(SMSite.XSMIsCYDEF);
        if (sm_site.HasFlag(SMSite.XSMIsCYPRB)) return sm_site.Coor == counter.Coor;
        return !sm_site.HasFlag(SMSite.XSMIsCYDIS|SMSite.XSMIsCYDEF);
      }

      if (unit.Side == sm_site.Side) return false;
      if (counter.CanStrafe()) return true;
      return CanAttack(counter, IndexOf(sm_site), IndexValue.XSMSiteIndex);
    }

    /// <summary>
    /// AAA sites have no presence or unknown test here. Only the counter's state, the cyber rules
    /// and the side are screened before strafing or the weapon check.
    /// </summary>
    public bool	CanAttack(Counter counter, AAASite aaa_site)	{
      UnitItem unit = counter.Unit;
      Aircraft aircraft    = unit.Base;

      if (counter.HasXFlag(Counter.XXRadiation|Counter.XXOutOfCom)) return false;

      if (aircraft.IsCyber())
      {
        if (unit.Side == aaa_site.Side) return !aaa_site.HasFlag(AAASite.XAAAIsCYDEF);
        if (aaa_site.HasFlag(AAASite.XAAAIsCYPRB)) return aaa_site.Coor == counter.Coor;
        return !aaa_site.HasFlag(AAASite.XAAAIsCYDIS|AAASite.XAAAIsCYDEF);
      }

      if (unit.Side == aaa_site.Side) return false;
      if (counter.CanStrafe()) return true;
      return CanAttack(counter, IndexOf(aaa_site), IndexValue.XAAASiteIndex);
    }

    /// <summary>
    /// A base whose unknown flag is set is refused before the cyber rules are applied.
    /// </summary>
    public bool	CanAttack(Counter counter, AirBase air_base)	{
      UnitItem unit = counter.Unit;
      Aircraft aircraft    = unit.Base;

      if (counter.HasXFlag(Counter.XXRadiation|Counter.XXOutOfCom)) return false;
      if (air_base.HasFlagTS(AirBase.XBaseIsUnknown)) return false;

      if (aircraft.IsCyber())
      {
        if (unit.Side == air_base.Side) return !air_base.HasFlag(AirBase.XBaseIsCYDEF);
        if (air_base.HasFlag(AirBase.XBaseIsCYPRB)) return air_base.Coor == counter.Coor;
        return !air_base.HasFlag(AirBase.XBaseIsCYDIS|AirBase.XBaseIsCYDEF);
      }

      if (unit.Side == air_base.Side) return false;
      if (counter.CanStrafe()) return true;
      return CanAttack(counter, IndexOf(air_base), IndexValue.XAirBaseIndex);
    }

    /// <summary>
    /// A radar site whose unknown flag is set is refused before the cyber rules are applied.
    /// </summary>
    public bool	CanAttack(Counter counter, RadarSite radar_site)	{
      UnitItem unit = counter.Unit;
      Aircraft aircraft    = unit.Base;

      if (counter.HasXFlag(Counter.XXRadiation|Counter.XXOutOfCom)) return false;
      if (radar_site.HasFlagTS(RadarSite.XRadarUnknown)) return false;

      if (aircraft.IsCyber())
      {
        if (unit.Side == radar_site.Side) return !radar_site.HasFlag(RadarSite.XRadarIsCYDEF);
        if (radar_site.HasFlag(RadarSite.XRadarIsCYPRB)) return radar_site.Coor == counter.Coor;
        return !radar_site.HasFlag(RadarSite.XRadarIsCYDIS|RadarSite.XRadarIsCYDEF);
      }

      if (unit.Side == radar_site.Side) return false;
      if (counter.CanStrafe()) return true;
      return CanAttack(counter, IndexOf(radar_site), IndexValue.XRadarSiteIndex);
    }

    /// <summary>
    /// Command nodes use a plain HasFlag for the unknown test, where the other sites use HasFlagTS.
    /// </summary>
    public bool	CanAttack(Counter counter, CommandNode command_node)	{
      UnitItem unit = counter.Unit;
      Aircraft aircraft    = unit.Base;

      if (counter.HasXFlag(Counter.XXRadiation|Counter.XXOutOfCom)) return false;
      if (command_node.HasFlag(CommandNode.XNodeUnknown)) return false;

      if (aircraft.IsCyber())
      {
        if (unit.Side == command_node.Side) return !command_node.HasFlag(CommandNode.XNodeIsCYDEF);
        if (command_node.HasFlag(CommandNode.XNodeIsCYPRB)) return command_node.Coor == counter.Coor;
        return !command_node.HasFlag(CommandNode.XNodeIsCYDIS|CommandNode.XNodeIsCYDEF);
      }

      if (unit.Side == command_node.Side) return false;
      if (counter.CanStrafe()) return true;
      return CanAttack(counter, IndexOf(command_node), IndexValue.XCommandNodeIndex);
    }
    /// <summary>
    /// A counter that can do recon qualifies without any weapon. Otherwise each current load is
    /// tried in turn. i counts the loads already rejected, so it stays equal to the load's position
    /// and selects the matching counter.Count slot.
    /// </summary>
    public bool	CanAttack(Counter counter, int target, IndexValue index)	{
      if (counter.HasXFlag(Counter.XXRadiation|Counter.XXOutOfCom)) return false;
      if (counter.CanRecon(true)) return true;

      int i = 0;
      foreach (Load load in counter.CurrentLoad())
        {
        Ordnance ord = load.Weapon;
        if (CanAttack(counter, ord, i, target, index)) return true;
        else i++;
        }

      return false;
    }

    /// <summary>
    /// active selects the load slot, and a zero count there means that load is spent. A weapon must
    /// reach the surface or be directed energy. A timed weapon also needs counter.Interval to be 0.
    /// </summary>
    public bool	CanAttack(Counter counter, Ordnance ordnance, int active, int target, IndexValue index)
      {
      Aircraft aircraft = counter.Unit.Base;

      if (ordnance == null || counter.Count[active] == 0) return false;
      if (!Ordnance.ToSurface(ordnance) && !Ordnance.IsDirectedEnergy(ordnance)) return false;
      if (ordnance.IsTimed() && counter.Interval != 0) return false;

      // For anti-radiation weapons, the result depends only on whether the indexed object emits
      // radar. Mines, weather and night are never considered for them.
      if (ordnance.HasFlag(Ordnance.XAntiRadiation)) return HasRadar(target, index);

      bool is_land = IsLocation(target, index, true);
      bool is_water = IsLocation(target, index, false);

      // Mines can be laid only on location targets of the matching terrain. A weapon that is only
      // laid under the surface is refused for everything else, and all other weapons are refused
      // against bare locations.
      if (ordnance.HasFlag(Ordnance.XWaterMine) && is_water) return true;
      if (ordnance.HasFlag(Ordnance.XLandMine) && is_land)  return true;
      if (ordnance.HasFlag(Ordnance.XUnderOnly)) return false;
      if (is_land || is_water) return false;

      Coordinate coor;

      // Without bombing radar or GPS guidance, cloud over the target blocks the attack. If the
      // target coordinate cannot be resolved, the cloud check is skipped.
      if (!aircraft.HasFlag(Aircraft.XBombingRadar) && !ordnance.HasFlag(Ordnance.XGPSGuidance))
        if (GetIndexCoor(target, index, out coor) && InCloud(coor)) return false;

      // Naval-only weapons are refused once the target's coordinate is known and is not over
      // water.
      if (ordnance.HasFlag(Ordnance.XNavalOnly))
        if (GetIndexCoor(target, index, out coor) && Area(coor) != AreaValue.XWaterArea) return false;

      // At night, at least one of bombing radar, FLIR or GPS guidance is required.
      if (IsNight() && !aircraft.HasFlag(Aircraft.XBombingRadar) && !counter.HasFLIR()
          && !ordnance.HasFlag(Ordnance.XGPSGuidance)) return false;
      return true;
    }

    /// <summary>
    /// Only ground-index targets whose asset is a bare location qualify. is_land picks land or
    /// water by the area under the target. An out-of-range index yields false.
    /// </summary>
    public bool	IsLocation(int target, IndexValue index, bool is_land)
      {
      if (index != IndexValue.XGroundIndex) return false;

      try
        {
        Target tgt = _targets[target];
        if (tgt.Asset != AssetValue.XLocationAsset) return false;
        return is_land ? Area(tgt.Coor) != AreaValue.XWaterArea : Area(tgt.Coor) == AreaValue.XWaterArea;
        }
      catch { return false; }
      }

    /// <summary>
    /// Every refusal in this method writes its reason to Desc, while the success paths leave Desc
    /// untouched. The attacker must not be a surface unit, and the target must be a spotted,
    /// uncrashed enemy surface unit. Cyber units are always refused here.
    /// </summary>
    public bool	CanAttack(Counter counter, Counter target)	{
      UnitItem unit = counter.Unit;
      Aircraft aircraft    = unit.Base;

      // Cyber spotting or cyber recon of the target substitutes for ordinary spotting.
      if (!target.HasFlag(Counter.XIsSpotted) && !target.HasXFlag(Counter.XXIsCYSPO|Counter.XXIsCYREC))
        {
        Desc = "Target is not spotted";
        return false;
        }

      if (Counter.IsSurface(counter)) { Desc = MsgAttackSurface; return false; }
      if (counter.HasXFlag(Counter.XXRadiation)) { Desc = MsgAttackRadiation; return false;  }
      if (counter.HasXFlag(Counter.XXEMPulse)) { Desc = MsgAttackEMPulse; return false;  }
      if (counter.HasXFlag(Counter.XXOutOfCom)) { Desc = MsgAttackOutOfCom; return false; }

      UnitItem other  = target.Unit;
      if (!Counter.IsSurface(target)) { Desc = MsgAttackOnlySurface; return false; }
      if (target.HasFlag(Counter.XCrashed)) { Desc = MsgAttackCrashed; return false; }
      if (unit.Side == other.Side) { Desc = MsgAttackOwnSide; return false; }

      if (aircraft.IsCyber())
      {
        Desc = MsgAttackCyber;
        return false;
      }

      if (counter.CanStrafe()) return true;
      return CanAttack(counter, IndexOf(target), IndexValue.XAirIndex);
    }


    /// <summary>
    /// Radar sites always count as emitters and command nodes never do. An air base counts when its
    /// Range() is non-zero. Any other index kind, or a bad index, yields false.
    /// </summary>
    public bool HasRadar(int target, IndexValue index)	{
      switch (index)	{
      case IndexValue.XSMSiteIndex:
        try { return _sm_sites[target].HasRadar(); }
        catch { return false; }

      case IndexValue.XRadarSiteIndex: return true;

      case IndexValue.XGroundIndex:
        try { return _targets[target].HasRadar(); }
        catch { return false; }

      case IndexValue.XAirBaseIndex:
        try { return _air_bases[target].Range() != 0; }
        catch { return false; }

      case IndexValue.XAAASiteIndex:
        try { return _aaa_sites[target].HasRadar(); }
        catch { return false; }

      case IndexValue.XCommandNodeIndex: return false;

      default: break;
      }

      return false;
    }

    /// <summary>
    /// Resolves an indexed reference to its position. Shot indices and other unhandled kinds, as
    /// well as bad indices, give Coordinate.Invalid.
    /// </summary>
    public Coordinate Coor(PTarget ptarget)
      {
      int             target = ptarget.Target;
      IndexValue  index  = ptarget.Index;

      switch (index)  {
      case IndexValue.XSMSiteIndex:
        try { return _sm_sites[target].Coor; }
        catch { return Coordinate.Invalid; }

      case IndexValue.XRadarSiteIndex:
        try { return _radar_sites[target].Coor; }
        catch { return Coordinate.Invalid; }

      case IndexValue.XAirBaseIndex:
        try { return _air_bases[target].Coor; }
        catch { return Coordinate.Invalid; }

      case IndexValue.XCommandNodeIndex:
        try { return _command_nodes[target].Coor; }
        catch { return Coordinate.Invalid; }

      case IndexValue.XGroundIndex:
        try { return _targets[target].Coor; }
        catch { return Coordinate.Invalid; }

      case IndexValue.XAAASiteIndex:
        try { return _aaa_sites[target].Coor; }
        catch { return Coordinate.Invalid; }

      case IndexValue.XAirIndex:
        try { return _counters[target].Coor; }
        catch { return Coordinate.Invalid; }

      default: break;
      }

      return Coordinate.Invalid;
      }

    public string SideString(SideValue side)
      {
      return _oob.SideString(side);
      }

    /// <summary>
    /// Resolves who fired a shot from its shooter index pair. Unhandled kinds and bad indices give
    /// XNoSide, which CanFire compares against the site's side.
    /// </summary>
    public SideValue GetFiringSide(Shot shot)
      {
      int   target = shot.Shooter;
      IndexValue  index  = shot.ShooterIndex;
      switch (index)  {
      case IndexValue.XAirIndex:
        try { return _counters[target].Unit.Side; }
        catch { return SideValue.XNoSide; }

      case IndexValue.XGroundIndex:
        try { return _targets[target].Side; }
        catch { return SideValue.XNoSide; }

      case IndexValue.XAirBaseIndex:
        try { return _air_bases[target].Side; }
        catch { return SideValue.XNoSide; }

      case IndexValue.XSMSiteIndex:
        try { return _sm_sites[target].Side; }
        catch { return SideValue.XNoSide; }

      case IndexValue.XRadarSiteIndex:
        try { return _radar_sites[target].Side; }
        catch { return SideValue.XNoSide; }

      case IndexValue.XAAASiteIndex:
        try { return _aaa_sites[target].Side; }
        catch { return SideValue.XNoSide; }

      case IndexValue.XCommandNodeIndex:
        try { return _command_nodes[target].Side; }
        catch { return SideValue.XNoSide; }

      default: break;
      }

      return SideValue.XNoSide;
      }

    /// <summary>
    /// Optical guidance needs sight of the target and a working site radar. Radar guidance needs
    /// CanRadar. The range that CanRadar fills in is not used here.
    /// </summary>
    public bool	CanGuide(SMSite sm_site, Counter target)
      {
      Ordnance ord = sm_site.Weapon;
      double             range = 0;

      if (ord.HasFlag(Ordnance.XOptical) && CanSee(sm_site, target) &&
          !sm_site.HasFlag(SMSite.XSMRadarOut)) return true;
      if (ord.HasFlag(Ordnance.XRadarGuided) && CanRadar(sm_site, target, ref range)) return true;
      return false;
      }

    /// <summary>
    /// Looks for any airborne jammer whose secondary sector covers the site and whose jamming
    /// screens the target counter. The site's MaxRange is the radar range passed to InJamming.
    /// </summary>
    public bool	IsJammed(SMSite sm_site, Counter counter)
      {
      double    radar = sm_site.MaxRange();
      Coordinate coor  = sm_site.Coor;

      foreach (Counter other in _counters)
        {
        if (other.HasFlag(Counter.XOnGround|Counter.XInHangar)) continue;
        if (!other.CanJam() || !InSecondarySector(other, coor)) continue;
        if (InJamming(counter.Coor, other, coor, radar)) return true;
        }

      return false;
      }

    /// <summary>
    /// Same scan as the missile-site overload, using the radar site's Range() as the radar range.
    /// </summary>
    bool IsJammed(RadarSite radar_site, Counter counter)
      {
      double    radar = radar_site.Range();
      Coordinate coor  = radar_site.Coor;

      foreach (Counter other in _counters)
        {
        if (other.HasFlag(Counter.XOnGround|Counter.XInHangar)) continue;
        if (!other.CanJam() || !InSecondarySector(other, coor)) continue;
        if (InJamming(counter.Coor, other, coor, radar)) return true;
        }

      return false;
      }

    /// <summary>
    /// The jammer's secondary value is its jamming reach from the radar. No jamming applies if the
    /// jammer is at or beyond that reach. Otherwise, a target closer to the radar than the ratio of
    /// jammer distance to reach, times the radar range, burns through. For example, reach 100,
    /// distance 40 and radar 50 give a ratio of 0.4, so a target nearer than 20 is not jammed.
    /// </summary>
    public bool	InJamming(Coordinate coor, Counter counter, Coordinate from, double range)
      {
      double jamming    = counter.Secondary();
      double distance   = Coordinate.Range(counter.Coor, from);

      if (jamming <= distance) return false;

      double ratio = distance/jamming;

      if (Coordinate.Range(coor, from) < ratio*range) return false;

      // The bearing from the radar to the target, in degrees, is shifted by -270 and passed with
      // _pdata.JamAngle to Misc.InAngle, which makes the final decision.
      return Misc.InAngle((180*Math.Atan2(coor.Y-from.Y, coor.X-from.X)/Math.PI)-270, _pdata.JamAngle, from, counter.Coor);
      }

    /// <summary>
    /// Maps a ground or naval asset type to its parameter speed. Asset types not listed return 0.
    /// </summary>
    public double MaxSpeed(AssetValue asset)	{
      switch (asset)	{
      case AssetValue.XNavalAsset: return _pdata.NavalSpeed;
      case AssetValue.XArmorAsset: return _pdata.MechSpeed;
      case AssetValue.XCavAsset: return _pdata.MechSpeed;
      case AssetValue.XMechAsset: return _pdata.MechSpeed;
      case AssetValue.XInfAsset: return _pdata.FootSpeed;
      case AssetValue.XArtAsset: return _pdata.MechSpeed;
      case AssetValue.XHQAsset: return _pdata.MechSpeed;
      case AssetValue.XLeaderAsset: return _pdata.CarSpeed;
      case AssetValue.XC2IAsset: return _pdata.MechSpeed;
      case AssetValue.XVehiclesAsset: return _pdata.MechSpeed;
      case AssetValue.XSubmarineAsset: return _pdata.SubSpeed;
      case AssetValue.XMobileMissileAsset: return _pdata.MechSpeed;
      default: break;
      }
      return 0;
    }

    /// <summary>
    /// Counts shots in flight whose shooter is this missile site, matching by index.
    /// </summary>
    public int TotalShots(SMSite sm_site)	{
      int total = 0;
      int sm = IndexOf(sm_site);

      foreach (Shot shot in _shots)	{
        if (shot.ShooterIndex == IndexValue.XSMSiteIndex && shot.Shooter == sm) ++total;
      }
      return total;
    }

    /// <summary>
    /// Both single-object overloads reuse the shared _ptarget field, overwriting its contents on
    /// each call before delegating.
    /// </summary>
    public int TotalSMShots(Counter counter)	{
      int counter_index = IndexOf(counter);

      _ptarget.Set(counter_index, IndexValue.XAirIndex);
      return TotalSMShots(_ptarget);
    }

    public int TotalSMShots(Shot target)	{
      int shot_index = IndexOf(target);

      _ptarget.Set(shot_index, IndexValue.XShotIndex);
      return TotalSMShots(_ptarget);
    }

    /// <summary>
    /// Counts missile-site shots whose target kind and index both match the reference.
    /// </summary>
    public int TotalSMShots(PTarget ptarget)	{
      int             target = ptarget.Target;
      IndexValue  index  = ptarget.Index;
      int             total  = 0;

      foreach (Shot shot in _shots)	{
        if (shot.ShooterIndex == IndexValue.XSMSiteIndex && shot.TargetIndex == index)  {
          if (shot.Target == target) ++total;
        }
      }

      return total;
    }

    /// <summary>
    /// _ptargets is indexed by side and by a second slot that is 1 for attack lists and 0
    /// otherwise.
    /// </summary>
    public List<PTarget> PTargets(SideValue side, bool is_attack=true)
      {
      return _ptargets[(int)side, is_attack ? 1 : 0];
      }

    /// <summary>
    /// Each known kind uses its visibility rule, and a bad index yields false. Kinds without a
    /// case, such as air or shot references, count as visible.
    /// </summary>
    public bool VisiblePTarget(PTarget ptarget)
      {
      int             target = ptarget.Target;
      IndexValue  index  = ptarget.Index;

      switch (index)
        {
        case IndexValue.XSMSiteIndex:
          try
            {
            SMSite sm_site = _sm_sites[target];
            return VisibleSM(sm_site);
            }
          catch { return false; }

        case IndexValue.XRadarSiteIndex:
          try
            {
            RadarSite radar_site = _radar_sites[target];
            return VisibleRadarSite(radar_site);
            }
          catch { return false; }

        case IndexValue.XAirBaseIndex:
          try
            {
            AirBase air_base = _air_bases[target];
            return VisibleAirBase(air_base);
            }
          catch { return false; }

        case IndexValue.XCommandNodeIndex:
          try
            {
            CommandNode command_node = _command_nodes[target];
            return VisibleCommandNode(command_node);
            }
          catch { return false; }

        case IndexValue.XGroundIndex:
          try
            {
            Target tgt = _targets[target];
            return VisibleTarget(tgt);
            }
          catch { return false; }

        case IndexValue.XAAASiteIndex:
          try
            {
            AAASite aaa_site = _aaa_sites[target];
            return !IsFOW(aaa_site.Side) || aaa_site.HasFlag(AAASite.XAAASpotted);
            }
          catch { return false; }

        default: break;
        }

      return true;
      }

    /// <summary>
    /// Same lookup pattern as GetFiringSide, but driven by a PTarget rather than a shot.
    /// </summary>
    public SideValue Side(PTarget ptarget)
      {
      int             target = ptarget.Target;
      IndexValue  index = ptarget.Index;

      switch (index)
        {
        case IndexValue.XSMSiteIndex:
          try { return _sm_sites[target].Side; }
          catch { return SideValue.XNoSide; }

        case IndexValue.XRadarSiteIndex:
          try { return _radar_sites[target].Side; }
          catch { return SideValue.XNoSide; }

        case IndexValue.XAirBaseIndex:
          try { return _air_bases[target].Side; }
          catch { return SideValue.XNoSide; }

        case IndexValue.XCommandNodeIndex:
          try { return _command_nodes[target].Side; }
          catch { return SideValue.XNoSide; }

        case IndexValue.XGroundIndex:
          try { return _targets[target].Side; }
          catch { return SideValue.XNoSide; }

        case IndexValue.XAAASiteIndex:
          try { return _aaa_sites[target].Side; }
          catch { return SideValue.XNoSide; }

        case IndexValue.XAirIndex:
          try { return _counters[target].Unit.Side; }
          catch { return SideValue.XNoSide; }

        default: break;
        }

      return SideValue.XNoSide;
      }

    /// <summary>
    /// Each kind's name is followed by a kind suffix. AAA sites return only their suffix, with no
    /// name. Unhandled kinds and bad indices give an empty string.
    /// </summary>
    public string NameOf(PTarget ptarget)
      {
      int   target = ptarget.Target;
      IndexValue  index  = ptarget.Index;

      switch (index)
        {
        case IndexValue.XSMSiteIndex:
          try { return _sm_sites[target].Name + MsgPSMSite; }
          catch { return ""; }

        case IndexValue.XRadarSiteIndex:
          try { return _radar_sites[target].Name + MsgPRadarSite; }
          catch { return ""; }

        case IndexValue.XAirBaseIndex:
          try { return _air_bases[target].Name + MsgPAirBase; }
          catch { return ""; }

        case IndexValue.XCommandNodeIndex:
          try { return _command_nodes[target].Name + MsgPCommandNode; }
          catch { return ""; }

        case IndexValue.XGroundIndex:
          try { return _targets[target].Name + MsgPTarget; }
          catch { return ""; }

        case IndexValue.XAAASiteIndex:
          try { return MsgPAAASite; }
          catch { return ""; }

        default: break;
        }

      return "";
      }
    #endregion
    }
  }
