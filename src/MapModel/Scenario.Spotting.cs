/*
 * Recomputes, for every unit on the map, which senses of the opposing side detect it: eyesight,
 * radar, ELINT, sensor loads, cyber links and sonobuoy shots. It also answers what a side may
 * display or knows about each unit. AllSpottedUpdate(double) runs the per-kind passes, and each
 * per-object AllSpottedUpdate clears that object's detection flags, rebuilds them through
 * SpottedUpdate and ShotSpottedUpdate, and then calls SetFlagsTS. Those rebuilds rely on the
 * CanSee, CanRadar, CanSpot, CanSensor and CanELINT tests, while the Visible* and Known* methods
 * read the resulting flags and skip fog-of-war rules for a side where IsFOW is false. Radar sites,
 * command nodes and air bases are refreshed in staggered slices keyed on _iterator, and chaff uses
 * a separate short-circuit pass that only sets chaff.IsSeen.
 */
using System;
using System.IO.Compression;

namespace MapModel
{
	public partial class Scenario : Map
	{
		/// <summary>
		/// Refreshes about one radar site in every iter per call. With delta 0.25, iter is 4 and
		/// cnt starts at _iterator % 4; if _iterator is 6, cnt starts at 2, so the sites at list
		/// positions 2, 6, 10 and so on are updated. A different _iterator value selects a
		/// different slice.
		/// </summary>
		private void AllRadarSiteUpdate(double delta)
		{
			int iter = (int)(1.0 / delta);

			// A delta above 1 truncates 1/delta to 0, and forcing 1 then updates every site on
			// each call and keeps the modulo below from dividing by zero.
			if (iter == 0)
				iter = 1;

			int cnt = _iterator % iter;

			foreach (RadarSite radar_site in _radar_sites)
				if (cnt++ % iter == 0)
					AllSpottedUpdate(radar_site);
		}

		/// <summary>
		/// Uses the same staggered slice scheme as AllRadarSiteUpdate, applied to CommandNodes.
		/// </summary>
		private void AllCommandNodeUpdate(double delta)
		{
			int iter = (int)(1.0 / delta);

			if (iter == 0)
				iter = 1;

			int cnt = _iterator % iter;

			foreach (CommandNode command_node in CommandNodes)
				if (cnt++ % iter == 0)
					AllSpottedUpdate(command_node);
		}

		/// <summary>
		/// Uses the same staggered slice scheme, applied to _air_bases.
		/// </summary>
		private void AllAirBaseUpdate(double delta)
		{
			int iter = (int)(1.0 / delta);

			if (iter == 0)
				iter = 1;

			int cnt = _iterator % iter;

			foreach (AirBase air_base in _air_bases)
				if (cnt++ % iter == 0)
					AllSpottedUpdate(air_base);
		}

		/// <summary>
		/// Rebuilds a counter's detection flags from scratch; a crashed counter keeps its last
		/// flags untouched.
		/// </summary>
		private void AllSpottedUpdate(Counter counter)
		{
			if (!counter.HasFlag(Counter.XCrashed))
			{
				Aircraft aircraft = counter.Unit.Base;
				
				// This reads the flags left by the previous pass, so it must run before the
				// DelFlag calls below wipe them.
				if (!counter.HasFlag(Counter.VisibleFlagMask))
					counter.AddXFlag(Counter.XXNotIFF);	// can see to avoid jamming

				counter.DelFlag(Counter.VisibleFlagMask);
				counter.DelXFlag(Counter.InvisibleFlagMask);

				// Counters with any DogFlags bit, and satellites, get no new sensing flags in this
				// pass, because their visibility flags were just cleared and nothing here re-adds
				// them.
				if (!counter.HasFlag(DogFlags) && !aircraft.IsSatellite())
					SpottedUpdate(counter);

				// Called last, after every flag for this pass has been rebuilt.
				counter.SetFlagsTS();
			}
		}

		/// <summary>
		/// XSMHasBeenSeen is not among the cleared flags, so once a satellite sets it, it survives
		/// later passes of this method.
		/// </summary>
		private void AllSpottedUpdate(SMSite sm_site)
		{
			sm_site.DelFlag(SMSite.XSMIsCyberPod | SMSite.XSMSpotted);
			sm_site.DelXFlag(SMSite.XXSMDetected);

			// The sonobuoy pass must follow the observer pass, because ShotSpottedUpdate returns
			// early when XSMSpotted is already set.
			SpottedUpdate(sm_site);
			ShotSpottedUpdate(sm_site);

			sm_site.SetFlagsTS();
		}

		/// <summary>
		/// As with SM sites, XTargetHasBeenSeen is not cleared and persists. ShotSpottedUpdate must
		/// follow SpottedUpdate, since it exits once XTargetIsRadar is set.
		/// </summary>
		private void AllSpottedUpdate(Target target)
		{
			target.DelFlag(Target.XTargetIsVisible | Target.XTargetIsRadar | Target.XTargetIsELINT | Target.XTargetDetected);

			SpottedUpdate(target);
			ShotSpottedUpdate(target);

			target.SetFlagsTS();
		}

		/// <summary>
		/// Radar sites get no sonobuoy pass, only the observer and cyber checks in SpottedUpdate.
		/// </summary>
		private void AllSpottedUpdate(RadarSite radar_site)
		{
			radar_site.DelFlag(RadarSite.VisibilityMask | RadarSite.XRadarDetected | RadarSite.XRadarIsCyberPod);

			SpottedUpdate(radar_site);

			radar_site.SetFlagsTS();
		}

		private void AllSpottedUpdate(CommandNode command_node)
		{
			command_node.DelFlag(CommandNode.XNodeIsVisible | CommandNode.XNodeIsRadar | CommandNode.XNodeIsCyberPod | CommandNode.XNodeDetected);

			SpottedUpdate(command_node);

			command_node.SetFlagsTS();
		}

		private void AllSpottedUpdate(AirBase air_base)
		{
			air_base.DelFlag(AirBase.XBaseIsVisible | AirBase.XBaseIsRadar | AirBase.XBaseDetected);

			SpottedUpdate(air_base);

			air_base.SetFlagsTS();
		}

		/// <summary>
		/// Applies each enemy sensor family to one counter in turn: aircraft, radar sites, air
		/// bases, SM sites, AAA sites, targets and finally sonobuoy shots. The sonobuoy step runs
		/// last, so Counter.NeedToSpot there sees the results of all earlier steps.
		/// </summary>
		private void SpottedUpdate(Counter counter)
		{
			AirSpottedUpdate(counter);
			RadarSpottedUpdate(counter);
			AirBaseSpottedUpdate(counter);

			SMSpottedUpdate(counter);

			AAASpottedUpdate(counter);
			TargetSpottedUpdate(counter);
			ShotSpottedUpdate(counter);
		}

		/// <summary>
		/// Marks an SM site spotted if any live counter of the other side can spot it. The
		/// cyber-pod flag only needs such a counter within its CyberRange, whether or not it
		/// spotted the site.
		/// </summary>
		private void SpottedUpdate(SMSite sm_site)
		{
			SideValue side = Misc.OtherSide(sm_site.Side);
			
			foreach(Counter counter in _counters)
			{
				UnitItem unit = counter.Unit;
				Aircraft aircraft = unit.Base;

				if (unit.Side == side && !counter.HasFlag(Counter.XCrashed))
				{
					if (CanSpot(counter, sm_site))
					{
						sm_site.AddFlag(SMSite.XSMSpotted);

						// Only a satellite sighting of a non-mobile site sets the lasting
						// XSMHasBeenSeen flag, which VisibleSM honours before any fog check.
						if (aircraft.IsSatellite() && !sm_site.HasFlag(SMSite.XSMIsMobile))
							sm_site.AddFlag(SMSite.XSMHasBeenSeen);

						if (counter.HasXFlag(Counter.XXIsCYSPO))
							sm_site.AddXFlag(SMSite.XXSMDetected);
					}

					if (Coordinate.Range(sm_site.Coor, counter.Coor) <= counter.CyberRange())
						sm_site.AddFlag(SMSite.XSMIsCyberPod);
				}
			}

			// Cyber links are a fallback, consulted only when no counter spotted the site, with
			// the site's index used for the lookup.
			if (!sm_site.HasFlag(SMSite.XSMSpotted))
			{
				int index = IndexOf(sm_site);
				if (CyberSeen(LinkToValue.XSMSiteLink, index))
					sm_site.AddFlag(SMSite.XSMSpotted);
			}
		}

		/// <summary>
		/// Only unspotted sites with XSMOnSub are candidates. The first sonobuoy shot of the
		/// opposing side within its weapon's MaxRange of the site spots it and ends the scan.
		/// </summary>
		private void ShotSpottedUpdate(SMSite sm_site)
		{
			if (sm_site.HasFlag(SMSite.XSMSpotted) || !sm_site.HasFlag(SMSite.XSMOnSub))
				return;

			SideValue side = Misc.OtherSide(sm_site.Side);

			foreach (Shot shot in _shots)
			{
				Ordnance weapon = shot.Weapon;

				if (weapon != null && weapon.HasFlag(Ordnance.XSonobuoy) && side == GetFiringSide(shot) &&
					Coordinate.Range(sm_site.Coor, shot.Coor) <= weapon.MaxRange)
				{
					sm_site.AddFlag(SMSite.XSMSpotted);
					return;
				}
			}
		}

		/// <summary>
		/// Counter counterpart of the SM sonobuoy check: only submarines for which
		/// Counter.NeedToSpot holds are tested, and one matching sonobuoy shot is enough.
		/// </summary>
		private void ShotSpottedUpdate(Counter counter)
		{
			if (!Counter.NeedToSpot(counter) || !Counter.IsSubmarine(counter))
				return;

			SideValue side = Misc.OtherSide(counter.Unit.Side);

			foreach (Shot shot in _shots)
			{
				Ordnance weapon = shot.Weapon;

				if (weapon != null && weapon.HasFlag(Ordnance.XSonobuoy) && side == GetFiringSide(shot) &&
					Coordinate.Range(counter.Coor, shot.Coor) <= weapon.MaxRange)
				{
					ToSpotted(counter, true);
					return;
				}
			}
		}

		/// <summary>
		/// Each sense is tested only while its flag is still clear. After the first counter sets a
		/// flag, later counters skip that CanSee, CanRadar or CanELINT call.
		/// </summary>
		private void SpottedUpdate(Target target)
		{
			SideValue side = Misc.OtherSide(target.Side);
			
			foreach(Counter counter in _counters)
			{
				UnitItem unit = counter.Unit;
				Aircraft aircraft = unit.Base;

				if (unit.Side == side && !counter.HasFlag(Counter.XCrashed))
				{
					if (!target.HasFlag(Target.XTargetIsVisible) && CanSee(counter, target))
					{
						target.AddFlag(Target.XTargetIsVisible);

						// Any satellite sense that succeeds sets XTargetHasBeenSeen, which
						// VisibleTarget and KnownTarget accept before applying fog-of-war rules.
						if (aircraft.IsSatellite())
							target.AddFlag(Target.XTargetHasBeenSeen);
					}

					if (!target.HasFlag(Target.XTargetIsRadar) && CanRadar(counter, target))
					{
						target.AddFlag(Target.XTargetIsRadar);

						if (aircraft.IsSatellite())
							target.AddFlag(Target.XTargetHasBeenSeen);

						// In this pass, XTargetDetected comes only from a radar contact by an
						// XXIsCYSPO counter; visual and ELINT contacts don't set it.
						if (counter.HasXFlag(Counter.XXIsCYSPO))
							target.AddFlag(Target.XTargetDetected);
					}

					if (!target.HasFlag(Target.XTargetIsELINT) && CanELINT(counter, target))
					{
						target.AddFlag(Target.XTargetIsELINT);

						if (aircraft.IsSatellite())
							target.AddFlag(Target.XTargetHasBeenSeen);
					}
				}
			}

			if (!target.HasFlag(Target.XTargetIsVisible))
			{
				int index = IndexOf(target);
				if (CyberSeen(LinkToValue.XTargetLink, index))
					target.AddFlag(Target.XTargetIsVisible);
			}
		}

		/// <summary>
		/// Gives an unknown submarine-asset target a radar contact from a sonobuoy when no radar
		/// has found it yet. KnownTarget's underwater branch then accepts that contact.
		/// </summary>
		private void ShotSpottedUpdate(Target target)
		{
			if (target.HasFlag(Target.XTargetIsRadar) || !target.HasFlag(Target.XTargetUnknown) ||
				target.Asset != AssetValue.XSubmarineAsset)
				return;

			SideValue side = Misc.OtherSide(target.Side);

			foreach (Shot shot in _shots)
			{
				Ordnance weapon = shot.Weapon;

				if (weapon != null && weapon.HasFlag(Ordnance.XSonobuoy) && side == GetFiringSide(shot) &&
					Coordinate.Range(target.Coor, shot.Coor) <= weapon.MaxRange)
				{
					target.AddFlag(Target.XTargetIsRadar);
					return;
				}
			}
		}

		/// <summary>
		/// Follows the same pattern as the target pass, with two additions: an ELINT flag with no
		/// side effects, and the cyber-pod flag once any counter of the other side is within its
		/// CyberRange.
		/// </summary>
		private void SpottedUpdate(RadarSite radar_site)
		{
			SideValue side = Misc.OtherSide(radar_site.Side);

			foreach (Counter counter in Counters)
			{
				UnitItem unit = counter.Unit;
				Aircraft aircraft = unit.Base;

				if (unit.Side == side && !counter.HasFlag(Counter.XCrashed))
				{
					if (!radar_site.HasFlag(RadarSite.XRadarIsVisible) && CanSee(counter, radar_site))
					{
						radar_site.AddFlag(RadarSite.XRadarIsVisible);

						// Mobile sites never gain the lasting XRadarHasBeenSeen flag here.
						if (aircraft.IsSatellite() && !radar_site.HasFlag(RadarSite.XRadarIsMobile))
							radar_site.AddFlag(RadarSite.XRadarHasBeenSeen);
					}

					if (!radar_site.HasFlag(RadarSite.XRadarIsRadar) && CanRadar(counter, radar_site))
					{
						radar_site.AddFlag(RadarSite.XRadarIsRadar);

						if (counter.HasXFlag(Counter.XXIsCYSPO))
							radar_site.AddFlag(RadarSite.XRadarDetected);
					}

					if (!radar_site.HasFlag(RadarSite.XRadarIsELINT) && CanELINT(counter, radar_site))
						radar_site.AddFlag(RadarSite.XRadarIsELINT);

					if (!radar_site.HasFlag(RadarSite.XRadarIsCyberPod) &&
						Coordinate.Range(radar_site.Coor, counter.Coor) <= counter.CyberRange())
						radar_site.AddFlag(RadarSite.XRadarIsCyberPod);
				}
			}

			if (!radar_site.HasFlag(RadarSite.XRadarIsVisible))
			{
				int index = IndexOf(radar_site);
				if (CyberSeen(LinkToValue.XRadarSiteLink, index))
					radar_site.AddFlag(RadarSite.XRadarIsVisible);
			}
		}

		/// <summary>
		/// Same as the radar site pass but without ELINT; a satellite contact by eye or radar marks
		/// a non-mobile node as seen for good.
		/// </summary>
		private void SpottedUpdate(CommandNode command_node)
		{
			SideValue side = Misc.OtherSide(command_node.Side);

			foreach (Counter counter in Counters)
			{
				UnitItem unit = counter.Unit;
				Aircraft aircraft = unit.Base;

				if (unit.Side == side && !counter.HasFlag(Counter.XCrashed))
				{
					if (!command_node.HasFlag(CommandNode.XNodeIsVisible) && CanSee(counter, command_node))
					{
						command_node.AddFlag(CommandNode.XNodeIsVisible);

						if (aircraft.IsSatellite() && !command_node.HasFlag(CommandNode.XNodeIsMobile))
							command_node.AddFlag(CommandNode.XNodeHasBeenSeen);
					}

					if (!command_node.HasFlag(CommandNode.XNodeIsRadar) && CanRadar(counter, command_node))
					{
						command_node.AddFlag(CommandNode.XNodeIsRadar);

						if (aircraft.IsSatellite() && !command_node.HasFlag(CommandNode.XNodeIsMobile))
							command_node.AddFlag(CommandNode.XNodeHasBeenSeen);

						if (counter.HasXFlag(Counter.XXIsCYSPO))
							command_node.AddFlag(CommandNode.XNodeDetected);
					}

					if (!command_node.HasFlag(CommandNode.XNodeIsCyberPod) &&
						Coordinate.Range(command_node.Coor, counter.Coor) <= counter.CyberRange())
						command_node.AddFlag(CommandNode.XNodeIsCyberPod);
				}
			}

			if (!command_node.HasFlag(CommandNode.XNodeIsVisible))
			{
				int index = IndexOf(command_node);
				if (CyberSeen(LinkToValue.XCommandNodeLink, index))
					command_node.AddFlag(CommandNode.XNodeIsVisible);
			}
		}

		/// <summary>
		/// Air bases have no mobility check, so any satellite eye or radar contact sets
		/// XBaseHasBeenSeen.
		/// </summary>
		private void SpottedUpdate(AirBase air_base)
		{
			SideValue side = Misc.OtherSide(air_base.Side);

			foreach (Counter counter in _counters)
			{
				UnitItem unit = counter.Unit;
				Aircraft aircraft = unit.Base;

				if (unit.Side == side && !counter.HasFlag(Counter.XCrashed))
				{
					if (!air_base.HasFlag(AirBase.XBaseIsVisible) && CanSee(counter, air_base))
					{
						air_base.AddFlag(AirBase.XBaseIsVisible);

						if (aircraft.IsSatellite())
							air_base.AddFlag(AirBase.XBaseHasBeenSeen);
					}

					if (!air_base.HasFlag(AirBase.XBaseIsRadar) && CanRadar(counter, air_base))
					{
						air_base.AddFlag(AirBase.XBaseIsRadar);

						if (aircraft.IsSatellite())
							air_base.AddFlag(AirBase.XBaseHasBeenSeen);

						if (counter.HasXFlag(Counter.XXIsCYSPO))
							air_base.AddFlag(AirBase.XBaseDetected);
					}
				}
			}

			if (!air_base.HasFlag(AirBase.XBaseIsVisible))
			{
				int index = IndexOf(air_base);
				if (CyberSeen(LinkToValue.XAirBaseLink, index))
					air_base.AddFlag(AirBase.XBaseIsVisible);
			}
		}

		/// <summary>
		/// Tests every live counter of the other side against this counter for eye contact,
		/// spotting and ELINT.
		/// </summary>
		private void AirSpottedUpdate(Counter counter)
		{
			SideValue side = Misc.OtherSide(counter.Unit.Side);

			foreach(Counter other_counter in _counters)
				if (!other_counter.HasFlag(Counter.XCrashed) && other_counter.Unit.Side == side)
				{
					if (!counter.HasFlag(Counter.XIsVisible) && CanSee(other_counter, counter))
						Counter.ToVisible(counter);

					// max_range starts as the actual distance, and CanSpot may overwrite it by ref
					// with the range of the sense that succeeded; ToSpotted receives both values.
					double range = Counter.Range(other_counter, counter);
					double max_range = range;

					if (Counter.NeedToSpot(counter) && CanSpot(other_counter, counter, ref max_range))
					{
						ToSpotted(counter, max_range, range);

						if (other_counter.HasXFlag(Counter.XXIsCYSPO))
							counter.AddXFlag(Counter.XXDetected);
					}

					if (!counter.HasFlag(Counter.XIsELINT) && CanELINT(other_counter, counter))
						Counter.ToELINT(counter);
				}
		}

		/// <summary>
		/// Enemy sites can reveal the counter. Sites not on the opposing side instead raise
		/// XXC3Failure when the counter's own side has a non-zero C3Failure entry, indexed by
		/// (int)side, and CanIdentify passes.
		/// </summary>
		private void RadarSpottedUpdate(Counter counter)
		{
			SideValue side = counter.Unit.Side;
			SideValue comp = Misc.OtherSide(side);

			foreach (RadarSite radar_site in RadarSites)
				if (radar_site.Side == comp)
				{
					if (!counter.HasFlag(Counter.XIsVisible) && CanSee(radar_site, counter))
						 Counter.ToVisible(counter);

					// A site flagged XRadarELINT only yields ELINT contacts and never spots the
					// counter.
					if (radar_site.HasFlag(RadarSite.XRadarELINT))
					{
						if (!counter.HasFlag(Counter.XIsELINT) && CanSpot(radar_site, counter))
							 Counter.ToELINT(counter);
					}
					else
					if (Counter.NeedToSpot(counter) && CanSpot(radar_site, counter))
					{
						// Non-OTH sites pass acquisition as true and OTH sites pass false.
						bool acquisition = !radar_site.HasFlag(RadarSite.XRadarOTH);
						ToSpotted(counter, acquisition);

						if (radar_site.HasFlag(RadarSite.XRadarIsCYSPO))
							counter.AddXFlag(Counter.XXDetected);
					}
				}
				else
				if (_pdata.C3Failure[(int)side] != 0 && !counter.HasXFlag(Counter.XXC3Failure) &&
					CanIdentify(radar_site, counter))
				{
					counter.AddXFlag(Counter.XXC3Failure);
				}
		}

		/// <summary>
		/// Enemy bases spot the counter the way radar sites do, always with acquisition true. For
		/// bases not on the opposing side, a counter whose Base equals the base's coordinate
		/// becomes visible when that base has XBaseIsCYDIS4.
		/// </summary>
		private void AirBaseSpottedUpdate(Counter counter)
		{
			SideValue side = counter.Unit.Side;
			SideValue comp = Misc.OtherSide(side);

			foreach (AirBase air_base in _air_bases)
				if (air_base.Side == comp)
				{
					if (!counter.HasFlag(Counter.XIsVisible) && CanSee(air_base, counter))
						 Counter.ToVisible(counter);

					if (Counter.NeedToSpot(counter) && CanSpot(air_base, counter))
					{
						ToSpotted(counter, true);

						if (air_base.HasFlag(AirBase.XBaseIsCYSPO))
							counter.AddXFlag(Counter.XXDetected);
					}
				}
				else
				{
					 if (air_base.Coor == counter.Base && air_base.HasFlag(AirBase.XBaseIsCYDIS4))
						Counter.ToVisible(counter);

					if (_pdata.C3Failure[(int)side] != 0 && !counter.HasXFlag(Counter.XXC3Failure) &&
						CanIdentify(air_base, counter))
					{
						counter.AddXFlag(Counter.XXC3Failure);
					}
				}
		}

		/// <summary>
		/// SM sites of the opposing side can make the counter visible and spot it with acquisition
		/// true, and XSMIsCYSPO sites also mark it detected.
		/// </summary>
		private void SMSpottedUpdate(Counter counter)
		{
			SideValue side = Misc.OtherSide(counter.Unit.Side);

			foreach (SMSite sm_site in _sm_sites)
				if (sm_site.Side == side)
				{
					if (!counter.HasFlag(Counter.XIsVisible) && CanSee(sm_site, counter))
						 Counter.ToVisible(counter);

					if (Counter.NeedToSpot(counter) && CanSpot(sm_site, counter))
					{
						ToSpotted(counter, true);

						if (sm_site.HasFlag(SMSite.XSMIsCYSPO))
							counter.AddXFlag(Counter.XXDetected);
					}
				}
		}

		/// <summary>
		/// AAA sites, like targets in the next method, can only make the counter visible and never
		/// spot it. Once the counter is visible, the remaining sites are not tested.
		/// </summary>
		private void AAASpottedUpdate(Counter counter)
		{
			SideValue side = Misc.OtherSide(counter.Unit.Side);

			foreach (AAASite aaa_site in _aaa_sites)
				if (aaa_site.Side == side && !counter.HasFlag(Counter.XIsVisible) && CanSee(aaa_site, counter))
				{
					Counter.ToVisible(counter);

					if (aaa_site.HasFlag(AAASite.XAAAIsCYSPO))
						counter.AddXFlag(Counter.XXDetected);
				}
		}

		private void TargetSpottedUpdate(Counter counter)
		{
			SideValue side = Misc.OtherSide(counter.Unit.Side);

			foreach (Target target in _targets)
				if (target.Side == side && !counter.HasFlag(Counter.XIsVisible) && CanSee(target, counter))
				{
					Counter.ToVisible(counter);

					if (target.HasFlag(Target.XTargetIsCYSPO))
						counter.AddXFlag(Counter.XXDetected);
				}
		}

		/// <summary>
		/// Reports the radar range at which one counter finds another. The secondary range applies
		/// to NOE or land targets inside the ground radar sector; otherwise the primary radar range
		/// applies when first.CanRadar passes. Land targets outside the ground sector return false.
		/// </summary>
		private bool CanRadar(Counter first, Counter second, ref double max_range)
		{

			// Observers carrying any of these flag bits have no radar.
			if (first.HasFlag(8454166u))
				return false;

			if (Counter.IsSubmarine(second))
				return false;

			if (second.FlyingNOE() || Counter.IsLand(second))
				if (InGroundRadar(first, second.Coor))
				{
					max_range = first.Secondary();
					return true;
				}

			if (!Counter.IsLand(second) &&
				first.CanRadar(second.Coor, second.Stealth(), second.FlyingLOW(), _pdata.Horizon))
			{
				max_range = first.Radar();
				return true;
			}

			return false;
		}

		/// <summary>
		/// An SM site needs a positive Effect, must be a SAM, and must carry no VisibilityMask bit.
		/// </summary>
		private bool CanRadar(SMSite sm_site, Counter counter, ref double max_range)
		{
			if (sm_site.Effect() <= 0 || !sm_site.IsSAM() || sm_site.HasFlag(SMSite.VisibilityMask))
				return false;

			if (counter.HasFlag(DogFlags))
				return false;

			if (Counter.IsSubmarine(counter))
				return false;

			double range = Coordinate.Range(sm_site.Coor, counter.Coor);

			// NOE targets can be found only out to a quarter of the horizon, and low flyers only
			// out to the full horizon.
			if (counter.FlyingNOE() && range > _pdata.Horizon / 4)
				return false;

			if (counter.FlyingLOW() && range > _pdata.Horizon)
				return false;

			// Example: MaxRange 40 with Stealth 0.25 gives 30, and 15 if the counter flies high.
			double sm_range = sm_site.MaxRange() * (1 - counter.Stealth());
			
			if (counter.FlyingHigh())
				sm_range /= 2;

			if (range > sm_range || IsJammed(sm_site, counter) || ChaffBlocked(sm_site.Coor, counter.Coor))
				return false;

			if (counter.FlyingLOW() && InShadow(sm_site.Coor, counter.Coor))
				return false;

			max_range = sm_range;

			return true;
		}

		/// <summary>
		/// Stops at the first site family that sees the chaff. Every helper sets the same IsSeen
		/// flag, so the order of checks only affects cost.
		/// </summary>
		private void SpottedUpdate(Chaff chaff)
		{
			// Reset first, because each helper only ever sets IsSeen to true.
			chaff.IsSeen = false;

			AirSpottedUpdate(chaff);

			if (!chaff.IsSeen)
				SMSpottedUpdate(chaff);
			if (!chaff.IsSeen)
				RadarSpottedUpdate(chaff);
			if (!chaff.IsSeen)
				AirBaseSpottedUpdate(chaff);
			if (!chaff.IsSeen)
				AAASpottedUpdate(chaff);
			if (!chaff.IsSeen)
				TargetSpottedUpdate(chaff);
		}

		private void AirSpottedUpdate(Chaff chaff)
		{
			SideValue side = Misc.OtherSide(chaff.Side);

			foreach (Counter counter in Counters)
				if(counter.Unit.Side == side && CanSpot(counter, chaff))
				{
					chaff.IsSeen = true;
					return;
				}
		}

		private void RadarSpottedUpdate(Chaff chaff)
		{
			SideValue side = Misc.OtherSide(chaff.Side);

			foreach(RadarSite radar_site in RadarSites)
				if (radar_site.Side == side && CanSpot(radar_site, chaff))
				{
					chaff.IsSeen = true;
					return;
				}
		}

		private void AirBaseSpottedUpdate(Chaff chaff)
		{
			SideValue side = Misc.OtherSide(chaff.Side);

			foreach(AirBase air_base in AirBases)
				if (air_base.Side == side && CanSpot(air_base, chaff))
				{
					chaff.IsSeen = true;
					return;
				}
		}

		private void SMSpottedUpdate(Chaff chaff)
		{
			SideValue side = Misc.OtherSide(chaff.Side);

			foreach(SMSite sm_site in SMSites)
				if (sm_site.Side == side && CanSpot(sm_site, chaff))
				{
					chaff.IsSeen = true;
					return;
				}
		}

		private void AAASpottedUpdate(Chaff chaff)
		{
			SideValue side = Misc.OtherSide(chaff.Side);

			foreach(AAASite aaa_site in AAASites)
				if (aaa_site.Side == side && CanSpot(aaa_site, chaff))
				{
					chaff.IsSeen = true;
					return;
				}
		}

		private void TargetSpottedUpdate(Chaff chaff)
		{
			SideValue side = Misc.OtherSide(chaff.Side);

			foreach (Target target in Targets)
				if (target.Side == side && CanSpot(target, chaff))
				{
					chaff.IsSeen = true;
					return;
				}
		}

		/// <summary>
		/// Within visibility range the chaff is seen regardless of cloud. A grounded observer
		/// cannot fall back on radar, which is called with zero stealth and the low flag off.
		/// </summary>
		private bool CanSpot(Counter counter, Chaff chaff)
		{
			if (counter.HasFlag(ChaffFlags))
				return false;

			double range = Coordinate.Range(counter.Coor, chaff.Coor);
			double visibility = Visibility;
			if (InConcealed(counter))
				visibility /= 2;
			if (range <= visibility)
				return true;

			if (counter.HasFlag(Counter.XOnGround))
				return false;

			if (counter.CanRadar(chaff.Coor, 0, false, _pdata.Horizon))
				return true;

			return false;
		}

		/// <summary>
		/// Eyesight needs the site to be out of cloud. The radar fallback is blocked by any
		/// VisibilityMask bit and reaches out to MaxRange.
		/// </summary>
		private bool CanSpot(SMSite sm_site, Chaff chaff)
		{
			if (sm_site.Effect() <= 0)
				return false;

			double range = Coordinate.Range(sm_site.Coor, chaff.Coor);
			if (range <= Visibility && !InCloud(sm_site.Coor))
				return true;

			if (sm_site.HasFlag(SMSite.VisibilityMask))
				return false;

			double max_range = sm_site.MaxRange();
			if (range <= max_range)
				return true;

			return false;
		}

		/// <summary>
		/// AAA sites and targets can see chaff only by eye.
		/// </summary>
		private bool CanSpot(AAASite aaa_site, Chaff chaff)
		{
			if (aaa_site.Effect() <= 0)
				return false;

			return Coordinate.Range(aaa_site.Coor, chaff.Coor) <= Visibility && !InCloud(aaa_site.Coor);
		}

		private bool CanSpot(Target target, Chaff chaff)
		{
			if (target.Status <= 0)
				return false;

			return Coordinate.Range(target.Coor, chaff.Coor) <= Visibility && !InCloud(target.Coor);
		}

		/// <summary>
		/// Radar sites, and air bases below, fall back on their Range with no further conditions.
		/// </summary>
		private bool CanSpot(RadarSite radar_site, Chaff chaff)
		{
			if (radar_site.Effect() <= 0)
				return false;

			double range = Coordinate.Range(radar_site.Coor, chaff.Coor);
			if (range <= Visibility && !InCloud(radar_site.Coor))
				return true;

			double max_range = radar_site.Range();
			return range <= max_range;
		}

		private bool CanSpot(AirBase air_base, Chaff chaff)
		{
			if (air_base.Effect() <= 0)
				return false;

			double range = Coordinate.Range(air_base.Coor, chaff.Coor);
			if (range <= Visibility && !InCloud(air_base.Coor))
				return true;

			double max_range = air_base.Range();
			return range <= max_range;
		}

		/// <summary>
		/// Calls the counter, SM and target passes, then the staggered radar site, command node and
		/// air base passes, all with the same delta.
		/// </summary>
		protected void AllSpottedUpdate(double delta)
		{
			AllCounterUpdate(delta);
			AllSMUpdate(delta);
			AllTargetUpdate(delta);
			AllRadarSiteUpdate(delta);
			AllCommandNodeUpdate(delta);
			AllAirBaseUpdate(delta);
		}

		/// <summary>
		/// Aircraft with neither XGroundRadar nor XIsASW have no ground radar. Low-ceiling ASW
		/// aircraft use a fixed range check with no sector test, and all others use
		/// InSecondarySector.
		/// </summary>
		public bool InGroundRadar(Counter counter, Coordinate from)
		{
			Aircraft aircraft = counter.Unit.Base;

			if (!aircraft.HasFlag(Aircraft.XGroundRadar | Aircraft.XIsASW))
				return false;
			
			if (aircraft.HasFlag(Aircraft.XIsASW) && aircraft.HasFlag(Aircraft.XLowCeiling))
				return Coordinate.Range(counter.Coor, from) < 1.150779503512294;

			return InSecondarySector(counter, from);
		}

		/// <summary>
		/// True when the point is within Secondary range and inside a SecAngle cone about either
		/// beam, Facing+90 or Facing-90. Counters with DogFlags bits or flying NOE have no
		/// secondary sector.
		/// </summary>
		public bool InSecondarySector(Counter counter, Coordinate from)
		{
			double range = counter.Secondary();

			if (counter.HasFlag(DogFlags))
				return false;

			if (counter.FlyingNOE())
				return false;

			double dist = Coordinate.Range(counter.Coor, from);

			if (range < dist)
				return false;

			if (counter.FlyingLow() && dist > _pdata.Horizon)
				return false;

			// Either beam cone is enough; only a point outside both fails.
			if (!Misc.InAngle(counter.Facing + 90, counter.SecAngle(), from, counter.Coor) &&
				!Misc.InAngle(counter.Facing - 90, counter.SecAngle(), from, counter.Coor))
				return false;

			return true;
		}

		/// <summary>
		/// A sensor load is tried first. Otherwise eyesight applies, with range halved when the
		/// observer is concealed and both ends required to be out of cloud.
		/// </summary>
		public bool CanSeePoint(Counter counter, Coordinate to)
		{
			if (CanSensor(counter, to))
				return true;

			double range = Coordinate.Range(counter.Coor, to);
			double visibility = _visibility;
			if (InConcealed(counter))
				visibility /= 2;
			if (range > visibility)
				return false;

			return !InCloud(to) && !InCloud(counter);
		}

		/// <summary>
		/// A submarine target can be found only by a low-flying ASW counter within its secondary
		/// sector, and a submarine observer finds ships only through that same sector. No pair with
		/// a submarine target reaches the load scan.
		/// </summary>
		public bool CanSensor(Counter first, Counter second, ref double max_range)
		{
			Aircraft aircraft = first.Unit.Base;
			if (Counter.IsSubmarine(second))
			{
				if (aircraft.HasFlag(Aircraft.XIsASW) && first.FlyingLOW() && InSecondarySector(first, second.Coor))
				{
					max_range = first.Secondary();
					return true;
				}
				else
					return false;
			}

			if (Counter.IsSubmarine(first) && Counter.IsShip(second))
			{
				if (aircraft.HasFlag(Aircraft.XIsASW) && InSecondarySector(first, second.Coor))
				{
					max_range = first.Secondary();
					return true;
				}
				else
					return false;
			}

			double range = Counter.Range(first, second);
			Coordinate coor1 = first.Coor;
			Coordinate coor2 = second.Coor;
			double heading = first.Facing;

			// Otherwise the first sensor load succeeds and reports its MaxRange if the distance
			// lies between its MinRange and MaxRange, its Angle about Facing covers the target,
			// and neither side is in cloud.
			foreach(Load load in first.CurrentLoad())
			{
				Ordnance weapon = load.Weapon;
				double angle = weapon.Angle;
				
				if (weapon.HasFlag(Ordnance.XSensorOrdFlag) && 
					weapon.MinRange <= range && range <= weapon.MaxRange &&
					Misc.InAngle(heading, angle, coor1, coor2) &&
					!InCloud(first) && !InCloud(second))
				{
					max_range = weapon.MaxRange;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Point version of the load scan above, without the submarine rules or the range output.
		/// </summary>
		public bool CanSensor(Counter first, Coordinate to)
		{
			Coordinate from = first.Coor;
			double range = Coordinate.Range(from, to);
			double heading = first.Facing;

			foreach (Load load in first.CurrentLoad())
			{
				Ordnance weapon = load.Weapon;
				double angle = weapon.Angle;
				
				if (weapon.HasFlag(Ordnance.XSensorOrdFlag) && 
					weapon.MinRange <= range && range <= weapon.MaxRange &&
					Misc.InAngle(heading, angle, from, to) &&
					!InCloud(first) && !InCloud(to))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Only land counters in forest or urban terrain count as concealed, and concealment halves
		/// visual range in the see checks.
		/// </summary>
		public bool InConcealed(Counter counter)
		{
			if (!Counter.IsLand(counter))
					return false;

			Coordinate coor = counter.Coor;
			
			return InForest(coor) || InUrban(coor);
		}

		/// <summary>
		/// Halving applies when either counter is concealed; for example, a Visibility of 10
		/// becomes 5.
		/// </summary>
		public bool CanSee(Counter first, Counter second)
		{
			if (first.HasFlag(ChaffFlags))
				return false;

			if (Counter.IsSubmarine(second))
				return false;

			double range = Counter.Range(first, second);
			double visibility = Visibility;
			if (InConcealed(first) || InConcealed(second))
				visibility /= 2;

			return range <= visibility && !InCloud(first) && !InCloud(second);
		}

		public bool CanSee(Counter counter, CommandNode command_node)
		{
			if (counter.HasFlag(ChaffFlags))
				return false;

			double range = Coordinate.Range(counter.Coor, command_node.Coor);
			// A grounded observer only sees things at its own coordinate; the radar site and
			// target versions apply the same rule.
			if (counter.HasFlag(Counter.XOnGround))
				return range == 0;

			return CanSeePoint(counter, command_node.Coor);
		}

		private bool CanSee(Counter counter, RadarSite radar_site)
		{
			if (counter.HasFlag(ChaffFlags))
				return false;

			double range = Coordinate.Range(counter.Coor, radar_site.Coor);
			if (counter.HasFlag(Counter.XOnGround))
				return range == 0;

			return CanSeePoint(counter, radar_site.Coor);
		}

		/// <summary>
		/// Under fog of war, a flight is shown only when its TS flags say spotted or it carries
		/// XFlag 33u. Without fog, every flight without chaff flags is shown.
		/// </summary>
		public bool VisibleFlight(Counter counter)
		{
			SideValue side = counter.Unit.Side;

			if (counter.HasFlag(ChaffFlags))
				return false;

			return (!IsFOW(side)) || counter.HasFlagTS(Counter.XIsSpotted) || counter.HasXFlag(33u);
		}

		public bool KnownFlight(Counter counter)
		{
			SideValue side = counter.Unit.Side;

			// && binds tighter than ||, so this reads: visible, or spotted and ELINT together, or
			// XFlag 33u.
			if (IsFOW(side))
				return counter.HasFlagTS(Counter.XIsVisible) || counter.HasFlagTS(Counter.XIsSpotted) &&
					counter.HasFlagTS(Counter.XIsELINT) || counter.HasXFlag(33u);
			else
				return !counter.HasXFlag(Counter.XXPhantom);
		}
		
		/// <summary>
		/// XBaseHasBeenSeen is checked first and overrides the fog rule.
		/// </summary>
		public bool VisibleAirBase(AirBase air_base)
		{
			SideValue side = air_base.Side;

			if (air_base.HasFlag(AirBase.XBaseHasBeenSeen))
				return true;
			else
				return !IsFOW(side) || (!air_base.HasFlag(AirBase.XBaseIsUnknown)) ||
					air_base.HasFlagTS(AirBase.XBaseIsVisible | AirBase.XBaseIsRadar) || air_base.HasFlag(278528u);
		}


		public bool VisibleCommandNode(CommandNode command_node)
		{
			SideValue side = command_node.Side;

			if (command_node.HasFlag(CommandNode.XNodeHasBeenSeen))
				return true;
			else
				return !IsFOW(side) || (!command_node.HasFlag(CommandNode.XNodeUnknown)) ||
					command_node.HasFlagTS(CommandNode.XNodeIsVisible | CommandNode.XNodeIsRadar) || 
					command_node.HasFlag(73728u);
		}

		public bool VisibleSM(SMSite sm_site)
		{
			SideValue side = sm_site.Side;
			
			if (sm_site.HasFlag(SMSite.XSMNotThere | SMSite.XSMDisappeared))	// SM launched or intercepted
				return false;
			
			// Placed after the gone check, so a launched or intercepted site stays hidden even if
			// a satellite saw it.
			if (sm_site.HasFlag(SMSite.XSMHasBeenSeen))
				return true;
			else
				return !IsFOW(side) || (sm_site.HasFlagTS(SMSite.XSMSpotted) ||
					sm_site.HasFlag(4227136u));
		}

		/// <summary>
		/// Radar sites have no lasting seen shortcut here.
		/// </summary>
		public bool VisibleRadarSite(RadarSite radar_site)
		{
			SideValue side = radar_site.Side;
			
			return !IsFOW(side) || (!radar_site.HasFlag(RadarSite.XRadarUnknown)) ||
				radar_site.HasFlagTS(RadarSite.VisibilityMask) ||
				radar_site.HasFlag(139264u);
		}

		/// <summary>
		/// A phantom base is never known under fog of war. Otherwise a base is known if it is not
		/// unknown, is spotted in the TS flags, or carries the fixed flags.
		/// </summary>
		public bool KnownAirBase(AirBase air_base)
		{
			SideValue side = air_base.Side;

			if (IsFOW(side) && air_base.HasFlagTS(AirBase.XBasePhantom))
				return false;

			return (!air_base.HasFlag(AirBase.XBaseIsUnknown)) || air_base.HasFlagTS(AirBase.SpottedFlagMask) ||
					air_base.HasFlag(278528u);
		}

		/// <summary>
		/// Under fog, unknown targets need a current visual or radar contact. Other targets are
		/// shown unless they are crew assets that are not currently visible.
		/// </summary>
		public bool VisibleTarget(Target target)
		{
			SideValue side = target.Side;
			
			if (target.HasFlag(Target.XTargetNotThere))
				return false;
			if (target.HasFlag(Target.XTargetHasBeenSeen))
				return true;

			if (IsFOW(side) && target.HasFlag(Target.XTargetUnknown))
				return target.HasFlagTS(Target.XTargetIsVisible | Target.XTargetIsRadar) || target.HasFlag(16908288u);
			else
				return !IsFOW(side) || target.Asset != AssetValue.XCrewAsset || target.HasFlagTS(Target.XTargetIsVisible);
		}

		public bool KnownTarget(Target target)
		{
			SideValue side = target.Side;
			
			if (target.HasFlag(Target.XTargetNotThere | Target.XTargetCaptured))	// lost or cyber seen
				return false;
			if (IsFOW(side) && target.HasFlag(Target.XTargetDisappeared))	// killed
				return false;
			if (target.HasFlag(Target.XTargetHasBeenSeen))
				return true;

			// Underwater unknown targets depend on radar contact alone, which comes from ASW radar
			// or ShotSpottedUpdate. Surface targets need visual contact, or radar plus ELINT or
			// the fixed flags.
			if (IsFOW(side) && target.HasFlag(Target.XTargetUnknown))
				if (target.IsUnderwater())
					return target.HasFlagTS(Target.XTargetIsRadar) || target.HasFlag(16908288u);
				else
					return target.HasFlagTS(Target.XTargetIsVisible) || target.HasFlagTS(Target.XTargetIsRadar) &&
						(target.HasFlagTS(Target.XTargetIsELINT) || target.HasFlag(16908544u));
			else
				return !IsFOW(side) || target.Asset != AssetValue.XCrewAsset || target.HasFlagTS(Target.XTargetIsVisible);
		}

		public bool CanSee(Counter counter, Target target)
		{
			if (counter.HasFlag(ChaffFlags))
				return false;

			// Underwater targets cannot be seen and are only found through CanRadar's ASW branch.
			if (target.IsUnderwater())
				return false;

			double range = Coordinate.Range(counter.Coor, target.Coor);
			if (counter.HasFlag(Counter.XOnGround))
				return range == 0;

			return CanSeePoint(counter, target.Coor);
		}
		
		/// <summary>
		/// Eyesight of a radar site, halved by the counter's concealment and blocked by cloud at
		/// either end.
		/// </summary>
		public bool CanSee(RadarSite radar_site, Counter counter)
		{
			if (radar_site.Effect() <= 0)
				return false;

			if (Counter.IsSubmarine(counter))
				return false;

			double range = Coordinate.Range(radar_site.Coor, counter.Coor);
			double visibility = Visibility;
			if (InConcealed(counter))
				visibility /= 2;

			return range <= visibility && !InCloud(radar_site.Coor) && !InCloud(counter);
		}

		public bool CanRadar(RadarSite radar_site, Counter counter, ref double max_range)
		{
			if (Counter.IsSubmarine(counter))
				return false;

			double range = Coordinate.Range(radar_site.Coor, counter.Coor);

			// Over-the-horizon sites skip the NOE and low-level horizon limits.
			if (!radar_site.HasFlag(RadarSite.XRadarOTH))
			{
			if (counter.FlyingNOE() && range > _pdata.Horizon / 4)
				return false;

			if (counter.FlyingLow() && range > _pdata.Horizon)
				return false;

			}

			double stealth = counter.Stealth();
			// Example: Range 100 with Stealth 0.3 gives 70. A VHF site replaces the (1 - stealth)
			// factor with Misc.VHFScale(stealth).
			double site_range = radar_site.Range() * (1 - stealth);

			if (radar_site.HasFlag(RadarSite.XRadarVHF))
				site_range = radar_site.Range() * Misc.VHFScale(stealth);

			if (range > site_range || IsJammed(radar_site, counter) || ChaffBlocked(radar_site.Coor, counter.Coor))
				return false;

			if (counter.FlyingLOW() && InShadow(radar_site.Coor, counter.Coor))
				return false;

			max_range = site_range;

			return true;
		}

		/// <summary>
		/// Eyesight is tried first, then radar; the radar range is discarded.
		/// </summary>
		public bool CanSpot(RadarSite radar_site, Counter counter)
		{
			if (radar_site.Effect() <= 0)
				return false;

			if (CanSee(radar_site, counter))
				return true;

			double max_range = 0;
			return CanRadar(radar_site, counter, ref max_range);
		}

		/// <summary>
		/// Requires XBombingRadar; the point is tested with zero stealth and the low flag set.
		/// </summary>
		public bool CanRadar(Counter counter, CommandNode command_node)
		{
			Aircraft aircraft = counter.Unit.Base;

			if (counter.HasFlag(DogFlags))
				return false;

			return aircraft.HasFlag(Aircraft.XBombingRadar) && counter.CanRadar(command_node.Coor, 0, true, _pdata.Horizon);
		}

		public bool CanRadar(Counter counter, RadarSite radar_site)
		{
			Aircraft aircraft = counter.Unit.Base;

			if (counter.HasFlag(DogFlags))
				return false;

			bool NOEF = aircraft.HasFlag(Aircraft.XBombingRadar);

			return NOEF && counter.CanRadar(radar_site.Coor, 0, true, _pdata.Horizon);
		}

		/// <summary>
		/// Underwater targets need a low-flying ASW counter within ground radar coverage. Other
		/// targets are found through bombing radar, or through ground radar for counters whose
		/// aircraft lacks XIsASW.
		/// </summary>
		public bool CanRadar(Counter counter, Target target)
		{
			Aircraft aircraft = counter.Unit.Base;

			if (counter.HasFlag(DogFlags))
				return false;

			if (target.IsUnderwater())
				return aircraft.HasFlag(Aircraft.XIsASW) && counter.FlyingLOW() && InGroundRadar(counter, target.Coor);

			bool NOEF = aircraft.HasFlag(Aircraft.XBombingRadar);

			if (NOEF && counter.CanRadar(target.Coor, 0, true, _pdata.Horizon))
				return true;
			else
				return !aircraft.HasFlag(Aircraft.XIsASW) && InGroundRadar(counter, target.Coor);
		}
	}
}
