// Distances are in units of map areas.  Sometimes known as nautical miles.

using System;

namespace MapModel
{
  public static class Misc
  {
    private const string MsgMiles = "mi";
    private const string MsgKms = "km";
    private const string MsgNMiles = "nm";
    private const string MsgMPH = "mph";
    private const string MsgKPM = "kph";
    private const string MsgKnots = "kts";
    private const string MsgLevel = "Level";
    private const string MsgShallow = "Shallow";
    private const string MsgSteep = "Steep";
    private const string MsgLoft = "Loft";
    private const string MsgDefault = "Default";
    private const string MsgStrategic = "Strategic";
    private const string MsgCounterair = "Counterair";
    private const string MsgCounterland = "Counterland";
    private const string MsgCountersea = "Countersea";
    private const string MsgUnknown = "Unknown";
    private const string MsgInfoOps = "Info Ops";
    private const string MsgAirliftFunction = "Airlift";
    private const string MsgAirRefuel = "Air Refuel";
    private const string MsgISRFunction = "ISR";
    private const string MsgCSARFunction = "CSAR";

    // Constants for unit conversions.
    public const double XKmPerMile = 1.609344;
    /// <summary>
    /// Nautical miles per statute mile, so 10 mi becomes about 8.69 nm.
    /// </summary>
    public const double XNmPerMile = 0.8689762;
    public const double LbsPerGal = 6.84;
    public const double LbsPerTon = 2000.0;
    public const double XLbsPerPax = 200.0;

    // For an infrared missile hit, the damage is 1-fd, where fd is the friendly
    // detectability; thus, diss = 1 - (1-fd) * ED.  XEMDamageMax is 1-fd_max
    // and XEMDamageMin is 1-fd_min.
    public const int XNumGround = 9;
    public const double XEMDamageMax = 0.1;
    /// <summary>
    /// Max is the smaller number because each is one minus a detectability; a higher fd gives less
    /// damage.
    /// </summary>
    public const double XEMDamageMin = 0.2;

    // Used to determine the percent damage to backup aircraft power during the
    // sortie (fire_pk (i, XPkBkPower))

    public const int XBackupPower = 50;
    public const double XRangeTolerance = 0.001;
    public const int XNumMission = 9,
      XNumFunction = 9,
      XNumLinkType = 3;


    /// <summary>
    /// Shares one generator across all callers; System.Random is not thread-safe.
    /// </summary>
    public static double Randomm()
    {
      return _random.NextDouble();
    }

    public static SideValue OtherSide(SideValue side)
    {
      switch (side)
      {
      case SideValue.XSideA: return SideValue.XSideB;
      case SideValue.XSideB: return SideValue.XSideA;
      default: return SideValue.XNoSide;
      }
    }

    public static SideValue ToSide(string name)
    {
      if (name == "SideA")
      {
        return SideValue.XSideA;
      }

      if (name == "SideB")
      {
        return SideValue.XSideB;
      }

      return SideValue.XNoSide;
    }

    public static string FromSide(SideValue side)
    {
      switch (side)
      {
      case SideValue.XSideA: return "SideA";
      case SideValue.XSideB: return "SideB";
      default: return "NoSide";
      }
    }

    public static double Range(
      double x0,
      double y0,
      double x1,
      double y1)
    {
      // Just what it means, the range between two coordinates.

      double x = x0 - x1;
      double y = y0 - y1;

      return Math.Sqrt(x * x + y * y);
    }

    public static bool InAngle(
      double heading,
      double angle,
      Coordinate from,
      Coordinate to)
    {
      double xfrom = from.X;
      double yfrom = from.Y;
      double xto = to.X;
      double yto = to.Y;

      // If the weapon has no direction, it can acquire the target from anywhere.

      if (angle >= 180)
      {
        return true;
      }

      // If the target is in the same place, it's acquired by definition.

      if (xfrom == xto && yfrom == yto)
      {
        return true;
      }

      // atan2 returns -PI to PI, where north is 0.  We must subtract 90 degrees to
      // convert north to 270 degrees, and correct for the range to be -180 deg to 180 deg.

      double target_heading = 180.0 * Math.Atan2(yto - yfrom, xto - xfrom) / Math.PI - 270.0;

      // Correct for angles (heading, angle) that are above and below the wrap-around at 180 / -180 degrees.

      while (target_heading + 180.0 < heading)
      {
        target_heading += 360.0;
      }

      return Math.Abs(target_heading - heading) <= angle;
    }

    public static double WingLoading(double wing_loading)
    {
      // If the wing loading is 120 kg/m^2 or larger, stealth cannot benefit
      // the target.

      const double WingLoad0 = 120.0, WingLoad1 = 60.0;
      // Line through (120, 0.1) and (60, 0.9): a load of 90 gives 0.5, results clamped to 0.05..1.
      double Damage0 = XEMDamageMax, Damage1 = (1.0 - XEMDamageMax - Damage0) / (WingLoad1 - WingLoad0) * (wing_loading - WingLoad0) + Damage0;

      // Zero wing loading means no value and gives no damage instead of the line's value.
      if (wing_loading == 0)
      {
        return 0.0;
      }

      if (Damage1 < 0.05)
      {
        return 0.05;
      }

      if (Damage1 > 1)
      {
        return 1;
      }

      return Damage1;
    }

    public static double ThrustWeight(double thrust_weight)
    {
      const double ThrustWeight0 = 1.3, ThrustWeight1 = 0.3;
      const double Damage0 = XEMDamageMax, Damage1 = 1.0 - XEMDamageMax;
      // Line through (0.3, 0.9) and (1.3, 0.1): a ratio of 0.8 gives 0.5, clamped to 0.05..1.
      double damage = (Damage0 - Damage1) / (ThrustWeight0 - ThrustWeight1) * (thrust_weight - ThrustWeight1) + Damage1;

      if (damage < 0.05)
      {
        return 0.05;
      }

      if (damage > 1)
      {
        return 1;
      }

      return damage;
    }

    // Many calculations are done in base units (nautical miles), and only converted for display.

    public static ScaleValue XScale = ScaleValue.XNauticalMiles;
    public static bool XMach = false;
    public static double XLowFlyingFuel = 2.0;
    public static double XMachSpeed = 660.0;
    public static double XExtStealth = 0.5;

    /// <summary>
    /// Inputs are statute miles; for example 100 becomes 160.9 km or 86.9 nm.
    /// </summary>
    public static double ValueScale(double value)
    {
      // Scale the input value to XScale.

      switch (XScale)
      {
      case ScaleValue.XStatuteMiles:
        return value;

      case ScaleValue.XKilometers:
        return value * XKmPerMile;

      case ScaleValue.XNauticalMiles:
        return value * XNmPerMile;
      }

      return value;
    }

    public static double InvValueScale(double value)
    {
      switch (XScale)
      {
      case ScaleValue.XStatuteMiles:
        return value;

      case ScaleValue.XKilometers:
        return value / XKmPerMile;

      case ScaleValue.XNauticalMiles:
        return value / XNmPerMile;
      }

      return value;
    }

    public static int ISpeed(double speed)
    {
      // Rounds half up for non-negative speeds.
      return (int)(ValueScale(speed) + 0.5);
    }

    public static string DistName()
    {
      switch (XScale)
      {
      case ScaleValue.XStatuteMiles:
        return MsgMiles;
      case ScaleValue.XKilometers:
        return MsgKms;
      case ScaleValue.XNauticalMiles:
        return MsgNMiles;
      }

      return "mi";
    }

    public static string SpeedName()
    {
      switch (XScale)
      {
      case ScaleValue.XStatuteMiles:
        return MsgMPH;
      case ScaleValue.XKilometers:
        return MsgKPM;
      case ScaleValue.XNauticalMiles:
        return MsgKnots;
      }

      return "mph";
    }

    public static double Logistical(
  double prob,
  double mod)
    {
      // Convert the probability to a logistical probability.

      return prob * mod / (prob * (mod - 1.0) + 1.0);
    }

    public static int XPlayerId = 0;
    public static bool XEvent = true;

    // Durability is 1 - detectability.Hit with a standard missile reduces the durability.
    // However, stealth and countermeasures can effectively increase that durability.
    // The values are normally between 0 and 1, with higher numbers more durable.VHF stealth normally has no effect.

    public static double VHFScale(double stealth)
    {
      // Map the range [0-1] to [1-0] and back to [0-1].

      // Set the mapping such that [0-0.5, 0.5-1] map to [0.5-1, 1-0.5].

      double temp = 1.0 - stealth;

      // Stealth 0 gives 1, 0.5 gives about 0.67, and 1 gives 0.
      return 2.0 * temp / (temp + 1.0);
    }

    public static Coordinate UpdatePosition(
      Coordinate coor,
      double direction,
      double speed,
      double delta)
    {
      // Update the position of an object, defined by coor, given
      // direction (don't forget the coordinate system of Windows)
      // speed, and delta time (in seconds).

      // Work in units of areas (or nautical miles) wrt ScaleI (Map).

      double distance = speed * delta / 3600.0;
      double dist_x = distance * Math.Sin(direction * Math.PI / 180.0);
      // Y grows downward on screen, so heading 0 (north) moves toward lower Y.
      double dist_y = -distance * Math.Cos(direction * Math.PI / 180.0);

      double xnew = coor.X + dist_x;
      double ynew = coor.Y + dist_y;

      return (Coordinate.Set(xnew, ynew));
    }


    public static double[] XFuelExpended = new double[2];
    public static double[] XFuelRefueled = new double[2];

    static System.Random _random = new System.Random();
  }
}
