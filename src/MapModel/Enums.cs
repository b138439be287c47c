/*
 * Defines the enumerations the map model uses for aircraft, links, areas, missions, orders,
 * ordnance, sides, assets, labels and attack profiles. Many begin with a member set to -1 that
 * stands for no value, so their real members count up from 0. The others have no such member and
 * start at 0.
 */
namespace MapModel
{
	/// <summary>
	/// The members after XNoClass take 0 through 9 in the order listed, so XSmPlane is 1 and
	/// XTracked is 9.
	/// </summary>
	public enum AircraftClass { XNoClass=-1, XLgPlane, XSmPlane, XLgCopter, XSmCopter, XSatellite, XCyber, XShip, XFoot, XWheeled, XTracked };
	public enum LinkTypeValue { XNoLinkType=-1, XCommandLink, XLogisticalLink, XElectricalLink };
	public enum AreaValue { XNoArea=-1, XWaterArea, XFriendlyArea, XEnemyArea, XNeutralArea };
	public enum CategoryValue { XNoCategory=-1, XAirForceValue, XWingValue, XSquadronValue, XOrganizationValue };
	/// <summary>
	/// This enum has no -1 member, so XNoFlyZone is the first real value, 0. A default ZoneValue
	/// therefore reads as XNoFlyZone.
	/// </summary>
	public enum ZoneValue { XNoFlyZone, XSprayZone, XISRZone, XHumanZone };
	public enum FunctionValue { XNoFunction=-1, XStrategicFunction, XCounterairFunction, XCounterlandFunction, XCounterseaFunction, XInfoOpsFunction, XAirliftFunction, XAirRefuelFunction, XISRFunction, XCSARFunction };
	/// <summary>
	/// This enum has no sentinel member, and its values run from XAirIndex at 0 to XShotIndex at 8.
	/// </summary>
	public enum IndexValue { XAirIndex, XGroundIndex, XAirBaseIndex, XSMSiteIndex, XRadarSiteIndex, XAAASiteIndex, XCommandNodeIndex, XAimPointIndex, XShotIndex };
	public enum LossValue { XAALoss, XSALoss, XASLoss, XSSLoss, XFuelLoss, XNuclearLoss, XCyberLoss };
	public enum MissionValue { XNoMission=-1, XAirSupMission, XTankerMission, XDeceptionMission, XCSARMission, XSEADMission, XStrikeMission, XISRMission, XAirliftMission, XASWMission };
	public enum OrderValue { XFlyToOrder, XPatrolOrder, XAttackOrder, XLandOrder, XInterceptOrder, XEscortOrder, XFollowOrder, XChaffOrder, XFlyHighOrder, XFlyLowOrder, XHoldOrder, XIncSpeedOrder, XDecSpeedOrder };
	public enum OrdnanceValue { XAirToAir, XAirToGround, XSurfToAir, XSurfToSurf, XECMPod, XChaffPod, XFuelTank, XGunPod, XSensorPod, XSOJPod, XCyberPod, XCargoLoad, XBuddyPod };
	public enum ScaleValue { XStatuteMiles, XKilometers, XNauticalMiles };
	public enum SideValue { XNoSide=-1, XSideA, XSideB };
	/// <summary>
	/// NumNonPersonAsset is set to 4, which is the number of members before XArmorAsset. It is also
	/// XArmorAsset's own value, so comparisons treat the two names as the same value.
	/// </summary>
	public enum AssetValue { XIndustryAsset, XNavalAsset, XCrewAsset, XLocationAsset, XArmorAsset, XCavAsset, XMechAsset, XInfAsset, XArtAsset, XHQAsset, XLeaderAsset, XPOLProdAsset, XPOLStorAsset, XBridgeAsset, XRoadAsset, XRailAsset, XPowerTransAsset, XNBCProdAsset, XNBCStorAsset, XPortAsset, XBunkerAsset, XC2IAsset, XPowerProdAsset, XVehiclesAsset, XDepotAsset, XBuildingsAsset, XSubmarineAsset, XMobileMissileAsset, XCivilianAsset, NumNonPersonAsset=4 };
	public enum VictoryValue { XMajorDefeat, XMinorDefeat, XMinorVictory, XMajorVictory };
	public enum LabelType { XPlainLabel, XWaterLabel, XForestLabel };
	public enum AlignValue { XLeftAlign, XCenterAlign, XRightAlign };
	public enum LinkToValue { XNoLinkTo=-1, XSMSiteLink, XRadarSiteLink, XAirBaseLink, XAAASiteLink, XCommandNodeLink, XTargetLink };
	/// <summary>
	/// XDefaultAttack takes -1 in place of a no-value member, which leaves XLevelAttack at 0.
	/// </summary>
	public enum ProfileValue { XDefaultAttack=-1, XLevelAttack, XShallowAttack, XSteepAttack, XLoftAttack };
}
