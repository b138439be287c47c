/*
 * Reads a target's status through its PTarget kind and index, and exposes the scenario's fly zones
 * with a helper that checks a coordinate against them for a side.
 */
using System;
using System.Collections.Generic;

namespace MapModel
{
	public partial class Scenario
	{
        /// <summary>
        /// Returns the status of the object named by ptarget; a failed lookup, such as an
        /// out-of-range index, yields 0 through the catch, as does any kind without a case, such as
        /// air counters.
        /// </summary>
        public int StatusOf(PTarget ptarget)
        {
            int target = ptarget.Target;
            IndexValue index = ptarget.Index;
            int status;
            switch (index) {
            case IndexValue.XSMSiteIndex:
                try {
                    status = _sm_sites[target].Status;
                }
                catch {
                    status = 0;
                }
                break;
            case IndexValue.XRadarSiteIndex:
                try {
                    status = _radar_sites[target].Status;
                }
                catch {
                    status = 0;
                }
                break;
            case IndexValue.XAirBaseIndex:
                try {
                    status = _air_bases[target].Status();
                }
                catch {
                    status = 0;
                }
                break;
            case IndexValue.XCommandNodeIndex:
                try {
                    status = _command_nodes[target].Status;
                }
                catch {
                    status = 0;
                }
                break;
            case IndexValue.XGroundIndex:
                try {
                    status = _targets[target].Status;
                }
                catch {
                    status = 0;
                }
                break;
            case IndexValue.XAAASiteIndex:
                try {
                    status = _aaa_sites[target].Status;
                }
                catch {
                    status = 0;
                }
                break;
            default:
                return 0;
            }
            return status;
        }
        public List<FlyZone> Zones
        {
            get { return _zones; }
            set { _zones = value; }
        }
        /// <summary>
        /// Delegates to FlyZone.Inside over the stored zones, passing the side through unchanged,
        /// including the default XNoSide.
        /// </summary>
        private FlyZone InFlyZone(Coordinate coor, SideValue side = SideValue.XNoSide)
        {
            return FlyZone.Inside(_zones, coor, side);
        }
	}
}
