/*
 * Decides whether a unit or site can see, ELINT-detect, radar-track, RWR-detect, spot or identify
 * another object, and resolves shots against aircraft, ships, land units, ground targets, air
 * bases, missile, radar and AAA sites, command nodes and other shots. ResolveShot is the entry for
 * resolution: it sends the shot to a resolver chosen by TargetIndex, which writes shot.Damage and
 * shot flags, then ApplyHit turns that damage into lost aircraft, crashes and side loss tallies.
 * Most fixed targets share the path ResolveTarget, then ResolveRecon or ResolveAttack, then
 * ResolveEMDamage. Nearly every collection lookup sits in a try with an empty catch, so a bad
 * index or a throw leaves the shot as it was. All random draws come from Misc.Randomm, so results
 * vary from call to call.
 */
using System;
using System.Collections.Generic;

namespace MapModel
{
    public partial class Scenario : Map
    {
        #region validation

        /// <summary>
        /// Tests whether the counter can pick up the ground target's emissions. The first means
        /// that succeeds decides the answer: an ELINT pod aimed at the target's coordinate, or else
        /// an ELINT airframe with the target in its secondary sector. Unlike the site overloads
        /// below, the target's Status is not checked.
        /// </summary>
        public bool CanELINT(Counter counter, Target target)
        {
            var type = counter.Unit.Base;

            // The fixed flag mask rules the counter out before any geometry is tested; the same
            // mask opens the other ELINT, bombing-radar, RWR and spot checks for counters in this
            // class.
            if (counter.HasFlag(8388630u))
            {
                return false;
            }
            // This calls the Coordinate overload, which walks the counter's current loads looking
            // for an ELINT pod in range and angle.
            if (CanELINT(counter, target.Coor))
            {
                return true;
            }
            // Fallback for airframes that are ELINT platforms themselves, with no pod needed.
            if (type.IsELINT() && InSecondarySector(counter, target.Coor))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same two tests as the Target overload, but the site must pass three filters first:
        /// Status above zero, being a SAM site, and carrying none of the VisibilityMask flags.
        /// CanRWR for sites uses the same filters.
        /// </summary>
        public bool CanELINT(Counter counter, SMSite sm_site)
        {
            var type = counter.Unit.Base;

            if (counter.HasFlag(8388630u))
            {
                return false;
            }
            // A site with Status zero or below can never be ELINT-detected.
            if (sm_site.Status <= 0)
            {
                return false;
            }
            if (!sm_site.IsSAM())
            {
                return false;
            }
            if (sm_site.HasFlag(SMSite.VisibilityMask))
            {
                return false;
            }
            if (CanELINT(counter, sm_site.Coor))
            {
                return true;
            }
            if (type.IsELINT() && InSecondarySector(counter, sm_site.Coor))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Radar sites only need Status above zero; there is no SAM or visibility-mask filter as
        /// there is for missile sites.
        /// </summary>
        public bool CanELINT(Counter counter, RadarSite radar_site)
        {
            var type = counter.Unit.Base;

            if (counter.HasFlag(8388630u))
            {
                return false;
            }
            if (radar_site.Status <= 0)
            {
                return false;
            }
            if (CanELINT(counter, radar_site.Coor))
            {
                return true;
            }
            if (type.IsELINT() && InSecondarySector(counter, radar_site.Coor))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tests whether the counter can see an air base. This uses a different flag mask from the
        /// ELINT checks. A counter on the ground sees the base only when it stands on the base's
        /// own coordinate (range 0); an airborne counter goes to CanSeePoint.
        /// </summary>
        public bool CanSee(Counter counter, AirBase air_base)
        {
            if (counter.HasFlag(8388626u))
            {
                return false;
            }
            // The range is only used in the on-ground case; the airborne case takes no range limit
            // here.
            var range = Coordinate.Range(counter.Coor, air_base.Coor);
            if (counter.HasFlag(Counter.XOnGround))
            {
                return range == 0;
            }
            return CanSeePoint(counter, air_base.Coor);
        }

        /// <summary>
        /// Tests whether an AAA site can see a counter by eye. The site must have a positive
        /// Effect(), submarines are never seen, and the counter must lie within Visibility, halved
        /// when it is in concealing terrain: with Visibility 8, a concealed counter at range 5 is
        /// not seen, an open one is. Cloud at either end blocks sight. The air base, missile site
        /// and ground target overloads below repeat these steps.
        /// </summary>
        public bool CanSee(AAASite aaa_site, Counter counter)
        {
            if (aaa_site.Effect() <= 0)
            {
                return false;
            }
            if (Counter.IsSubmarine(counter))
            {
                return false;
            }
            var range = Coordinate.Range(aaa_site.Coor, counter.Coor);
            var visibility = Visibility;
            // Concealment only shortens the range; cloud is tested separately afterwards.
            if (InConcealed(counter))
            {
                visibility /= 2;
            }
            if (range > visibility)
            {
                return false;
            }
            // Cloud over the site and cloud over the counter are both checked, so either end alone
            // blocks sight.
            if (InCloud(aaa_site.Coor))
            {
                return false;
            }
            if (InCloud(counter))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tests whether a counter can find an air base by radar. It succeeds if the aircraft type
        /// has a bombing radar, or if the base is a carrier, and counter.CanRadar reaches the base
        /// coordinate with the scenario Horizon. A carrier can therefore be radar-found even by a
        /// type without a bombing radar.
        /// </summary>
        public bool CanRadar(Counter counter, AirBase air_base)
        {
            var type = counter.Unit.Base;

            if (counter.HasFlag(8388630u))
            {
                return false;
            }
            if (type.HasFlag(Aircraft.XBombingRadar))
            {
                if (counter.CanRadar(air_base.Coor, 0, true, _pdata.Horizon))
                {
                    return true;
                }
            }
            if (air_base.HasFlag(AirBase.XBaseCarrier))
            {
                if (counter.CanRadar(air_base.Coor, 0, true, _pdata.Horizon))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tries the means of one counter spotting another in a fixed order: sight, sensor, radar,
        /// then RWR. The first one that succeeds decides max_range. Sight sets it to Visibility,
        /// the sensor and radar checks set it through their own ref argument, and RWR sets it to
        /// the true range between the two counters.
        /// </summary>
        public bool CanSpot(Counter first, Counter second, ref double max_range)
        {
            if (CanSee(first, second))
            {
                max_range = Visibility;
                return true;
            }
            if (CanSensor(first, second, ref max_range))
            {
                return true;
            }
            if (CanRadar(first, second, ref max_range))
            {
                return true;
            }
            if (CanRWR(first, second))
            {
                max_range = Counter.Range(first, second);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tests whether a counter can spot a missile site. A site on a submarine can only be found
        /// by an ASW aircraft flying low with the site under its ground radar, and no other means
        /// is tried for such a site. Any other site is tried by sight, then bombing radar, then
        /// ELINT, then RWR.
        /// </summary>
        public bool CanSpot(Counter counter, SMSite sm_site)
        {
            var type = counter.Unit.Base;

            if (counter.HasFlag(8388630u))
            {
                return false;
            }
            if (sm_site.HasFlag(SMSite.XSMOnSub))
            {
                if (type.HasFlag(Aircraft.XIsASW))
                {
                    if (counter.FlyingLOW())
                    {
                        if (InGroundRadar(counter, sm_site.Coor))
                        {
                            return true;
                        }
                    }
                }
                // Reached for every submarine-borne site that failed the ASW chain, so sight,
                // ELINT and RWR never apply to it.
                return false;
            }
            if (CanSeePoint(counter, sm_site.Coor))
            {
                return true;
            }
            // A bombing-radar find is not checked against the site's Status here; the ELINT and
            // RWR checks that follow do check it.
            if (type.HasFlag(Aircraft.XBombingRadar))
            {
                if (counter.CanRadar(sm_site.Coor, 0, true, _pdata.Horizon))
                {
                    return true;
                }
            }
            if (CanELINT(counter, sm_site))
            {
                return true;
            }
            if (CanRWR(counter, sm_site))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counter-to-counter ELINT works like the Target overload, except that a submarine target
        /// can never be detected this way.
        /// </summary>
        public bool CanELINT(Counter first, Counter second)
        {
            var type = first.Unit.Base;

            if (first.HasFlag(8388630u))
            {
                return false;
            }
            if (Counter.IsSubmarine(second))
            {
                return false;
            }
            if (CanELINT(first, second.Coor))
            {
                return true;
            }
            if (type.IsELINT() && InSecondarySector(first, second.Coor))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tests whether an air base sees a counter by eye, with the same steps as the AAA site
        /// overload: positive Effect(), no submarines, Visibility halved in concealment, and cloud
        /// at either end blocking.
        /// </summary>
        public bool CanSee(AirBase air_base, Counter counter)
        {
            if (air_base.Effect() <= 0)
            {
                return false;
            }
            if (Counter.IsSubmarine(counter))
            {
                return false;
            }
            var range = Coordinate.Range(air_base.Coor, counter.Coor);
            var visibility = Visibility;
            if (InConcealed(counter))
            {
                visibility /= 2;
            }
            if (range > visibility)
            {
                return false;
            }
            if (InCloud(air_base.Coor))
            {
                return false;
            }
            if (InCloud(counter))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tests whether a missile site sees a counter by eye, with the same steps as the AAA site
        /// overload.
        /// </summary>
        public bool CanSee(SMSite sm_site, Counter counter)
        {
            if (sm_site.Effect() <= 0)
            {
                return false;
            }
            if (Counter.IsSubmarine(counter))
            {
                return false;
            }
            var range = Coordinate.Range(sm_site.Coor, counter.Coor);
            var visibility = Visibility;
            if (InConcealed(counter))
            {
                visibility /= 2;
            }
            if (range > visibility)
            {
                return false;
            }
            if (InCloud(sm_site.Coor))
            {
                return false;
            }
            if (InCloud(counter))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Tests whether an air base can spot a counter, first by sight and then by its own radar.
        /// The radar never finds a counter flying NOE, and finds a low flyer only within the
        /// Horizon. The base's radar range is cut by the counter's stealth: Range 40 with Stealth
        /// 0.25 gives 30, so a counter at 35 is missed. Chaff on the line from base to counter also
        /// blocks it.
        /// </summary>
        public bool CanSpot(AirBase air_base, Counter counter)
        {
            if (air_base.Effect() <= 0)
            {
                return false;
            }
            if (Counter.IsSubmarine(counter))
            {
                return false;
            }
            if (CanSee(air_base, counter))
            {
                return true;
            }
            // NOE flight only hides the counter from radar; the sight test just above still
            // applies.
            if (counter.FlyingNOE())
            {
                return false;
            }
            var range = Coordinate.Range(air_base.Coor, counter.Coor);
            if (counter.FlyingLow())
            {
                if (range > _pdata.Horizon)
                {
                    return false;
                }
            }
            var air_base_range = air_base.Range();
            // With Stealth 1 the effective range drops to 0, so only a counter on the base's own
            // coordinate can pass.
            var vis = air_base_range * (1 - counter.Stealth());
            if (range > vis)
            {
                return false;
            }
            if (ChaffBlocked(air_base.Coor, counter.Coor))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Identification by a radar site needs only sight or the counter lying within the site's
        /// Range(). Stealth, horizon, NOE and chaff are not applied here, unlike CanSpot for air
        /// bases.
        /// </summary>
        public bool CanIdentify(RadarSite radar_site, Counter counter)
        {
            if (CanSee(radar_site, counter))
            {
                return true;
            }
            var range = Coordinate.Range(radar_site.Coor, counter.Coor);
            if (range <= radar_site.Range())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same rule as the radar-site overload: sight, or the counter lying within the base's
        /// Range(), with no stealth, horizon or chaff reduction.
        /// </summary>
        public bool CanIdentify(AirBase air_base, Counter counter)
        {
            if (CanSee(air_base, counter))
            {
                return true;
            }
            var range = Coordinate.Range(air_base.Coor, counter.Coor);
            if (range <= air_base.Range())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same eye-sight steps as the other site overloads, but the ground target must have a
        /// Status above zero, where sites use Effect().
        /// </summary>
        public bool CanSee(Target target, Counter counter)
        {
            if (target.Status <= 0)
            {
                return false;
            }
            if (Counter.IsSubmarine(counter))
            {
                return false;
            }
            var range = Coordinate.Range(target.Coor, counter.Coor);
            var visibility = Visibility;
            if (InConcealed(counter))
            {
                visibility /= 2;
            }
            if (range > visibility)
            {
                return false;
            }
            if (InCloud(target.Coor))
            {
                return false;
            }
            if (InCloud(counter))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Scans the counter's current loads for an ELINT pod. A pod counts when the range to the
        /// point lies in its MinRange to MaxRange span, ends included, and the point lies inside
        /// the pod's Angle around the counter's facing. Example: MinRange 2 and MaxRange 30 accept
        /// a range of exactly 2 or 30. One matching pod is enough; with no loads the answer is
        /// false.
        /// </summary>
        public bool CanELINT(Counter counter, Coordinate to)
        {
            var from = counter.Coor;
            var range = Coordinate.Range(from, to);
            var facing = counter.Facing;
            var loads = counter.CurrentLoad();
            foreach (var load in loads)
            {
                var ord = load.Weapon;
                var angle = ord.Angle;
                if (ord.HasXFlag(Ordnance.XXELINTPod))
                {
                    if (ord.MinRange <= range)
                    {
                        if (range <= ord.MaxRange)
                        {
                            if (Misc.InAngle(facing, angle, from, to))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Tests whether the first counter's RWR warns of the second. The first must carry an RWR
        /// and the second a tracking radar, neither may fly NOE, the second must be able to radar
        /// the first, and the second must have a semi-active shot. The checks run in that order and
        /// the first failure ends the test.
        /// </summary>
        public bool CanRWR(Counter first, Counter second)
        {
            if (first.HasFlag(8388630u))
            {
                return false;
            }
            var f_type = first.Unit.Base;
            if (!f_type.HasFlag(Aircraft.XHasRWR))
            {
                return false;
            }
            var s_type = second.Unit.Base;
            if (!s_type.HasTrackingRadar())
            {
                return false;
            }
            if (first.FlyingNOE() || second.FlyingNOE())
            {
                return false;
            }
            // Scratch value for the ref argument; the range CanRadar reports is not used.
            var range = default(double);
            if (!CanRadar(second, first, ref range))
            {
                return false;
            }
            if (!HasSemiActiveShot(second))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Tests whether a counter's RWR picks up a missile site. The site must pass the same
        /// Status, SAM and visibility filters as CanELINT. The counter needs an RWR and must not
        /// fly NOE, a low flyer must be within the Horizon, the site must be within its MaxRange(),
        /// and no chaff may lie between them.
        /// </summary>
        public bool CanRWR(Counter counter, SMSite sm_site)
        {
            var type = counter.Unit.Base;
            if (counter.HasFlag(8388630u))
            {
                return false;
            }
            if (sm_site.Status <= 0)
            {
                return false;
            }
            if (!sm_site.IsSAM())
            {
                return false;
            }
            if (sm_site.HasFlag(SMSite.VisibilityMask))
            {
                return false;
            }
            if (!type.HasFlag(Aircraft.XHasRWR))
            {
                return false;
            }
            if (counter.FlyingNOE())
            {
                return false;
            }
            var r = Coordinate.Range(counter.Coor, sm_site.Coor);
            if (counter.FlyingLow())
            {
                if (r > _pdata.Horizon)
                {
                    return false;
                }
            }
            if (r > sm_site.MaxRange())
            {
                return false;
            }
            if (ChaffBlocked(counter.Coor, sm_site.Coor))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reports whether any chaff node in _chaffing crosses the line between the two points, as
        /// judged by each node's Intersects. With no chaff nodes the line is never blocked. Callers
        /// pass the points in either order: base then counter, or counter then site.
        /// </summary>
        public bool ChaffBlocked(Coordinate pos0, Coordinate pos1)
        {
            foreach (var node in _chaffing)
            {
                if (node.Intersects(pos0, pos1))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tests whether a missile site can use a linked radar to track a counter. A site with no
        /// links at all always passes. Otherwise only radar-site links are considered, and the test
        /// passes if any linked radar site can radar the counter. A site whose links are all of
        /// other kinds fails.
        /// </summary>
        public bool CanLinkRadar(SMSite sm_site, Counter counter)
        {
            var links = sm_site.Links;
            if (links.Count == 0)
            {
                return true;
            }
            foreach (var link in links)
            {
                if (link.LinkTo == LinkToValue.XRadarSiteLink)
                {
                    var index = link.Index;
                    // A throw from the index lookup or from CanRadar only skips this one link; the
                    // loop goes on with the rest.
                    try
                    {
                        var from = _radar_sites[index];
                        var range = default(double);
                        if (CanRadar(from, counter, ref range))
                        {
                            return true;
                        }
                    }
                    catch { }
                }
            }
            return false;
        }

        /// <summary>
        /// A missile site spots a counter by sight first, then by its own radar; the range the
        /// radar check reports is discarded.
        /// </summary>
        public bool CanSpot(SMSite sm_site, Counter counter)
        {
            if (CanSee(sm_site, counter))
            {
                return true;
            }
            var range = default(double);
            if (CanRadar(sm_site, counter, ref range))
            {
                return true;
            }
            return false;
        }
        #endregion
        #region resolve

        /// <summary>
        /// Resolves one shot and records it. Shots under the other side's control are dropped with
        /// no damage applied and nothing added to hits. Every other shot is resolved, applied and
        /// appended to hits, even when its TargetIndex matches no case; then Damage keeps whatever
        /// value it had.
        /// </summary>
        private void ResolveShot(Shot shot, List<Shot> hits, List<Crashed> crashed)
        {
            if (OtherControl(shot))
            {
                return;
            }
            switch (shot.TargetIndex)
            {
                case IndexValue.XAirIndex:
                    ResolveAirTarget(shot, crashed);
                    break;

                case IndexValue.XGroundIndex:
                    ResolveGroundTarget(shot, crashed);
                    break;

                case IndexValue.XAirBaseIndex:
                    ResolveAirBaseTarget(shot, crashed);
                    break;

                case IndexValue.XSMSiteIndex:
                    ResolveSMSiteTarget(shot);
                    break;

                case IndexValue.XRadarSiteIndex:
                    ResolveRadarSiteTarget(shot);
                    break;

                case IndexValue.XAAASiteIndex:
                    ResolveAAASiteTarget(shot);
                    break;

                case IndexValue.XCommandNodeIndex:
                    ResolveCommandNodeTarget(shot);
                    break;

                case IndexValue.XShotIndex:
                    ResolveShotTarget(shot);
                    break;
            }
            // Must run after the resolver, because ApplyHit reads the shot.Damage the resolver has
            // just written.
            ApplyHit(shot);
            hits.Add(shot);
        }

        /// <summary>
        /// Resolves a shot at a counter. Crashed counters are skipped, and ships and land units go
        /// to their own resolvers. For aircraft, HitProb is scaled by the weapon kind: no weapon
        /// uses the type's Defend(); AAA and IR SAMs may use AAAParam, ECM and a halving for NOE;
        /// any other weapon uses ECM when radar-guided or when the target has EMP. The result goes
        /// through the training modifier, and then one roll is made per round fired.
        /// </summary>
        private void ResolveAirTarget(Shot shot, List<Crashed> crashed)
        {
            var tar = shot.Target;
            try
            {
                var target = _counters[tar];
                if (target.HasFlag(Counter.XCrashed))
                {
                    // A counter that has already crashed keeps the shot's Damage unchanged.
                    return;
                }
                if (Counter.IsShip(target))
                {
                    ResolveShipTarget(shot, crashed);
                    return;
                }
                if (Counter.IsLand(target))
                {
                    ResolveLandTarget(shot, crashed);
                    return;
                }
                var ui = target.Unit;
                var type = ui.Base;
                var number = target.Number;
                var prob = HitProb(shot);
                var weapon = shot.Weapon;
                // With no weapon, only the target type's defensive factor applies; none of the ECM
                // or NOE steps below are reached.
                if (weapon == null)
                {
                    prob *= type.Defend();
                }
                else if (weapon.IsAAA() || weapon.IsIRSAM())
                {
                    if (shot.HasFlag(Shot.XShotAAADefense))
                    {
                        prob *= type.AAAParam;
                    }
                    if (weapon.UsesRadar() || target.HasEMP())
                    {
                        prob *= target.ECM();
                    }
                    // NOE targets halve the chance only for AAA and IR SAM fire.
                    if (target.FlyingNOE())
                    {
                        prob /= 2;
                    }
                }
                else if (weapon.UsesRadar() || target.HasEMP())
                {
                    prob *= target.ECM();
                }
                // A semi-active missile from a missile site that can't guide onto the target keeps
                // one tenth of its chance. A throw here, including from the weapon or site lookup,
                // only skips this penalty.
                if (shot.ShooterIndex == IndexValue.XSMSiteIndex)
                {
                    var si = shot.Shooter;
                    try
                    {
                        var shooter = _sm_sites[si];
                        if (weapon.HasFlag(Ordnance.XSemiActive))
                        {
                            if (!CanGuide(shooter, target))
                            {
                                prob *= 0.1;
                            }
                        }
                    }
                    catch { }
                }
                // The chance goes through Misc.Logistical with the inverse of the unit's training
                // modifier, so the target crew's training shapes the final chance.
                var tm = Item.TrainingMod(ui.Training);
                prob = Misc.Logistical(prob, 1 / tm);
                var hits = 0;
                var max = shot.Number;
                // An EM pulse rolls once per aircraft in the target counter instead of once per
                // round fired.
                if (weapon != null)
                {
                    if (weapon.HasFlag(Ordnance.XEMPulse))
                    {
                        max = number;
                    }
                }
                // Rolling stops once every aircraft is hit. Example: 4 aircraft, 6 rounds and a
                // chance of 0.5 end at 4 hits even if rounds remain.
                for (var j = 0; hits < number && j < max; j++)
                {
                    if (Misc.Randomm() < prob)
                    {
                        hits++;
                    }
                }
                // Damage counts aircraft hit; ApplyHit later removes that many from the counter.
                shot.Damage = hits;
                if (weapon != null)
                {
                    if (weapon.HasFlag(Ordnance.XEMPulse))
                    {
                        return;
                    }
                }
                // EM pulse hits return just above, so ToDrop never runs for them.
                ToDrop(target, hits, true);
            }
            catch { }
        }

        /// <summary>
        /// Resolves a shot at a ship through ResolveAttack with is_ship set, so the hit chance is
        /// the ship's size, not scaled by status. The damage multiplier starts at 12, grows tenfold
        /// for submarines and is then divided by the counter's Number in integer math: a submarine
        /// of 4 gives 120 / 4 = 30. A Number of 0 throws, and the catch leaves Damage unchanged.
        /// </summary>
        private void ResolveShipTarget(Shot shot, List<Crashed> crashed)
        {
            var tar = shot.Target;
            try
            {
                var target = _counters[tar];
                var ord = shot.Weapon;
                var size = Counter.SizeOf(target);
                var stat = Counter.StatusOf(target);
                var is_hard = true;
                var is_leader = false;
                var is_jammers = false;
                var is_radar = false;
                var is_gps = false;
                var ecm_mod = target.ECM();
                var coef = 12;
                if (Counter.IsSubmarine(target))
                {
                    coef *= 10;
                }
                coef /= target.Number;
                // Arguments bind by position: is_hard (true) goes to has_aaa, the four false
                // locals go to is_hard, is_area, has_gps and has_collateral, ecm_mod stays
                // ecm_mod, and coef becomes the damage multiplier.
                ResolveAttack(shot, size, stat, is_hard, is_leader, is_jammers, is_radar, is_gps, ecm_mod, coef, true);
                // Damage, read as a percentage, becomes the crash chance for each aircraft on the
                // same coordinate: 35 gives 0.35.
                var da = shot.Damage / 100.0;
                if (da != 0)
                {
                    // Cargo drops never attrit aircraft.
                    if (ord == null || ord.Type != OrdnanceValue.XCargoLoad)
                    {
                        AttritAircraft(target.Coor, da, ord, crashed);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Resolves a shot at a land unit. Without a weapon nothing is rolled and Damage is left as
        /// it was. The chance is built from HitProb, ECM, training, hardness, foot-class,
        /// vulnerability, combat and elevation factors, and then one roll is made per round, or per
        /// unit for an EM pulse. Unlike the aircraft path, ToDrop is not called here.
        /// </summary>
        private void ResolveLandTarget(Shot shot, List<Crashed> crashed)
        {
            var tar = shot.Target;
            try
            {
                var target = _counters[tar];
                var ui = target.Unit;
                var type = ui.Base;
                var number = target.Number;
                var prob = HitProb(shot);
                var weapon = shot.Weapon;
                if (weapon == null)
                {
                    return;
                }
                if (weapon.UsesRadar() || target.HasEMP())
                {
                    prob *= target.ECM();
                }
                var tm = Item.TrainingMod(ui.Training);
                prob = Misc.Logistical(prob, 1 / tm);
                // Soft types pass the chance through Logistical with the weapon's Explosive as a
                // fraction. Hard types keep one hundredth of it unless the weapon carries the
                // fixed flag mask, which also decides hardness handling for air bases.
                if (!type.HasFlag(Aircraft.XHard))
                {
                    prob = Misc.Logistical(prob, weapon.Explosive / 100.0);
                }
                else if (!weapon.HasFlag(2099200u))
                {
                    prob /= 100;
                }
                // Foot units are ten times harder to hit unless the weapon has submunitions.
                if (type.Class == AircraftClass.XFoot)
                {
                    if (!weapon.HasFlag(Ordnance.XSubmunition))
                    {
                        prob /= 10;
                    }
                }
                prob *= type.Vulnerable;
                prob *= CombatMod(target);
                if (shot.HasFlag(Shot.XShotElevation))
                {
                    prob *= _pdata.ElevationMod;
                }
                var hits = 0;
                var max = shot.Number;
                if (weapon.HasFlag(Ordnance.XEMPulse))
                {
                    max = number;
                }
                for (var j = 0; hits < number && j < max; j++)
                {
                    if (Misc.Randomm() < prob)
                    {
                        hits++;
                    }
                }
                shot.Damage = hits;
            }
            catch { }
        }

        /// <summary>
        /// Resolves a shot at a ground target by passing its size, status, AAA, recon, factor,
        /// hardness, area, GPS-jammer, collateral and leader attributes to ResolveTarget. Submarine
        /// damage is then rescaled, and aircraft on the target's coordinate may be lost to the
        /// resulting damage.
        /// </summary>
        private void ResolveGroundTarget(Shot shot, List<Crashed> crashed)
        {
            var tar = shot.Target;
            try
            {
                var target = _targets[tar];
                var ord = shot.Weapon;
                ResolveTarget(shot, target.Size, target.Status,
                    (target.AAAWeapon != null),
                    target.HasFlag(Target.XTargetReconned), target.Factor,
                    target.HasFlag(Target.XTargetIsHard), target.HasFlag(Target.XTargetIsArea),
                    false,
                    target.HasFlag(Target.XTargetGPSJammer),
                    (target.Collateral != 0), 1,
                    target.Asset == AssetValue.XLeaderAsset);
                if (target.Asset == AssetValue.XSubmarineAsset)
                {
                    // Submarine damage is scaled by 10 and then capped at the remaining
                    // status.
                    var i = shot.Damage * 10;
                    // Example: Damage 4 becomes 40, and a submarine with Status 25 caps it at 25.
                    if (i > target.Status)
                    {
                        i = target.Status;
                    }
                    shot.Damage = i;
                }
                // For a recon shot ResolveRecon does not write Damage, so this uses the Damage the
                // shot already carried.
                var da = shot.Damage / 100.0;
                if (da != 0)
                {
                    if (ord == null || ord.Type != OrdnanceValue.XCargoLoad)
                    {
                        AttritAircraft(target.Coor, da, ord, crashed);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Resolves a shot at an air base. By default the whole base is attacked with the full base
        /// size and MaxStatus(). A shot flagged for runway, ramp or buildings attacks that
        /// component instead, with a third of the size and a damage multiplier of 3, or 10 for a
        /// runway-penetrating weapon on the runway. The result may then attrit aircraft on the
        /// base.
        /// </summary>
        private void ResolveAirBaseTarget(Shot shot, List<Crashed> crashed)
        {
            var tar = shot.Target;
            try
            {
                var target = _air_bases[tar];
                var ord = shot.Weapon;
                double size = _pdata.AirBaseSize;
                double sz = target.MaxStatus();
                // The multiplier scales the final damage for runway, ramp or building strikes. One third
                // of the base size is used for each component.
                var multiplier = 1;
                if (shot.HasFlag(Shot.XShotRunway))
                {
                    sz = target.Runway;
                    size /= 3;
                    multiplier = 3;
                    if (ord != null && ord.HasFlag(Ordnance.XRunwayPen))
                    {
                        multiplier = 10;
                    }
                }
                else if (shot.HasFlag(Shot.XShotRamp))
                {
                    sz = target.Ramp;
                    size /= 3;
                    multiplier = 3;
                }
                else if (shot.HasFlag(Shot.XShotBuildings))
                {
                    sz = target.Buildings;
                    size /= 3;
                    multiplier = 3;
                }
                // Component values are truncated to whole status points before being passed on and
                // used as the damage cap.
                var stat = (int)sz;
                ResolveTarget(shot, size, stat, (target.AAAWeapon != null),
                    target.HasFlag(AirBase.XBaseReconned), 1, false, false, false, false, false, 1, false);
                if (multiplier != 1)
                {
                    // Component damage is multiplied by the multiplier, plus a random remainder below it.
                    // Example: multiplier 3 and Damage 5 give 15 to 17.
                    var damage = (multiplier * shot.Damage) + (int)(Misc.Randomm() * multiplier);
                    // On a hard base, ramp strikes by a weapon without the fixed flag mask keep a
                    // third of the multiplied damage.
                    if (target.HasFlag(AirBase.XBaseIsHard))
                    {
                        if (ord == null || !ord.HasFlag(2099200u))
                        {
                            if (shot.HasFlag(Shot.XShotRamp))
                            {
                                damage /= 3;
                            }
                        }
                    }
                    // ResolveTarget already capped Damage at stat, but the multiplier can push it
                    // past again, so it is capped once more.
                    if (damage > stat)
                    {
                        damage = stat;
                    }
                    shot.Damage = damage;
                }
                var da = shot.Damage / 100.0;
                // A hard base cuts the aircraft-loss chance a hundredfold unless the weapon
                // carries the fixed flag mask.
                if (target.HasFlag(AirBase.XBaseIsHard))
                {
                    if (ord == null || !ord.HasFlag(2099200u))
                    {
                        da /= 100;
                    }
                }
                if (da != 0)
                {
                    // Shots carrying the fixed 80u flag mask never attrit aircraft at the base.
                    if (!shot.HasFlag(80u))
                    {
                        if (ord == null || ord.Type != OrdnanceValue.XCargoLoad)
                        {
                            // Once the ramp is worn down to the shot's damage or less, the loss
                            // chance becomes 1, overriding the hard-base cut.
                            if (target.Ramp <= shot.Damage)
                            {
                                da = 1;
                            }
                            AttritAircraft(target.Coor, da, ord, crashed);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Resolves a shot at a missile site. ResolveARM first rolls for knocking out the site's
        /// radar, which only sets a shot flag. ResolveTarget then handles recon or attack, and a
        /// site whose radar is already marked out earns the recon bonus.
        /// </summary>
        private void ResolveSMSiteTarget(Shot shot)
        {
            var tar = shot.Target;
            try
            {
                var target = _sm_sites[tar];
                ResolveARM(shot, target);
                ResolveTarget(shot, target.Size, target.Status,
                    (target.AAAWeapon != null),
                    target.HasFlag(SMSite.XSMReconned), target.Factor,
                    target.HasFlag(SMSite.XSMIsHard), false,
                    target.HasFlag(SMSite.XSMRadarOut), false, false, 1, false);
            }
            catch { }
        }

        /// <summary>
        /// Resolves a shot at a radar site. Anti-radiation weapons roll HitProb once per round, and
        /// the first success sets Damage to the site's full Status. They return without going
        /// through ResolveTarget, so if every round misses, Damage is left as it was. Other weapons
        /// use the standard recon or attack path with the fixed radar-site size.
        /// </summary>
        private void ResolveRadarSiteTarget(Shot shot)
        {
            var tar = shot.Target;
            try
            {
                var target = _radar_sites[tar];
                var ord = shot.Weapon;
                if (ord != null)
                {
                    if (ord.HasFlag(Ordnance.XAntiRadiation))
                    {
                        var prob = ord.HitProb;
                        for (var i = 0; i < shot.Number; i++)
                        {
                            if (Misc.Randomm() < prob)
                            {
                                shot.Damage = target.Status;
                                break;
                            }
                        }
                        return;
                    }
                }
                ResolveTarget(shot, _pdata.RadarSiteSize, target.Status,
                    (target.AAAWeapon != null),
                    target.HasFlag(RadarSite.XRadarReconned), 1, false, false,
                    false, false, false, 1, false);
            }
            catch { }
        }

        /// <summary>
        /// AAA sites always count as having AAA, so an attack on them can set the AAA-suppressed
        /// flag.
        /// </summary>
        private void ResolveAAASiteTarget(Shot shot)
        {
            var tar = shot.Target;
            try
            {
                var target = AAASites[tar];
                ResolveTarget(shot, _pdata.AAASiteSize, target.Status, true,
                    target.HasFlag(AAASite.XAAAReconned), 1, false, false,
                    false, false, false, 1, false);
            }
            catch { }
        }

        /// <summary>
        /// Command nodes pass their Factor and hardness, with the fixed node size from scenario
        /// data.
        /// </summary>
        private void ResolveCommandNodeTarget(Shot shot)
        {
            var tar = shot.Target;
            try
            {
                var target = CommandNodes[tar];
                ResolveTarget(shot, _pdata.CommandNodeSize, target.Status,
                    (target.AAAWeapon != null),
                    target.HasFlag(CommandNode.XNodeReconned), target.Factor,
                    target.HasFlag(CommandNode.XNodeIsHard), false,
                    false, false, false, 1, false);
            }
            catch { }
        }

        /// <summary>
        /// Resolves a shot aimed at another shot. Each round rolls HitProb, or each incoming round
        /// rolls for an EM pulse, and hits stop at the target shot's Number. The number of rounds
        /// stopped becomes Damage.
        /// </summary>
        private void ResolveShotTarget(Shot shot)
        {
            var tar = shot.Target;
            try
            {
                var target = Shots[tar];
                var stat = target.Number;
                var prob = HitProb(shot);
                var dam = 0;
                var max = shot.Number;
                var ord = shot.Weapon;
                if (ord != null)
                {
                    if (ord.HasFlag(Ordnance.XEMPulse))
                    {
                        max = stat;
                    }
                }
                for (var i = 0; dam < stat && i < max; i++)
                {
                    if (Misc.Randomm() < prob)
                    {
                        dam++;
                    }
                }
                if (dam > stat)
                {
                    dam = stat;
                }
                shot.Damage = dam;
            }
            catch { }
        }

        /// <summary>
        /// Routes a recon shot on a target not yet reconned to ResolveRecon, and any other shot to
        /// ResolveAttack with a multiplier of 1 and is_ship false. A recon shot on a target already
        /// reconned does nothing, leaving Damage and flags unchanged. factor, radar_out and
        /// is_leadership only matter for recon.
        /// </summary>
        private void ResolveTarget(Shot shot, double size, int status, bool has_aaa,
            bool reconned, double factor = 1, bool is_hard = false, bool is_area = false,
            bool radar_out = false, bool has_gps = false, bool has_collateral = false,
            double ecm_mod = 1, bool is_leadership = false)
        {
            if (shot.HasFlag(Shot.XShotRecon))
            {
                if (!reconned)
                {
                    ResolveRecon(shot, status, factor, radar_out, is_leadership);
                    return;
                }
            }
            else
            {
                ResolveAttack(shot, size, status, has_aaa,
                    is_hard, is_area, has_gps,
                    has_collateral, ecm_mod, 1, false);
            }
        }

        /// <summary>
        /// Scores a recon mission. The shooter is looked up in _counters and its Carry is
        /// overwritten with factor × (100 − status), truncated, plus 10 × factor when the radar is
        /// out. Example: factor 1.5, status 60 and radar out give 90 + 15 = 105. Zone points for
        /// the shooter's side are added only when the shot's coordinate is in a fly zone: its own
        /// ISR zone, or the other side's human zone when the target is a leader.
        /// </summary>
        private void ResolveRecon(Shot shot, int status, double factor,
            bool radar_out, bool is_leadership)
        {
            var shooter_index = shot.Shooter;
            try
            {
                var shooter = _counters[shooter_index];
                var side = shooter.Unit.Side;
                var diff = 100 - status;
                var points = (int)(factor * diff);
                if (radar_out)
                {
                    points += (int)(10 * factor);
                }
                shooter.Carry = points;
                var at = shot.Coor;
                var fz = InFlyZone(at, SideValue.XNoSide);
                // Outside any fly zone the shooter still gets its Carry points, but the side's
                // recon tally is not changed.
                if (fz == null)
                {
                    return;
                }
                if (fz.Value == ZoneValue.XISRZone && fz.Side == side)
                {
                    _recon[(int)side] += fz.Points;
                }
                else if (fz.Value == ZoneValue.XHumanZone &&
                    fz.Side == Misc.OtherSide(side)
                    && is_leadership)
                {
                    _recon[(int)side] += fz.Points;
                }
            }
            catch { }
        }

        /// <summary>
        /// Rolls an attack by counting rounds. Each round hits with a chance of size × status /
        /// 100, or just size for ships, divided by the weapon's footprint. A hit adds 0.75 to 1.25
        /// times the attrition value; the part beyond the target's size, and all of a miss, go to
        /// collateral. Damage is 100 × mult × sum1 / size, randomly rounded and capped at status.
        /// The AAA-suppression, GPS-jammer, NOE and EM flags are then set.
        /// </summary>
        private void ResolveAttack(Shot shot, double size, int status,
            bool has_aaa, bool is_hard, bool is_area, bool has_gps, bool has_collateral,
            double ecm_mod, int mult, bool is_ship)
        {
            var foot = Footprint(shot);
            if (foot == 0)
            {
                foot = 1;
            }
            // Example: size 0.5, status 80 and footprint 2 give 0.5 × 0.8 / 2 = 0.2 per round.
            var hit_prob = is_ship ? size : (size * status / 100.0);
            hit_prob /= foot;
            var weapon = shot.Weapon;
            if (weapon != null)
            {
                // A GPS-guided weapon against a target with a GPS jammer can't hit at all.
                if (weapon.HasFlag(Ordnance.XGPSGuidance) && has_gps)
                {
                    hit_prob = 0;
                }
            }
            if (weapon != null)
            {
                if (weapon.UsesRadar())
                {
                    hit_prob *= ecm_mod;
                }
            }
            // Size is forced to at least 1 only after hit_prob is computed, so the divisions below are
            // safe while hit_prob still reflects a zero size as zero.
            if (size == 0)
            {
                size = 1;
            }
            var attrit = Attrition(shot, is_hard, is_area);
            var sum1 = 0.0;
            var sum2 = 0.0;
            for (var i = 0; i < shot.Number; i++)
            {
                if (Misc.Randomm() < hit_prob)
                {
                    // The factor 0.75 + 0.5 × random scales each hit's attrition into a band
                    // around its nominal value.
                    sum1 += (0.75 + (2 * Misc.Randomm() * 0.25)) * attrit;
                    if (attrit > size)
                    {
                        sum2 += attrit - size;
                    }
                }
                else
                {
                    sum2 += attrit;
                }
            }
            // Example: mult 1, sum1 0.123 and size 1 give 12.3, which becomes 12, or 13 when the
            // next draw falls below 0.3.
            var stat = mult * 100 * sum1 / size;
            var dam = (int)stat;
            if (Misc.Randomm() < stat - dam)
            {
                dam++;
            }
            if (dam > status)
            {
                dam = status;
            }
            shot.Damage = dam;
            if (has_collateral)
            {
                shot.Collateral = (int)(100 * sum2 / size);
            }
            // The chance of suppressing the target's AAA or GPS jammer grows with rounds fired and
            // footprint relative to size, and can exceed 1.
            var loss_prob = shot.Number * foot / size;
            // The flags are only set when the target could be hit at all (hit_prob non-zero). The AAA
            // and GPS checks each draw their own random number.
            if (hit_prob != 0 && Misc.Randomm() < loss_prob && has_aaa)
            {
                shot.AddFlag(Shot.XShotAAASuppressed);
            }
            if (hit_prob != 0 && Misc.Randomm() < loss_prob && has_gps)
            {
                shot.AddFlag(Shot.XShotGPSJammer);
            }
            // Only air shooters are looked up for the NOE flag; a failed lookup just skips it.
            if (shot.ShooterIndex == IndexValue.XAirIndex)
            {
                var shooter_index = shot.Shooter;
                try
                {
                    var shooter = _counters[shooter_index];
                    if (shooter.FlyingNOE())
                    {
                        shot.AddFlag(Shot.XShotNOE);
                    }
                }
                catch { }
            }
            ResolveEMDamage(shot);
        }

        /// <summary>
        /// Rolls for electromagnetic damage from an EM pulse. Only shots within a tenth of the
        /// weapon's MaxRange count, and ranges below 0.2 are raised to 0.2. The weapon's HitProb
        /// goes through Logistical with (md / range)²: MaxRange 20 gives md 2, so range 1 uses 4
        /// and range 0.1 uses 100.
        /// </summary>
        private void ResolveEMDamage(Shot shot)
        {
            var weapon = shot.Weapon;
            if (weapon != null)
            {
                if (weapon.HasFlag(Ordnance.XEMPulse))
                {
                    var rng = shot.Range;
                    double md = 0.1 * weapon.MaxRange;
                    if (rng <= md)
                    {
                        if (rng < 0.2)
                        {
                            rng = 0.2;
                        }
                        var prob = weapon.HitProb;
                        double dist = Math.Pow(md / rng, 2);
                        if (Misc.Randomm() < Misc.Logistical(prob, dist))
                        {
                            shot.AddFlag(Shot.XShotEMDamage);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives each counter that has the 20u flag mask, lacks the 8388610u mask and stands on
        /// exactly the given coordinate an independent draw against prob. On a success the counter
        /// crashes with the loss kind Ordnance.ToLoss derives from the weapon, and is added to
        /// crashed.
        /// </summary>
        private void AttritAircraft(Coordinate coor, double prob, Ordnance weapon, List<Crashed> crashed)
        {
            var loss = Ordnance.ToLoss(weapon);
            foreach (var counter in _counters)
            {
                if (counter.HasFlag(20u))
                {
                    if (!counter.HasFlag(8388610u))
                    {
                        if (counter.Coor == coor)
                        {
                            if (Misc.Randomm() < prob)
                            {
                                ToCrash(counter, loss, crashed);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rolls for knocking out a missile site's radar, which sets the SM-radar flag on the shot.
        /// This only happens for non-EMP weapons against SAM sites whose radar is not already out.
        /// A non-penetrating weapon against a hard site keeps 1% of HitProb, so 0.6 becomes 0.006.
        /// Anti-radiation weapons roll once per round, at a tenth of the chance when the site is
        /// inactive; any other weapon rolls once.
        /// </summary>
        private void ResolveARM(Shot shot, SMSite site)
        {
            var weapon = shot.Weapon;
            if (weapon != null)
            {
                if (!weapon.HasFlag(Ordnance.XEMPulse))
                {
                    if (site.IsSAM())
                    {
                        if (!site.HasFlag(SMSite.XSMRadarOut))
                        {
                            var prob = weapon.HitProb;
                            if (!weapon.HasFlag(Ordnance.XPenetrating))
                            {
                                if (site.HasFlag(SMSite.XSMIsHard))
                                {
                                    prob *= 0.01;
                                }
                            }
                            if (weapon.HasFlag(Ordnance.XAntiRadiation))
                            {
                                if (site.HasFlag(SMSite.XSMInactive))
                                {
                                    prob *= 0.1;
                                }
                                for (var i = 0; i < shot.Number; i++)
                                {
                                    if (Misc.Randomm() < prob)
                                    {
                                        shot.AddFlag(Shot.XShotSMRadar);
                                        return;
                                    }
                                }
                                return;
                            }
                            if (Misc.Randomm() < prob)
                            {
                                shot.AddFlag(Shot.XShotSMRadar);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Books losses for a counter on its side. Types worth 0 points are ignored. The column is
        /// 0 for aircraft, 1 for helicopters and 2 for ships and land units, with ship or land
        /// winning. Points are AircraftDamage[side] × damage × type Points, truncated: 1.5 × 2 × 10
        /// = 30. Nuclear losses go to their own points table; loss kinds not listed are not booked.
        /// </summary>
        private void AircraftLosses(Counter counter, int damage, LossValue loss_type)
        {
            var ui = counter.Unit;
            var type = ui.Base;
            if (type.Points == 0)
            {
                return;
            }
            var side = (int)ui.Side;
            var specs = 0;
            if (type.IsCopter())
            {
                specs = 1;
            }
            if (type.IsShip() || type.IsLand())
            {
                specs = 2;
            }
            var points = (int)(_pdata.AircraftDamage[side] * damage * type.Points);
            switch (loss_type)
            {
                case LossValue.XAALoss:
                    _lossesAA[side, specs] += damage;
                    _points[side, specs] += points;
                    break;

                case LossValue.XSALoss:
                    _lossesSA[side, specs] += damage;
                    _points[side, specs] += points;
                    break;

                case LossValue.XASLoss:
                    _lossesAS[side, specs] += damage;
                    _points[side, specs] += points;
                    break;

                case LossValue.XSSLoss:
                    _lossesSS[side, specs] += damage;
                    _points[side, specs] += points;
                    break;

                case LossValue.XFuelLoss:
                    _lossesF[side, specs] += damage;
                    _points[side, specs] += points;
                    break;

                case LossValue.XNuclearLoss:
                    _lossesN[side, specs] += damage;
                    _pointsN[side, specs] += points;
                    break;
            }
        }

        /// <summary>
        /// Books ground-column (index 2) losses for a side. Nuclear weapons are checked first, then
        /// surface-to-surface; anything else, including no weapon, counts as air-to-surface.
        /// </summary>
        private void GroundLosses(SideValue side, int damage, int points,
            Ordnance weapon)
        {
            if (weapon != null)
            {
                if (weapon.HasFlag(Ordnance.XNuclear))
                {
                    _lossesN[(int)side, 2] += damage;
                    _pointsN[(int)side, 2] += points;
                    return;
                }
            }
            if (weapon != null)
            {
                if (weapon.Type == OrdnanceValue.XSurfToSurf)
                {
                    _lossesSS[(int)side, 2] += damage;
                    _points[(int)side, 2] += points;
                    return;
                }
            }
            _lossesAS[(int)side, 2] += damage;
            _points[(int)side, 2] += points;
        }

        /// <summary>
        /// Fetches the target named by the shot's TargetIndex and Target and hands it to the
        /// matching ApplyHit overload. A bad index, or a throw inside the overload, is swallowed,
        /// so that one shot is left unapplied.
        /// </summary>
        private void ApplyHit(Shot shot)
        {
            var tar = shot.Target;
            switch (shot.TargetIndex)
            {
                case IndexValue.XAirIndex:
                    try
                    {
                        var target = _counters[tar];
                        ApplyHit(shot, target);
                    }
                    catch
                    {
                    }
                    break;
                case IndexValue.XGroundIndex:
                    try
                    {
                        var target = _targets[tar];
                        ApplyHit(shot, target);
                    }
                    catch
                    {
                    }
                    break;
                case IndexValue.XAirBaseIndex:
                    try
                    {
                        var target = _air_bases[tar];
                        ApplyHit(shot, target);
                    }
                    catch
                    {
                    }
                    break;
                case IndexValue.XSMSiteIndex:
                    try
                    {
                        var target = _sm_sites[tar];
                        ApplyHit(shot, target);
                    }
                    catch
                    {
                    }
                    break;
                case IndexValue.XRadarSiteIndex:
                    try
                    {
                        var target = _radar_sites[tar];
                        ApplyHit(shot, target);
                    }
                    catch
                    {
                    }
                    break;
                case IndexValue.XAAASiteIndex:
                    try
                    {
                        var target = _aaa_sites[tar];
                        ApplyHit(shot, target);
                    }
                    catch
                    {
                    }
                    break;
                case IndexValue.XCommandNodeIndex:
                    try
                    {
                        var target = _command_nodes[tar];
                        ApplyHit(shot, target);
                    }
                    catch
                    {
                    }
                    break;
                case IndexValue.XShotIndex:
                    try
                    {
                        var target = _shots[tar];
                        ApplyHit(shot, target);
                    }
                    catch
                    {
                    }
                    break;
            }
        }

        /// <summary>
        /// Applies a shot's damage to a counter. A nuclear weapon marks it with radiation. A ship
        /// builds up Carry by Capacity × (Damage + 1) / 100, so even zero damage adds 1%: Capacity
        /// 200 and Damage 4 add 10, and the ship crashes once Carry reaches Capacity. Any other
        /// counter loses up to Damage aircraft, drops tanks and maybe ordnance, crashes at zero,
        /// and has the loss booked by weapon kind.
        /// </summary>
        private void ApplyHit(Shot shot, Counter counter)
        {
            var ui = counter.Unit;
            var type = ui.Base;
            var side = ui.Side;
            var dam = shot.Damage;
            var ord = shot.Weapon;
            if (ord != null)
            {
                if (ord.HasFlag(Ordnance.XNuclear))
                {
                    counter.AddXFlag(Counter.XXRadiation);
                }
            }
            if (Counter.IsShip(counter))
            {
                var da = type.Capacity * (dam + 1) / 100.0;
                counter.Carry += da;
                if (counter.Carry >= type.Capacity)
                {
                    ToCrash(counter);
                }
                // Ship losses go to the ground column through GroundLosses, and the method returns
                // before any aircraft-count handling.
                var pts = (int)(_pdata.AircraftDamage[(int)side] * dam * type.Points);
                GroundLosses(side, dam, pts, ord);
                return;
            }
            // Damage above the current count is cut to the count, so Number can't go negative and
            // losses aren't over-booked.
            if (dam > counter.Number)
            {
                dam = counter.Number;
            }
            counter.ReduceLoad(dam);
            counter.Number -= dam;
            counter.DropTanks();
            // Ordnance is dropped when the matching scenario option is on: air-to-air or unarmed
            // hits under the air option, SAM hits under the SAM option.
            if ((HasOption(XOptDropOrdnanceAir)
                    && (ord == null || ord.Type == OrdnanceValue.XAirToAir))
                    || (HasOption(XOptDropOrdnanceSAM) && ord != null && ord.IsSAM()))
            {
                counter.DropOrdnance();
            }
            if (counter.Number == 0)
            {
                ToCrash(counter);
            }
            // Air-to-air is the default, which covers no weapon and any weapon type not matched
            // below.
            var loss = LossValue.XAALoss;
            if (ord != null)
            {
                if (ord.HasFlag(Ordnance.XNuclear))
                {
                    loss = LossValue.XNuclearLoss;
                }
                else if (ord.Type == OrdnanceValue.XAirToAir)
                {
                    loss = LossValue.XAALoss;
                }
                else if (ord.Type == OrdnanceValue.XSurfToAir)
                {
                    loss = LossValue.XSALoss;
                }
                else if (ord.Type == OrdnanceValue.XSurfToSurf)
                {
                    loss = LossValue.XSSLoss;
                }
            }
            AircraftLosses(counter, dam, loss);
        }

        /// <summary>
        /// Cargo deliveries go to ApplyCargo, which credits the target's side back; every other
        /// shot goes to ApplyDamage.
        /// </summary>
        private void ApplyHit(Shot shot, Target target)
        {
            var ord = shot.Weapon;
            if (ord != null)
            {
                if (ord.Type == OrdnanceValue.XCargoLoad)
                {
                    ApplyCargo(shot, target);
                    return;
                }
            }
            ApplyDamage(shot, target);
        }

        /// <summary>
        /// Cargo dropped on a target reduces the receiving side's air-to-surface loss count by the
        /// shot's Damage and its points by TargetDamage × factor × Damage, truncated. Example:
        /// TargetDamage 2, factor 1.5 and Damage 10 remove 30 points.
        /// </summary>
        private void ApplyCargo(Shot shot, Target target)
        {
            var side = target.Side;
            var dam = shot.Damage;
            var factor = target.Factor;
            _lossesAS[(int)side, 2] -= dam;
            var pts = (int)(_pdata.TargetDamage * factor * dam);
            _points[(int)side, 2] -= pts;
        }
        #endregion
    }
}
