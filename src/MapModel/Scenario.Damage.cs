/*
 * Resolves hits from shots on each kind of ground object and keeps the command and electrical
 * levels of sites current. Each ApplyHit or ApplyDamage overload caps the damage at what the
 * object has left and marks the object with flags carried by the shot or its ordnance. It then
 * turns the damage into points scaled by a _pdata multiplier, credits the opposing side's _recon
 * tally when the object is reconned, and books losses through GroundLosses or directly into the
 * per-side arrays. HitProb, Footprint and Attrition derive the probabilities and sizes that drive
 * a shot, looking up the shooting Counter in _counters for air shooters. The command updates
 * refresh a staggered subset of sites on each call by walking command and power links up to their
 * roots.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Clash;

namespace MapModel
{
    public partial class Scenario : Map
    {
        //--------------------------------------------------
        #region Fields
        //--------------------------------------------------

        static List<Aircraft> _aircrafts = null;
        
        /// <summary>
        /// Static like the other fields in this region, so each is shared by every Scenario
        /// instance; this list starts null.
        /// </summary>
        static List<Ordnance> _ordnances = null;
		
		static PTarget _ptarget = new PTarget(0, IndexValue.XGroundIndex);
		
        static StringBuilder _builder = new StringBuilder();

        #endregion
       
//--------------------------------------------------
#region Combat Methods
//--------------------------------------------------

        private void ApplyDamage(Shot shot, Target target)
        {
            Ordnance ordnance = shot.Weapon;
            SideValue side = target.Side;
			
            // Damage is capped at the remaining status, so status stops at zero and the capped
            // value is what feeds points and losses; e.g. damage 30 on status 20 becomes 20 and
            // leaves 0.
            int damage = shot.Damage;
            if (damage > target.Status)
            {
                damage = target.Status;
            }
            target.Status -= damage;

            if (shot.HasFlag(Shot.XShotAAASuppressed))
            {
                target.AddFlag(Target.XTargetSuppressed);
            }
            if (shot.HasFlag(Shot.XShotGPSJammer))
            {
                target.DelFlag(Target.XTargetGPSJammer);
            }
            if (shot.HasFlag(Shot.XShotRecon))
            {
                target.AddFlag(Target.XTargetReconned);
            }
			
            // Points are the hit minus the collateral share. E.g. TargetDamage 2, Factor 1.5 and
            // damage 20 give 60; collateral 5 at Collateral 1.0 gives 10, leaving 50. Both casts
            // truncate toward zero.
            int lethality = (int)(_pdata.TargetDamage * target.Factor * damage);
            int collateral = shot.Collateral;
            double factor = target.Collateral;
            int cur_lethality = (int)(_pdata.TargetDamage * factor * collateral);
            lethality -= cur_lethality;
			
		    // Checked after the recon flag above is set, so a recon shot earns credit for its own
		    // hit. The credit goes to the other side, index 1 - side, as ReconPre percent of the
		    // points; e.g. ReconPre 20 on 50 points adds 10.
		    if (target.HasFlag(Target.XTargetReconned))
		    {
		        _recon[1 - (int)side] += (int)(_pdata.ReconPre / 100.0 * lethality);
		    }			
			
            // A submarine becomes known once its status is 80 or lower.
            if (target.Asset == AssetValue.XSubmarineAsset && target.Status <= 80)
            {
                target.DelFlag(Target.XTargetUnknown);
            }

            if (ordnance != null && ordnance.HasFlag(Ordnance.XNuclear))
            {
                target.AddFlag(Target.XTargetRadiation);
            }

            if (ordnance != null && ordnance.HasXFlag(Ordnance.XXChemical))
            {
                target.AddFlag(Target.XTargetChemical);
            }
			
            if (ordnance != null && ordnance.HasFlag(Ordnance.XEMPulse))
            {
                target.AddFlag(Target.XTargetEMPulse);
            }
			
            if (shot.HasFlag(Shot.XShotEMDamage))
            {
                target.AddFlag(Target.XTargetEMDamage);
            }			

            GroundLosses(side, damage, lethality, ordnance);
			
            // Collateral is tallied separately: its count adds to the target side's collateral
            // losses, and its points come off that side's collateral points.
            _lossesC[(int)side] += collateral;
            _pointsC[(int)side] -= cur_lethality;

            // Runs last, after Status has been reduced, because the logistics step treats Status 0
            // as a kill.
            ApplyHitLogistics(target, damage);
        }

        /// <summary>
        /// Reduces fuel and each inventory item by damage percent; fuel is scaled, e.g. 200 at
        /// damage 25 becomes 150.
        /// </summary>
        private void ApplyHitLogistics(Target target, int damage)
        {
            // fuel
            if (target.Fuel > 0) 
            {
               double f = target.Fuel * (100 - damage) / 100.0;
                target.Fuel = f;
            }
			
            // supply
            if (target.HasFlag(Target.XTargetInventory))
            {
                LinkedListNode<Inventory> s = target.Supply.First;
                while (s != null)
                {
                    Inventory i = s.Value;
                    // Rounds the loss to the nearest whole number, with exact halves going down;
                    // e.g. Number 7 at damage 50 gives 3.5, so 3 are lost and 4 kept. A killed
                    // target loses everything, and the result is floored at zero.
                    double x = i.Number * damage / 100.0;
                    int y = (int)(x);
                    if ((x - y) > 0.5)
                    {
                        y = y + 1;
                    }
                    if (target.Status == 0) // a kill
                    {
                        y = i.Number;
                    }
                    int z = i.Number - y;
                    if (z < 0)
                    {
                        z = 0;
                    }
                    i.Number = z;
                    s = s.Next;
                }
            }                
        }
        
        /// <summary>
        /// Cargo loads go to ApplyCargo; every other shot, including one without ordnance, damages
        /// the base.
        /// </summary>
        private void ApplyHit(Shot shot, AirBase air_base)
        {
            Ordnance ordnance = shot.Weapon;
            if (ordnance != null && ordnance.Type == OrdnanceValue.XCargoLoad)
            {
                ApplyCargo(shot, air_base);
            }
            else
            {
                ApplyDamage(shot, air_base);
            }
        }

        /// <summary>
        /// Books a delivery: the base side's AS losses and points in column 2 go down. E.g. damage
        /// 10 with BaseDamage 3 lowers losses by 10 and points by 30. Column 2 is also where
        /// ApplyHit books losses for non-SAM missile sites.
        /// </summary>
        private void ApplyCargo(Shot shot, AirBase air_base)
        {
            // same side only
            SideValue side = air_base.Side;

            int damage = shot.Damage;

            _lossesAS[(int)side, 2] -= damage;
            
            double point = (_pdata.BaseDamage * damage); // casualty points
            _points[(int)side, 2] -= (int)(point);
        }

        private void ApplyDamage(Shot shot, AirBase air_base)
        {
            Ordnance ordnance = shot.Weapon;
            SideValue side = air_base.Side;
			
            int damage = shot.Damage;
			
            // Each facility loses the damage unless HasFlag reports the mask of the other two
            // facilities; a shot carrying none of the three flags wears down all three. The damage
            // itself is not capped in this method and goes unchanged into GroundLosses.
            if (!shot.HasFlag(Shot.XShotRamp | Shot.XShotBuildings))
            {
                // Each cut is capped at the facility's remaining value, e.g. runway 20 under
                // damage 30 drops to 0 rather than -10.
                double runway = air_base.Runway;
                double off = damage;
                if (off > runway)
                {
                    off = runway;
                }			
                air_base.Runway = runway - off;
            }

            if (!shot.HasFlag(Shot.XShotRunway | Shot.XShotBuildings))
            {
                double ramp = air_base.Ramp;
                double off = damage;
                if (off > ramp)
                {
                    off = ramp;
                }					
                air_base.Ramp = ramp - off;
            }

			if (!shot.HasFlag(Shot.XShotRamp | Shot.XShotRunway))
			{
                double buildings = air_base.Buildings;
                double off = damage;
                if (off > buildings)
                {
                    off = buildings;	
			    }
                air_base.Buildings = buildings - off;
			}			

            if (shot.HasFlag(Shot.XShotAAASuppressed))
            {
                air_base.AddFlag(AirBase.XBaseSuppressed);
            }
            if (shot.HasFlag(Shot.XShotRecon))
            {
                air_base.AddFlag(AirBase.XBaseReconned);
            }
            if (ordnance != null && ordnance.HasFlag(Ordnance.XNuclear))
            {
                air_base.AddFlag(AirBase.XBaseRadiation);
            }
            if (ordnance != null && ordnance.HasXFlag(Ordnance.XXChemical))
            {
                air_base.AddFlag(AirBase.XBaseChemical);
            }
            if (ordnance != null && ordnance.HasFlag(Ordnance.XEMPulse))
            {
                air_base.AddFlag(AirBase.XBaseEMPulse);
            }
            if (shot.HasFlag(Shot.XShotEMDamage))
            {
                air_base.AddFlag(AirBase.XBaseEMDamage);
            }
			
            // Points are BaseDamage × damage, divided by three with integer division when HasFlag
            // reports the three-facility mask; e.g. 50 becomes 16.
            double multi = _pdata.BaseDamage;
            int lethal = (int)(multi * damage);
            if (shot.HasFlag(Shot.XShotRamp | Shot.XShotRunway | Shot.XShotBuildings))
            {
                lethal = lethal / 3;
            }
            if (air_base.HasFlag(AirBase.XBaseReconned))
            {
                _recon[1 - (int)side] += (int)(_pdata.ReconPre / 100.0 * lethal);
            }

            GroundLosses(side, damage, lethal, ordnance);

            // Logistics are skipped when the shot reports the ramp/runway mask.
            if (!shot.HasFlag(Shot.XShotRamp | Shot.XShotRunway))
            {
                ApplyHitLogistics(air_base, damage);
            }
        }

        /// <summary>
        /// Same fuel and inventory reduction as for a Target, except that a base with no buildings
        /// left counts as killed, so its fuel and every inventory item drop to zero. Buildings can
        /// reach exactly 0 because ApplyDamage caps each cut at the remaining value.
        /// </summary>
        private void ApplyHitLogistics(AirBase air_base, int damage)
        {
            // fuel
            if (air_base.Fuel > 0) 
            {
                double f = air_base.Fuel * (100 - damage) / 100.0;
                if (air_base.Buildings == 0)
                {
                    f = 0;
                }
                air_base.Fuel = f;
            }

            // inventory
            if (air_base.HasFlag(AirBase.XBaseInventory))
            {
                LinkedListNode<Inventory> s = air_base.Supply().First;
                while (s != null)
                {
                    Inventory i = s.Value;
                    double x = i.Number * damage / 100.0;
                    int y = (int)(x);
                    if ((x - y) > 0.5)
                    {
                        y = y + 1;
                    }
                    if (air_base.Buildings == 0) // a kill
                    {
                        y = i.Number;
                    }
                    int z = i.Number - y;
                    if (z < 0)
                    {
                        z = 0;
                    }
                    i.Number = z;
                    s = s.Next;
                }
            }        
        }

        /// <summary>
        /// Missile sites book their losses directly into the per-side arrays rather than through
        /// GroundLosses.
        /// </summary>
        private void ApplyHit(Shot shot, SMSite sm_site)
        {
            Ordnance ordnance = shot.Weapon;
            SideValue side = sm_site.Side;

            int damage = shot.Damage;
            int status = sm_site.Status;
            if (damage > status)
            {
                damage = status;
            }
            sm_site.Status = status - damage;
			
            if (shot.HasFlag(Shot.XShotSMRadar))
            {
                sm_site.AddFlag(SMSite.XSMRadarOut);
            }
            if (shot.HasFlag(Shot.XShotAAASuppressed))
            {
                sm_site.AddFlag(SMSite.XSMSuppressed);
            }
            if (shot.HasFlag(Shot.XShotRecon))
            {
                sm_site.AddFlag(SMSite.XSMReconned);  
            }
			
            // Crew casualties round any fraction up, unlike inventory losses, and are capped at
            // the crew size; e.g. damage 30 on 5 gives 1.5, so 2 are lost.
            int number = sm_site.Number;
            double extra = damage * number / 100.0;
            int casualty = (int)(extra);
            if (extra > casualty)
            {
                casualty = casualty + 1;
            }
            if (casualty > number)
            {
                casualty = number;
            }
            sm_site.Number = number - casualty; // kills (casualities)
		
            double factor = sm_site.Factor;
            int lethality = (int)(_pdata.SMDamage * factor * damage);
            // A ReconDestroyed hit adds a fixed bonus of 10 x SMDamage x factor on top of the
            // damage-based lethality.
            if (shot.HasFlag(Shot.XShotSMRadar)) // drop code, scale up by 10
            {
                lethality = lethality + (int)(10 * _pdata.SMDamage * factor);
            }

            if (sm_site.HasFlag(SMSite.XSMReconned))
            {
                _recon[1 - (int)side] += (int)(_pdata.ReconPre / 100.0 * lethality);
            }

            if (ordnance != null && ordnance.HasXFlag(Ordnance.XXChemical))
            {
                sm_site.AddXFlag(SMSite.XXSMChemical);
            }
            if (ordnance != null && ordnance.HasFlag(Ordnance.XEMPulse))
            {
                sm_site.AddFlag(SMSite.XSMEMPulse);
            }
            if (shot.HasFlag(Shot.XShotEMDamage))
            {
                sm_site.AddXFlag(SMSite.XXSMEMDamage);
            }

		    // SAM sites use column 3 and other missile sites column 2. Nuclear ordnance books into
		    // the N arrays, surface-to-surface ordnance into _lossesSS, and everything else into
		    // _lossesAS; the last two share _points.
		    int i = sm_site.IsSAM() ? 3 : 2;
		
		    if (ordnance != null && ordnance.HasFlag(Ordnance.XNuclear)) // bomb ship
		    {
		        _lossesN[(int)side, i] += damage;
		        _pointsN[(int)side, i] += lethality;
		    }
		    else 
		    {
		        if (ordnance != null && ordnance.Type == OrdnanceValue.XSurfToSurf)
		        {
                    _lossesSS[(int)side, i] += damage;
                    _points[(int)side, i] += lethality;
                }
                else 
                
                {
                    _lossesAS[(int)side, i] += damage;
                    _points[(int)side, i] += lethality;
				}
			}
        }

        /// <summary>
        /// Same cap, flags and recon credit as the other sites, with points of RadarDamage × damage
        /// × Factor booked through GroundLosses.
        /// </summary>
        private void ApplyHit(Shot shot, RadarSite radar_site)
        {
            Ordnance ordnance = shot.Weapon;
            SideValue side = radar_site.Side;

            int damage = shot.Damage;
            int status = radar_site.Status;
            if (damage > status)
            {
                damage = status;
            }
            radar_site.Status = status - damage;
			
            if (shot.HasFlag(Shot.XShotAAASuppressed))
            {
                radar_site.AddFlag(RadarSite.XRadarSuppressed);
            }
            if (shot.HasFlag(Shot.XShotRecon))
            {
                radar_site.AddFlag(RadarSite.XRadarReconned);  
            }

            double factor = radar_site.Factor;
            int lethality = (int)(_pdata.RadarDamage * damage * factor);
            if (radar_site.HasFlag(RadarSite.XRadarReconned))
            {
                _recon[1 - (int)side] += (int)(_pdata.ReconPre / 100.0 * lethality);
            }

            if (ordnance != null && ordnance.HasXFlag(Ordnance.XXChemical))
            {
                radar_site.AddFlag(RadarSite.XRadarChemical);
            }
            if (ordnance != null && ordnance.HasFlag(Ordnance.XEMPulse))
            {
                radar_site.AddFlag(RadarSite.XRadarEMPulse);
            }
            if (shot.HasFlag(Shot.XShotEMDamage))
            {
                radar_site.AddFlag(RadarSite.XRadarEMDamage);
            }

            GroundLosses(side, damage, lethality, ordnance);			
        }

        /// <summary>
        /// Works like the radar site, with CommandDamage as the multiplier; no recon credit is
        /// computed here.
        /// </summary>
        private void ApplyHit(Shot shot, CommandNode command_node)
        {
            Ordnance ordnance = shot.Weapon;
            SideValue side = command_node.Side;

            int damage = shot.Damage;
            int status = command_node.Status;
            if (damage > status)
            {
                damage = status;
            }
            command_node.Status = status - damage;

            if (shot.HasFlag(Shot.XShotAAASuppressed))
            {
                command_node.AddFlag(CommandNode.XNodeSuppressed);
            }
            if (shot.HasFlag(Shot.XShotRecon))
            {
                command_node.AddFlag(CommandNode.XNodeReconned);  
            }
			
            double factor = command_node.Factor;
            int lethality = (int)(_pdata.CommandDamage * factor * damage);
            if (ordnance != null && ordnance.HasXFlag(Ordnance.XXChemical))
            {
                command_node.AddFlag(CommandNode.XNodeChemical);
            }
            if (ordnance != null && ordnance.HasFlag(Ordnance.XEMPulse))
            {
                command_node.AddFlag(CommandNode.XNodeEMPulse);
            }
            if (shot.HasFlag(Shot.XShotEMDamage))
            {
                command_node.AddFlag(CommandNode.XNodeEMDamage);
            }

            GroundLosses(side, damage, lethality, ordnance);
        }

        /// <summary>
        /// Points are the plain integer product AAADamage × damage, with no Factor applied.
        /// </summary>
        private void ApplyHit(Shot shot, AAASite aaa_site)
        {
            Ordnance ordnance = shot.Weapon;
            SideValue side = aaa_site.Side;

            int damage = shot.Damage;
            int status = aaa_site.Status;
            if (damage > status)
            {
                damage = status;
            }
            aaa_site.Status = status - damage;
			
            if (shot.HasFlag(Shot.XShotAAASuppressed))
            {
                aaa_site.AddFlag(AAASite.XAAASuppressed);
            }
            if (shot.HasFlag(Shot.XShotRecon))
            {
                aaa_site.AddFlag(AAASite.XAAAReconned);
            }
			
            int lethality = _pdata.AAADamage * damage;
            if (ordnance != null && ordnance.HasXFlag(Ordnance.XXChemical))
            {
                aaa_site.AddFlag(AAASite.XAAAChemical);
            }
            if (ordnance != null && ordnance.HasFlag(Ordnance.XEMPulse))
            {
                aaa_site.AddFlag(AAASite.XAAAEMPulse);
            }
            if (shot.HasFlag(Shot.XShotEMDamage))
            {
                aaa_site.AddFlag(AAASite.XAAAEMDamage);
            }

            GroundLosses(side, damage, lethality, ordnance);
        }

        /// <summary>
        /// A hit on another shot: the target's Number absorbs the damage, capped so it stops at
        /// zero. Once it reaches zero, the attacking shot's Target is set to -1.
        /// </summary>
        private void ApplyHit(Shot shot, Shot tshot)
        {
            int damage = shot.Damage;
            if (damage > tshot.Number)
            {
                damage = tshot.Number;
            }
            tshot.Number -= damage;
            if (tshot.Number == 0)
            {
                shot.Target = -1;
            }
        }

        /// <summary>
        /// EM pulse weapons with a nonzero MaxRange use the range-based EMProb. Air shooters pass
        /// the ordnance hit probability, or the counter's Attack value when there is no ordnance,
        /// through Misc.Logistical with their training modifier; any exception in the counter
        /// lookup yields 0. Other shooters use the ordnance's HitProb as is.
        /// </summary>
        private double HitProb(Shot shot)
        {
            Ordnance ordnance = shot.Weapon;
			
			if (ordnance != null && ordnance.HasFlag(Ordnance.XEMPulse) && ordnance.MaxRange != 0)
			{
			   return EMProb(shot);
			}
			else if (shot.ShooterIndex == IndexValue.XAirIndex)
            {
                int number = shot.Shooter;
                try
                {
                    Counter counter = _counters[number];
                    double mod = UnitItem.TrainingMod(counter.Unit.Training);
                    if (ordnance == null)
                    {
                        return Misc.Logistical(counter.Attack(), mod);
                    }
                    else
                    {
                        return Misc.Logistical(ordnance.HitProb, mod);
                    }
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            else
            {
                return ordnance.HitProb;
            }
        }

        /// <summary>
        /// Range 0 counts as a sure hit and also keeps the division below from dividing by zero.
        /// Otherwise the modifier is (MaxRange / range) squared, e.g. 4 at MaxRange 20 and range
        /// 10, or 0.25 at range 40.
        /// </summary>
        private double EMProb(Shot shot)
        {
            Ordnance ordnance = shot.Weapon;
            double prob = ordnance.HitProb;
            double range = shot.Range; // target range 

            if (range == 0)
            {
                return 1.0;
            }

            double val = Math.Pow(ordnance.MaxRange / range, 2);
            return Misc.Logistical(prob, val);
        }

        /// <summary>
        /// Air shooters use the per-counter overload, with 0 on any lookup exception. For other
        /// shooters the footprint is usage divided by the profile-adjusted probability, e.g. 2
        /// rounds at 0.25 give 8; a probability of 0 gives 0.
        /// </summary>
        private double Footprint(Shot shot)
        {
            Ordnance ordnance = shot.Weapon;
            int number = shot.Shooter;
            int usage = shot.Number;

            ProfileValue profile = shot.Profile;
            if (shot.ShooterIndex == IndexValue.XAirIndex)
            {
                try
                {
                    Counter counter = _counters[number];
                    return  Footprint(counter, ordnance, usage, profile);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            else
            {
                if (ordnance != null)
                {
                    double prob = ordnance.HitProb;
                    Ordnance.Accuracy(ref prob, ordnance, profile);
                    return (prob != 0) ? 1.0 / prob * usage : 0;
                }
                return 0;
            }
        }

        /// <summary>
        /// Spreads the ordnance footprint over the counter's aircraft and training; e.g.
        /// probability 0.5, 4 rounds, 2 aircraft and modifier 1 give 4. Without ordnance, strafing
        /// aircraft get StrafeFoot divided by the modifier, and others get the fixed XNoGunFoot.
        /// </summary>
        private double Footprint(Counter counter, Ordnance ordnance, int number, ProfileValue profile)
        {
            const double XNoGunFoot = 10000.0;
            UnitItem unit = counter.Unit;
            Aircraft aircraft = unit.Base;
            double mod = UnitItem.TrainingMod(unit.Training);
            if (ordnance != null)
            {
                double prob = ordnance.HitProb;
                Ordnance.Accuracy(ref prob, ordnance, profile);
                return (prob != 0) ? (1.0 / prob) * number / (counter.Number * mod) : 0;
            }
            else
            {
                if (aircraft.HasFlag(Aircraft.XCanStrafe))
                {
                    return _pdata.StrafeFoot / mod;
                }
                return XNoGunFoot;
            }
        }

        /// <summary>
        /// Air shooters go to the per-counter overload, with 0 on any lookup exception. For other
        /// shooters, the ordnance's explosive value is adjusted by Penetration for hard targets and
        /// by Dispersion for area targets, then divided by AttritionBase; no ordnance gives 0.
        /// </summary>
        private double Attrition(Shot shot, bool is_hard, bool is_area)
        {
            Ordnance ordnance = shot.Weapon;
            int number = shot.Shooter;
            ProfileValue profile = shot.Profile;
            if (shot.ShooterIndex == IndexValue.XAirIndex)
            {
                try
                {
                    Counter counter = _counters[number];
                    return Attrition(counter, ordnance, is_hard, is_area, profile, shot.HasFlag(Shot.XShotNOE));
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            else
            {
                if (ordnance != null)
                {
                    double explosive = ordnance.Explosive;
                    if (is_hard)
                    {
                        Ordnance.Penetration(ref explosive, ordnance, profile);
                    }
                    if (is_area)
                    {
                        Ordnance.Dispersion(ref explosive, ordnance, profile, shot.HasFlag(Shot.XShotNOE));
                    }
                    return explosive / AttritionBase;
			    }
            return 0;
            }
        }

        private double Attrition(Counter counter, Ordnance ordnance, bool is_hard, bool is_area, ProfileValue profile, bool is_noe)
        {
            const double XStrafeRatio = 100.0;
            Aircraft aircraft = counter.Unit.Base;
            if (ordnance != null)
            {
                double explosive = ordnance.Explosive;
                // Non-retarded ordnance released in a shallow or level attack at NOE keeps 80% of
                // its explosive value before the hard and area adjustments.
                if ((profile == ProfileValue.XShallowAttack || 
                     profile == ProfileValue.XLevelAttack) & is_noe &&
                     !ordnance.HasFlag(Ordnance.XRetarded))
                {
                    explosive = (explosive * 0.800);
                }			
                if (is_hard)
                {
                    Ordnance.Penetration(ref explosive, ordnance, profile);
                }
                if (is_area)
                {
                    Ordnance.Dispersion(ref explosive, ordnance, profile, is_noe);
                }
                return explosive / AttritionBase;
            }
            else
            {
                // Strafing without ordnance uses StrafeAttrit, cut a hundredfold against hard
                // targets; an aircraft that cannot strafe gives 0.
                if (aircraft.HasFlag(Aircraft.XCanStrafe))
                {
                    double attrit = _pdata.StrafeAttrit;
                    if (is_hard)
                    {
                        attrit /= XStrafeRatio;
                    }
                    return attrit;
                }
            }
            return 0;
        }

        private void CheckNuclear(SideValue side)
        {
        }

        /// <summary>
        /// Non-land counters get 1.0. Land counters start from the clear modifier and take the
        /// largest modifier of any terrain their coordinate is in; e.g. clear 1.0, urban 1.5 and
        /// forest 1.2 in urban forest give 1.5.
        /// </summary>
        private double CombatMod(Counter counter)
        {
            if (!Counter.IsLand(counter))
            {
                return 1.0;
            }
            Coordinate coor = counter.Coor;
            double clear_mod = _pdata.ClearMod;
            double urban_mod = _pdata.UrbanMod;
            double rough_mod = _pdata.RoughMod;
            double forest_mod = _pdata.ForestMod;
            if (InUrban(coor) && (urban_mod > clear_mod))
            {
                clear_mod = urban_mod;
            }
            if (InRough(coor) && (rough_mod > clear_mod))
            {
                clear_mod = rough_mod;
            }
            if (InForest(coor) && (forest_mod > clear_mod))
            {
                clear_mod = forest_mod;
            }
            return clear_mod;
        }
		
//--------------------------------------------------
#endregion
//--------------------------------------------------

//--------------------------------------------------
#region Command and Electrical Methods
//--------------------------------------------------

        private void AllCommandUpdate(double delta)
        {
            // The five updates are independent, and each walks its own site list.
            NodeCommandUpdate(delta);
            AAACommandUpdate(delta);
            BaseCommandUpdate(delta);
            RadarCommandUpdate(delta);
            MissileCommandUpdate(delta);
        }

        private void NodeCommandUpdate(double delta)
        {
            // Throttles the update: with iters = (int)(1 / delta), each site is refreshed once
            // every iters calls, staggered by its position in the list. E.g. delta 0.25 gives 4,
            // and _iterator 6 gives check 2, so the third site (check 4) and every fourth site
            // after it update now. A delta above 1 gives iters 0, which is raised to 1 so that
            // every site updates.
            int iters = (int)(1 / delta);
            if (iters == 0)
            {
                iters = 1;
            }
            int check = _iterator % iters;
            foreach(CommandNode command in CommandNodes)
            {
                if (check++ % iters == 0)
                {
                    int index = IndexOf(command);
                    int level = CommandLevel(LinkToValue.XCommandNodeLink, index);
                    command.Command = level;
                    int power = ElectricalLevel(LinkToValue.XCommandNodeLink, index);
                    // Backup power keeps the electrical level at 50 or more.
                    if (power < 50 && command.HasFlag(CommandNode.XNodeBackupPower))
                    {
                        power = 50;
                    }
                    command.Electrical = power;
                }
            }
        }

        /// <summary>
        /// Same staggered refresh as NodeCommandUpdate, over AAA sites.
        /// </summary>
        private void AAACommandUpdate(double delta)
        {
            int iters = (int)(1 / delta);
            if (iters == 0)
            {
                iters = 1;
            }
            int check = _iterator % iters;
            foreach (AAASite aaa in AAASites)
            {
                if (check++ % iters == 0)
                {
                    int index = IndexOf(aaa);
                    int level = CommandLevel(LinkToValue.XAAASiteLink, index);
                    aaa.Command = level;
                    int power = ElectricalLevel(LinkToValue.XAAASiteLink, index);
                    if (power < 50 && aaa.HasFlag(AAASite.XAAABackupPower))
                    {
                        power = 50;
                    }
                    aaa.Electrical = power;
                }
            }
        }

        /// <summary>
        /// Same staggered refresh as NodeCommandUpdate, over air bases.
        /// </summary>
        private void BaseCommandUpdate(double delta)
        {
            int iters = (int)(1 / delta);
            if (iters == 0)
            {
                iters = 1;
            }
            int check = _iterator % iters;
            foreach (AirBase air_base in AirBases)
            {
                if (check++ % iters == 0)
                {
                    int index = IndexOf(air_base);
                    int level = CommandLevel(LinkToValue.XAirBaseLink, index);
                    air_base.Command = level;
                    int power = ElectricalLevel(LinkToValue.XAirBaseLink, index);
                    if (power < 50 && air_base.HasFlag(AirBase.XBaseBackupPower))
                    {
                        power = 50;
                    }
                    air_base.Electrical = power;
                }
            }
        }

        /// <summary>
        /// Same staggered refresh as NodeCommandUpdate, over radar sites.
        /// </summary>
        private void RadarCommandUpdate(double delta)
        {
            int iters = (int)(1 / delta);
            if (iters == 0)
            {
                iters = 1;
            }
            int check = _iterator % iters;
            foreach (RadarSite radar in RadarSites)
            {
                if (check++ % iters == 0)
                {
                    int index = IndexOf(radar);
                    int level = CommandLevel(LinkToValue.XRadarSiteLink, index);
                    radar.Command = level;
                    int power = ElectricalLevel(LinkToValue.XRadarSiteLink, index);
                    if (power < 50 && radar.HasFlag(RadarSite.XRadarBackupPower))
                    {
                        power = 50;
                    }
                    radar.Electrical = power;
                }
            }
        }

        /// <summary>
        /// Same staggered refresh as NodeCommandUpdate, over missile sites; here backup power is
        /// read through HasXFlag.
        /// </summary>
        private void MissileCommandUpdate(double delta)
        {
            int iters = (int)(1 / delta);
            if (iters == 0)
            {
                iters = 1;
            }
            int check = _iterator % iters;
            foreach (SMSite sm_site in SMSites)
            {
                if (check++ % iters == 0)
                {
                    int index = IndexOf(sm_site);
                    int level = CommandLevel(LinkToValue.XSMSiteLink, index);
                    sm_site.Command = level;
                    int power = ElectricalLevel(LinkToValue.XSMSiteLink, index);
                    if (power < 50 && sm_site.HasXFlag(SMSite.XXSMBackupPower))
                    {
                        power = 50;
                    }
                    sm_site.Electrical = power;
                }
            }
        }

        /// <summary>
        /// Starts at 100 and walks up the command chain, taking the lowest effect of any node
        /// above, each scaled by enemy jamming at that node's coordinate; with no commanding node
        /// the level is 100. The loop ends only when a node has no higher command, so the links
        /// must not form a cycle.
        /// </summary>
        private int CommandLevel(LinkToValue value, int index)
        {
            int level = 100;
			
            CommandNode command = HigherCommand(value, index);
            while (command != null)
            {
                int effect = command.Effect();
                SideValue side = command.Side;
                Coordinate coor = command.Coor;
                effect = (int)(COMJAMEffect(side, coor) * effect);
                if (effect < level)
                {
                    level = effect;
                }
                int i = IndexOf(command);
                command = HigherCommand(LinkToValue.XCommandNodeLink, i);
            }
            return level;
        }

        /// <summary>
        /// Returns the first node in CommandNodes order that commands the given link and index, or
        /// null.
        /// </summary>
        private CommandNode HigherCommand(LinkToValue value, int index)
        {
            foreach (CommandNode node in CommandNodes)
            {
                if (CommandNode.IsCommand(node, value, index))
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a multiplier from 1.0 down. Each enemy COMJAM aircraft whose secondary sector
        /// covers coor, and whose range is below its Secondary value, gives range / Secondary; the
        /// smallest wins. E.g. Secondary 40 at range 10 gives 0.25, cutting an effect of 80 to 20.
        /// </summary>
        private double COMJAMEffect(SideValue side, Coordinate coor)
        {
            double level = 1.0;
            foreach(Counter counter in Counters)
            {
                UnitItem unit = counter.Unit;
                Aircraft aircraft = unit.Base;
                if (unit.Side != side && aircraft.IsCOMJAM() && InSecondarySector(counter, coor))
                {
                    double val = aircraft.Secondary;
                    double range = Coordinate.Range(counter.Coor, coor);
                    if (range < val)
                    {
                        double factor = range / val;
                        if (factor < level)
                        {
                            level = factor;
                        }
                    }
                }
            }
            return level;
        }

        /// <summary>
        /// Walks the chain of power sources the same way CommandLevel walks commands, but without
        /// jamming; after the first link, sources are looked up as targets feeding targets.
        /// </summary>
        private int ElectricalLevel(LinkToValue value, int index)
        {
            int level = 100;
            Target source = PowerSource(value, index);
            while (source != null)
            {
                int effect = source.Effect(); 
				if (effect < level)
                {
                    level = effect;
                }
                int i = IndexOf(source);
                source = PowerSource(LinkToValue.XTargetLink, i);
            }
            return level;
        }

        /// <summary>
        /// Returns the first target in Targets order that powers the given link and index, or null.
        /// </summary>
        private Target PowerSource(LinkToValue value, int index)
        {
            foreach (Target target in Targets)
            {
                if (Target.IsPowerSource(target, value, index))
                {
                    return target;
                }
            }
            return null;
        }

        /// <summary>
        /// Applies the same aircraft and sector test as COMJAMEffect, without the side and range
        /// checks.
        /// </summary>
        public bool CanCOMJAM(Counter counter, Coordinate coor)
        {
            UnitItem unit = counter.Unit;
            Aircraft aircraft = unit.Base;
            return (aircraft.IsCOMJAM() && InSecondarySector(counter, coor));
        }
		
//--------------------------------------------------
#endregion
//--------------------------------------------------
    }
}
