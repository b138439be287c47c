/*
 * Extends the scenario with per-side AI and fog-of-war switches and computer-control routines that
 * run once per simulation tick. The six-argument Iteration first advances the scenario through the
 * five-argument overload. It then runs SM-site activation, aircraft fire, SM-site fire, tanker,
 * return, intercept, attack, rescue and cyber routines in a fixed order, and each acts on at most
 * one counter, site or target per call. Most routines look only at one item, or a small slice of
 * items, picked from Iterator, so the work is spread across ticks. Target searches change a
 * counter's active ordnance while testing candidates and put it back when nothing is found. The AI
 * and fog flags are saved right after the base scenario data.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace MapModel
{
    /// <summary>
    /// Construction passes the file opener to Scenario and then runs Clear, so both sides start
    /// human-controlled with fog of war off. New or Read must load a scenario before the
    /// six-argument Iteration is driven each tick with the elapsed time and the output lists it
    /// fills.
    /// </summary>
    public class Control : Scenario
    {
        //
        // Rates in seconds.
        //
        private const int XAirToAirFrequency = 10;
        /// <summary>
        /// XAirToAirFrequency and this value divide the item count to size the per-tick scan
        /// slices. A scan visits count / divisor + 1 items, starting at Iterator times that size.
        /// With 250 counters an air-to-air scan visits 250 / 10 + 1 = 26 counters per tick and a
        /// normal scan 250 / 100 + 1 = 3, so a normal scan takes about 84 ticks to cycle through
        /// all of them. IsAttacked also reuses XAirToAirFrequency as a distance of 10.
        /// </summary>
        private const int XNormalFrequency = 100;
        /// <summary>
        /// Caps the SM shots allowed in flight at one counter target. ShouldLaunch also uses it as
        /// the upper limit on each site's own launches, which the site's Number can lower further.
        /// </summary>
        private const int XMaxSAMShots = 3;
        /// <summary>
        /// DefensiveIntercept and ShouldScramble reject any interceptor whose Range() is 115 or
        /// less.
        /// </summary>
        private const int XMinRange = 115;
        private const int XCyberFrequency = 100;

        /// <summary>
        /// Per-side AI switch, indexed by the side cast to int. With two slots, only sides whose
        /// values are 0 and 1 fit, and IsFOW is the only accessor here that guards XNoSide.
        /// </summary>
        private bool[] _is_ai = new bool[2];
        /// <summary>
        /// Per-side fog-of-war switch with the same indexing. AICyber reads it through IsFOW to
        /// decide whether a cyber order may be reversed at random.
        /// </summary>
        private bool[] _is_fow = new bool[2];
        /// <summary>
        /// Shared random selector used by most target searches. Each search calls Reset(1) before
        /// its candidate loop and calls Select only for candidates that pass every other test,
        /// keeping the last candidate Select accepted. Its state therefore only spans one loop.
        /// </summary>
        private Clash.Selection _pick = new Clash.Selection();

        /// <summary>
        /// Elapsed time of the latest tick, stored by Iteration and read by ShouldActiveOne to
        /// scale its activation probability. It stays 0 until the first Iteration, which includes
        /// the ExtNew call made by New.
        /// </summary>
        private double _delta = 0;

        /// <summary>
        /// The arrays already start false. Clear also calls base.Clear, which runs after the
        /// Scenario constructor has finished.
        /// </summary>
        public Control(Clash.FileOpener file_open)
            : base(file_open)
        {
            Clear();
        }

        /// <summary>
        /// Declared with new, so it hides Scenario.Clear rather than overriding it. A call through
        /// a Scenario-typed reference runs only the base version and leaves the AI and fog flags
        /// unchanged.
        /// </summary>
        public new void Clear()
        {
            base.Clear();
            _is_ai[0] = _is_ai[1] = false;
            _is_fow[0] = _is_fow[1] = false;
        }

        /// <summary>
        /// ExtNew runs only after the base load succeeds. A failed load returns false without
        /// touching SAM activity flags or spotting.
        /// </summary>
        public bool New(TextReader istr)
        {
            if (!base.New(istr))
            {
                return false;
            }
            ExtNew();
            return true;
        }

        /// <summary>
        /// XNoSide has no slot in the two-entry array, so it is answered as no fog before any
        /// indexing.
        /// </summary>
        public override bool IsFOW(SideValue side)
        {
            if (side == SideValue.XNoSide)
            {
                return false;
            }
            return _is_fow[(int)side];
        }

        public void SetFOW(SideValue side, bool is_fow)
        {
            _is_fow[(int)side] = is_fow;
        }

        /// <summary>
        /// Unlike IsFOW, there is no XNoSide guard here. The cast side is used directly as an
        /// index, so callers must pass one of the two playing sides.
        /// </summary>
        public override bool IsAI(SideValue side)
        {
            return _is_ai[(int)side];
        }

        public void SetAI(SideValue side, bool is_ai)
        {
            _is_ai[(int)side] = is_ai;
        }

        /// <summary>
        /// Returns false and does no AI work when the five-argument Iteration fails; otherwise
        /// every AI routine runs once. shots receives at most one aircraft shot and one SM-site
        /// shot per tick, and cyberattacks at most one PTarget.
        /// </summary>
        public bool Iteration(double delta, List<Crashed> crashed,
            List<Shot> hits, List<Shot> shots,
            List<PTarget> cyberattacks,
            ref string message)
        {
            if (!Iteration(delta, crashed, hits, shots, ref message))
            {
                return false;
            }
            // Stored before any AI routine runs, because ShouldActiveOne, reached from AISMSite,
            // turns it into a per-site probability.
            _delta = delta;
            AISMSite();							 // AISMSite has to precede AIFire
            // AIFire and AISMFire append to the same shots list the five-argument Iteration
            // received, after that call has finished with it.
            AIFire(shots);
            AISMFire(shots);
            // The remaining routines issue orders rather than shots. Each examines one counter, or
            // one target for AIIntercept and AIRescue, chosen from Iterator, so over many ticks
            // they reach different units.
            AITanker();
            AIReturn();
            AIIntercept();
            AIAttack();
            AIRescue();
            AICyber(delta, cyberattacks);
            return true;
        }

        /// <summary>
        /// Reads what Write produces: the base scenario, then the two AI flags and the two fog
        /// flags through StreamIO.Read. Any failed read returns false, possibly after some flags
        /// have already been overwritten.
        /// </summary>
        public bool Read(TextReader istr)
        {
            if (!base.Read(istr))
            {
                return false;
            }
            if (!Clash.StreamIO.Read(istr, out _is_ai[0]) ||
                !Clash.StreamIO.Read(istr, out _is_ai[1]))
            {
                return false;
            }
            if (!Clash.StreamIO.Read(istr, out _is_fow[0]) ||
                !Clash.StreamIO.Read(istr, out _is_fow[1]))
            {
                return false;
            }
            // Discards whatever remains of the fog line so the reader is left at the start of the
            // next line.
            istr.ReadLine();
            return true;
        }

        /// <summary>
        /// After the base scenario, writes two lines of space-separated 1 or 0 values: AI flags
        /// first, then fog flags, side index 0 before 1. For example, a human side 0 against an AI
        /// side 1, with fog on for both, gives "0 1" then "1 1".
        /// </summary>
        public bool Write(TextWriter ostr)
        {
            if (!base.Write(ostr))
            {
                return false;
            }
            ostr.Write(_is_ai[0] ? 1 : 0);
            ostr.Write(' ');
            ostr.Write(_is_ai[1] ? 1 : 0);
            ostr.WriteLine();
            ostr.Write(_is_fow[0] ? 1 : 0);
            ostr.Write(' ');
            ostr.Write(_is_fow[1] ? 1 : 0);
            ostr.WriteLine();
            return true;
        }

        //
        // AIFire
        //
        private void AIFire(List<Shot> shots)
        {
            // Tries the shot searches in a fixed priority and stops at the first that succeeds, so
            // at most one aircraft shot is made per tick. The order is: counter, shot, command
            // node, SM site, ground target, air base, radar site, AAA site, then a sonobuoy drop.
            // counter receives the shooter from whichever search succeeded, and that search leaves
            // the shooter's active ordnance set for MakeShot.
            Counter counter;
            if (ShouldFire(out counter, out Counter counter_target))
            {
                Shot shot = new Shot();
                MakeShot(shot, counter, counter_target);
                shots.Add(shot);
            }
            else if (ShouldFire(out counter, out Shot shot_target))
            {
                Shot shot = new Shot();
                MakeShot(shot, counter, shot_target);
                shots.Add(shot);
            }
            else if (ShouldFire(out counter, out CommandNode command_node))
            {
                Shot shot = new Shot();
                MakeShot(shot, counter, command_node);
                shots.Add(shot);
            }
            else if (ShouldFire(out counter, out SMSite sm_site))
            {
                Shot shot = new Shot();
                MakeShot(shot, counter, sm_site);
                shots.Add(shot);
            }
            else if (ShouldFire(out counter, out Target target))
            {
                Shot shot = new Shot();
                MakeShot(shot, counter, target);
                shots.Add(shot);
            }
            else if (ShouldFire(out counter, out AirBase air_base))
            {
                Shot shot = new Shot();
                MakeShot(shot, counter, air_base);
                shots.Add(shot);
            }
            else if (ShouldFire(out counter, out RadarSite radar_site))
            {
                Shot shot = new Shot();
                MakeShot(shot, counter, radar_site);
                shots.Add(shot);
            }
            else if (ShouldFire(out counter, out AAASite aaa_site))
            {
                Shot shot = new Shot();
                MakeShot(shot, counter, aaa_site);
                shots.Add(shot);
            }
            else if (ShouldDrop(out counter))
            {
                Shot shot = new Shot();
                // The dropping counter is passed as both shooter and target.
                MakeShot(shot, counter, counter);
                shots.Add(shot);
            }
        }

        /// <summary>
        /// Uses the air-to-air slice size. On success, the ordnance switched by the per-counter
        /// check stays active, so MakeShot uses the sonobuoy.
        /// </summary>
        private bool ShouldDrop(out Counter counter)
        {
            counter = null;
            int n_counters = Counters.Count;
            if (n_counters == 0)
            {
                return false;
            }
            int iter_interval = n_counters / XAirToAirFrequency + 1;
            // iter_start moves on by one slice for each Iterator step and wraps modulo the count.
            // With 25 counters the slice is 25 / 10 + 1 = 3, and Iterator 9 starts at 27 % 25 = 2,
            // visiting counters 2, 3 and 4.
            int iter_start = (Iterator * iter_interval) % n_counters;
            for (int didx = 0; didx < iter_interval; didx++)
            {
                int cidx = (iter_start + didx) % n_counters;
                // An exception while checking one counter is swallowed and the scan moves on to
                // the next index. counter keeps whatever value the last index gave it.
                try
                {
                    counter = Counters[cidx];
                    if (ShouldDrop(counter, cidx))
                    {
                        return true;
                    }
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// A sonobuoy is dropped only by a counter that is not crashed or hangared, carries a load
        /// and has a patrol as its next order. Its loadout must also yield a sonobuoy, it must be
        /// able to fire at its own position, and no same-side sonobuoy may already lie within the
        /// buoy's maximum range.
        /// </summary>
        private bool ShouldDrop(Counter counter, int src_idx)
        {
            UnitItem unit = counter.Unit;
            SideValue side = unit.Side;
            // AI sides skip the auto-fire check entirely; a human side needs ShouldControlAuto to
            // allow auto fire.
            if (!IsAI(side) && !ShouldControlAuto(counter, Counter.XAutoFire))
            {
                return false;
            }
            if (counter.HasFlag(Counter.XCrashed | Counter.XInHangar))
            {
                return false;
            }
            if (counter.CurrentLoad().Count == 0)
            {
                return false;
            }
            // NextOrder with null serves as the counter's next order; having no order at all means
            // no drop.
            LinkedListNode<Order> node = NextOrder(counter, null);
            if (node == null)
            {
                return false;
            }
            if (node.Value.Type != OrderValue.XPatrolOrder)
            {
                return false;
            }
            // Saved because SetSonobuoy changes the active ordnance; it is put back whenever the
            // drop is rejected after that point.
            int old_active = counter.Active;
            if (!counter.SetSonobuoy())
            {
                return false;
            }
            Ordnance ordnance = counter.ActiveOrdnance();
            // The 2 * MaxRange passed here is halved again inside GoodSonobuoy, so the spacing
            // test uses exactly MaxRange. With a buoy range of 8, any same-side sonobuoy shot
            // within 8 blocks the drop.
            if (CanFire(counter, counter) && GoodSonobuoy(side, 2 * ordnance.MaxRange, counter.Coor))
            {
                return true;
            }
            counter.Active = old_active;
            return false;
        }

        /// <summary>
        /// True when no shot with a sonobuoy weapon fired by side lies within half of max_range of
        /// coor.
        /// </summary>
        private bool GoodSonobuoy(SideValue side, double max_range, Coordinate coor)
        {
            return !SonobuoyInRange(side, max_range / 2, coor);
        }

        /// <summary>
        /// Scans every shot and skips those with no weapon. GetFiringSide decides whose buoy a shot
        /// is, so the other side's buoys never block a drop.
        /// </summary>
        private bool SonobuoyInRange(SideValue side, double max_range, Coordinate coor)
        {
            foreach (Shot shot in Shots)
            {
                Ordnance ordnance = shot.Weapon;
                double range = Coordinate.Range(shot.Coor, coor);
                if (ordnance != null && ordnance.HasFlag(Ordnance.XSonobuoy) &&
                    GetFiringSide(shot) == side && range <= max_range)
                {
                    return true;
                }
            }
            return false;
        }

        //
        // Search for aircraft that wants to fire at a radar site.
        //
        private bool ShouldFire(out Counter counter, out RadarSite target)
        {
            // Normal slice size. The search stops at the first counter in the slice that finds a
            // radar site, and an exception moves it on to the next counter.
            counter = null;
            target = null;
            int n_counters = Counters.Count;
            if (n_counters == 0)
            {
                return false;
            }
            int iter_interval = n_counters / XNormalFrequency + 1;
            int iter_start = (Iterator * iter_interval) % n_counters;
            for (int didx = 0; didx < iter_interval; didx++)
            {
                int cidx = (iter_start + didx) % n_counters;
                try
                {
                    counter = Counters[cidx];
			if (ShouldFire(counter, out target))
			{
				return true;
			}
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// The shooter must be an aircraft (ships return false), allowed auto fire, not a human
        /// plane on an intercept order, not crashed or hangared, with no shot of its own in flight
        /// and some load. A candidate site must match any attack order, be visible, pass CanFire
        /// with its mobile flag, have status above zero and pass TakeEMShot.
        /// </summary>
        private bool ShouldFire(Counter counter, out RadarSite target)
        {
            target = null;
            _pick.Reset(1);
            UnitItem unit = counter.Unit;
            SideValue side = unit.Side;
            if (Counter.IsShip(counter))
            {
                return false;
            }
            if (!ShouldControlAuto(counter, Counter.XAutoFire))
            {
                return false;
            }
            if (!IsAI(side) && HasInterceptOrder(counter))
            {  // Human plane can't roam around.
                return false;
            }
            if (counter.HasFlag(Counter.XCrashed | Counter.XInHangar))
            {
                return false;
            }
            if (HasShot(counter))
            {
                return false;
            }
            if (counter.CurrentLoad().Count == 0)
            {
                return false;
            }
            Coordinate dest = Coordinate.Invalid;
            // Returns the attack order's target index, or -1 when the counter has none. dest
            // receives the order's destination only when an order exists and otherwise stays
            // Invalid.
            int targidx = GetAttackTarget(counter, ref dest);
            int old_active = counter.Active;  // Save the active ordnance.
            // Changes the counter's active ordnance through SetMaxATGRange(false); CanFire and
            // TakeEMShot below test candidates against whatever it selects.
            counter.SetMaxATGRange(false);
            bool found = false;
            foreach (RadarSite item in RadarSites)
            {
                // With no attack order every radar site is a candidate. With one, only the ordered
                // index or a site at exactly the ordered coordinate qualifies.
                if (TargetMatches(targidx, IndexOf(item), dest, item.Coor))
                {
                    SideValue other_side = item.Side;
                    // Select is reached only after every other test passes, and a later passing
                    // site can replace an earlier one. The chosen site is therefore the last one
                    // Select accepted.
                    if (VisibleRadarSite(item) &&
                        CanFire(counter, other_side, item.Coor, false, false, false,
                                item.HasFlag(RadarSite.XRadarIsMobile)) &&
                        item.Status > 0 && TakeEMShot(counter, item) &&
                        _pick.Select())
                    {
                        target = item;
                        found = true;
                    }
                }
            }
            // On failure the saved ordnance is restored, so the search leaves the counter
            // unchanged. On success the ordnance chosen above stays active for MakeShot.
            if (!found)
            {
                counter.Active = old_active;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Filters ordnance against radar sites. An EM-pulse weapon is refused on a site already
        /// flagged as pulsed. A zero-speed EM weapon is allowed on a site whose Range() is nonzero,
        /// or one within a tenth of the weapon's maximum range: with MaxRange 50, a site with zero
        /// range must be closer than 5. A laser that gets past the EM checks is refused, and null
        /// ordnance is allowed.
        /// </summary>
        private bool TakeEMShot(Counter counter, RadarSite radar_site)
        {
            Ordnance ordnance = counter.ActiveOrdnance();
            if (ordnance != null && ordnance.HasFlag(Ordnance.XEMPulse))
            {
                if (radar_site.HasFlag(RadarSite.XRadarEMPulse))
                {
                    return false;
                }
                if (ordnance.Speed == 0)
                {
                    double range = Coordinate.Range(radar_site.Coor, counter.Coor);
                    double min_range = 0.1 * ordnance.MaxRange;
                    return radar_site.Range() != 0 || range < min_range;
                }
            }
            if (ordnance != null && ordnance.HasFlag(Ordnance.XLaser))
            {
                return false;
            }
            return true;
        }

        //
        // Search for aircraft that wants to fire at a command node.
        //
        private bool ShouldFire(out Counter counter, out CommandNode target)
        {
            // Same slice scan as the radar-site search, run over command nodes.
            counter = null;
            target = null;
            int n_counters = Counters.Count;
            if (n_counters == 0)
            {
                return false;
            }
            int iter_interval = n_counters / XNormalFrequency + 1;
            int iter_start = (Iterator * iter_interval) % n_counters;
            for (int didx = 0; didx < iter_interval; didx++)
            {
                int cidx = (iter_start + didx) % n_counters;
                try
                {
                    counter = Counters[cidx];
			if (ShouldFire(counter, out target))
			{
				return true;
			}
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Same filters as the radar-site version, using command-node visibility and passing the
        /// mobile-node flag to CanFire.
        /// </summary>
        private bool ShouldFire(Counter counter, out CommandNode command)
        {
            command = null;
            _pick.Reset(1);
            UnitItem unit = counter.Unit;
            SideValue side = unit.Side;
            if (Counter.IsShip(counter))
            {
                return false;
            }
            if (!ShouldControlAuto(counter, Counter.XAutoFire))
            {
                return false;
            }
            if (!IsAI(side) && HasInterceptOrder(counter))
            {  // Human plane can't roam around.
                return false;
            }
            if (counter.HasFlag(Counter.XCrashed | Counter.XInHangar))
            {
                return false;
            }
            if (HasShot(counter))
            {
                return false;
            }
            if (counter.CurrentLoad().Count == 0)
            {
                return false;
            }
            Coordinate dest = Coordinate.Invalid;
            int targidx = GetAttackTarget(counter, ref dest);
            int old_active = counter.Active;  // Save the active ordnance.
            counter.SetMaxATGRange(false);
            bool found = false;
            foreach (CommandNode item in CommandNodes)
            {
                if (TargetMatches(targidx, IndexOf(item), dest, item.Coor))
                {
                    SideValue other_side = item.Side;
                    if (VisibleCommandNode(item) &&
                        CanFire(counter, other_side, item.Coor, false, false, false,
                                item.HasFlag(CommandNode.XNodeIsMobile)) &&
                        item.Status > 0 && TakeEMShot(counter, item) &&
                        _pick.Select())
                    {
                        command = item;
                        found = true;
                    }
                }
            }
            if (!found)
            {
                counter.Active = old_active;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Like the radar-site rule, but a zero-speed EM weapon is allowed on a node only within a
        /// tenth of its maximum range. Nodes have no range-based exemption.
        /// </summary>
        private bool TakeEMShot(Counter counter, CommandNode command_node)
        {
            Ordnance ordnance = counter.ActiveOrdnance();
            if (ordnance != null && ordnance.HasFlag(Ordnance.XEMPulse))
            {
                if (command_node.HasFlag(CommandNode.XNodeEMPulse))
                {
                    return false;
                }
                if (ordnance.Speed == 0)
                {
                    double range = Coordinate.Range(command_node.Coor, counter.Coor);
                    double min_range = 0.1 * ordnance.MaxRange;
                    return range < min_range;
                }
            }
            if (ordnance != null && ordnance.HasFlag(Ordnance.XLaser))
            {
                return false;
            }
            return true;
        }

        //
        // Search for aircraft that wants to fire at an AAA site.
        //
        private bool ShouldFire(out Counter counter, out AAASite target)
        {
            // Same slice scan, run over AAA sites.
            counter = null;
            target = null;
            int n_counters = Counters.Count;
            if (n_counters == 0)
            {
                return false;
            }
            int iter_interval = n_counters / XNormalFrequency + 1;
            int iter_start = (Iterator * iter_interval) % n_counters;
            for (int didx = 0; didx < iter_interval; didx++)
            {
                int cidx = (iter_start + didx) % n_counters;
                try
                {
                    counter = Counters[cidx];
			if (ShouldFire(counter, out target))
			{
				return true;
			}
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Differs from the radar and command-node searches: no visibility test is made, and
        /// CanFire is always told the site is not mobile.
        /// </summary>
        private bool ShouldFire(Counter counter, out AAASite target)
        {
            target = null;
            _pick.Reset(1);
            UnitItem unit = counter.Unit;
            SideValue side = unit.Side;
            if (Counter.IsShip(counter))
            {
                return false;
            }
            if (!ShouldControlAuto(counter, Counter.XAutoFire))
            {
                return false;
            }
            if (!IsAI(side) && HasInterceptOrder(counter))
            {  // Human plane can't roam around.
                return false;
            }
            if (counter.HasFlag(Counter.XCrashed | Counter.XInHangar))
            {
                return false;
            }
            if (HasShot(counter))
            {
                return false;
            }
            if (counter.CurrentLoad().Count == 0)
            {
                return false;
            }
            Coordinate dest = Coordinate.Invalid;
            int targidx = GetAttackTarget(counter, ref dest);
            int old_active = counter.Active;  // Save the active ordnance.
            counter.SetMaxATGRange(false);
            bool found = false;
            foreach (AAASite item in AAASites)
            {
                if (TargetMatches(targidx, IndexOf(item), dest, item.Coor))
                {
                    SideValue other_side = item.Side;
                    if (CanFire(counter, other_side, item.Coor, false, false, false, false) &&
                        item.Status > 0 && TakeEMShot(counter, item) &&
                        _pick.Select())
                    {
                        target = item;
                        found = true;
                    }
                }
            }
            if (!found)
            {
                counter.Active = old_active;
                return false;
            }
            return true;
        }

        /// <summary>
        /// A zero-speed EM weapon needs the AAA site within a tenth of its maximum range; there is
        /// no radar exemption here.
        /// </summary>
        private bool TakeEMShot(Counter counter, AAASite aaa_site)
        {
            Ordnance ordnance = counter.ActiveOrdnance();
            if (ordnance != null && ordnance.HasFlag(Ordnance.XEMPulse))
            {
                if (aaa_site.HasFlag(AAASite.XAAAEMPulse))
                {
                    return false;
                }
                if (ordnance.Speed == 0)
                {
                    double range = Coordinate.Range(aaa_site.Coor, counter.Coor);
                    double min_range = 0.1 * ordnance.MaxRange;
                    return range < min_range;
                }
            }
            if (ordnance != null && ordnance.HasFlag(Ordnance.XLaser))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Anti-shot search over counters using the air-to-air slice size, so more counters are
        /// checked per tick than for ground targets.
        /// </summary>
        private bool ShouldFire(out Counter counter, out Shot target)
        {
            counter = null;
            target = null;
            int n_counters = Counters.Count;
            if (n_counters == 0)
            {
                return false;
            }
            int iter_interval = n_counters / XAirToAirFrequency + 1;
            int iter_start = (Iterator * iter_interval) % n_counters;
            for (int didx = 0; didx < iter_interval; didx++)
            {
                int cidx = (iter_start + didx) % n_counters;
                try
                {
                    counter = Counters[cidx];
			if (ShouldFire(counter, out target))
			{
				return true;
			}
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike the ground searches, ships are not excluded, and the in-flight check is
        /// HasShotShot rather than HasShot. SetAntiShot both tests a shot and switches the active
        /// ordnance for it.
        /// </summary>
        private bool ShouldFire(Counter counter, out Shot target)
        {
            target = null;
            _pick.Reset(1);
            UnitItem unit = counter.Unit;
            SideValue side = unit.Side;
            if (!ShouldControlAuto(counter, Counter.XAutoFire))
            {
                return false;
            }
            if (!IsAI(side) && HasInterceptOrder(counter))
            {  // Human plane can't roam around.
                return false;
            }
            if (counter.HasFlag(Counter.XCrashed | Counter.XInHangar))
            {
                return false;
            }
            if (HasShotShot(counter))
            {
                return false;
            }
            if (counter.CurrentLoad().Count == 0)
            {
                return false;
            }
            int old_active = counter.Active;  // Save the active ordnance.
            bool found = false;
            foreach (Shot item in Shots)
            {
                if (SetAntiShot(counter, item))
                {
                    if (_pick.Select())
                    {
                        target = item;
                        // SetAntiShot may switch ordnance for every shot it tests, so the ordnance
                        // in effect when a shot is picked is captured here. After the loop that
                        // value is restored; with no pick it is the ordnance from before the loop.
                        old_active = counter.Active;
                        found = true;
                    }
                }
            }
            counter.Active = old_active;
            return found;
        }

        /// <summary>
        /// Air-to-air slice scan. Unlike most scans, an exception ends the whole search for this
        /// tick instead of moving on to the next counter.
        /// </summary>
        private bool ShouldFire(out Counter counter, out Counter target)
        {
            counter = target = null;
            int n_counters = Counters.Count;
            if (n_counters == 0)
            {
                return false;
            }
            int iter_interval = n_counters / XAirToAirFrequency + 1;
            int iter_start = (Iterator * iter_interval) % n_counters;
            for (int didx = 0; didx < iter_interval; didx++)
            {
                int cidx = (iter_start + didx) % n_counters;
                try
                {
                    counter = Counters[cidx];
			if (ShouldFire(counter, out target))
			{
				return true;
			}
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }

        //
        // Search for an aircraft to fire at another counter.
        //
        private bool ShouldFire(Counter counter, out Counter target)
        {
            target = null;
            _pick.Reset(1);
            SideValue side = counter.Unit.Side;
            if (!ShouldControlAuto(counter, Counter.XAutoFire))
            {
                return false;
            }
            // A human-side counter with an attack order does not fire at other counters on its
            // own.
            if (!IsAI(side) && HasAttackOrder(counter))
            {
                return false;
            }
            if (counter.HasFlag(Counter.XCrashed | Counter.XInHangar))
            {
                return false;
            }
            if (counter.CurrentLoad().Count == 0)
            {
                return false;
            }
            bool has_air_shot = false;
            bool has_surface_shot = false;
            // The two flags from HasShot gate the loop below. When has_surface_shot is set,
            // surface candidates are skipped; when has_air_shot is set, all other candidates are
            // skipped.
            HasShot(counter, out has_air_shot, out has_surface_shot);
            int intercept_idx = -1;
            // A human side only takes the target named by its intercept order, if it has one; -1
            // means any target.
            if (!IsAI(side))
            {
                intercept_idx = GetInterceptTarget(counter);
            }
            int old_active = counter.Active;  // Save the active ordnance.
            // Tracks the ordnance active when the current pick was made, because SetMaxAAMRange
            // runs again for every later candidate.
            int best_active = old_active;
            bool found = false;
            foreach (Counter item in Counters)
            {
                if (item != counter)
                {
                    bool is_surface = Counter.IsSurface(item);
                    // A submarine counts as underwater only when the shooter is not a submarine
                    // itself.
                    bool is_underwater = Counter.IsSubmarine(item) && !Counter.IsSubmarine(counter);
                    if (!(is_surface && has_surface_shot) && !(!is_surface && has_air_shot))
                    {
                        counter.SetMaxAAMRange(is_surface, is_underwater);
                        // SaveABM and SaveDE veto ordnance to be held back for this target; Select
                        // is reached only after both allow the shot.
                        if (CanFire(counter, item) && !SaveABM(counter, item) &&
                            !SaveDE(counter, item) && _pick.Select())
                        {
                            // When Select accepts a candidate that is not the intercept target,
                            // that candidate is ignored and does not replace an earlier pick.
                            if (intercept_idx < 0 || IndexOf(item) == intercept_idx)
                            {
                                target = item;
                                best_active = counter.Active;
                                found = true;
                            }
                        }
                    }
                }
            }
            if (!found)
            {
                counter.Active = old_active;
                return false;
            }
            // Restores the ordnance of the pick. For non-surface targets, SetMinAAMRange is then
            // called with the target's position, direction, low and high flags and stealth, and
            // may change the ordnance again before WillHit.
            counter.Active = best_active;
            if (!Counter.IsSurface(target))
            {
                counter.SetMinAAMRange(target.Coor, target.Direction, target.FlyingLOW(),
                                       target.FlyingHigh(), target.Stealth());
            }
            // A computed miss restores the original ordnance and gives up on this counter. On
            // success the active ordnance is copied into ActiveTS.
            if (!WillHit(counter, target))
            {
                counter.Active = old_active;
                return false;
            }
            counter.ActiveTS = counter.Active;
            return true;
        }

        //
        // Search for aircraft that wants to fire at an SM site.
        //
        private bool ShouldFire(out Counter counter, out SMSite target)
        {
            // Normal slice scan for counters firing at SM sites. An exception ends the search for
            // this tick.
            counter = null;
            target = null;
            int n_counters = Counters.Count;
            if (n_counters == 0)
            {
                return false;
            }
            int iter_interval = n_counters / XNormalFrequency + 1;
            int iter_start = (Iterator * iter_interval) % n_counters;
            for (int didx = 0; didx < iter_interval; didx++)
            {
                int cidx = (iter_start + didx) % n_counters;
                try
                {
                    counter = Counters[cidx];
			if (ShouldFire(counter, out target))
			{
				return true;
			}
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Chooses the closest SM site that passes the filters rather than a random one, so _pick
        /// is not used. close_range starts at Double.MaxValue, so the first qualifying site always
        /// wins, and ties keep the earlier site.
        /// </summary>
        private bool ShouldFire(Counter counter, out SMSite target)
        {
            target = null;
            UnitItem unit = counter.Unit;
            SideValue side = unit.Side;
            if (Counter.IsShip(counter))
            {
                return false;
            }
            if (!ShouldControlAuto(counter, Counter.XAutoFire))
            {
                return false;
            }
            if (!IsAI(side) && HasInterceptOrder(counter))
            {  // Human plane can't roam around.
                return false;
            }
            if (counter.HasFlag(Counter.XCrashed | Counter.XInHangar))
            {
                return false;
            }
            if (HasShot(counter))
            {
                return false;
            }
            if (counter.CurrentLoad().Count == 0)
            {
                return false;
            }
            Coordinate dest = Coordinate.Invalid;
            int targidx = GetAttackTarget(counter, ref dest);
            int old_active = counter.Active;  // Save the active ordnance.
            counter.SetMaxATGRange(false);
            double close_range = Double.MaxValue;
            foreach (SMSite item in SMSites)
            {
                if (TargetMatches(targidx, IndexOf(item), dest, item.Coor))
                {
                    double range = Coordinate.Range(item.Coor, counter.Coor);
                    // Uses the two-argument CanFire with the site itself, and requires status
                    // above zero.
                    if (CanFire(counter, item) && item.Status > 0 && TakeEMShot(counter, item) &&
                        range < close_range)
                    {
                        target = item;
                        close_range = range;
                    }
                }
            }
            if (target == null)
            {
                counter.Active = old_active;
                return false;
            }
            return true;
        }

        //
        // Search for an anti-armor firing.
        //
        private bool ShouldFire(out Counter counter, out Target target)
        {
            // Normal slice scan over counters for shots at ground targets.
            counter = null;
            target = null;
            int n_counters = Counters.Count;
            if (n_counters == 0)
            {
                return false;
            }
            int iter_interval = n_counters / XNormalFrequency + 1;
            int iter_start = (Iterator * iter_interval) % n_counters;
            for (int didx = 0; didx < iter_interval; didx++)
            {
                int cidx = (iter_start + didx) % n_counters;
                try
                {
                    counter = Counters[cidx];
			if (ShouldFire(counter, out target))
			{
				return true;
			}
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// On top of the common filters, a counter carrying WMD never fires here. Each candidate
        /// first sets the ordnance for its own underwater state, then GoodTarget and TakeEMShot
        /// check it.
        /// </summary>
        private bool ShouldFire(Counter counter, out Target target)
        {
            target = null;
            _pick.Reset(1);
            UnitItem unit = counter.Unit;
            SideValue side = unit.Side;
            if (Counter.IsShip(counter))
            {
                return false;
            }
            if (!ShouldControlAuto(counter, Counter.XAutoFire))
            {
                return false;
            }
            if (!IsAI(side) && HasInterceptOrder(counter))
            {  // Human plane can't roam around.
                return false;
            }
            if (counter.HasFlag(Counter.XCrashed | Counter.XInHangar))
            {
                return false;
            }
            if (HasShot(counter))
            {
                return false;
            }
            if (Counter.HasWMD(counter))
            {
                return false;
            }
            if (counter.CurrentLoad().Count == 0)
            {
                return false;
            }
            Coordinate dest = Coordinate.Invalid;
            int targidx = GetAttackTarget(counter, ref dest);
            int old_active = counter.Active;  // Save the active ordnance.
            bool found = false;
            foreach (Target item in Targets)
            {
                if (TargetMatches(targidx, IndexOf(item), dest, item.Coor))
                {
                    bool underwater = item.IsUnderwater();
                    counter.SetMaxATGRange(underwater);
                    if (GoodTarget(counter, item) &&
                        TakeEMShot(counter, item) && _pick.Select())
                    {
                        target = item;
                        found = true;
                    }
                }
            }
            if (!found)
            {
                counter.Active = old_active;
                return false;
            }
            // The loop may have left ordnance set for a later candidate, so it is selected again
            // for the picked target's underwater state.
            bool is_underwater = target.IsUnderwater();
            counter.SetMaxATGRange(is_underwater);
            return true;
        }

        private bool ShouldFire(out Counter counter, out AirBase target)
        {
            counter = null;
            target = null;
            int n_counters = Counters.Count;
            if (n_counters == 0)
            {
                return false;
            }
            int iter_interval = n_counters / XNormalFrequency + 1;
            int iter_start = (Iterator * iter_interval) % n_counters;
            for (int didx = 0; didx < iter_interval; didx++)
            {
                int cidx = (iter_start + didx) % n_counters;
                try
                {
                    counter = Counters[cidx];
			if (ShouldFire(counter, out target))
			{
				return true;
			}
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Same pattern as the AAA search: no visibility check, not mobile, and Status is called as
        /// a method on air bases.
        /// </summary>
        private bool ShouldFire(Counter counter, out AirBase target)
        {
            target = null;
            _pick.Reset(1);
            UnitItem unit = counter.Unit;
            SideValue side = unit.Side;
            if (Counter.IsShip(counter))
            {
                return false;
            }
            if (!ShouldControlAuto(counter, Counter.XAutoFire))
            {
                return false;
            }
            if (!IsAI(side) && HasInterceptOrder(counter))
            {  // Human plane can't roam around.
                return false;
            }
            if (counter.HasFlag(Counter.XCrashed | Counter.XInHangar))
            {
                return false;
            }
            if (HasShot(counter))
            {
                return false;
            }
            if (counter.CurrentLoad().Count == 0)
            {
                return false;
            }
            Coordinate dest = Coordinate.Invalid;
            int targidx = GetAttackTarget(counter, ref dest);
            int old_active = counter.Active;  // Save the active ordnance.
            counter.SetMaxATGRange(false);
            bool found = false;
            foreach (AirBase item in AirBases)
            {
                if (TargetMatches(targidx, IndexOf(item), dest, item.Coor))
                {
                    SideValue other_side = item.Side;
                    if (CanFire(counter, other_side, item.Coor, false, false, false, false) &&
                        item.Status() > 0 && TakeEMShot(counter, item) && _pick.Select())
                    {
                        target = item;
                        found = true;
                    }
                }
            }
            if (!found)
            {
                counter.Active = old_active;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Here the slice walks counters as targets for an SM site, not as shooters; a site is
        /// chosen for each target.
        /// </summary>
        private bool ShouldFire(out SMSite sm_site, out Counter target)
        {
            sm_site = null;
            target = null;
            int n_counters = Counters.Count;
            if (n_counters == 0)
            {
                return false;
            }
            int iter_interval = n_counters / XNormalFrequency + 1;
            int iter_start = (Iterator * iter_interval) % n_counters;
            for (int didx = 0; didx < iter_interval; didx++)
            {
                int cidx = (iter_start + didx) % n_counters;
                try
                {
                    target = Counters[cidx];
	                if (ShouldFire(out sm_site, target))
                	{
                    	return true;
                	}
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Ground, carrier, runway, off-map, hangared and crashed counters are never SM targets. A
        /// surface target gets at most one SM shot and skips ShouldLaunch. An air target may have
        /// up to XMaxSAMShots in flight, and the chosen site must also agree to launch.
        /// </summary>
        private bool ShouldFire(out SMSite sm_site, Counter target)
        {
            sm_site = null;
            if (target.HasFlag(Counter.XCrashed | Counter.XOnGround | Counter.XInHangar |
                               Counter.XOnCarrier | Counter.XOnRunway | Counter.XOffMap))
            {                      // Avoid fighting target with these flags on.
                return false;
            }
            // With 3 SM shots already at an aircraft, the cap of 3 stops a fourth.
            int n_shots = TotalSMShots(target);
            if (Counter.IsSurface(target) && n_shots > 0)
            {                       // Don't launch two ship missile on one ship.
                return false;
            }
            if (n_shots >= XMaxSAMShots)
            {                       // Don't overuse the SAM.
                return false;
            }
            if (!ChooseSAMSite(out sm_site, target))
            {
                return false;
            }
            return Counter.IsSurface(target) || ShouldLaunch(sm_site);
        }

        //
        // Search for an SM site to fire at a shot.
        //
        private bool ShouldFire(out SMSite sm_site, out Shot target)
        {
            // Slice scan over shots for SM interception, sized with the normal divisor; Shots is
            // read by position with ElementAt.
            sm_site = null;
            target = null;
            int n_shots = Shots.Count;
            if (n_shots == 0)
            {
                return false;
            }
            int iter_interval = n_shots / XNormalFrequency + 1;
            int iter_start = (Iterator * iter_interval) % n_shots;
            for (int didx = 0; didx < iter_interval; didx++)
            {
                int cidx = (iter_start + didx) % n_shots;
                try
                {
                    target = Shots.ElementAt(cidx);
                    if (ShouldFire(out sm_site, target))
                    {
                        return true;
                    }
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// A shot can draw as many SM shots as its Number: a shot with Number 2 stops drawing once
        /// 2 are in flight.
        /// </summary>
        private bool ShouldFire(out SMSite sm_site, Shot target)
        {
            sm_site = null;
            if (TotalSMShots(target) >= target.Number)
            {
                return false;
            }
            if (!ChooseSAMSite(out sm_site, target))
            {
                return false;
            }
            return ShouldLaunch(sm_site);
        }

        /// <summary>
        /// Examines one PTarget per tick, treating the side-A list followed by the side-B list as
        /// one combined index. With 3 side-A and 2 side-B entries, Iterator 7 gives 7 % 5 = 2, the
        /// third side-A entry. Iterator 9 gives 4, which is side-B entry 4 - 3 = 1.
        /// </summary>
        private bool ShouldFire(out SMSite sm_site, out PTarget ptarget)
        {
            sm_site = null;
            ptarget = null;
            int n_ptargets = PTargets(SideValue.XSideA, true).Count +
                PTargets(SideValue.XSideB, true).Count;
            if (n_ptargets == 0)
            {
                return false;
            }
            int iter_start = Iterator % n_ptargets;
            int n_a = PTargets(SideValue.XSideA, true).Count;

            try
            {
                if (iter_start < n_a)
                {
                    ptarget = PTargets(SideValue.XSideA, true)[iter_start];
                }
                else
                {
                    ptarget = PTargets(SideValue.XSideB, true)[iter_start - n_a];
                }
                if (ShouldFire(out sm_site, ptarget))
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// A PTarget with zero status, or with any SM shot already aimed at it, is skipped.
        /// Otherwise the nearest idle SM site that can fire at it is used, with no ShouldLaunch
        /// check.
        /// </summary>
        private bool ShouldFire(out SMSite sm_site, PTarget ptarget)
        {
            sm_site = null;
            if (StatusOf(ptarget) == 0 || TotalSMShots(ptarget) > 0)
            {
                return false;
            }
            if (!ChooseSMSite(out sm_site, ptarget))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Scratch coordinate shared by every WillHit and HitLocation call. The shot version of
        /// HitLocation first stores the shot's aim point here and then writes the intercept point
        /// into it, and WillHit reads it right afterwards. Because it is static, the value is
        /// shared by every Control instance.
        /// </summary>
        private static Coordinate _hit_to;

        //
        // returns true if a given target ready to fight
        //
        private bool GoodTarget(Counter counter, Target target)
        {
            // A ground target is eligible when visible, alive and not captured. CanFire then
            // receives its position, the underwater flag, a ship flag taken from the naval asset
            // type, and a moving flag set when the asset's MaxSpeed is nonzero.
            if (!VisibleTarget(target))
            {
                return false;
            }
            if (target.Status == 0)
            {
                return false;
            }
            if (target.HasFlag(Target.XTargetCaptured))
            {
                return false;
            }
            SideValue other_side = target.Side;
            bool is_underwater = target.IsUnderwater();
            bool is_ship = target.Asset == AssetValue.XNavalAsset;
            bool is_moving = MaxSpeed(target.Asset) != 0;
            return CanFire(counter, other_side, target.Coor, false, is_underwater,
                           is_ship, is_moving);
        }

        //
        // returns intercept target counter
        //
        private int GetInterceptTarget(Counter counter)
        {
            // Returns the target index of the first intercept order in Orders issued to this
            // counter, or -1 when there is none; later intercept orders for the same counter are
            // ignored.
            int idx = IndexOf(counter);
            foreach (Order order in Orders)
            {
                if (order.Type == OrderValue.XInterceptOrder
                    && order.Aircraft == idx)
                {
                    return order.Target;
                }
            }
            return -1;
        }

        /// <summary>
        /// A tidx below zero matches every candidate. Otherwise the candidate qualifies if its list
        /// index equals tidx or its coordinate exactly equals the order's destination.
        /// </summary>
        private bool TargetMatches(int tidx, int cidx, Coordinate target, Coordinate coor)
        {
            return tidx < 0 || tidx == cidx || target == coor;
        }

        /// <summary>
        /// Like GetInterceptTarget, but for attack orders, and it also writes the order's
        /// destination into tgt. When no order exists, tgt is left as passed.
        /// </summary>
        private int GetAttackTarget(Counter counter, ref Coordinate tgt)
        {
            int idx = IndexOf(counter);
            foreach (Order order in Orders)
            {
                if (order.Type == OrderValue.XAttackOrder
                    && order.Aircraft == idx)
                {
                    tgt = order.To;
                    return order.Target;
                }
            }
            return -1;
        }

        /// <summary>
        /// Holds back anti-ballistic ordnance: true (hold) when the target cannot fire at the
        /// counter, so ABM ordnance is used only against targets that can. Other ordnance is never
        /// held back here.
        /// </summary>
        private bool SaveABM(Counter counter, Counter target)
        {
            if (!counter.ActiveOrdnance().HasFlag(Ordnance.XAntiBallistic))
            {
                return false;
            }
            return !CanFire(target, counter);
        }

        /// <summary>
        /// Holds back laser and EM-pulse ordnance against a target that already carries the
        /// radiation or EM-pulse extra flags.
        /// </summary>
        private bool SaveDE(Counter counter, Counter target)
        {
            Ordnance ordnance = counter.ActiveOrdnance();
            return target.HasXFlag(Counter.XXRadiation | Counter.XXEMPulse) &&
                (ordnance.HasFlag(Ordnance.XLaser) || ordnance.HasFlag(Ordnance.XEMPulse));
        }

        /// <summary>
        /// SM sites use the same EM rule as radar sites, but the zero-speed exemption comes from
        /// HasRadar rather than a nonzero Range.
        /// </summary>
        private bool TakeEMShot(Counter counter, SMSite sm_site)
        {
            Ordnance ordnance = counter.ActiveOrdnance();
            if (ordnance != null && ordnance.HasFlag(Ordnance.XEMPulse))
            {
                if (sm_site.HasFlag(SMSite.XSMEMPulse))
                {
                    return false;
                }
                if (ordnance.Speed == 0)
                {
                    double range = Coordinate.Range(sm_site.Coor, counter.Coor);
                    double min_range = 0.1 * ordnance.MaxRange;
                    return sm_site.HasRadar() || range < min_range;
                }
            }
            if (ordnance != null && ordnance.HasFlag(Ordnance.XLaser))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ground targets follow the SM-site rule: a zero-speed EM weapon is allowed on a target
        /// with radar, or on one within a tenth of the weapon's maximum range.
        /// </summary>
        private bool TakeEMShot(Counter counter, Target target)
        {
            Ordnance ordnance = counter.ActiveOrdnance();
            if (ordnance != null && ordnance.HasFlag(Ordnance.XEMPulse))
            {
                if (target.HasFlag(Target.XTargetEMPulse))
                {
                    return false;
                }
                if (ordnance.Speed == 0)
                {
                    double range = Coordinate.Range(target.Coor, counter.Coor);
                    double min_range = 0.1 * ordnance.MaxRange;
                    return target.HasRadar() || range < min_range;
                }
            }
            if (ordnance != null && ordnance.HasFlag(Ordnance.XLaser))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Air bases follow the radar-site rule, with the zero-speed exemption when the base's
        /// Range() is nonzero.
        /// </summary>
        private bool TakeEMShot(Counter counter, AirBase air_base)
        {
            Ordnance ordnance = counter.ActiveOrdnance();
            if (ordnance != null && ordnance.HasFlag(Ordnance.XEMPulse))
            {
                if (air_base.HasFlag(AirBase.XBaseEMPulse))
                {
                    return false;
                }
                if (ordnance.Speed == 0)
                {
                    double range = Coordinate.Range(air_base.Coor, counter.Coor);
                    double min_range = 0.1 * ordnance.MaxRange;
                    return air_base.Range() != 0 || range < min_range;
                }
            }
            if (ordnance != null && ordnance.HasFlag(Ordnance.XLaser))
            {
                return false;
            }
            return true;
        }

        //
        // True if an aircraft can fire automatically.
        //
        private bool ShouldControlAuto(Counter counter, uint flag)
        {
            // flag is the automatic behaviour being asked for. The two auto-return refusals below
            // apply only when flag is XAutoReturn. Past them, the host passes AI sides outright.
            // Otherwise, including AI sides on a machine that is not the host, the counter must
            // carry the requested auto flag and not be under other control.
            UnitItem unit = counter.Unit;
            Aircraft aircraft = unit.Base;
            SideValue side = unit.Side;
            // Auto-return needs a fly-to/patrol order or a dogfight, and is refused for aircraft
            // without control and for missiles. ShouldReturn uses this same flag to decide
            // eligibility.
            if (flag == Counter.XAutoReturn && !HasFlyToPatrolOrder(counter)
                && !counter.HasFlag(Counter.XInDogfight))
            {
                return false;
            }
            if (flag == Counter.XAutoReturn && aircraft.HasFlag(Aircraft.XNoControl | Aircraft.XMissile))
            {
                return false;
            }
            if (IsHost && IsAI(side))
            {
                return true;
            }
            if (counter.HasAuto(flag)
                && !OtherControl(counter))
            {
                return true;
            }
            return false;
        }

        //
        // AISMFire
        //
        private void AISMFire(List<Shot> shots)
        {
            // Priority is shots first, then counters, then PTargets, so at most one SM shot is
            // made per tick.
            SMSite sm_site;
            Counter counter_target;
            Shot shot_target;
            PTarget ptarget;
            if (ShouldFire(out sm_site, out shot_target))
            {
                Shot shot = new Shot();
                MakeShot(shot, sm_site, shot_target);
                shots.Add(shot);
            }
            else if (ShouldFire(out sm_site, out counter_target))
            {
                Shot shot = new Shot();
                MakeShot(shot, sm_site, counter_target);
                shots.Add(shot);
            }
            else if (ShouldFire(out sm_site, out ptarget))
            {
                Shot shot = new Shot();
                MakeShot(shot, sm_site, ptarget.Target, ptarget.Index);
                shots.Add(shot);
            }
        }

        /// <summary>
        /// Picks the nearest SM site on a side other than the target's that IsGoodSMFire accepts,
        /// that CanFire allows and whose intercept point WillHit accepts. closest starts at
        /// Double.MaxValue, so any qualifying site can replace the empty choice.
        /// </summary>
        private bool ChooseSAMSite(out SMSite sm_site, Counter target)
        {
            sm_site = null;
            if (SMSites.Count == 0)
            {
                return false;
            }
            SideValue side = target.Unit.Side;
            double closest = Double.MaxValue;
            foreach (SMSite item in SMSites)
            {
                if (IsGoodSMFire(item, target))
                {
                    double range = Coordinate.Range(item.Coor, target.Coor);
                    if (item.Side != side && CanFire(item, target) && range < closest &&
                        WillHit(item, target))
                    {
                        sm_site = item;
                        closest = range;
                    }
                }
            }
            return sm_site != null;
        }

        private bool IsGoodSMFire(SMSite site, Counter target)
        {
            if (site.IsSAM())
            {
                if (Counter.IsSurface(target))
                {
                    return false;
                }
                // SAM sites never engage surface targets, and AI-dormant or inactive ones are
                // skipped here.
                return !site.HasFlag(SMSite.XSMAIDormant) && !site.HasFlag(SMSite.XSMInactive);
            }
            // A non-SAM site takes any target, except that a site armed with nuclear ordnance
            // never fires at a ship.
            Ordnance ordnance = site.Weapon;
            if (Counter.IsShip(target) && ordnance != null && ordnance.HasFlag(Ordnance.XNuclear))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// For shot targets, any site that is not dormant or inactive and belongs to a side other
        /// than the shot's firer may be chosen, nearest first. It must also be able to fire at the
        /// shot and hit it.
        /// </summary>
        private bool ChooseSAMSite(out SMSite sm_site, Shot target)
        {
            sm_site = null;
            if (SMSites.Count == 0)
            {
                return false;
            }
            SideValue side = GetFiringSide(target);
            double closest = Double.MaxValue;
            foreach (SMSite item in SMSites)
            {
                if (!item.HasFlag(SMSite.XSMAIDormant) && !item.HasFlag(SMSite.XSMInactive))
                {
                    double range = Coordinate.Range(item.Coor, target.Coor);
                    if (item.Side != side && CanFire(item, target) && range < closest &&
                        WillHit(item, target))
                    {
                        sm_site = item;
                        closest = range;
                    }
                }
            }
            return sm_site != null;
        }

        /// <summary>
        /// Only sites with no shots in flight engage a PTarget. No WillHit test is made; CanFire
        /// receives the PTarget's side and coordinate.
        /// </summary>
        private bool ChooseSMSite(out SMSite sm_site, PTarget ptarget)
        {
            sm_site = null;
            if (SMSites.Count == 0)
            {
                return false;
            }
            SideValue side = Side(ptarget);
            double closest = Double.MaxValue;
            foreach (SMSite item in SMSites)
            {
                if (TotalShots(item) == 0)
                {
                    Coordinate coor = Coor(ptarget);
                    double range = Coordinate.Range(item.Coor, coor);
                    if (item.Side != side && CanFire(item, side, coor, false, false) &&
                        range < closest)
                    {
                        sm_site = item;
                        closest = range;
                    }
                }
            }
            return sm_site != null;
        }

        /// <summary>
        /// Limits a site's shots in flight to the smaller of XMaxSAMShots and a third of its Number
        /// rounded up. It then allows the launch for auto-fire sites, or for AI sides when the site
        /// is not dormant.
        /// </summary>
        private bool ShouldLaunch(SMSite sm_site)
        {
            SideValue side = sm_site.Side;
            int max_shots = XMaxSAMShots;
            // (Number + 2) / 3 rounds up: Number 1 gives 1, 4 gives 2 and 9 gives 3. Number 0
            // gives 0, so the site never launches, since any shot count is at least 0.
            int site_shots = (sm_site.Number + 2) / 3;
            if (max_shots > site_shots)
            {
                max_shots = site_shots;
            }
            if (TotalShots(sm_site) >= max_shots)
            {
                return false;
            }
            // Auto fire wins even on a human side and even when the site is flagged dormant.
            if (sm_site.HasAuto(SMSite.XSMAutoFire))
            {
                return true;
            }
            if (!IsAI(side))
            {
                return false;
            }
            return !sm_site.HasFlag(SMSite.XSMAIDormant);
        }

        /// <summary>
        /// A zero-speed laser always hits. Otherwise the intercept point must lie between MinRange
        /// and 90% of MaxRange from the site: with MinRange 2 and MaxRange 40, hit points from 2 up
        /// to just under 36 are accepted.
        /// </summary>
        private bool WillHit(SMSite sm_site, Shot target)
        {
            Ordnance ordnance = sm_site.Weapon;
            if (ordnance.HasFlag(Ordnance.XLaser) && ordnance.Speed == 0)
            {
                return true;
            }
            // Having no intercept point, because there is no aim coordinate or no weapon, counts
            // as a miss.
            if (!HitLocation(ordnance, sm_site.Coor, target, ref _hit_to))
            {
                return false;
            }
            double range = Coordinate.Range(sm_site.Coor, _hit_to);
            return ordnance.MinRange <= range && range < 0.9 * ordnance.MaxRange;
        }

        //
        // Computes where an ordnance launched from coor meets a moving shot.
        //
        private bool HitLocation(Ordnance ordnance, Coordinate coor, Shot target, ref Coordinate to)
        {
            // Models the shot flying straight toward its aim coordinate at its weapon's speed,
            // then solves for the time at which ordnance launched from coor reaches it.
            double x = target.Coor.X;
            double y = target.Coor.Y;
            // GetTargetCoor writes the shot's aim point into _hit_to. Because WillHit passes
            // _hit_to as to, the result below overwrites that same field.
            if (!GetTargetCoor(target, out _hit_to))
            {
                return false;
            }
            double distance = Coordinate.Range(coor, target.Coor);
            // Subtracting 1.5 pi makes sin(heading) equal the cosine of the bearing and
            // -cos(heading) equal its sine. vx and vy below therefore point from the shot toward
            // its aim point, under the same sin and -cos convention used for counters.
            double heading = Math.Atan2(_hit_to.Y - y, _hit_to.X - x) - 1.5 * Math.PI;
            Ordnance weapon = target.Weapon;
            if (weapon == null)
            {
                return false;
            }
            double target_speed = weapon.Speed;
            if (ordnance == null)
            {
                return false;
            }
            double vx = target_speed * Math.Sin(heading);
            double vy = -target_speed * Math.Cos(heading);
            double dx = x - coor.X;
            double dy = y - coor.Y;
            double ordnance_speed = ordnance.Speed;
            // Setting the ordnance's travel, ordnance_speed * t, equal to the target's distance
            // after time t gives qa t^2 + qb t + qc = 0. qa is the difference of the squared
            // speeds, qb is twice the dot product of target velocity and offset, and qc is the
            // squared starting distance.
            double qa = target_speed * target_speed - ordnance_speed * ordnance_speed;
            double qb = 2 * (vx * dx + vy * dy);
            double qc = distance * distance;
            // The root with the minus sign is tried first and replaced by the other root when it
            // is negative. Example: a stationary target 100 away and ordnance speed 50 give qa =
            // -2500, qb = 0 and qc = 10000, so time = -10000 / -5000 = 2 and the hit point is the
            // target's own position.
            double time = (-qb - Math.Sqrt(qb * qb - 4 * qa * qc)) / (2 * qa);
            if (time < 0)
            {
                time = (-qb + Math.Sqrt(qb * qb - 4 * qa * qc)) / (2 * qa);
            }
            x += time * vx;
            y += time * vy;
            to = Coordinate.Set(x, y);
            return true;
        }

        //
        // AIIntercept
        //
        private void AIIntercept()
        {
            // Looks at one spotted target per tick and sends the nearest eligible enemy
            // interceptor after it.
            Counter counter;
            Counter target;
            if (ShouldIntercept(out counter, out target))
            {
                int cidx = IndexOf(counter);
                int tidx = IndexOf(target);
                // The intercept order points at the target's current coordinate and stores the
                // interceptor and target indices; the interceptor is then set to military speed.
                Order intercept = new Order(OrderValue.XInterceptOrder,
                                            target.Coor.X, target.Coor.Y, 0, 0,
                                            cidx, tidx, 0, 0,
                                            ProfileValue.XDefaultAttack);
                AddOrder(intercept, true, true);
                counter.SetSpeed(counter.MilitarySpeed);
            }
        }

        /// <summary>
        /// Only Counters[Iterator % count] is examined, and it is the target. side is the target's
        /// opposing side, the one that would intercept. The target is skipped if unspotted, already
        /// AI-targeted, already intercepted, not interceptable by that side, or inside that side's
        /// non-dormant SAM coverage.
        /// </summary>
        private bool ShouldIntercept(out Counter counter, out Counter target)
        {
            counter = target = null;
            int n_counters = Counters.Count;
            if (n_counters == 0)
            {
                return false;
            }
            int start = Iterator % n_counters;
            try
            {
                target = Counters[start];
                UnitItem unit = target.Unit;
                Aircraft aircraft = unit.Base;
                SideValue side = Misc.OtherSide(unit.Side);
                if (!target.HasFlag(Counter.XIsSpotted) || target.HasFlag(Counter.XAITargeted) ||
                    HasIntercept(target) || !target.Interceptable(side))
                {
                    return false;
                }
                if (InNonDormantSM(target.Coor, side, aircraft.Stealth))
                {
                    return false;
                }
                counter = null;
                double closest = Double.MaxValue;
                // Each candidate must pass IsInterceptEnemy, be on the intercepting side and pass
                // ShouldIntercept. closest is passed in, so only a nearer candidate can replace
                // the current choice.
                foreach (Counter item in Counters)
                {
                    UnitItem item_unit = item.Unit;
                    if (IsInterceptEnemy(item, target))
                    {
                        double range = Coordinate.Range(item.Coor, target.Coor);
                        if (item_unit.Side == side && ShouldIntercept(item, target, range, closest))
                        {
                            counter = item;
                            closest = range;
                        }
                    }
                }
                return counter != null;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Task-force counters intercept only on an air-superiority mission and only targets inside
        /// their tasking area, with no range limit. Other counters need an AI side or auto
        /// intercept, then DefensiveIntercept or ShouldScramble. The target must also be nearer
        /// than the current best and within half of RangeAtMax: with RangeAtMax 600, the limit is
        /// 300.
        /// </summary>
        private bool ShouldIntercept(Counter map_counter, Counter target, double range, double min_range)
        {
            SideValue side = map_counter.Unit.Side;
            if (map_counter.HasXFlag(Counter.XXHasTasking))
            {  // task force intercept
                if (map_counter.Mission != MissionValue.XAirSupMission)
                {
                    return false;
                }
                int idx = TaskingOf(IndexOf(map_counter));
                return idx != -1 && Tasking[idx].Inside(target.Coor);
            }
            if (IsAI(side) || map_counter.HasAuto(Counter.XAutoIntercept))
            {
                if (DefensiveIntercept(map_counter, target, range) || ShouldScramble(map_counter, target))
                {
                    return range < min_range && range < map_counter.RangeAtMax() / 2;
                }
            }
            return false;
        }

        /// <summary>
        /// A defensive intercept needs a counter that is airborne, not bingo, winchester or
        /// AI-assigned, ready, in communication and with range above XMinRange. It must have no
        /// intercept order yet, neither side may be on the surface, it must not be replenishing,
        /// and a human counter must have auto fire. No helicopter may be involved on either side.
        /// It then selects air-to-air ordnance, whose maximum range must reach the target.
        /// </summary>
        private bool DefensiveIntercept(Counter counter, Counter target, double range)
        {
            UnitItem unit = counter.Unit;
            Aircraft aircraft = unit.Base;
            SideValue side = unit.Side;
            Aircraft other_aircraft = target.Unit.Base;
            if (counter.HasFlag(Counter.XCrashed | Counter.XOnGround | Counter.XInHangar |
                                Counter.XBingo | Counter.XWinchester | Counter.XAIAssigned) ||
                counter.HasXFlag(Counter.XXNotReady | Counter.XXOutOfCom) ||
                counter.Range() <= XMinRange)
            {
                return false;
            }
            if (HasInterceptOrder(counter))
            {
                return false;
            }
            if (Counter.IsSurface(target) || Counter.IsSurface(counter))
            {
                return false;
            }
            if (counter.Replenishing())
            {
                return false;
            }
            if (!IsAI(side) && !counter.HasAuto(Counter.XAutoFire))
            {
                return false;
            }
            if (aircraft.IsCopter() || other_aircraft.IsCopter())
            {
                return false;
            }
            // SetMaxAAMRange changes the counter's active ordnance before the range test, and that
            // selection remains after this method returns.
            counter.SetMaxAAMRange(false, false);
            Ordnance ordnance = counter.ActiveOrdnance();
            if (ordnance == null)
            {
                return false;
            }
            if (ordnance.MaxRange < range)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when a SAM site of side, with radar not out and not dormant, still has missiles or
        /// shots in flight, and coor lies within its maximum range reduced by stealth. Stealth 0.25
        /// and MaxRange 40 give a limit of 30.
        /// </summary>
        private bool InNonDormantSM(Coordinate coor, SideValue side, double stealth)
        {
            foreach (SMSite item in SMSites)
            {
                double range = Coordinate.Range(item.Coor, coor);
                if (item.Side == side && item.IsSAM() && !item.HasFlag(SMSite.XSMRadarOut | SMSite.XSMAIDormant))
                {
                    if (item.Number != 0 || TotalShots(item) != 0)
                    {
                        if (range <= (1 - stealth) * item.MaxRange())
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The interceptor and the other counter must be on different sides, and the other must be
        /// airborne, not a surface unit, and spotted. A high flyer can be chased only by a
        /// high-ceiling aircraft or by one whose active ordnance can fire high. A helicopter only
        /// chases helicopters.
        /// </summary>
        private bool IsInterceptEnemy(Counter interceptor, Counter other)
        {
            UnitItem unit = interceptor.Unit;
            Aircraft aircraft = unit.Base;
            SideValue side = unit.Side;
            UnitItem other_unit = other.Unit;
            Aircraft other_aircraft = other_unit.Base;
            if (other_unit.Side == side)
            {
                return false;
            }
            if (Counter.IsSurface(other))
            {
                return false;
            }
            if (other.HasFlag(Counter.XCrashed | Counter.XOnGround | Counter.XInHangar |
                              Counter.XOnCarrier | Counter.XOnRunway | Counter.XOffMap))
            {
                return false;
            }
            if (!other.HasFlag(Counter.XIsSpotted))
            {
                return false;
            }
            Ordnance ordnance = interceptor.ActiveOrdnance();
            if (other.FlyingHigh() && !aircraft.HasFlag(Aircraft.XHighCeiling))
            {
                if (ordnance == null || !ordnance.HasFlag(Ordnance.XCanFireHigh))
                {
                    return false;
                }
            }
            if (aircraft.IsCopter() && !other_aircraft.IsCopter())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Land targets are ignored. A ship target needs a strike mission able to strike that kind
        /// of ship, and an air target needs an air-superiority mission. Auto intercept or escort
        /// duty accepts the target anywhere; otherwise it must lie outside the interceptor side's
        /// non-dormant SAM cover.
        /// </summary>
        private bool ShouldScramble(Counter counter, Counter target)
        {
            UnitItem unit = counter.Unit;
            SideValue side = unit.Side;
            Aircraft other_aircraft = target.Unit.Base;
            // Unlike DefensiveIntercept, grounded or hangared counters are not excluded here.
            if (counter.HasFlag(Counter.XCrashed | Counter.XBingo | Counter.XWinchester | Counter.XAIAssigned) ||
                counter.HasXFlag(Counter.XXNotReady | Counter.XXOutOfCom) ||
                counter.Range() <= XMinRange)
            {
                return false;
            }
            if (HasInterceptOrder(counter))
            {
                return false;
            }
            if (Counter.IsLand(target))
            {
                return false;
            }
            if (Counter.IsShip(target))
            {
                bool is_submarine = Counter.IsSubmarine(target);
                if (!MissionClass.IsMissionStrike(counter) || !counter.CanStrikeShip(is_submarine))
                {
                    return false;
                }
            }
            else if (!MissionClass.IsMissionAirSup(counter))
            {
                return false;
            }
            if (counter.Replenishing())
            {
                return false;
            }
            if (counter.HasAuto(Counter.XAutoIntercept) || HasEscortOrder(counter))
            {
                return true;
            }
            return !InNonDormantSM(target.Coor, side, other_aircraft.Stealth);
        }

        //
        // AISMSite
        //
        private void AISMSite()
        {
            // Toggles XSMInactive on at most one SM site per tick, the one chosen by Iterator.
            SMSite sm_site;
            if (ShouldActive(out sm_site))
            {
                if (sm_site.HasFlag(SMSite.XSMInactive))
                {
                    sm_site.DelFlag(SMSite.XSMInactive);
                }
                else
                {
                    sm_site.AddFlag(SMSite.XSMInactive);
                }
            }
        }

        /// <summary>
        /// Picks SMSites[Iterator % count]; an exception from the check is swallowed and reported
        /// as no change.
        /// </summary>
        private bool ShouldActive(out SMSite sm_site)
        {
            sm_site = null;
            int n_site = SMSites.Count;
            if (n_site == 0)
            {
                return false;
            }
            int start = Iterator % n_site;
            try
            {
                sm_site = SMSites[start];
                return ShouldActiveOne(sm_site);
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Returns true when the site's XSMInactive flag should be flipped; non-SAM sites never
        /// flip.
        /// </summary>
        private bool ShouldActiveOne(SMSite sm_site)
        {
            int n_site = SMSites.Count;
            if (!sm_site.IsSAM())
            {  // DDG, Cruiser can't change.
                return false;
            }
            // The probability grows with the number of sites and the tick length, because only one
            // site is examined per tick: 5 sites and a delta of 0.2 give 5 * 0.2 / 10 = 0.1.
            double prob = n_site * _delta / 10.0;
            // For an inactive site, true means the caller clears XSMInactive. That needs no shot
            // at the site within visibility, something in range, and a winning random draw. For an
            // active site, true means the caller sets XSMInactive. That needs no shots of its own
            // in flight, and either a shot coming at it within visibility or nothing in range.
            if (sm_site.HasFlag(SMSite.XSMInactive))
            {  //
                //   Turn off.
                //
                return !HasVisualShot(sm_site) &&
                    HasTargetInRange(sm_site) &&
                    Misc.Randomm() < prob;
            }
            else
            {  //
                //   Turn on.
                //
                return TotalShots(sm_site) == 0 &&
                    (HasVisualShot(sm_site) || !HasTargetInRange(sm_site));
            }
        }

        /// <summary>
        /// Looks for a shot aimed at this SM site, matched by target index type and site index,
        /// that is already within Visibility of it.
        /// </summary>
        private bool HasVisualShot(SMSite sm_site)
        {
            int sidx = IndexOf(sm_site);
            foreach (Shot item in Shots)
            {
                if (item.TargetIndex == IndexValue.XSMSiteIndex &&
                    item.Target == sidx &&
                    Coordinate.Range(sm_site.Coor, item.Coor) < Visibility)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts spotted counters of the opposing side, and shots that the site's own side detects
        /// by radar, lying within the site's MinRange to MaxRange band.
        /// </summary>
        private bool HasTargetInRange(SMSite sm_site)
        {
            SideValue that_side = Misc.OtherSide(sm_site.Side);
	        foreach (Counter item in Counters)
	        {
		        if (item.Unit.Side == that_side &&
		            item.HasFlag(Counter.XIsSpotted))
		        {
			        double range = Coordinate.Range(sm_site.Coor, item.Coor);
			        if (sm_site.MinRange() <= range && range <= sm_site.MaxRange())
			        {
				        return true;
			        }
		        }
	        }
            foreach (Shot item in Shots)
            {
                if (HasShotInRadar(item, sm_site.Side))
                {
                    double range = Coordinate.Range(sm_site.Coor, item.Coor);
                    if (sm_site.MinRange() <= range && range <= sm_site.MaxRange())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// other_side is the side whose sensors are checked; HasTargetInRange passes the site's own
        /// side. A radar site of that side sees the shot within its Range() unless InShadow blocks
        /// the path. Failing that, any counter of that side that can radar the shot counts.
        /// </summary>
        private bool HasShotInRadar(Shot shot, SideValue other_side)
        {
            //
            // Site to Shot
            //
            foreach (RadarSite item in RadarSites)
            {
                if (item.Side == other_side)
                {
                    double max_range = item.Range();
                    double range = Coordinate.Range(item.Coor, shot.Coor);
                    if (max_range >= range && !InShadow(item.Coor, shot.Coor))
                    {
                        return true;
                    }
                }
            }
            //
            // Counter to Shot
            //
            foreach (Counter item in Counters)
            {
                if (item.Unit.Side == other_side && CanRadar(item, shot))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counters that are crashed, grounded, hangared, refuelling or off map never detect.
        /// Ground-radar coverage is tried first, then the counter's own CanRadar on the shot
        /// position with 0, true and the scenario horizon.
        /// </summary>
        private bool CanRadar(Counter counter, Shot shot)
        {
            if (counter.HasFlag(Counter.XCrashed | Counter.XOnGround | Counter.XInHangar |
                                Counter.XIsRefueling | Counter.XOffMap))
            {             // Avoid detecting target with these flags on.
                return false;
            }
            //
            // Check a radar that is installed in a destroyer.
            //
            if (InGroundRadar(counter, shot.Coor))
            {
                return true;
            }
            //
            // Check a radar that is installed in an aircrarft.
            //
            if (counter.CanRadar(shot.Coor, 0, true, _pdata.Horizon))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs after a successful New: sets the initial activity of the SM sites, then refreshes
        /// spotting.
        /// </summary>
        private void ExtNew()
        {
            CheckActiveSAM();
            AllSpottedUpdate(1);
        }

        /// <summary>
        /// Applies ShouldActiveOne to every site at once rather than one per tick. The random
        /// branch uses _delta, whatever the latest tick stored, or 0 if no tick has run.
        /// </summary>
        private void CheckActiveSAM()
        {
            foreach (SMSite item in SMSites)
            {
                if (ShouldActiveOne(item))
                {
                    if (item.HasFlag(SMSite.XSMInactive))
                    {
                        item.DelFlag(SMSite.XSMInactive);
                    }
                    else
                    {
                        item.AddFlag(SMSite.XSMInactive);
                    }
                }
            }
        }

        /// <summary>
        /// Acts on the counter chosen by ShouldReturn, setting cruise speed and, when bingo, high
        /// altitude. It then issues one land order through the fallback chain below, or none if no
        /// landable base turns up.
        /// </summary>
        private void AIReturn()
        {
            Counter counter;
            if (ShouldReturn(out counter))
            {
                //
                // Return to base.
                //
                double x = counter.Base.X;
                double y = counter.Base.Y;
                double direction = 0;
                counter.SetSpeed(counter.CruiseSpeed);
                if (counter.HasFlag(Counter.XBingo))
                {
                    counter.HighAltitude();
                }
                // With crew aboard, the closest landable base wins, searched with need_evac set (the
                // last argument). Otherwise the fallbacks run in order: carrier aircraft to home if it
                // has the range, the base found by FindAirBase if landable, then any landable base.
                if (counter.HasFlag(Counter.XHasCrew))
                {
                    Coordinate coor = counter.Coor;
                    AirBase closest;

                    UnitItem unit = counter.Unit;
                    Aircraft aircraft = unit.Base;
                    SideValue side = unit.Side;
                    bool is_carrier = aircraft.HasFlag(Aircraft.XCarrier);

                    // The order is placed on the found base's coordinate with target -1, and the
                    // early return keeps the other fallbacks from running.
                    closest = FindLandableAirBase(side, is_carrier, coor, true);
                    if (closest != null)
                    {
                        int cidx = IndexOf(counter);
                        Coordinate target = closest.Coor;
                        double xx = target.X;
                        double yy = target.Y;
                        Order land = new Order(OrderValue.XLandOrder,
                                               xx, yy, 0, 0, cidx, -1, 0,
                                               0, ProfileValue.XDefaultAttack);
                        AddOrder(land, true, true);
                        return;
                    }
                }
                // BaseDistance is compared with RangeAtCruise, so the home landing is ordered only
                // when the flight home fits at cruise.
                double distance = counter.BaseDistance();
                // Carrier aircraft that can reach home at cruise get a land order with target 0,
                // which ShouldReturn then leaves alone.
                if (counter.RangeAtCruise() > distance && counter.Unit.Base.HasFlag(Aircraft.XCarrier))
                {
                    int cidx = IndexOf(counter);
                    Order land = new Order(OrderValue.XLandOrder,
                                           x, y, 0, 0, cidx, 0, 0,
                                           0, ProfileValue.XDefaultAttack);
                    AddOrder(land, true, true);
                    return;
                }
                AirBase target_base = FindAirBase(counter.Base, ref direction);
                if (target_base != null && target_base.IsLandable())
                {
                    int cidx = IndexOf(counter);
                    // This order goes to the counter's home coordinates x and y, not to
                    // target_base's coordinate; target_base only has to be non-null and landable.
                    // Target -1, unlike the carrier's 0, does not shield the order in
                    // ShouldReturn.
                    Order land = new Order(OrderValue.XLandOrder,
                                           x, y, 0, 0, cidx, -1, 0,
                                           0, ProfileValue.XDefaultAttack);
                    AddOrder(land, true, true);
                    return;
                }
                Coordinate curr = counter.Coor;
                UnitItem unit1 = counter.Unit;
                Aircraft aircraft1 = unit1.Base;
                SideValue side1 = unit1.Side;
                bool is_carrier1 = aircraft1.HasFlag(Aircraft.XCarrier);
                // Last fallback: the nearest landable base of the counter's side, found without
                // the evacuation requirement.
                AirBase closest1 = FindLandableAirBase(side1, is_carrier1, curr, false);
                if (closest1 != null)
                {
                    int cidx = IndexOf(counter);
                    Coordinate target = closest1.Coor;
                    double xx = target.X;
                    double yy = target.Y;
                    Order land = new Order(OrderValue.XLandOrder,
                                           xx, yy, 0, 0, cidx, -1, 0,
                                           0, ProfileValue.XDefaultAttack);
                    AddOrder(land, true, true);
                }
            }
        }

        /// <summary>
        /// Examines Counters[Iterator % count]. After the exclusions, an AI intercept into its own
        /// side's SAM cover sends it home, as does recon data or crew aboard. An existing land
        /// order is respected unless the counter is bingo, and a tanker out of tanker fuel returns.
        /// A healthy counter stays. Otherwise it returns, unless it still has an optical or
        /// semi-active shot, or its next order is the carrier home landing or a tanker order.
        /// </summary>
        private bool ShouldReturn(out Counter counter)
        {
            counter = null;
            int n_counters = Counters.Count;
            if (n_counters == 0)
            {
                return false;
            }
            int start = Iterator % n_counters;
            try
            {
                counter = Counters[start];
                UnitItem unit = counter.Unit;
                SideValue side = unit.Side;
                if (counter.HasFlag(Counter.XCrashed | Counter.XInHangar | Counter.XAIAssigned | Counter.XAIMission) ||
                    counter.HasXFlag(Counter.XXNotReady | Counter.XXOutOfCom))
                {
                    return false;
                }
                if (!ShouldControlAuto(counter, Counter.XAutoReturn))
                {
                    return false;
                }
                if (IsAI(side))
                {  // This is necesary to fight soveit.
                    if (InterceptInNonDormant(counter))
                    {
                        return true;
                    }
                }
                // Recon data or crew aboard sends the counter back for AI sides or counters with
                // auto rescue, before any land-order or fuel test.
                if (IsAI(side) || counter.HasAuto(Counter.XAutoRescue))
                {
                    if (counter.HasFlag(Counter.XHasRecon | Counter.XHasCrew))
                    {
                        return true;
                    }
                }
                if (!counter.HasFlag(Counter.XBingo) && HasLandOrder(counter))
                {  // Only damaged aircarft overrides its land order.
                    return false;
                }
                if (MissionClass.IsMissionTanker(counter) && !counter.HasTankerFuel())
                {  // Return since we have depleted our gas.
                    return true;
                }
                if (!counter.HasFlag(Counter.XWinchester) && !counter.HasFlag(Counter.XBingo) && !MissionWinchester(counter))
                {  // Still healthy and not winchester.
                    return false;
                }
                // A counter for which either check reports an optical or semi-active shot does not
                // return yet.
                if (HasOpticalShot(counter) || HasSemiActiveShot(counter))
                {
                    return false;
                }
                // With no next order at all, a bingo or winchester counter goes home.
                LinkedListNode<Order> order = NextOrder(counter, null);
                if (order == null)
                {
                    return true;
                }
                Order morder = order.Value;
                // A land order with target 0 is the home-base landing AIReturn issues for
                // carrier aircraft; it is never replaced.
                if (morder.Type == OrderValue.XLandOrder && morder.Target == 0)
                {
                    return false;
                }
                if (IsTankerOrder(morder))
                {  // Doesn't return since we are on tanker's orders.
                    return false;
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// True when an AI counter's next order intercepts an enemy that lies inside a non-dormant
        /// SAM site of the counter's own side; ShouldReturn then pulls the interceptor back. A
        /// target index outside Counters throws, is caught and gives false.
        /// </summary>
        private bool InterceptInNonDormant(Counter counter)
        {
            SideValue side = counter.Unit.Side;
            LinkedListNode<Order> node = NextOrder(counter, null);
            if (node == null)
            {
                return false;
            }
            Order order = node.Value;
            if (order.Type != OrderValue.XInterceptOrder)
            {
                return false;
            }
            try
            {
                Counter other = Counters[order.Target];
                UnitItem unit = other.Unit;
                Aircraft aircraft = unit.Base;
                SideValue other_side = unit.Side;
                if (other_side == side)
                {
                    return false;
                }
                return InNonDormantSM(other.Coor, side, aircraft.Stealth);
            }
            catch
            {
            }
            return false;
        }

        //
        // Check Winchester for patrol mission.
        //
        private bool MissionWinchester(Counter counter)
        {
            // True only when the loadout has at least one air-to-ground load and every such load's
            // count is zero; an empty loadout, or one with no air-to-ground loads, gives false.
            // counter.Count is read by position alongside CurrentLoad. For example, AAM 2, AGM 0,
            // AGM 0 gives true, while an AGM count of 1 anywhere gives false.
            bool result = false;
            int i = 0;
            foreach (Load load in counter.CurrentLoad())
            {
                if (load.Weapon.Type == OrdnanceValue.XAirToGround)
                {
                    if (counter.Count[i] != 0)
                    {
                        return false;
                    }
                    result = true;
                }
                i++;
            }
            return result;
        }

        /// <summary>
        /// On success the counter gets an intercept order at the tanker's current position carrying
        /// the tanker's index, and is set to cruise speed and high altitude.
        /// </summary>
        private void AITanker()
        {
            Counter counter;
            Counter tanker;
            if (ShouldTanker(out counter, out tanker))
            {
                int cidx = IndexOf(counter);
                int tidx = IndexOf(tanker);
                Order refuel = new Order(OrderValue.XInterceptOrder,
                                         tanker.Coor.X, tanker.Coor.Y, 0, 0,
                                         cidx, tidx, 0, 0,
                                         ProfileValue.XDefaultAttack);
                AddOrder(refuel, true, true);
                counter.SetSpeed(counter.CruiseSpeed);
                counter.HighAltitude();
            }
            else if (counter != null)
            {
                // ShouldTanker nulls counter on most failures. It leaves counter set when an
                // existing tanker order is to be dropped, because the counter's fuel is full or
                // the named tanker has no tanker fuel, and when an exception reaches its outer
                // handler. All of the counter's orders are then cleared.
                int cidx = IndexOf(counter);
                ClearOrders(cidx);
            }
        }

        /// <summary>
        /// Checks Counters[Iterator % count] for air refuelling. The counter needs an AI side or
        /// auto refuel, must not be crashed, hangared or AI-assigned, must be ready and in
        /// communication, and its aircraft must be able to air refuel.
        /// </summary>
        private bool ShouldTanker(out Counter counter, out Counter tanker)
        {
            counter = null;
            tanker = null;
            int n_counters = Counters.Count;
            if (n_counters == 0)
            {
                return false;
            }
            int start = Iterator % n_counters;
            try
            {
                counter = Counters[start];
                UnitItem unit = counter.Unit;
                Aircraft aircraft = unit.Base;
                SideValue side = unit.Side;
                //
                // Check if a player or the computer is allowed to have an 
                // aircraft to look for tanker.
                //
                if ((!IsAI(side) && !counter.HasAuto(Counter.XAutoRefuel)) ||
                    counter.HasFlag(Counter.XCrashed | Counter.XInHangar | Counter.XAIAssigned) ||
                    counter.HasXFlag(Counter.XXNotReady | Counter.XXOutOfCom) ||
                    !aircraft.HasFlag(Aircraft.XAirRefuel))
                {
                    counter = null;
                    return false;
                }
                // A land order as the next order rules out refuelling. A tanker order as the next
                // order is kept (counter nulled) while the named tanker still has tanker fuel.
                LinkedListNode<Order> o = NextOrder(counter, null);
                if (o != null)
                {
                    Order morder = o.Value;
                    if (morder.Type == OrderValue.XLandOrder)
                    {
                        counter = null;
                        return false;
                    }
                    if (IsTankerOrder(morder))
                    {
                        if (counter.Fuel == aircraft.Fuel)
                        {  // Don't refuel with full of fuel.
                            return false;
                        }
                        // The order's Target is the tanker's counter index. An invalid index
                        // throws, is caught, and the check falls through to the bingo test.
                        int cidx = morder.Target;
                        try
                        {
                            if (!Counters[cidx].HasTankerFuel())
                            {  // Wait the tanker order a while.
                                return false;
                            }
                            counter = null;
                            return false;
                        }
                        catch
                        {
                        }
                    }
                }
                // New refuelling is sought only by bingo counters, from the closest same-side
                // tanker with fuel that can refuel them and is not already a tanker target.
                if (!counter.HasFlag(Counter.XBingo))
                {
                    counter = null;
                    return false;
                }
                tanker = ClosestTanker(counter);
                if (tanker == null || IsTankerTarget(tanker))
                {
                    counter = tanker = null;
                    return false;
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Returns the nearest same-side tanker-mission counter, other than the counter itself, not
        /// crashed or hangared, with tanker fuel and accepted by CanRefuel. Returns null when none
        /// qualifies.
        /// </summary>
        private Counter ClosestTanker(Counter counter)
        {
            SideValue side = counter.Unit.Side;
            Counter best = null;
            double closest = Double.MaxValue;
            foreach (Counter test in Counters)
            {
                UnitItem unit = test.Unit;
                double range = Coordinate.Range(test.Coor, counter.Coor);
                if (unit.Side == side &&
                    test != counter &&
                    !test.HasFlag(Counter.XCrashed | Counter.XInHangar) &&
                    MissionClass.IsMissionTanker(test) &&
                    test.HasTankerFuel() && CanRefuel(counter, test) &&
                    range < closest)
                {
                    best = test;
                    closest = range;
                }
            }
            return best;
        }

        // 
        // Land on a target for rescuing troops.
        // 
        private void AIRescue()
        {
            // The rescue order is a land order at the target's coordinate carrying the target
            // index, flown at cruise speed.
            Counter counter;
            Target target;
            if (ShouldLand(out counter, out target))
            {
                int cidx = IndexOf(counter);
                int tidx = IndexOf(target);
                Order land = new Order(OrderValue.XLandOrder,
                                       target.Coor.X, target.Coor.Y, 0, 0,
                                       cidx, tidx, 0, 0,
                                       ProfileValue.XDefaultAttack);
                AddOrder(land, true, true);
                counter.SetSpeed(counter.CruiseSpeed);
            }
        }

        /// <summary>
        /// Examines Targets[Iterator % count], which must be carriable, not picked up or helped,
        /// alive, and on a side with rescue capability. The rescuer is the nearest same-side
        /// rescue-mission counter that is not crashed, carries no crew, is unassigned, ready, in
        /// communication, able to land there and on a patrol order. It must also belong to an AI
        /// side or have auto rescue.
        /// </summary>
        private bool ShouldLand(out Counter counter, out Target target)
        {
            counter = null;
            target = null;
            int n_targets = Targets.Count;
            if (n_targets == 0)
            {
                return false;
            }
            int start = Iterator % n_targets;
            try
            {
                target = Targets[start];
                SideValue friend_side = target.Side;
                if (!target.CanBeCarried() ||
                    target.HasFlag(Target.XTargetPickedUp | Target.XTargetHelped) || target.Status == 0 ||
                    !HasRescue(friend_side))
                {
                    return false;
                }
                double closest = Double.MaxValue;
                foreach (Counter item in Counters)
                {
                    UnitItem unit = item.Unit;
                    double range = Coordinate.Range(target.Coor, item.Coor);
                    if (unit.Side == friend_side &&
                        MissionClass.IsMissionRescue(item) &&
                        !item.HasFlag(Counter.XCrashed | Counter.XHasCrew | Counter.XAIAssigned) &&
                        !item.HasXFlag(Counter.XXNotReady | Counter.XXOutOfCom) &&
                        CanLand(item, target) &&
                        HasPatrolOrder(item))
                    {
                        if (IsAI(friend_side) ||
                            item.HasAuto(Counter.XAutoRescue))
                        {  // Look for the closest helicopter.
                            if (range < closest)
                            {
                                closest = range;
                                counter = item;
                            }
                        }
                    }
                }
                return counter != null;
            }
            catch
            {
            }
            return false;
        }

        //
        // ---------------------------------------
        // AICyber - AI Programming for cyberattack.
        // ---------------------------------------
        //
        private void AICyber(double delta, List<PTarget> cyberattacks)
        {
            // Cyberattacks are decided only on the host.
            if (!IsHost)
            {
                return;
            }
            Counter counter = null;
            PTarget ptarget = null;
            if (ShouldCyber(delta, ref counter, ref ptarget))
            {
                SideValue side = counter.Unit.Side;
                // With fog on for the attacker's side, a random draw below 0.5 marks the order
                // reversed; without fog it never is. The PTarget is reported in cyberattacks only
                // when MakeCyberOrder succeeds.
                bool reversed = IsFOW(side) ? (Misc.Randomm() < 0.5) : false;
                if (MakeCyberOrder(counter, ptarget, reversed))
                {
                    cyberattacks.Add(ptarget);
                }
            }
        }

        /// <summary>
        /// Scans a slice of the counters each tick, as the fire scans do, for one that should start
        /// a cyberattack.
        /// </summary>
        private bool ShouldCyber(double delta,
            ref Counter counter, ref PTarget ptarget)
        {
            // Exceptions move on to the next counter. ptarget is not reset between counters; only
            // a true return makes its value meaningful.
            int n_counters = Counters.Count;
            if (n_counters == 0)
            {
                return false;
            }
            int iter_interval = n_counters / XNormalFrequency + 1;
            int iter_start = (Iterator * iter_interval) % n_counters;
            for (int didx = 0; didx < iter_interval; didx++)
            {
                int cidx = (iter_start + didx) % n_counters;
                try
                {
                    counter = Counters[cidx];
                    if (ShouldCyber(delta, counter, ref ptarget))
                    {
                        return true;
                    }
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Only AI cyber aircraft act. A counter on the ground at a PTarget looks at that target
        /// first: an existing cyberattack on it stops here, and a cyber recon on it triggers an
        /// attack. After that come friendly defense and then a random throttle. Airborne counters,
        /// and grounded ones at no PTarget, go straight to defense. Both paths end with a random
        /// offensive pick.
        /// </summary>
        private bool ShouldCyber(double delta,
            Counter counter, ref PTarget ptarget)
        {
            UnitItem unit = counter.Unit;
            Aircraft aircraft = unit.Base;
            SideValue side = unit.Side;
            if (!IsAI(side) || !aircraft.IsCyber())
            {
                return false;
            }
            if (counter.HasFlag(Counter.XOnGround) && FindPTarget(counter.Coor, ref ptarget))
            {
                if (HasCyberattack(ptarget))
                {
                    return false;
                }
                if (HasCyberrecon(ptarget))
                {
                    return true;
                }
                if (CyberDefense(counter, ref ptarget))
                {
                    return true;
                }
                // The throttle passes only when Randomm() * CyberDis for the side is at most 2 *
                // delta. With CyberDis 20 and delta 0.5, the draw times 20 must not exceed 1.
                if (Misc.Randomm() * _pdata.CyberDis[(int)side] > 2 * delta)
                {
                    return false;
                }
            }
            else if (CyberDefense(counter, ref ptarget))
            {
                return true;
            }
            return ShouldCyber(counter, ref ptarget);
        }

        /// <summary>
        /// Defense categories are tried in this order, and the first with a match wins: command
        /// nodes, air bases, SM sites, ground targets, radar sites, AAA sites.
        /// </summary>
        private bool CyberDefense(Counter counter, ref PTarget ptarget)
        {
            return CyberCommandNodeDefense(counter, ref ptarget) ||
                CyberAirBaseDefense(counter, ref ptarget) ||
                CyberSMSiteDefense(counter, ref ptarget) ||
                CyberTargetDefense(counter, ref ptarget) ||
                CyberRadarSiteDefense(counter, ref ptarget) ||
                CyberAAASiteDefense(counter, ref ptarget);
        }

        /// <summary>
        /// Scans own-side targets flagged XTargetIsCYATT that the counter can attack and keeps the
        /// highest matching index. The PTarget built from it carries the ground category, and the
        /// five sibling methods do the same for their lists.
        /// </summary>
        private bool CyberTargetDefense(Counter counter, ref PTarget ptarget)
        {
            SideValue side = counter.Unit.Side;
            int t = -1;
            for (int i = 0; i < Targets.Count; i++)
            {
                Target target = Targets[i];
                if (target.Side == side && target.HasFlag(Target.XTargetIsCYATT) &&
                    CanAttack(counter, target))
                {
                    t = i;
                }
            }
            if (t != -1)
            {
                ptarget = new PTarget(t, IndexValue.XGroundIndex);
                return true;
            }
            return false;
        }

        private bool CyberAirBaseDefense(Counter counter, ref PTarget ptarget)
        {
            SideValue side = counter.Unit.Side;
            int t = -1;
            for (int i = 0; i < AirBases.Count; i++)
            {
                AirBase air_base = AirBases[i];
                if (air_base.Side == side && air_base.HasFlag(AirBase.XBaseIsCYATT) &&
                    CanAttack(counter, air_base))
                {
                    t = i;
                }
            }
            if (t != -1)
            {
                ptarget = new PTarget(t, IndexValue.XAirBaseIndex);
                return true;
            }
            return false;
        }

        private bool CyberCommandNodeDefense(Counter counter, ref PTarget ptarget)
        {
            SideValue side = counter.Unit.Side;
            int t = -1;
            for (int i = 0; i < CommandNodes.Count; i++)
            {
                CommandNode command_node = CommandNodes[i];
                if (command_node.Side == side && command_node.HasFlag(CommandNode.XNodeIsCYATT) &&
                    CanAttack(counter, command_node))
                {
                    t = i;
                }
            }
            if (t != -1)
            {
                ptarget = new PTarget(t, IndexValue.XCommandNodeIndex);
                return true;
            }
            return false;
        }

        private bool CyberSMSiteDefense(Counter counter, ref PTarget ptarget)
        {
            SideValue side = counter.Unit.Side;
            int t = -1;
            for (int i = 0; i < SMSites.Count; i++)
            {
                SMSite sm_site = SMSites[i];
                if (sm_site.Side == side && sm_site.HasFlag(SMSite.XSMIsCYATT) &&
                    CanAttack(counter, sm_site))
                {
                    t = i;
                }
            }
            if (t != -1)
            {
                ptarget = new PTarget(t, IndexValue.XSMSiteIndex);
                return true;
            }
            return false;
        }

        private bool CyberRadarSiteDefense(Counter counter, ref PTarget ptarget)
        {
            SideValue side = counter.Unit.Side;
            int t = -1;
            for (int i = 0; i < RadarSites.Count; i++)
            {
                RadarSite radar_site = RadarSites[i];
                if (radar_site.Side == side && radar_site.HasFlag(RadarSite.XRadarIsCYATT) &&
                    CanAttack(counter, radar_site))
                {
                    t = i;
                }
            }
            if (t != -1)
            {
                ptarget = new PTarget(t, IndexValue.XRadarSiteIndex);
                return true;
            }
            return false;
        }

        private bool CyberAAASiteDefense(Counter counter, ref PTarget ptarget)
        {
            SideValue side = counter.Unit.Side;
            int t = -1;
            for (int i = 0; i < AAASites.Count; i++)
            {
                AAASite aaa_site = AAASites[i];
                if (aaa_site.Side == side && aaa_site.HasFlag(AAASite.XAAAIsCYATT) &&
                    CanAttack(counter, aaa_site))
                {
                    t = i;
                }
            }
            if (t != -1)
            {
                ptarget = new PTarget(t, IndexValue.XAAASiteIndex);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The category drawn decides which list is searched, and the returned PTarget indexes that
        /// list.
        /// </summary>
        private bool ShouldCyber(Counter counter, ref PTarget ptarget)
        {
            // Picks a category uniformly from 0 to XAimPointIndex-1. Indices without a case give no
            // attack this tick.
            switch ((int)(Misc.Randomm() * (int)IndexValue.XAimPointIndex))
            {
                case (int)IndexValue.XGroundIndex:
                    return ShouldTargetCyber(counter, ref ptarget);
                case (int)IndexValue.XAirBaseIndex:
                    return ShouldAirBaseCyber(counter, ref ptarget);
                case (int)IndexValue.XCommandNodeIndex:
                    return ShouldCommandNodeCyber(counter, ref ptarget);
                case (int)IndexValue.XSMSiteIndex:
                    return ShouldSMSiteCyber(counter, ref ptarget);
                case (int)IndexValue.XRadarSiteIndex:
                    return ShouldRadarSiteCyber(counter, ref ptarget);
                case (int)IndexValue.XAAASiteIndex:
                    return ShouldAAASiteCyber(counter, ref ptarget);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Random pick among all targets the counter can attack; the last index Select accepts is
        /// kept. The sibling methods below repeat this over their own lists.
        /// </summary>
        private bool ShouldTargetCyber(Counter counter, ref PTarget ptarget)
        {
            _pick.Reset(1);
            int t = -1;
            for (int i = 0; i < Targets.Count; i++)
            {
                Target target = Targets[i];
                if (CanAttack(counter, target) && _pick.Select())
                {
                    t = i;
                }
            }
            if (t != -1)
            {
                ptarget = new PTarget(t, IndexValue.XGroundIndex);
                return true;
            }
            return false;
        }

        private bool ShouldAirBaseCyber(Counter counter, ref PTarget ptarget)
        {
            _pick.Reset(1);
            int t = -1;
            for (int i = 0; i < AirBases.Count; i++)
            {
                AirBase air_base = AirBases[i];
                if (CanAttack(counter, air_base) && _pick.Select())
                {
                    t = i;
                }
            }
            if (t != -1)
            {
                ptarget = new PTarget(t, IndexValue.XAirBaseIndex);
                return true;
            }
            return false;
        }

        private bool ShouldCommandNodeCyber(Counter counter, ref PTarget ptarget)
        {
            _pick.Reset(1);
            int t = -1;
            for (int i = 0; i < CommandNodes.Count; i++)
            {
                CommandNode command_node = CommandNodes[i];
                if (CanAttack(counter, command_node) && _pick.Select())
                {
                    t = i;
                }
            }
            if (t != -1)
            {
                ptarget = new PTarget(t, IndexValue.XCommandNodeIndex);
                return true;
            }
            return false;
        }

        private bool ShouldSMSiteCyber(Counter counter, ref PTarget ptarget)
        {
            _pick.Reset(1);
            int t = -1;
            for (int i = 0; i < SMSites.Count; i++)
            {
                SMSite sm_site = SMSites[i];
                if (CanAttack(counter, sm_site) && _pick.Select())
                {
                    t = i;
                }
            }
            if (t != -1)
            {
                ptarget = new PTarget(t, IndexValue.XSMSiteIndex);
                return true;
            }
            return false;
        }

        private bool ShouldRadarSiteCyber(Counter counter, ref PTarget ptarget)
        {
            _pick.Reset(1);
            int t = -1;
            for (int i = 0; i < RadarSites.Count; i++)
            {
                RadarSite radar_site = RadarSites[i];
                if (CanAttack(counter, radar_site) && _pick.Select())
                {
                    t = i;
                }
            }
            if (t != -1)
            {
                ptarget = new PTarget(t, IndexValue.XRadarSiteIndex);
                return true;
            }
            return false;
        }

        private bool ShouldAAASiteCyber(Counter counter, ref PTarget ptarget)
        {
            _pick.Reset(1);
            int t = -1;
            for (int i = 0; i < AAASites.Count; i++)
            {
                AAASite aaa_site = AAASites[i];
                if (CanAttack(counter, aaa_site) && _pick.Select())
                {
                    t = i;
                }
            }
            if (t != -1)
            {
                ptarget = new PTarget(t, IndexValue.XAAASiteIndex);
                return true;
            }
            return false;
        }

        //
        // ------------------------------
        // Attacking - attack a sites.
        // ------------------------------
        //
        private void AIAttack()
        {
            // CheckDivert supplies the one counter examined this tick and says whether it is free
            // for a new task.
            Counter counter;
            if (!CheckDivert(out counter))
            {
                return;
            }
            SMSite site;
            AirBase base_site;
            Target target;
            Counter aircraft;
            // The roll biases the choice: an air base goes first when roll <= 50 or nothing else is
            // available. Otherwise a ground target is taken when roll <= 95 or no SM site is
            // available. SM sites come next, then surface counters, then a speed change.
            int roll = (int)(Misc.Randomm() * 100);
            // All three target searches run before the roll is applied, so the roll only chooses
            // among the candidates actually found.
            bool base_go = ShouldAttack(counter, out base_site);
            bool site_go = ShouldAttack(counter, out site);
            bool target_go = ShouldAttack(counter, out target);

            // Example: with all three available, roll 30 picks the air base, roll 70 the ground
            // target and roll 97 the SM site. With only a ground target available, any roll picks
            // it.
            if (base_go && (roll <= 50 || (!site_go && !target_go)))
            {
                int cidx = IndexOf(counter);
                int aidx = IndexOf(base_site);
                Order attack = new Order(OrderValue.XAttackOrder,
                                         base_site.Coor.X, base_site.Coor.Y, 0, 0,
                                         cidx, aidx, 0, 0,
                                         ProfileValue.XDefaultAttack);
                AddOrder(attack, true, true);
                counter.SetSpeed(counter.CruiseSpeed);
                counter.AddXFlag(Counter.XXActiveOrders);
                return;
            }
            else if (target_go && (roll <= 95 || !site_go))
            {
                int cidx = IndexOf(counter);
                int aidx = IndexOf(target);
                Order attack = new Order(OrderValue.XAttackOrder,
                                         target.Coor.X, target.Coor.Y, 0, 0,
                                         cidx, aidx, 0, 0,
                                         ProfileValue.XDefaultAttack);
                AddOrder(attack, true, true);
                counter.SetSpeed(counter.CruiseSpeed);
                // Only the ground-target branch sets XIsAttacker, which ShouldAttackSpeed requires
                // before it will change speed.
                counter.AddFlag(Counter.XIsAttacker);
                counter.AddXFlag(Counter.XXActiveOrders);
                return;
            }
            if (site_go)
            {
                int cidx = IndexOf(counter);
                int aidx = IndexOf(site);
                Order attack = new Order(OrderValue.XAttackOrder,
                                         site.Coor.X, site.Coor.Y, 0, 0,
                                         cidx, aidx, 0, 0,
                                         ProfileValue.XDefaultAttack);
                AddOrder(attack, true, true);
                counter.SetSpeed(counter.CruiseSpeed);
                counter.AddXFlag(Counter.XXActiveOrders);
                return;
            }
            else if (ShouldAttack(counter, out aircraft))
            {
                int cidx = IndexOf(counter);
                // This order uses target index -1 with the surface counter's current coordinate.
                Order attack = new Order(OrderValue.XAttackOrder,
                                         aircraft.Coor.X, aircraft.Coor.Y, 0, 0,
                                         cidx, -1, 0, 0,
                                         ProfileValue.XDefaultAttack);
                AddOrder(attack, true, true);
                counter.SetSpeed(counter.CruiseSpeed);
                counter.AddXFlag(Counter.XXActiveOrders);
            }
            else if (ShouldAttackSpeed(counter))
            {
                UnitItem unit = counter.Unit;
                Aircraft aircraft1 = unit.Base;
                SideValue side = unit.Side;
                // Switches between cruise and a faster speed. At cruise it moves to maximum speed
                // for counters that can recon, and to military speed otherwise; at any other speed
                // it drops back to cruise.
                if (counter.Speed == counter.CruiseSpeed)
                {
                    if (counter.CanRecon(false, false))
                    {
                        counter.SetSpeed(counter.MaximumSpeed);
                    }
                    else
                    {
                        counter.SetSpeed(counter.MilitarySpeed);
                    }
                }
                else
                {
                    counter.SetSpeed(counter.CruiseSpeed);
                }
            }
        }

        /// <summary>
        /// Examines Counters[Iterator % count] with no exception handling. The counter is free when
        /// AI action is allowed and it has no next order, a fly-to order, or an attack order whose
        /// destination is already destroyed; in that last case its orders are cleared first.
        /// counter stays set even when false is returned.
        /// </summary>
        private bool CheckDivert(out Counter counter)
        {
            counter = null;
            int n_counters = Counters.Count;
            if (n_counters == 0)
            {
                return false;
            }
            int start = Iterator % n_counters;
            counter = Counters[start];
            UnitItem unit = counter.Unit;
            Aircraft aircraft = unit.Base;
            SideValue side = unit.Side;
            if (!ShouldTakeAIAction(counter))
            {
                return false;
            }
            LinkedListNode<Order> o = NextOrder(counter, null);
            if (o == null)
            {
                return true;
            }
            Order morder = o.Value;
            if (morder.Type == OrderValue.XFlyToOrder)
            {
                return true;
            }
            else if (morder.Type == OrderValue.XAttackOrder)
            {
                Coordinate target = morder.To;
                if (TargetDestroyed(target))
                { // The target was already destroyed. Clear the order.
                    ClearOrders(start);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Air-base attacks require default AI action, ground-attack ability, a strike mission and
        /// an idle counter that is not crashed, assigned, unready, out of communication or
        /// replenishing. The nearest base passing the per-base test with no attack order already
        /// within 10 units of it wins.
        /// </summary>
        private bool ShouldAttack(Counter counter, out AirBase target)
        {
            target = null;
            UnitItem unit = counter.Unit;
            SideValue side = unit.Side;
            SideValue that_side = Misc.OtherSide(side);
            if (!ShouldTakeDefaultAIAction(counter) ||
                !counter.CanGroundAttack() || counter.Mission != MissionValue.XStrikeMission ||
                !IsNotDoingAnything(counter) ||
                counter.HasFlag(Counter.XCrashed | Counter.XAIAssigned) ||
                counter.HasXFlag(Counter.XXNotReady | Counter.XXOutOfCom) ||
                counter.Replenishing())
            {
                return false;
            }
            double close = Double.MaxValue;
            foreach (AirBase air_base in AirBases)
            {
                double range = Coordinate.Range(air_base.Coor, counter.Coor);
                if (ShouldAttack(counter, air_base) && !IsAttacked(air_base.Coor) &&
                    range < close)
                {
                    close = range;
                    target = air_base;
                }
            }
            return target != null;
        }

        private bool ShouldAttack(Counter counter, out SMSite target)
        {
            target = null;
            UnitItem unit = counter.Unit;
            SideValue side = unit.Side;
            SideValue that_side = Misc.OtherSide(side);
            // SM-site attacks use ShouldControlAuto with XAutoControl, so a human counter under
            // auto control qualifies, and SEAD missions are accepted as well as strike.
            if (!ShouldControlAuto(counter, Counter.XAutoControl) ||
                !counter.CanGroundAttack() || !IsNotDoingAnything(counter) ||
                counter.HasFlag(Counter.XCrashed | Counter.XAIAssigned) ||
                counter.HasXFlag(Counter.XXNotReady | Counter.XXOutOfCom) ||
                counter.Replenishing())
            {
                return false;
            }
            if (counter.Mission != MissionValue.XStrikeMission && counter.Mission != MissionValue.XSEADMission)
            {
                return false;
            }
            double close = Double.MaxValue;
            foreach (SMSite sm_site in SMSites)
            {
                double range = Coordinate.Range(sm_site.Coor, counter.Coor);
                if (ShouldAttack(counter, sm_site) && !IsAttacked(sm_site.Coor) &&
                    range < close)
                {
                    close = range;
                    target = sm_site;
                }
            }
            return target != null;
        }

        private bool ShouldAttack(Counter counter, out RadarSite target)
        {
            target = null;
            UnitItem unit = counter.Unit;
            SideValue side = unit.Side;
            SideValue that_side = Misc.OtherSide(side);
            if (!ShouldTakeDefaultAIAction(counter) ||
                !counter.CanGroundAttack() || counter.Mission != MissionValue.XStrikeMission ||
                !IsNotDoingAnything(counter) ||
                counter.HasFlag(Counter.XCrashed | Counter.XAIAssigned) ||
                counter.HasXFlag(Counter.XXNotReady | Counter.XXOutOfCom) ||
                counter.Replenishing())
            {
                return false;
            }
            double close = Double.MaxValue;
            foreach (RadarSite radar_site in RadarSites)
            {
                double range = Coordinate.Range(radar_site.Coor, counter.Coor);
                if (ShouldAttack(counter, radar_site) &&
                    !IsAttacked(radar_site.Coor) && range < close)
                {
                    close = range;
                    target = radar_site;
                }
            }
            return target != null;
        }

        /// <summary>
        /// Requires a strike mission according to MissionClass and excludes counters that
        /// CanRecon(true, false) accepts; candidates must also have status above zero.
        /// </summary>
        private bool ShouldAttack(Counter counter, out Target target)
        {
            target = null;
            UnitItem unit = counter.Unit;
            SideValue side = unit.Side;
            SideValue that_side = Misc.OtherSide(side);
            if (!ShouldTakeDefaultAIAction(counter) ||
                !MissionClass.IsMissionStrike(counter) ||
                counter.CanRecon(true, false) ||
                !IsNotDoingAnything(counter) ||
                counter.HasFlag(Counter.XCrashed | Counter.XAIAssigned) ||
                counter.HasXFlag(Counter.XXNotReady | Counter.XXOutOfCom) ||
                counter.Replenishing())
            {
                return false;
            }
            double close = Double.MaxValue;
            foreach (Target item in Targets)
            {
                double range = Coordinate.Range(item.Coor, counter.Coor);
                if (ShouldAttack(counter, item) && item.Status > 0 &&
                    !IsAttacked(item.Coor) && range < close)
                {
                    close = range;
                    target = item;
                }
            }
            return target != null;
        }

        /// <summary>
        /// Takes the nearest other-side counter that passes the per-counter test, which admits only
        /// surface units, and has no attack order already within 10 units.
        /// </summary>
        private bool ShouldAttack(Counter counter, out Counter target)
        {
            target = null;
            SideValue other_side = Misc.OtherSide(counter.Unit.Side);
            if (!ShouldTakeDefaultAIAction(counter) ||
                !IsNotDoingAnything(counter) ||
                counter.HasFlag(Counter.XCrashed | Counter.XAIAssigned) ||
                counter.HasXFlag(Counter.XXNotReady | Counter.XXOutOfCom) ||
                counter.Replenishing())
            {
                return false;
            }
            double close = Double.MaxValue;
            foreach (Counter test in Counters)
            {
                UnitItem unit = test.Unit;
                double range = Coordinate.Range(test.Coor, counter.Coor);
                if (unit.Side == other_side && ShouldAttack(counter, test) &&
                    !IsAttacked(test.Coor) && range < close)
                {
                    close = range;
                    target = test;
                }
            }
            return target != null;
        }

        /// <summary>
        /// Task-force counters never change speed here. An attacker within 30 units of its next
        /// attack order's destination asks for a change, so AIAttack may switch its speed each time
        /// it is examined there. With that order farther away, no change is asked. With no attack
        /// order next, a change is asked only when the speed is not cruise, which AIAttack sets
        /// back to cruise.
        /// </summary>
        private bool ShouldAttackSpeed(Counter counter)
        {
            UnitItem unit = counter.Unit;
            Aircraft aircraft = unit.Base;
            SideValue side = unit.Side;
            if (counter.HasXFlag(Counter.XXHasTasking))
            {
                return false;
            }
            if (!ShouldTakeDefaultAIAction(counter) || counter.HasFlag(Counter.XCrashed | Counter.XInHangar | Counter.XAIAssigned) ||
                !counter.HasFlag(Counter.XIsAttacker))
            {
                return false;
            }
            LinkedListNode<Order> o = NextOrder(counter, null);
            if (o != null)
            {
                Order attack_order = o.Value;
                if (attack_order.Type == OrderValue.XAttackOrder)
                {
                    return Coordinate.Range(counter.Coor, attack_order.To) <= 30;
                }
            }
            return counter.Speed != counter.CruiseSpeed;
        }

        /// <summary>
        /// Enemy air bases only; unknown bases that are not visible are excluded. Recon missions
        /// accept any base below status 100 before the other checks. Attackers skip destroyed bases
        /// and bases carrying any of the listed cyber, radiation, EM-pulse or chemical flags.
        /// Task-force counters also need a strike mission and the base inside their tasking area.
        /// </summary>
        private bool ShouldAttack(Counter counter, AirBase target)
        {
            SideValue other_side = Misc.OtherSide(counter.Unit.Side);
            if (target.Side != other_side)
            {  // Allow to attack only for enemy
                return false;
            }
            if (target.HasFlag(AirBase.XBaseIsUnknown) &&
                !target.HasFlag(AirBase.XBaseIsVisible))
            {
                return false;
            }
            if (!counter.CanGroundAttack() && !MissionClass.IsMissionRecon(counter))
            {
                return false;
            }
            if (MissionClass.IsMissionRecon(counter))
            {
                return target.Status() < 100;
            }
            if (target.HasFlag(AirBase.XBaseIsCYDIS1 | AirBase.XBaseRadiation |
                               AirBase.XBaseEMPulse | AirBase.XBaseChemical))
            {
                return false;
            }
            if (target.Status() == 0)
            {
                return false;
            }
            if (counter.HasXFlag(Counter.XXHasTasking))
            {  // task force strike
                if (counter.Mission != MissionValue.XStrikeMission)
                {
                    return false;
                }
                int idx = TaskingOf(IndexOf(counter));
                return idx != -1 && Tasking[idx].Inside(target.Coor);
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// SAM sites without radar and unspotted sites are rejected. A task-force SEAD mission may
        /// take SAM sites only; other SM sites need a strike mission.
        /// </summary>
        private bool ShouldAttack(Counter counter, SMSite target)
        {
            SideValue other_side = Misc.OtherSide(counter.Unit.Side);
            if (target.Side != other_side)
            {  // Allow to attack only for enemy
                return false;
            }
            if (target.IsSAM() && !target.HasRadar())
            {
                return false;
            }
            if (!target.HasFlag(SMSite.XSMSpotted))
            {
                return false;
            }
            if (!counter.CanGroundAttack())
            {
                return false;
            }
            if (target.Status == 0)
            {
                return false;
            }
            if (counter.HasXFlag(Counter.XXHasTasking))
            {  // task force strike
                if (target.IsSAM())
                {
                    if (counter.Mission != MissionValue.XSEADMission && counter.Mission != MissionValue.XStrikeMission)
                    {
                        return false;
                    }
                }
                else
                {
                    if (counter.Mission != MissionValue.XStrikeMission)
                    {
                        return false;
                    }
                }
                int idx = TaskingOf(IndexOf(counter));
                return idx != -1 && Tasking[idx].Inside(target.Coor);
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// An unknown radar site needs the reconned, visible or radar flag, and a site with zero
        /// Range() is rejected.
        /// </summary>
        private bool ShouldAttack(Counter counter, RadarSite target)
        {
            SideValue other_side = Misc.OtherSide(counter.Unit.Side);
            if (target.Side != other_side)
            {  // Allow to attack only for enemy
                return false;
            }
            if (target.HasFlag(RadarSite.XRadarUnknown) &&
                !target.HasFlag(RadarSite.XRadarReconned | RadarSite.XRadarIsVisible | RadarSite.XRadarIsRadar))
            {
                return false;
            }
            if(target.Range() == 0)
            {
                return false;
            }
            if (!counter.CanGroundAttack())
            {
                return false;
            }
            if (target.Status == 0)
            {
                return false;
            }
            if (counter.HasXFlag(Counter.XXHasTasking))
            {  // task force strike
                if (counter.Mission != MissionValue.XStrikeMission)
                {
                    return false;
                }
                int idx = TaskingOf(IndexOf(counter));
                return idx != -1 && Tasking[idx].Inside(target.Coor);
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Crew assets are never attacked. A location asset is accepted when CanMine allows it,
        /// given whether the location is outside the water area. Recon missions accept any target
        /// below status 100, including status 0.
        /// </summary>
        private bool ShouldAttack(Counter counter, Target target)
        {
            SideValue other_side = Misc.OtherSide(counter.Unit.Side);
            if (target.Side != other_side)
            {  // Allow to attack only for enemy
                return false;
            }
            if (target.HasFlag(Target.XTargetUnknown) &&
                !target.HasFlag(Target.XTargetIsVisible))
            {
                return false;
            }
            if (target.Asset == AssetValue.XCrewAsset)
            {
                return false;
            }
            if (target.Asset == AssetValue.XLocationAsset)
            {
                return counter.CanMine(Area(target.Coor) != AreaValue.XWaterArea);
            }
            if (!counter.CanGroundAttack() && !MissionClass.IsMissionRecon(counter))
            {
                return false;
            }
            if (MissionClass.IsMissionRecon(counter))
            {
                return target.Status < 100;
            }
            if (target.Status == 0)
            {
                return false;
            }
            if (counter.HasXFlag(Counter.XXHasTasking))
            {  // task force strike
                if (counter.Mission != MissionValue.XStrikeMission)
                {
                    return false;
                }
                int idx = TaskingOf(IndexOf(counter));
                return idx != -1 && Tasking[idx].Inside(target.Coor);
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// The target must be an enemy surface counter that is visible and attackable. A task-force
        /// strike takes only land units, and task-force ASW only submarines, inside the tasking
        /// area; a task-force counter on any other mission takes nothing.
        /// </summary>
        private bool ShouldAttack(Counter counter, Counter target)
        {
            SideValue other_side = Misc.OtherSide(counter.Unit.Side);
            if (target.Unit.Side != other_side)
            {  // Allow to attack only for enemy
                return false;
            }
            if (!Counter.IsSurface(target))
            {
                return false;
            }
            if (!VisibleFlight(target))
            {
                return false;
            }
            if (!CanAttack(counter, target))
            {
                return false;
            }
            if (counter.HasXFlag(Counter.XXHasTasking))
            {  // task force strike
                switch (counter.Mission)
                {
                    case MissionValue.XStrikeMission:
                        if (!Counter.IsLand(target))
                        {
                            return false;
                        }
                        break;
                    case MissionValue.XASWMission:
                        if (!Counter.IsSubmarine(target))
                        {
                            return false;
                        }
                        break;
                    default:
                        return false;
                }
                int idx = TaskingOf(IndexOf(counter));
                return idx != -1 && Tasking[idx].Inside(target.Coor);
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// AI sides and AI-mission counters act only on the host. A human counter acts under auto
        /// control unless another player controls it, or when it has a tasking and is not under
        /// other control.
        /// </summary>
        private bool ShouldTakeAIAction(Counter counter)
        {
            SideValue side = counter.Unit.Side;
            if (IsAI(side) || counter.HasFlag(Counter.XAIMission))
            {
                return IsHost;
            }
            if (counter.HasAuto(Counter.XAutoControl))
            {  // On computer's plane
                return !OtherControl(counter);
            }
            else if (counter.HasXFlag(Counter.XXHasTasking) && !counter.HasFlag(Counter.XOtherControl))
            {  // Strike by long range plane on preplanned attack.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stricter than ShouldTakeAIAction: neither the AI-mission flag nor auto control qualifies
        /// a counter here.
        /// </summary>
        private bool ShouldTakeDefaultAIAction(Counter counter)
        {
            SideValue side = counter.Unit.Side;
            if (IsAI(side))
            {
                return IsHost;
            }
            else if (counter.HasXFlag(Counter.XXHasTasking) && !counter.HasFlag(Counter.XOtherControl))
            {  // Strike by long range plane on preplanned attack.
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when any attack order's destination lies within 10 units of coor, so a spot already
        /// under an attack order is not assigned again.
        /// </summary>
        private bool IsAttacked(Coordinate coor)
        {
            int distance = XAirToAirFrequency;
            foreach (Order o in Orders)
            {
                if (o.Type == OrderValue.XAttackOrder &&
                    Coordinate.Range(o.To, coor) <= distance)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike the SM-site version, a high-flying target is accepted even inside MinRange,
        /// though the hit point must still be under 90% of MaxRange.
        /// </summary>
        private static bool WillHit(Counter counter, Counter target)
        {
            Ordnance ordnance = counter.ActiveOrdnance();
            if (ordnance.HasFlag(Ordnance.XLaser) && ordnance.Speed == 0)
            {
                return true;
            }
            // _hit_to is passed as to, so the intercept point lands in the shared static field
            // that the next statement reads.
            HitLocation(ordnance, counter.Coor, target, ref _hit_to);
            double range = Coordinate.Range(counter.Coor, _hit_to);
            return (ordnance.MinRange <= range || target.FlyingHigh()) &&
                range < 0.9 * ordnance.MaxRange;
        }

        /// <summary>
        /// SM sites need the intercept point between MinRange and 90% of MaxRange, with no
        /// high-altitude exception.
        /// </summary>
        private static bool WillHit(SMSite sm_site, Counter target)
        {
            Ordnance ordnance = sm_site.Weapon;
            if (ordnance.HasFlag(Ordnance.XLaser) && ordnance.Speed == 0)
            {
                return true;
            }
            HitLocation(ordnance, sm_site.Coor, target, ref _hit_to);
            double range = Coordinate.Range(sm_site.Coor, _hit_to);
            return ordnance.MinRange <= range && range < 0.9 * ordnance.MaxRange;
        }

        //
        // Computes where an ordnance launched from coor meets a moving counter.
        //
        private static void HitLocation(Ordnance ordnance, Coordinate coor, Counter target, ref Coordinate to)
        {
            // Same intercept quadratic as the shot version, but the target's velocity comes from
            // its own Speed and its Direction in degrees.
            double x = target.Coor.X;
            double y = target.Coor.Y;
            double distance = Coordinate.Range(coor, target.Coor);
            // Direction in degrees is converted to radians. With vx = speed * sin and vy = -speed
            // * cos, direction 0 moves toward decreasing Y and direction 90 toward increasing X.
            double heading = Math.PI * target.Direction / 180;
            double target_speed = target.Speed;
            if (ordnance == null)
            {
                return;
            }
            double vx = target_speed * Math.Sin(heading);
            double vy = -target_speed * Math.Cos(heading);
            double dx = x - coor.X;
            double dy = y - coor.Y;
            double ordnance_speed = ordnance.Speed;
            double qa = target_speed * target_speed - ordnance_speed * ordnance_speed;
            double qb = 2 * (vx * dx + vy * dy);
            double qc = distance * distance;
            // Example: a target 60 away moving straight at the launcher at speed 10, with ordnance
            // speed 20, gives qa = 100 - 400 = -300, qb = 2 * (-10 * 60) = -1200 and qc = 3600.
            // The first root is (1200 - 2400) / -600 = 2, so they meet 40 from the launcher.
            double time = (-qb - Math.Sqrt(qb * qb - 4 * qa * qc)) / (2 * qa);
            if (time < 0)
            {
                time = (-qb + Math.Sqrt(qb * qb - 4 * qa * qc)) / (2 * qa);
            }
            x += time * vx;
            y += time * vy;
            to = Coordinate.Set(x, y);
        }

    }
}
