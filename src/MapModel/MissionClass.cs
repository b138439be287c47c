/*
 * Classifies an air unit's counter into mission types. DefaultMission picks one mission from the
 * base aircraft's flags and the counter's current load. CanMission and CanFunction test whether a
 * mission, or a broader function, is possible with the current load or with any of the base's load
 * lists. The private Can helpers each handle one mission, and the IsMission methods judge the
 * counter's assigned mission, falling back to raw capability when none is set. MissionName turns a
 * mission value into its short display label, and all state read here lives on the Counter and its
 * base aircraft.
 */
using System;
using System.Collections.Generic;

namespace MapModel
{
    public static class MissionClass
    {
        /// <summary>
        /// Short labels returned by MissionName; XNoMission and any value without its own case map
        /// to "None".
        /// </summary>
        const string MsgNoMission = "None";
        const string MsgAirSupMission = "Air Sup";
        const string MsgTankerMission = "Air Refuel";
        const string MsgASWMission = "ASW";
        const string MsgDeceptionMission = "Info Ops";
        const string MsgCSARMission = "CSAR";
        const string MsgSEADMission = "SEAD";
        const string MsgStrikeMission = "Strike";
        const string MsgISRMission = "ISR";
        const string MsgAirliftMission = "Airlift";
        const string MsgAOCAirSupMission = "600 Air Sup";
        const string MsgAOCTankerMission = "500 Air Refuel";
        const string MsgAOCDeceptionMission = "400 Info Ops";
        const string MsgAOCCSARMission = "600 CSAR";
        const string MsgAOCSEADMission = "600 SEAD";
        const string MsgAOCStrikeMission = "600 Strike";
        const string MsgAOCISRMission = "400 ISR";
        const string MsgAOCAirliftMission = "500 Airlift";
        const string MsgAOCASWMission = "200 ASW";

        const string MsgNoDesc = "No Mission";
        const string MsgAirSupDesc = "Air Superiority";
        const string MsgTankerDesc = "Refueling";
        const string MsgDeceptionDesc = "Jamming, Dispensing, Drones...";
        const string MsgCSARDesc = "Combat Search and Rescue";
        const string MsgSEADDesc = "Suppression of Enemy Air Defenses";
        const string MsgStrikeDesc = "Bombing and Other Ground Attacks";
        const string MsgISRDesc = "Intelligence, Surveillance, Recon";
        const string MsgAirliftDesc = "Carrying Cargo or Passengers";
        const string MsgASWDesc = "Anti-Submarine Warfare";

        /// <summary>
        /// Choices are made in three tiers. Cyber and surface bases return at once. Otherwise base
        /// traits (tanker ability, recon or ground radar, rescue) set a first guess, and
        /// current-load weapons fill in only if nothing is set yet. Any air-to-ground weapon then
        /// overrides all of these with Strike, and only a mission still unset reaches the fallback
        /// traits below. Example: a tanker-capable counter carrying a bomb ends as Strike; one with
        /// no base traits and only air-to-air missiles ends as Air Sup.
        /// </summary>
        static public MissionValue DefaultMission(Counter counter)
        {
            UnitItem item = counter.Unit;            
            // A counter without a unit gets no mission; past this point the unit's Base is
            // dereferenced for every check.
            if (item == null)
                return MissionValue.XNoMission;
            Aircraft abase = item.Base;

            MissionValue mission = MissionValue.XNoMission;
            if (abase.IsCyber()) 
            {
                return MissionValue.XDeceptionMission;
            }
            if (abase.IsSurface()) 
            {
                return MissionValue.XStrikeMission;
            }
            if (counter.CanTanker()) 
            {
                mission = MissionValue.XTankerMission;
            }
            else if (abase.HasFlag(Aircraft.XRecon)) 
            {
                mission = MissionValue.XISRMission;
            }
            else if (abase.HasFlag(Aircraft.XGroundRadar)) 
            {
                mission = MissionValue.XISRMission;
            }
            else if (abase.IsRescue()) 
            {
                mission = MissionValue.XCSARMission;
            }

            bool has_atg = false;
            bool has_aam = false;
            bool has_stupid = false;

            // Within the load, the first chaff pod, anti-radiation weapon or recon pod decides,
            // because each test requires the mission to still be unset. With an anti-radiation
            // missile listed before a chaff pod the result is SEAD, not Info Ops.
            foreach (Load load in counter.CurrentLoad())
            {
                Ordnance weapon = load.Weapon;
                if (weapon.Type == OrdnanceValue.XChaffPod && mission == MissionValue.XNoMission) 
                {
                    mission = MissionValue.XDeceptionMission;
                }
                if (weapon.HasFlag(Ordnance.XAntiRadiation) && mission == MissionValue.XNoMission) 
                {
                    mission = MissionValue.XSEADMission;
                }
                if (weapon.HasFlag(Ordnance.XReconPod) && mission == MissionValue.XNoMission) 
                {
                    mission = MissionValue.XISRMission;
                }
                if (weapon.Type == OrdnanceValue.XAirToAir) 
                {
                    has_aam = true;
                }
                if (weapon.Type == OrdnanceValue.XAirToGround) 
                {
                    has_atg = true;
                }
                // A zero-range air-to-ground weapon sets has_stupid, but it has already set
                // has_atg above, so the test below comes down to has_atg.
                if (weapon.Type == OrdnanceValue.XAirToGround && weapon.MaxRange == 0) {
                    has_stupid = true;
                }
            }
            // Strike overrides any mission chosen so far, including Tanker, ISR, CSAR, SEAD and
            // Info Ops from the load scan.
            if (has_stupid | has_atg) 
            {
                mission = MissionValue.XStrikeMission;
            }
            // Fallback order when nothing matched: air-to-air missiles or a nonzero attack value,
            // then a radar angle of 180 or more, ELINT, a secondary value without tail radar, an
            // unmanned uncontrolled non-missile, and lastly cargo capacity or an air-drop load. A
            // base matching none stays at No Mission.
            if (mission == MissionValue.XNoMission) 
            {
                if (has_aam || abase.Attack() != 0) 
                {
                    mission = MissionValue.XAirSupMission;
                }
                else if (abase.RadAngle >= 180) 
                {
                    mission = MissionValue.XISRMission;
                }
                else if (abase.HasFlag(Aircraft.XELINT)) 
                {
                    mission = MissionValue.XISRMission;
                }
                else if (abase.Secondary != 0 && !abase.HasFlag(Aircraft.XTailRadar)) 
                {
                    mission = MissionValue.XDeceptionMission;
                }
                else if (abase.HasFlag(Aircraft.XUnmanned) && abase.HasFlag(Aircraft.XNoControl) && !abase.HasFlag(Aircraft.XMissile)) 
                {
                    mission = MissionValue.XDeceptionMission;
                }
                else if (abase.Capacity > 0.0  || Counter.HasAirDropLoad(counter)) 
                {
                    mission = MissionValue.XAirliftMission;
                }		
            }
            return mission;
        }
        
        /// <summary>
        /// Each function is checked against the missions that serve it, always with the current
        /// load (any_load false). Counterair accepts Strike, Air Sup or SEAD, and Countersea
        /// accepts Strike or ASW; a function value without a case returns false.
        /// </summary>
        static public bool CanFunction(Counter counter, FunctionValue function)
        {
            switch (function)
            {
                case FunctionValue.XStrategicFunction:
                    return CanMission(counter,MissionValue.XStrikeMission,false);
                case FunctionValue.XCounterairFunction:
                    return (CanMission(counter,MissionValue.XStrikeMission,false) || CanMission(counter,MissionValue.XAirSupMission,false) || CanMission(counter,MissionValue.XSEADMission,false));
                case FunctionValue.XCounterlandFunction:
                    return CanMission(counter,MissionValue.XStrikeMission,false);
                case FunctionValue.XCounterseaFunction:
                    return (CanMission(counter,MissionValue.XStrikeMission,false) || CanMission(counter,MissionValue.XASWMission,false));
                case FunctionValue.XInfoOpsFunction:
                    return CanMission(counter,MissionValue.XDeceptionMission,false);
                case FunctionValue.XAirliftFunction:
                    return CanMission(counter,MissionValue.XAirliftMission,false);
                case FunctionValue.XAirRefuelFunction:
                    return CanMission(counter,MissionValue.XTankerMission,false);
                case FunctionValue.XISRFunction:
                    return CanMission(counter,MissionValue.XISRMission,false);
                case FunctionValue.XCSARFunction:
                    return CanMission(counter,MissionValue.XCSARMission,false);
            }
            return false;
        }

        /// <summary>
        /// Surface bases can only strike, whatever mission is asked for. any_load is passed on to
        /// the Strike, Air Sup, ISR and ASW checks, where true widens the search from the current
        /// load to every load list of the base. Tanker needs both the ability and fuel to give.
        /// Mission values without a case, such as XNoMission, return true.
        /// </summary>
        static public bool CanMission(Counter counter, MissionValue mission, bool any_load = false)
        {
            Aircraft abase = counter.Unit.Base;

            if (abase.IsSurface())
                return (mission == MissionValue.XStrikeMission);
            
            switch (mission)
            {
                case MissionValue.XAirSupMission:
                    return CanAirToAir(counter,any_load);
                case MissionValue.XTankerMission:
                    return counter.CanTanker() && counter.HasTankerFuel();
                case MissionValue.XDeceptionMission:
                    return CanDeception(counter);
                case MissionValue.XCSARMission:
                    return abase.IsRescue();
                case MissionValue.XSEADMission:
                    return counter.CanGroundAttack();
                case MissionValue.XStrikeMission:
                    return CanStrike(counter,any_load);
                case MissionValue.XISRMission:
                    return CanISR(counter,any_load);
                case MissionValue.XAirliftMission:
                    return abase.Capacity > 0.0  || Counter.HasAirDropLoad(counter);
                case MissionValue.XASWMission:
                    return CanASW(counter,any_load);
                default:
                    return true;
            }
        }

        /// <summary>
        /// For surface bases this is always true. With any_load it needs a load list holding an
        /// air-to-ground weapon that is not anti-radiation (the flag DefaultMission treats as SEAD).
        /// </summary>
        static bool CanStrike(Counter counter, bool any_load)
        {
            Aircraft abase = counter.Unit.Base;

            if (abase.IsSurface())
                return true;

            // With the current load only, strike ability is whatever counter.CanNonSMAttack
            // reports.
            if (!any_load)
                return counter.CanNonSMAttack();
            foreach (List<Load> list in abase.Loads)
            {
                if (CanStrike(list)) 
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True as soon as one air-to-ground weapon without the anti-radiation flag is found; an
        /// empty list gives false.
        /// </summary>
        static bool CanStrike(List<Load> list)
        {
            foreach (Load load in list) 
            {
                Ordnance weapon = load.Weapon;
                if (weapon.Type == OrdnanceValue.XAirToGround && !weapon.HasFlag(Ordnance.XAntiRadiation))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The current-load path defers to CanIntercept. Only the any_load path rules out
        /// helicopters and large planes before scanning every load list for an air-to-air weapon.
        /// </summary>
        static bool CanAirToAir(Counter counter, bool any_load)
        {
            if (!any_load)
                return counter.CanIntercept();
            Aircraft abase = counter.Unit.Base;

            if (abase.IsCopter() || abase.Class == AircraftClass.XLgPlane) 
            {
                return false;
            }
            foreach (List<Load> list in abase.Loads)
            {
                if (CanAirToAir(list)) 
                {
                    return true;
                }
            }
            return false;
        }

        static bool CanAirToAir(List<Load> list)
        {
            foreach (Load load in list) 
            {
                if (load.Weapon.Type == OrdnanceValue.XAirToAir) 
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Any one trait suffices: a cyber base, jamming, cyber ability, carried chaff, or an
        /// unmanned uncontrolled non-missile base, the last being the same test DefaultMission uses
        /// for Info Ops.
        /// </summary>
        static bool CanDeception(Counter counter)
        {
            Aircraft abase = counter.Unit.Base;
            return (abase.IsCyber() || counter.CanJam() || counter.CanCyber() || (counter.TotalChaff() != 0) || (abase.HasFlag(Aircraft.XUnmanned) && abase.HasFlag(Aircraft.XNoControl) && !abase.HasFlag(Aircraft.XMissile)));
        }

        /// <summary>
        /// Recon ability wins first. A counter that can intercept or attack the ground is then
        /// excluded from ISR even if its base has ELINT, ground radar or a wide radar angle.
        /// </summary>
        static bool CanISR(Counter counter, bool any_load)
        {
            Aircraft abase = counter.Unit.Base;

            if (counter.CanRecon(false,any_load)) 
            {
                return true;
            }
            if (counter.CanIntercept() || counter.CanGroundAttack()) 
            {
                return false;
            }
            // Either of the two base flags DefaultMission treats as ISR is enough.
            if (abase.HasFlag(Aircraft.XELINT | Aircraft.XGroundRadar)) 
            {
                return true;
            }
            // A radar angle of 180 or more qualifies, matching the DefaultMission fallback; 179
            // does not.
            if (abase.RadAngle >= 180) 
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The base's ASW flag is enough by itself. Otherwise an ASW-capable weapon is
        /// required, searched across all load lists or the current load only.
        /// </summary>
        static bool CanASW(Counter counter, bool any_load)
        {
            Aircraft abase = counter.Unit.Base;
            if (abase.HasFlag(Aircraft.XIsASW))
                return true;
            // Without the ASW base flag, every weapon in every load list is searched; the first
            // ASW-capable one ends the search.
            if (any_load) 
            {
                foreach (List<Load> list in abase.Loads)
                {
                    foreach (Load load in list) 
                    {
                        if (load.Weapon.HasFlag(Ordnance.XASWCapable)) 
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            // Current-load path: only weapons the counter now carries count.
            foreach (Load load in counter.CurrentLoad())
            {
                if (load.Weapon.HasFlag(Ordnance.XASWCapable)) 
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// With no mission assigned, the counter counts as Air Sup if it can intercept; once a
        /// mission is set, only an exact Air Sup match counts, regardless of capability. Tanker and
        /// Strike below follow the same pattern.
        /// </summary>
        static public bool IsMissionAirSup(Counter counter)
        {
            MissionValue mission = counter.Mission;
            if (mission == MissionValue.XNoMission)
                return counter.CanIntercept();
            return mission == MissionValue.XAirSupMission;
        }

        static public bool IsMissionTanker(Counter counter)
        {
            MissionValue mission = counter.Mission;
            if (mission == MissionValue.XNoMission)
                return counter.CanTanker();
            return mission == MissionValue.XTankerMission;
        }

        /// <summary>
        /// Unlike Air Sup, an assigned Info Ops mission also requires a jamming base, and an
        /// unassigned counter needs only the jamming base. Chaffing, Rescue and Recon below apply
        /// the same capability test in both branches.
        /// </summary>
        static public bool IsMissionJamming(Counter counter)
        {
            Aircraft abase = counter.Unit.Base;
            MissionValue mission = counter.Mission;
            if (mission == MissionValue.XNoMission)
                return abase.IsJamming();
            return mission == MissionValue.XDeceptionMission && abase.IsJamming();
        }

        static public bool IsMissionChaffing(Counter counter)
        {
            MissionValue mission = counter.Mission;
            if (mission == MissionValue.XNoMission)
                return counter.TotalChaff() != 0;
            return mission == MissionValue.XDeceptionMission && counter.TotalChaff() != 0;
        }

        static public bool IsMissionRescue(Counter counter)
        {
            Aircraft abase = counter.Unit.Base;
            MissionValue mission = counter.Mission;
            if (mission == MissionValue.XNoMission)
                return abase.IsRescue();
            return mission == MissionValue.XCSARMission && abase.IsRescue();
        }

        static public bool IsMissionStrike(Counter counter)
        {
            MissionValue mission = counter.Mission;
            if (mission == MissionValue.XNoMission)
                return counter.CanNonSMAttack();
            return mission == MissionValue.XStrikeMission;
        }

        /// <summary>
        /// Recon capability is tested with the same arguments (true, false) in both branches,
        /// unlike CanISR, which passes (false, any_load).
        /// </summary>
        static public bool IsMissionRecon(Counter counter)
        {
            MissionValue mission = counter.Mission;
            if (mission == MissionValue.XNoMission)				
                return counter.CanRecon(true,false);
            return mission == MissionValue.XISRMission && counter.CanRecon(true,false);			
        }	

        static public string MissionName(MissionValue mission)
        {
            switch (mission) 
            {
                case MissionValue.XAirSupMission:
                    return MsgAirSupMission;
                case MissionValue.XTankerMission:
                    return MsgTankerMission;
                case MissionValue.XDeceptionMission:
                    return MsgDeceptionMission;
                case MissionValue.XCSARMission:
                    return MsgCSARMission;
                case MissionValue.XSEADMission:
                    return MsgSEADMission;
                case MissionValue.XStrikeMission:
                    return MsgStrikeMission;
                case MissionValue.XISRMission:
                    return MsgISRMission;
                case MissionValue.XAirliftMission:
                    return MsgAirliftMission;
                case MissionValue.XASWMission:
                    return MsgASWMission;
            }
            return MsgNoMission;
        }

    }
}
