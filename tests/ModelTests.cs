using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using MapModel;
using Xunit;


namespace Tests
{
   // The model keeps its weapon and aircraft lists and its random generator in statics: its tests
   // run one after another, and apart from the other tests.
   [CollectionDefinition("Model", DisableParallelization=true)]
   public class ModelCollection
   {
   }

   /// <summary>
   /// The model's rules through its own entry points, as MainLayout uses them, on the app's
   /// assets (copied to Assets/ next to the test assembly). Where a test needs a flight at a
   /// particular spot, it moves a flight of a shipped scenario there, as a timed arrival does.
   /// </summary>
   [Collection("Model")]
   public class ModelTests
   {
      // MainLayout._scenario_list.
      public static readonly TheoryData<string> XScenarios = new TheoryData<string>
      {
         "!Started.scn", "Flight01_CT.scn", "Flight01_XT.scn", "Flight02_CT.scn",
         "Flight02_XT.scn", "Flight03_CT.scn", "Flight03_XT.scn", "Flight04_CT.scn",
         "Flight04_XT.scn", "Flight05.scn", "Flight06.scn", "Flight07.scn",
         "Flight08.scn", "Flight09.scn", "Flight10m.scn", "Flight11.scn",
         "Flight12.scn", "Flight13m.scn", "Flight14_CT.scn", "Flight14_XT.scn",
         "Scenario01.scn", "Scenario02.scn", "Scenario03.scn", "Scenario04.scn",
         "Scenario05.scn", "Scenario06.scn", "Scenario07.scn", "Scenario08.scn",
         "Scenario09.scn"
      };

      // Seconds of game time per step.
      private const double XDelta = 0.5;

      [Theory]
      [MemberData(nameof(XScenarios))]
      public void ScenarioLoadsAndPlaysTenMinutes(string name)
      {
         Control control = Load(name);
         Assert.NotEmpty(control.Counters);
         // MapDraw draws a label only in one of its fonts.
         Assert.All(control.Location, label => Assert.InRange(label.Size, 0, MapLabel.XNumMapLabelSize - 1));
         double start = control.Current.Total();

         Assert.True(Play(control, 600), name + " ended early");
         Assert.Equal(600, control.Current.Total() - start, 3);
      }

      // Each scenario holds other kinds of records, and after some minutes shots, orders of the
      // computer side and downed crews too.
      [Theory]
      [MemberData(nameof(XScenarios))]
      public void SavedBattleReadsBackTheSame(string name)
      {
         Control control = Load(name);
         Play(control, 300);
         string saved = Write(control);

         Control read = new Control(AssetsFileRead);
         read.SetAreaName("Main.dat");
         Assert.True(read.Read(new StringReader(saved)));
         Assert.Equal(saved, Write(read));
      }

      // Flight07's SAM sites answer to its command nodes; a resumed battle, read as MainLayout
      // reads it, keeps them under command from its first steps.
      [Fact]
      public void ResumedBattleKeepsItsSitesUnderCommand()
      {
         Control control = Load("Flight07.scn");
         Control read = new Control(AssetsFileRead);
         read.SetAreaName("Main.dat");
         Assert.True(read.Read(new StringReader(Write(control))));

         Play(read, 2 * XDelta);
         Assert.All(read.SMSites, sm_site => Assert.Equal(100, sm_site.Command));
      }

      [Fact]
      public void NextScenarioLoadedReplacesTheMapOfTheLast()
      {
         // As MainLayout's Load does, into the same Control; both use Map/Main.map.
         Control control = Load("!Started.scn");
         var counts = (control.Location.Count, control.Elevation.Count, control.Forest.Count,
                       control.Urban.Count, control.Roads.Count);
         using (TextReader istr = AssetsFileRead("Flight01_CT.scn"))
         {
            Assert.True(control.New(istr));
         }
         Assert.Equal(counts, (control.Location.Count, control.Elevation.Count, control.Forest.Count,
                               control.Urban.Count, control.Roads.Count));
      }

      // A tap on the map snaps to the nearest flight, air base or missile site within the hot
      // radius (MapDraw.OnSingleUp). Scenario09: Weasel 1, searched before the named one, flies
      // 5 nm east of it, and the tap falls 2 nm east of it.
      [Theory]
      [InlineData(IndexValue.XAirIndex, "Sentry 1")]
      [InlineData(IndexValue.XAirBaseIndex, "Northgate Air Base")]
      [InlineData(IndexValue.XSMSiteIndex, "Patriot Battery Westfield")]
      public void TapSnapsToTheNearestFlightBaseOrSite(IndexValue index, string name)
      {
         Control control = Load("Scenario09.scn");
         Coordinate at = index == IndexValue.XAirIndex ? Flight(control, name).Coor
                       : index == IndexValue.XAirBaseIndex ? control.AirBases.Find(item => item.Name == name).Coor
                       : control.SMSites.Find(item => item.Name == name).Coor;
         Flight(control, "Weasel 1").Coor = new Coordinate(at.X + 5, at.Y);
         Coordinate tap = new Coordinate(at.X + 2, at.Y);

         Assert.True(control.Quantum(ref tap, 5));
         Assert.Equal(at, tap);
      }

      [Fact]
      public void FlightFliesToThePointOfItsFlyToOrderAndBurnsFuel()
      {
         // Getting Started: Viper 1 patrols at (100,150), 480 knots, far from the Red flights.
         Control control = Load("!Started.scn");
         Counter viper = Flight(control, "Viper 1");
         double fuel = viper.Fuel;
         // Fuel burns in proportion to the range used: Aircraft.dat fuel per TopRange.
         double burn = viper.Unit.Base.Fuel * 60 / viper.TopRange();
         Coordinate to = new Coordinate(viper.Coor.X, viper.Coor.Y - 60);
         Order(control, viper, OrderValue.XFlyToOrder, to);

         double time = 0;
         Assert.True(Play(control, 600, (t, shots) => { time = t; return !control.HasOrder(viper); }));

         Assert.Equal(60 * 3600 / viper.Speed, time, XDelta);
         Assert.Equal(to, viper.Coor);
         // Within the burn of one step: the arrival step burns for a full step.
         Assert.Equal(fuel - burn, viper.Fuel, burn * viper.Speed * XDelta / 3600 / 60);
      }

      [Fact]
      public void FlightFliesItsPatrolLegBackAndForth()
      {
         // Getting Started: Viper 1 is on patrol east of Westfield.
         Control control = Load("!Started.scn");
         Counter viper = Flight(control, "Viper 1");
         Order patrol = control.Orders.First.Value;
         Assert.Equal(OrderValue.XPatrolOrder, patrol.Type);
         Assert.Equal(control.IndexOf(viper), patrol.Aircraft);
         Coordinate from = patrol.From;
         Coordinate to = patrol.To;

         // Out to the far end (300 s), back to the near end and out again.
         int legs = 0;
         Coordinate end = to;
         Assert.True(Play(control, 1000, (t, shots) =>
         {
            if (viper.Coor == end)
            {
               ++legs;
               end = (end == to) ? from : to;
            }
            return legs == 3;
         }));
         Assert.True(control.HasPatrolOrder(viper));
      }

      [Fact]
      public void AttackOrderDamagesItsTarget()
      {
         Control control = Load("!Started.scn");
         Counter viper = Striker(control);
         Target works = Target(control, "Redhaven Steel Works");
         int fired = 0;

         // Each pass drops one GBU-12 an aircraft, and a hit takes about 1 % off the works: the
         // order is given again while bombs are left and the works stand undamaged.
         Assert.True(Play(control, 600, (t, shots) =>
         {
            foreach (Shot shot in shots)
            {
               Assert.Equal(control.IndexOf(works), shot.Target);
               Assert.Equal(IndexValue.XGroundIndex, shot.TargetIndex);
               Assert.Equal("GBU-12", shot.Weapon.Notation);
               // Laser guidance counts as none: the shallow profile keeps its full hit probability.
               Assert.Equal(ProfileValue.XShallowAttack, shot.Profile);
               fired += shot.Number;
            }
            if (!control.HasOrder(viper) && viper.Count[2] > 0 && works.Status == 100)
            {
               Order(control, viper, OrderValue.XAttackOrder, works.Coor, target: 0);
            }
            return works.Status < 100;
         }), "the works are undamaged after " + fired + " bombs");
         Assert.Equal(4 - fired, viper.Count[2]);
      }

      [Fact]
      public void FlightTurnsWinchesterWhenItsLastWeaponIsSpent()
      {
         Control control = Load("!Started.scn");
         Counter viper = Striker(control);
         Target works = Target(control, "Redhaven Steel Works");
         // Its missiles spent; the GBU-12s go in two passes; the drop tanks are no weapons.
         viper.Count[0] = viper.Count[1] = 0;

         for (int pass = 1; pass <= 2; ++pass)
         {
            Order(control, viper, OrderValue.XAttackOrder, works.Coor, target: 0);
            Assert.True(Play(control, 600, (t, shots) => !control.HasOrder(viper)));
            Play(control, 2 * XDelta);
            Assert.Equal(4 - 2 * pass, viper.Count[2]);
            Assert.Equal(pass == 2, viper.HasFlag(Counter.XWinchester));
         }
         Assert.Equal(4, viper.Count[3]);
      }

      // Home is its base, or the nearest base it could land at when it has none.
      [Theory]
      [InlineData(false)]
      [InlineData(true)]
      public void FlightTurnsBingoWhenItsRangeNoLongerReachesHome(bool homeless)
      {
         // Viper 1, 40 nm east of Westfield with fuel for 70 nm, flies further east.
         Control control = Load("!Started.scn");
         Counter viper = Flight(control, "Viper 1");
         Coordinate home = control.AirBases.Find(air_base => air_base.Name == "Westfield Air Base").Coor;
         if (homeless)
         {
            viper.Base = Coordinate.Invalid;
         }
         viper.Fuel = 70 * viper.Unit.Base.Fuel / viper.TopRange();
         Order(control, viper, OrderValue.XFlyToOrder, new Coordinate(viper.Coor.X + 100, viper.Coor.Y));

         double short_of_home = -1;
         Assert.True(Play(control, 600, (t, shots) =>
         {
            if (short_of_home < 0 && viper.Range() <= Coordinate.Range(viper.Coor, home))
            {
               short_of_home = t;
            }
            if (viper.HasFlag(Counter.XBingo))
            {
               // At the step its range falls short, or the next.
               Assert.InRange(t - short_of_home, 0, XDelta);
               return true;
            }
            return false;
         }));
      }

      [Fact]
      public void FlightOutOfFuelCrashesAndItsCrewComesDown()
      {
         // Viper 1 with fuel for 10 nm flies on; search and rescue is on (New sets options 7).
         Control control = Load("!Started.scn");
         Counter viper = Flight(control, "Viper 1");
         viper.Fuel = 10 * viper.Unit.Base.Fuel / viper.TopRange();
         double x = viper.Coor.X;
         Order(control, viper, OrderValue.XFlyToOrder, new Coordinate(x + 100, viper.Coor.Y));

         Assert.True(Play(control, 120, (t, shots) => viper.HasFlag(Counter.XCrashed)));
         Assert.Equal(x + 10, viper.Coor.X, 0.1);
         Assert.False(control.HasOrder(viper));
         Play(control, XDelta);
         Target crew = control.Targets.Find(target => target.Asset == AssetValue.XCrewAsset);
         Assert.Equal(SideValue.XSideA, crew.Side);
         Assert.Equal(viper.Coor, crew.Coor);
      }

      // Of its AIM-9X (11.5 nm) and AIM-120C (46 nm), a fighter fires the shortest-range missile
      // that reaches.
      [Theory]
      [InlineData(8, "AIM-9X")]
      [InlineData(30, "AIM-120C")]
      public void FlightFiresItsShortestRangeMissileThatReaches(double range, string weapon)
      {
         // Getting Started: Fishbed 1 ahead of Viper 1 on its patrol; Viper 1 fires by itself, as
         // MainLayout's AllAutoFire sets it.
         Control control = Load("!Started.scn");
         Counter viper = Flight(control, "Viper 1");
         Counter fishbed = Flight(control, "Fishbed 1");
         fishbed.Coor = new Coordinate(viper.Coor.X, viper.Coor.Y - range);
         viper.AddAuto(Counter.XAutoFire);

         Shot fired = null;
         Assert.True(Play(control, 60, (t, shots) =>
         {
            fired = shots.Find(shot => shot.ShooterIndex == IndexValue.XAirIndex &&
                                       shot.Shooter == control.IndexOf(viper));
            return fired != null;
         }));
         Assert.Equal(weapon, fired.Weapon.Notation);
      }

      [Fact]
      public void DroneOutOfFuelCrashesAndLeavesTheOtherDroneCounted()
      {
         // Flight 11: Beast 1, an MQ-170, is airborne; Reaper 1, an MQ-9B, takes off. Beast 1 then
         // flies on with fuel for 10 nm.
         Control control = Load("Flight11.scn");
         Counter beast = Flight(control, "Beast 1");
         Counter reaper = Flight(control, "Reaper 1");
         Order(control, reaper, OrderValue.XFlyToOrder, new Coordinate(reaper.Coor.X, reaper.Coor.Y - 50));
         Assert.True(Play(control, 600, (t, shots) => control.AirborneUAV(SideValue.XSideA) == 2));
         beast.Fuel = 10 * beast.Unit.Base.Fuel / beast.TopRange();
         Order(control, beast, OrderValue.XFlyToOrder, new Coordinate(beast.Coor.X + 100, beast.Coor.Y));

         Assert.True(Play(control, 300, (t, shots) => beast.HasFlag(Counter.XCrashed)));
         Assert.Equal(1, control.AirborneUAV(SideValue.XSideA));
      }

      // The guns of an AAA site and those of an air base; at cruise altitude they reach only
      // copters and aircraft with a low ceiling.
      [Theory]
      [InlineData(IndexValue.XAAASiteIndex, true)]
      [InlineData(IndexValue.XAirBaseIndex, true)]
      [InlineData(IndexValue.XAAASiteIndex, false)]
      public void GunsFireAtAnEnemyFlightInRange(IndexValue index, bool low)
      {
         // Flight 2 XT: Eagle 1 crosses the ZSU-23-4 at (242,122) by the 7th Armored Brigade, or
         // Redstone Air Base with its ZSU-23-4.
         Control control = Load("Flight02_XT.scn");
         Counter eagle = Flight(control, "Eagle 1");
         AAASite aaa = control.AAASites[0];
         AirBase redstone = control.AirBases.Find(air_base => air_base.Name == "Redstone Air Base");
         bool is_site = index == IndexValue.XAAASiteIndex;
         Coordinate at = is_site ? aaa.Coor : redstone.Coor;
         eagle.Coor = new Coordinate(at.X - 6, at.Y);
         if (low)
         {
            Order(control, eagle, OrderValue.XFlyLowOrder, eagle.Coor);
         }
         Order(control, eagle, OrderValue.XFlyToOrder, new Coordinate(at.X + 6, at.Y), immediate: !low);

         Assert.Equal(low, Play(control, 120, (t, shots) =>
            FiresInRange(control, shots, index, is_site ? 0 : control.IndexOf(redstone), at,
                         is_site ? aaa.Range() : redstone.AAARange(), eagle)));
      }

      // An enemy site of the computer's side, and an own one that fires by itself (auto 1).
      [Theory]
      [InlineData("Flight03_CT.scn", "SA-6 Battery Gainful", "Weasel 1", -25, 0)]
      [InlineData("Flight07.scn", "Patriot Battery Westfield", "Flanker 1", 0, -60)]
      public void MissileSiteFiresAtAnEnemyFlightInRange(string name, string site, string flight,
                                                         double x, double y)
      {
         // The flight crosses the site from (x,y) off it.
         Control control = Load(name);
         SMSite sam = control.SMSites.Find(item => item.Name == site);
         Counter counter = Flight(control, flight);
         counter.Coor = new Coordinate(sam.Coor.X + x, sam.Coor.Y + y);
         Order(control, counter, OrderValue.XFlyToOrder, new Coordinate(sam.Coor.X - x, sam.Coor.Y - y));

         // The missile meets the flight within its range.
         Ordnance weapon = sam.Weapon;
         Assert.True(Play(control, 300, (t, shots) =>
            FiresInRange(control, shots, IndexValue.XSMSiteIndex, control.IndexOf(sam), sam.Coor,
                         weapon.MaxRange * (1 + counter.Speed / weapon.Speed), counter)));
      }

      // Flight04 CT: Raptor 1 (F-22s, short of fuel) intercepts Shell 1, the KC-135, as a long
      // press on the tanker orders.
      [Fact]
      public void InterceptOnAFriendlyTankerRefuelsTheFlight()
      {
         Control control = Load("Flight04_CT.scn");
         Counter raptor = Flight(control, "Raptor 1");
         Counter tanker = Flight(control, "Shell 1");
         Order(control, raptor, OrderValue.XInterceptOrder, tanker.Coor, default, control.IndexOf(tanker));

         Assert.True(Play(control, 1800, (t, shots) => raptor.Fuel == raptor.MaximumFuel()));
      }

      // Scenario09: Shell 1, a KC-135, takes boom receivers (the F-15E) and probe receivers (the
      // F/A-18E/F); the C-130 takes no fuel in the air.
      [Fact]
      public void KC135RefuelsBoomAndProbeReceivers()
      {
         Control control = Load("Scenario09.scn");
         Counter tanker = Flight(control, "Shell 1");
         Assert.True(control.CanRefuel(Flight(control, "Strike 1"), tanker));
         Assert.True(control.CanRefuel(Flight(control, "Rhino 1"), tanker));
         Assert.False(control.CanRefuel(Flight(control, "Herky 1"), tanker));
      }

      [Fact]
      public void TimedArrivalEntersTheMapWhenItsTimeComes()
      {
         // Flight 9 starts at 13:00; Eagle 3 arrives at (0,100) at 13:20, Buff 1 at 13:40.
         Control control = Load("Flight09.scn");
         Counter eagle = Flight(control, "Eagle 3");
         Counter buff = Flight(control, "Buff 1");

         Play(control, 1200);
         Assert.True(eagle.HasFlag(Counter.XOffMap));
         Play(control, XDelta);
         Assert.False(eagle.HasFlag(Counter.XOffMap));
         Assert.Equal(new Coordinate(0, 100), eagle.Coor);
         Assert.True(buff.HasFlag(Counter.XOffMap));
      }

      [Fact]
      public void GenericOrderGivesEachFlightItsOwnCopyOfTheRoute()
      {
         // Flight09: CAP Station North is a patrol leg, then a land leg at the flight's own base.
         Control control = Load("Flight09.scn");
         GenericOrder cap = control.Generic.Find(generic => generic.Name == "CAP Station North");
         Counter viper = Flight(control, "Viper 1"), eagle = Flight(control, "Eagle 3");
         var first = new List<Order>();
         var second = new List<Order>();
         control.AddGeneric(cap, viper, first);
         control.AddGeneric(cap, eagle, second);

         Assert.All(first, order => Assert.Equal(control.IndexOf(viper), order.Aircraft));
         Assert.All(second, order => Assert.Equal(control.IndexOf(eagle), order.Aircraft));
         Assert.Equal(new Coordinate(-1, -1), cap.Orders[1].To);
      }

      [Fact]
      public void TakeoffTimeOfAHoldingFlightLeavesTheClockAlone()
      {
         Control control = Load("!Started.scn");
         Counter viper = Flight(control, "Viper 2");
         control.AddOrder(new Order(OrderValue.XHoldOrder, viper.Coor.X, viper.Coor.Y, 0.0, 0,
                                    control.IndexOf(viper), -1, 600.0, 0, ProfileValue.XDefaultAttack),
                          true, true);
         double now = control.Current.Total();

         Assert.Equal(now + 600, control.TakeoffTime(viper).Total(), 3);
         Assert.Equal(now, control.Current.Total());
      }

      //
      // Helpers
      //

      private static Counter Flight(Control control, string name)
      {
         return control.Counters.Find(counter => counter.Name == name);
      }

      private static Target Target(Control control, string name)
      {
         return control.Targets.Find(target => target.Name == name);
      }

      // Getting Started: Viper 2 (two F-16s, each with two AIM-9X, two AIM-120C, two GBU-12 and two
      // drop tanks) waits at Westfield; it is put 10 nm west of the undefended steel works at
      // Redhaven, as if it had crossed the Strait.
      private static Counter Striker(Control control)
      {
         Counter viper = Flight(control, "Viper 2");
         Target works = Target(control, "Redhaven Steel Works");
         viper.Coor = new Coordinate(works.Coor.X - 10, works.Coor.Y);
         return viper;
      }

      // Whether shots hold one by the site of kind index and number site at the counter; each
      // such shot must find the counter within range of at.
      private static bool FiresInRange(Control control, List<Shot> shots, IndexValue index, int site,
                                       Coordinate at, double range, Counter counter)
      {
         bool fires = false;
         foreach (Shot shot in shots)
         {
            if (shot.ShooterIndex == index && shot.Target == control.IndexOf(counter))
            {
               Assert.Equal(site, shot.Shooter);
               Assert.InRange(Coordinate.Range(at, counter.Coor), 0, range);
               fires = true;
            }
         }
         return fires;
      }

      // An order for the counter as MainLayout's Make...Order gives it (from only for a patrol).
      private static void Order(Control control, Counter counter, OrderValue type, Coordinate to,
                                Coordinate from = default, int target = -1, bool immediate = true)
      {
         var order = new Order(type, to.X, to.Y, from.X, from.Y, control.IndexOf(counter), target,
                               0.0, 0, ProfileValue.XDefaultAttack);
         control.AddOrder(order, immediate, true);
      }

      // MainLayout.AssetsFileRead on the test's copy of the assets.
      private static StreamReader AssetsFileRead(string file_name)
      {
         string path = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", file_name);
         if (!File.Exists(path))
         {
            return null;
         }
         return new StreamReader(path, Encoding.Latin1);
      }

      // Loads a scenario as MainLayout.LoadFile does: side B is the computer's, behind fog of war.
      private static Control Load(string name)
      {
         Control control = new Control(AssetsFileRead);
         control.SetAreaName("Main.dat");
         using (TextReader istr = AssetsFileRead(name))
         {
            Assert.True(control.New(istr), name + " does not load");
         }
         control.SetFOW(SideValue.XSideB, true);
         control.SetAI(SideValue.XSideB, true);
         return control;
      }

      // Plays seconds of game time as MainLayout.EngineIteration does. With until, it stops as
      // soon as until(time played, shots fired in the step) holds and says whether it did. False
      // when the scenario ends first.
      internal static bool Play(Control control, double seconds, Func<double, List<Shot>, bool> until = null)
      {
         var crashed = new List<Crashed>();
         var hits = new List<Shot>();
         var shots = new List<Shot>();
         var cyberattacks = new List<PTarget>();
         for (double t = 0; t < seconds - 1e-9; t += XDelta)
         {
            crashed.Clear();
            hits.Clear();
            shots.Clear();
            cyberattacks.Clear();
            string message = "";
            if (!control.Iteration(XDelta, crashed, hits, shots, cyberattacks, ref message))
            {
               return false;
            }
            if (until != null && until(t + XDelta, shots))
            {
               return true;
            }
         }
         return until == null;
      }

      // Control.Write into a string, with the '.' decimals of MainLayout.USStreamWriter.
      private static string Write(Control control)
      {
         var ostr = new StringWriter(CultureInfo.InvariantCulture);
         Assert.True(control.Write(ostr));
         return ostr.ToString();
      }
   }
}
