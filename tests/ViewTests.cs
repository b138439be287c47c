/*
 * Drives the app through the host session's text commands (tap, double, long, doublelong, drag,
 * pinch, pick, menu, wait, pause, resume) and checks the map view, the info panel and the orders
 * they give in the shipped scenarios. Each test opens its own App in a using block and acts at
 * screen points. These come from OnMap for model positions, from OnInfo for panel points, or from
 * content points through TapInfo. Results are read from the model (Control, Counter, Order), from
 * the views' fields (some private ones by reflection) and from pixels of rendered screens. The
 * three classes share the xUnit collection Host, so their tests run one after another, not in
 * parallel.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

using Android.App;
using MapModel;
using MapView;
using TCode;
using Xunit;


namespace Tests
{
   // Issue 7: TScrollView's touches and limits, through the map (MapDraw) as the program uses it.
   [Collection("Host")]
   public class ScrollViewTests
   {
      // Drags the map sideways so that the flights of the getting-started scenario are in view.
      private static void ShowWest(App app)
      {
         // Moving the finger 300 px to the right brings the content's western part into view;
         // Viper 2 must then be at least 40 px inside either side of the screen.
         app.Run("drag 200 300 500 300");
         var v2=app.OnMap(app.Flight("Viper 2").Coor);
         Assert.InRange(v2.X, 40, App.XWidth-40);
      }

      [Fact]
      public void TapSelectsTheFlightUnderItAndATapOnOpenSeaClearsTheMapsSelection()
      {
         using(App app=new App())
         {
            Counter viper1=app.Flight("Viper 1");
            Counter viper2=app.Flight("Viper 2");
            app.TapInfo(260, 60);		// the panel's next flight: Viper 2, on the ramp (not on the map)
            Assert.Same(viper2, app.Info.SelCounter);
            ShowWest(app);

            // Open sea 200 px south of Viper 1: the map's selection goes, the panel keeps its flight.
            var p=app.OnMap(viper1.Coor);
            app.Run(App.Line("tap", p.X, p.Y+200));
            Assert.Null(app.Draw.SelCounter);
            Assert.Same(viper2, app.Info.SelCounter);

            // A tap right on Viper 1 sets both selections, so a pick on the map also changes the
            // panel's flight.
            app.Run(App.Line("tap", p.X, p.Y));
            Assert.Same(viper1, app.Draw.SelCounter);
            Assert.Same(viper1, app.Info.SelCounter);
         }
      }

      [Fact]
      public void LongPressMoveAndReleaseGivesTheSelectedFlightAnImmediateOrderWhereTheFingerLifts()
      {
         using(App app=new App())
         {
            ShowWest(app);
            Counter viper1=app.Flight("Viper 1");
            // The flight's index in Control, which an order names through Aircraft.
            int index=app.Control.IndexOf(viper1);
            var p=app.OnMap(viper1.Coor);
            // x2 and y2 are whole pixels, 60 right of and 200 below the flight; the expected order
            // position below is computed from these same values.
            float x2=(float)Math.Round(p.X+60), y2=(float)Math.Round(p.Y+200);

            // No tap comes first: the long press itself selects the flight, as checked next.
            app.Run(App.Line("long", p.X, p.Y, x2, y2));

            Assert.Same(viper1, app.Info.SelCounter);
            // Only one order for Viper 1 may remain, so the fly-to takes the place of the
            // scenario's own patrol order rather than joining it.
            Order[] orders=app.Control.Orders.Where(o => o.Aircraft==index).ToArray();
            Assert.Single(orders);
            Assert.Equal(OrderValue.XFlyToOrder, orders[0].Type);
            ForcesDraw draw=app.Draw;
            // Screen pixel to map: adding the view's edge gives the content pixel at the current
            // scale, dividing by Scale gives the scale-1 pixel, and PixelsToMiles the model's
            // unit; for y the map view's Top on the screen comes off first. With Scale 2 and
            // LeftEdge 100, x2 = 400 gives (400+100)/2 = 250 pixels. Checked to three decimals.
            Assert.Equal(draw.PixelsToMiles((x2+draw.LeftEdge)/draw.Scale), orders[0].To.X, 3);
            Assert.Equal(draw.PixelsToMiles((y2-draw.Top+draw.TopEdge)/draw.Scale), orders[0].To.Y, 3);
            // The other flights' orders stay.
            Assert.Equal(2, app.Control.Orders.Count(o => o.Aircraft!=index));
         }
      }

      [Fact]
      public void DoubleTapTurnedLongPressAsksForACommandInsteadOfOrdering()
      {
         using(App app=new App())
         {
            ShowWest(app);
            Counter viper1=app.Flight("Viper 1");
            int index=app.Control.IndexOf(viper1);
            var p=app.OnMap(viper1.Coor);
            // The result of this Said call is dropped; the dialog check below uses the next call,
            // made after the command.
            app.Said();

            // Two taps, the second held and moved by the same offset as in the long-press test;
            // here it must open the command dialog and leave the orders as they were.
            app.Run(App.Line("doublelong", p.X, p.Y, p.X+60, p.Y+200));

            Assert.Contains("dialog: Select a command", app.Said());
            Assert.Equal("Select a command", ((AlertDialog)app.Session.Activity.TopDialog).Title);
            // Assert.Single with a predicate needs exactly one match and returns it.
            Order patrol=Assert.Single(app.Control.Orders, o => o.Aircraft==index);
            Assert.Equal(OrderValue.XPatrolOrder, patrol.Type);	// the scenario's own, kept
         }
      }

      [Fact]
      public void DoubleTapOnAnAirBaseListsItsFlightsAndAPickSelectsOne()
      {
         using(App app=new App())
         {
            ShowWest(app);
            Counter viper2=app.Flight("Viper 2");	// on the ramp of Westfield Air Base
            var p=app.OnMap(viper2.Coor);
            app.Said();

            // A double tap at Viper 2's position, on its base, opens a list of that base's flights
            // instead of zooming.
            app.Run(App.Line("double", p.X, p.Y));

            Assert.Contains("dialog: Select a flight", app.Said());
            AlertDialog dialog=(AlertDialog)app.Session.Activity.TopDialog;
            Assert.Equal("Select a flight", dialog.Title);
            // Only one flight is on this base, and its item carries the unit's name.
            Assert.Single(dialog.Items);
            Assert.Contains(viper2.Unit.Name, dialog.Items[0]);
            Assert.Equal(2, app.Draw.Scale);		// the map has no zoom-in: a double tap does not zoom

            // pick 0 answers the open dialog with its first item; the flight chosen becomes the
            // selection of both the map and the panel.
            app.Run("pick 0");
            Assert.Same(viper2, app.Draw.SelCounter);
            Assert.Same(viper2, app.Info.SelCounter);
         }
      }

      [Fact]
      public void PauseStopsAndResumeRestartsThePeriodicRedraw()
      {
         using(App app=new App())
         {
            // Each phase renders with Screen and then waits 250 ms. The paused phase expects both
            // flags to be false after that, so Screen leaves them cleared, and only a running
            // periodic redraw sets them again within the wait.
            app.Session.Screen();
            System.Threading.Thread.Sleep(250);
            Assert.True(app.Draw.IsInvalidated);
            Assert.True(app.Info.IsInvalidated);

            app.Run("pause");
            app.Session.Screen();
            System.Threading.Thread.Sleep(250);
            Assert.False(app.Draw.IsInvalidated);
            Assert.False(app.Info.IsInvalidated);

            // After resume, the same 250 ms must again be enough for both views to be invalidated.
            app.Run("resume");
            app.Session.Screen();
            System.Threading.Thread.Sleep(250);
            Assert.True(app.Draw.IsInvalidated);
            Assert.True(app.Info.IsInvalidated);
         }
      }

      private static float ContentWidth(TScrollView view)
      {
         // Reads TScrollView's private int field _width by reflection; the test uses it as the
         // content width at scale 1, multiplying it by the scale. A renamed field makes GetField
         // return null and this line throw.
         return (int)typeof(TScrollView).GetField("_width", BindingFlags.NonPublic|BindingFlags.Instance).GetValue(view);
      }

      private static float ContentHeight(TScrollView view)
      {
         // As ContentWidth, for the private _height.
         return (int)typeof(TScrollView).GetField("_height", BindingFlags.NonPublic|BindingFlags.Instance).GetValue(view);
      }

      [Fact]
      public void PinchAndDragKeepScaleAndEdgesWithinTheirLimits()
      {
         using(App app=new App())
         {
            ForcesDraw draw=app.Draw;
            float w=ContentWidth(draw), h=ContentHeight(draw);
            Assert.True(w>0&&h>0);

            // Pinching zooms about the fingers: the content under their middle stays there.
            Assert.Equal(2, draw.Scale);
            // The finger moves 300 px left, so the view scrolls right and the zoom below starts
            // with a left edge above 0.
            app.Run("drag 600 300 300 300");
            // under is the scale-1 content x under screen x 360, the pinch's centre.
            float under=(360+draw.LeftEdge)/draw.Scale;
            // At scale 1.5 that point needs a positive left edge to stay at x 360, so the check
            // below is not masked by the clamp at 0.
            Assert.True(under*1.5f-360>0);
            // The factor multiplies the scale: 2 * 0.75 = 1.5. The edge must become under*1.5 -
            // 360; were LeftEdge 300 before, under = (360+300)/2 = 330 and the new edge 330*1.5 -
            // 360 = 135.
            app.Run("pinch 360 560 0.75");
            Assert.Equal(1.5f, draw.Scale, 3);
            Assert.Equal(under*1.5f-360, draw.LeftEdge, 1);

            // A drag scrolls by the whole way the finger went, the touch slop included.
            // (Toward the side with more room, by half of it.)
            float left=draw.LeftEdge;
            // room is how much farther right the view can still scroll: the content's width at
            // 1.5, less the view's width, less the current edge.
            float room=w*1.5f-draw.Width-left;
            // d is half the larger of room and left, in whole pixels, and must exceed the touch
            // slop for the move to count as a drag.
            float d=(float)Math.Floor(Math.Max(room, left)/2);
            Assert.True(d>TScrollView.XTouchSlop, "room to drag: "+d);
            // A finger move left by d raises LeftEdge by d; in the other branch a move right
            // lowers it by d.
            if(room>=left)
            {
               app.Run(App.Line("drag", 500, 300, 500-d, 300));
               Assert.Equal(left+d, draw.LeftEdge, 2);
            }
            else
            {
               app.Run(App.Line("drag", 200, 300, 200+d, 300));
               Assert.Equal(left-d, draw.LeftEdge, 2);
            }

            // Far out and far in: the scale stops at its limits (0.1 and 2), the edges at 0
            // while the content is smaller than the view.
            app.Run("pinch 360 560 0.01");
            // 1.5 * 0.01 = 0.015 stops at 0.1; at that scale the content is smaller than the view,
            // so both edges are 0.
            Assert.Equal(0.1f, draw.Scale, 4);
            Assert.Equal(0, draw.LeftEdge);
            Assert.Equal(0, draw.TopEdge);
            app.Run("pinch 360 560 100");
            // 0.1 * 100 = 10 stops at 2.
            Assert.Equal(2, draw.Scale, 4);

            // Dragged well past the end and back past the start, the edges stop at the content's
            // far side and at 0.
            for(int i=0; i<4; i++)
               app.Run("drag 700 1000 20 20");
            // Four drags, each 680 px left and 980 px up, reach the far end: each edge stops where
            // the content's far side at scale 2 meets the view's, or at 0 where the content is the
            // smaller.
            Assert.Equal(Math.Max(0, w*2-draw.Width), draw.LeftEdge, 2);
            Assert.Equal(Math.Max(0, h*2-draw.Height), draw.TopEdge, 2);
            for(int i=0; i<4; i++)
               app.Run("drag 20 20 700 1000");
            // The four drags the other way bring both edges back to 0.
            Assert.Equal(0, draw.LeftEdge);
            Assert.Equal(0, draw.TopEdge);
         }
      }
   }

   // Issue 9: the info panel's controls, tapped on the screen, through MainLayout's handlers.
   // Content points (scale 1): picture 0-80, step 240-280, speed 280-320, loads 320-520,
   // game speed 520-600, Load 600-680 (top half), menus 680-1000 (80x40 each).
   [Collection("Host")]
   public class InfoPanelTests
   {
      [Fact]
      public void EachAircraftTypeGetsThePictureRegisteredForIt()
      {
         using(App app=new App())
         {
            Assert.Equal(3, (int)app.Flight("Viper 1").Unit.Base.Picture);		// F-16
            Assert.Equal(19, (int)app.Flight("Fishbed 1").Unit.Base.Picture);	// MiG-21
            Assert.Equal(17, (int)app.Flight("Fresco 1").Unit.Base.Picture);		// MiG-17
         }
      }

      [Fact]
      public void GameSpeedButtonsRunTheGameAtTheirMultipleAndStopIt()
      {
         using(App app=new App())
         {
            double t0=app.Control.Current.Total();
            Stopwatch watch=Stopwatch.StartNew();
            // Besides setting 5X, the tap starts the game; the Info's private _speed field, read
            // by reflection, must hold the multiple.
            app.TapInfo(560, 50);		// 5X
            Assert.True(app.Layout.IsRunning());
            Assert.Equal(5, (int)typeof(Info).GetField("_speed", BindingFlags.NonPublic|BindingFlags.Instance).GetValue(app.Info));
            app.Run("wait 1200");
            app.TapInfo(560, 10);		// Stop
            // The wall time runs from the start to the stop. The game time gained over it, divided
            // by this, must lie between 4 and 6 for 5X: 6.0 gained over 1.25 s gives 4.8.
            double wall=watch.Elapsed.TotalSeconds;
            Assert.False(app.Layout.IsRunning());
            Assert.Equal(0, (int)typeof(Info).GetField("_speed", BindingFlags.NonPublic|BindingFlags.Instance).GetValue(app.Info));
            // t1 is read 100 ms after the stop; the further 300 ms wait must leave it unchanged,
            // so the stop halts the game's time.
            app.Run("wait 100");
            double t1=app.Control.Current.Total();
            Assert.InRange((t1-t0)/wall, 4.0, 6.0);

            app.Run("wait 300");
            Assert.Equal(t1, app.Control.Current.Total());
         }
      }

      [Fact]
      public void PickInTheViewMenuTogglesThatMapLayer()
      {
         using(App app=new App())
         {
            Assert.True(app.Draw.IsMap);
            app.TapInfo(960, 20);		// View
            AlertDialog menu=(AlertDialog)app.Session.Activity.TopDialog;
            Assert.Equal("View", menu.Title);
            // Eleven items, the map layer at index 6 with its state in brackets.
            Assert.Equal(11, menu.Items.Count);
            Assert.Equal("Map (on)", menu.Items[6]);

            int gray=Android.Graphics.Color.Gray.ToArgb();
            // Screen pixel (360, 900) is over open sea: with the map layer on it is not gray, with
            // it off it is plain gray.
            Assert.NotEqual(gray, app.Session.Screen().GetPixel(360, 900));

            // Picking item 6 turns only the map layer off (the range layer stays on) and closes
            // the menu.
            app.Run("pick 6");
            Assert.False(app.Draw.IsMap);
            Assert.True(app.Draw.IsRange);
            Assert.Null(app.Session.Activity.TopDialog);
            Assert.Equal(gray, app.Session.Screen().GetPixel(360, 900));	// no chart under the open sea

            // Reopened, the menu shows the layer's new state.
            app.TapInfo(960, 20);
            menu=(AlertDialog)app.Session.Activity.TopDialog;
            Assert.Equal("Map (off)", menu.Items[6]);
         }
      }

      [Fact]
      public void TapOnALoadMakesItTheFlightsActiveLoadAndAnEmptySlotDoesNothing()
      {
         using(App app=new App())
         {
            Counter viper1=app.Flight("Viper 1");
            Assert.Same(viper1, app.Info.SelCounter);
            // Viper 1 starts selected with two loads, the first active.
            Assert.Equal(2, viper1.CurrentLoad().Count);
            Assert.Equal(0, viper1.Active);

            // The slots named in these comments fit 100-point columns of four 20-point rows in the
            // loads area 320-520. (370, 30) is column 0, row 1, slot 1; (470, 10) below is column
            // 1, row 0, slot 4.
            app.TapInfo(370, 30);		// column 0, row 1
            Assert.Equal(1, viper1.Active);
            Assert.Equal(1, viper1.ActiveTS);

            // The active load's box is framed in yellow, the others in white.
            int yellow=Android.Graphics.Color.Rgb(255, 255, 0).ToArgb();
            Android.Graphics.Bitmap screen=app.Session.Screen();
            // Panel point x 321 lies one inside the loads area, on each box's frame; OnInfo gives
            // the screen point for it.
            var load0=app.OnInfo(321, 10);
            var load1=app.OnInfo(321, 30);
            Assert.Equal(yellow, screen.GetPixel((int)load1.X, (int)load1.Y));
            Assert.Equal(Android.Graphics.Color.White.ToArgb(), screen.GetPixel((int)load0.X, (int)load0.Y));

            // Slot 4 is past Viper 1's two loads, so the active load stays 1.
            app.TapInfo(470, 10);		// column 1, row 0: slot 4, empty
            Assert.Equal(1, viper1.Active);
         }
      }

      [Fact]
      public void SpeedButtonsStepTheFlightsSpeedAndStopAtItsLimits()
      {
         using(App app=new App())
         {
            Counter viper1=app.Flight("Viper 1");
            // Viper 1 starts at cruise speed, and one step up goes to military.
            Assert.Equal(viper1.CruiseSpeed, viper1.Speed);

            app.TapInfo(300, 20);		// +
            Assert.Equal(viper1.MilitarySpeed, viper1.Speed);
            // Three more steps up: the speed ends above military and no higher than maximum.
            for(int i=0; i<3; i++)
               app.TapInfo(300, 20);
            double top=viper1.Speed;
            Assert.True(top>viper1.MilitarySpeed&&top<=viper1.MaximumSpeed, "top speed "+top);

            app.TapInfo(300, 60);		// -
            // One step down from the top goes straight back to military speed, and three more end
            // at the minimum.
            Assert.Equal(viper1.MilitarySpeed, viper1.Speed);
            for(int i=0; i<3; i++)
               app.TapInfo(300, 60);
            Assert.Equal(viper1.MinimumSpeed, viper1.Speed);
         }
      }

      [Fact]
      public void PictureTapTogglesTheFlightBetweenHighAndLow()
      {
         using(App app=new App())
         {
            Counter viper1=app.Flight("Viper 1");
            // Each tap on the picture flips the XLowFlying flag.
            Assert.False(viper1.HasFlag(Counter.XLowFlying));
            app.TapInfo(40, 40);
            Assert.True(viper1.HasFlag(Counter.XLowFlying));
            app.TapInfo(40, 40);
            Assert.False(viper1.HasFlag(Counter.XLowFlying));
         }
      }

      [Fact]
      public void PreviousAndNextStepThroughOwnFlightsOnlyAndWrapAround()
      {
         using(App app=new App())
         {
            Counter viper1=app.Flight("Viper 1");
            Counter viper2=app.Flight("Viper 2");
            Assert.Same(viper1, app.Info.SelCounter);

            app.TapInfo(260, 60);		// >
            Assert.Same(viper2, app.Info.SelCounter);
            Assert.Same(viper2, app.Draw.SelCounter);
            // Selecting through the panel also scrolls the map so that the flight is within the
            // map view.
            var p=app.OnMap(viper2.Coor);
            Assert.InRange(p.X, 0, app.Draw.Width);
            Assert.InRange(p.Y, 0, app.Draw.Height);

            app.TapInfo(260, 60);		// > past the enemy flights, back to the first
            Assert.Same(viper1, app.Info.SelCounter);
            app.TapInfo(260, 20);		// < wraps back
            Assert.Same(viper2, app.Info.SelCounter);
            Assert.Same(viper2, app.Draw.SelCounter);
         }
      }

      [Fact]
      public void LoadButtonStopsTheGameAndOffersTheScenariosToLoad()
      {
         using(App app=new App())
         {
            // After menu 1 the game is running, so the Load button's stop can be seen.
            app.Run("menu 1");
            Assert.True(app.Layout.IsRunning());
            app.TapInfo(640, 20);		// Load
            Assert.False(app.Layout.IsRunning());
            AlertDialog dialog=(AlertDialog)app.Session.Activity.TopDialog;
            Assert.Equal("Select a new scenario", dialog.Title);
            // One item for each entry of MainLayout's ScenarioList, none of them empty.
            Assert.Equal(app.Layout.ScenarioList.Length, dialog.Items.Count);
            Assert.All(dialog.Items, item => Assert.False(string.IsNullOrEmpty(item)));

            app.Said();
            // Item 1 loads a scenario whose title the model and the activity then share; a
            // briefing dialog follows and the game stays stopped.
            app.Run("pick 1");
            Assert.Equal("Flight 1 CT: Air Intercept", app.Control.Title);
            Assert.Equal(app.Control.Title, app.Session.Activity.Title);
            Assert.Contains("dialog: Scenario Briefing", app.Said());
            Assert.Contains("Eagle 1 is airborne", app.Layout.Briefing());
            // The panel's flight is one of the new scenario's counters, not one left from the old
            // scenario.
            Assert.Contains(app.Info.SelCounter, app.Control.Counters);
            Assert.False(app.Layout.IsRunning());
         }
      }

      [Fact]
      public void PinchAndDoubleTapOnThePanelResizeItAndTheMapTakesTheRest()
      {
         using(App app=new App())
         {
            Info info=app.Info;
            // The panel starts at scale 2 and 160 high: 80 content points times the scale.
            Assert.Equal(2, info.Scale);
            Assert.Equal(160, info.Height);

            // 0.3 would take 2 to 0.6; the scale stops at 1, and the panel, 80 high, sits at 1280
            // - 80 = 1200, with the map taking the 1200 above it.
            app.Run("pinch 360 1200 0.3");
            Assert.Equal(1, info.Scale);
            Assert.Equal(80, info.Height);
            Assert.Equal(1200, info.Top);
            Assert.Equal(1200, app.Draw.Height);

            // Zoom-in: a double tap (on the flight text) toggles to the largest scale.
            var p=app.OnInfo(160, 40);
            // From scale 1 a double tap at panel point (160, 40) goes to 2: the panel is 160 high,
            // so its top and the map's height are 1280 - 160 = 1120.
            app.Run(App.Line("double", p.X, p.Y));
            Assert.Equal(2, info.Scale);
            Assert.Equal(1120, info.Top);
            Assert.Equal(1120, app.Draw.Height);

            // ... and back to the smallest.
            p=app.OnInfo(160, 40);
            // The same tap from scale 2 goes back to 1; p is read again because the panel has
            // moved.
            app.Run(App.Line("double", p.X, p.Y));
            Assert.Equal(1, info.Scale);
            Assert.Equal(1200, info.Top);
         }
      }
   }

   // Issue 13: the orders a press on the map gives, and what the Display menu shows, in the
   // shipped scenarios.
   [Collection("Host")]
   public class MapOrderTests
   {
      // Loads the scenario at this place in MainLayout's list, as the Load button does.
      private static void Load(App app, int scenario)
      {
         // Tapping Load and picking the index loads that scenario; CloseDialogs then closes what
         // is left open, the briefing among it, before the test acts on the map.
         app.TapInfo(640, 20);		// Load
         app.Run("pick "+scenario);
         app.CloseDialogs();
      }

      [Theory]
      [InlineData(22, "Hawkeye 1")]	// Scenario03: the E-2's carrier is an air base
      [InlineData(9, "Rhino 1")]		// Flight05: the F/A-18's carrier is a ship
      public void LongPressReleasedOnItsCarrierLandsACarrierFlightThere(int scenario, string name)
      {
         using(App app=new App())
         {
            Load(app, scenario);
            Counter flight=app.Flight(name);
            int index=app.Control.IndexOf(flight);
            var p=app.OnMap(flight.Coor);
            // The screen point of the flight's Base, where its carrier is.
            var home=app.OnMap(flight.Base);

            // Released on that point, the long press must give a single land order to exactly the
            // base.
            app.Run(App.Line("long", p.X, p.Y, home.X, home.Y));

            Order order=Assert.Single(app.Control.Orders, o => o.Aircraft==index);
            Assert.Equal(OrderValue.XLandOrder, order.Type);
            Assert.Equal(flight.Base, order.To);
            // Play is given 1800 and a condition on the flight being in its hangar; the test needs
            // it to return true.
            Assert.True(ModelTests.Play(app.Control, 1800, (t, shots) => flight.HasFlag(Counter.XInHangar)));
         }
      }

      [Fact]
      public void AddGenericGivesTheFlightTheSideAOrderPickedInTheDialog()
      {
         using(App app=new App())
         {
            Load(app, 13);		// Flight09
            // Red's generic order is moved to the head of the list, so a dialog listing every
            // side's orders would show it at pick 0; the patrol order checked below shows the pick
            // came from the flight's own side.
            GenericOrder red=app.Control.Generic.Find(g => g.Side==SideValue.XSideB);
            app.Control.Generic.Remove(red);
            app.Control.Generic.Insert(0, red);		// Red's generic order comes first
            Counter flight=app.Info.SelCounter;
            var p=app.OnMap(flight.Coor);

            // Run takes several lines: a double tap held on the flight with no second point, then
            // item 14 of the command dialog, then item 0 of the next.
            app.Run(App.Line("doublelong", p.X, p.Y), "pick 14", "pick 0");	// Add Generic, CAP Station North

            int index=app.Control.IndexOf(flight);
            Assert.Contains(app.Control.Orders, o => o.Aircraft==index&&o.Type==OrderValue.XPatrolOrder);
         }
      }

      [Fact]
      public void VictoryDialogCountsSAMSiteHitsInTheSurfacePoints()
      {
         using(App app=new App())
         {
            // Flight03_CT: Weasel 1 fires its HARMs at the SA-6, which shoots back; about one
            // try in two scores a hit.
            for(int i=0; i<12&&app.Control.Points(SideValue.XSideB, 3)==0; i++)
            {
               // Each try reloads the scenario, sends Weasel 1 by long press to the SA-6 site and
               // plays until side B's Points for 3 is above 0; at most 12 tries are made.
               Load(app, 5);
               var p=app.OnMap(app.Flight("Weasel 1").Coor);
               var q=app.OnMap(app.Control.SMSites.Find(s => s.Name=="SA-6 Battery Gainful").Coor);
               app.Run(App.Line("long", p.X, p.Y, q.X, q.Y));
               ModelTests.Play(app.Control, 1800, (t, shots) => app.Control.Points(SideValue.XSideB, 3)>0);
            }
            Control control=app.Control;
            Assert.True(control.Points(SideValue.XSideB, 3)>control.PointsN(SideValue.XSideB, 3));

            app.TapInfo(880, 20);		// Status
            app.Said();
            app.Run("pick 2");		// Victory
            // The Victory dialog's text is read with Said after the pick.
            string said=app.Said();
            foreach(SideValue side in new[] { SideValue.XSideA, SideValue.XSideB })
            {
               int surface=control.Points(side, 2)+control.Points(side, 3)+control.PointsN(side, 2)+control.PointsN(side, 3);
               // The total the dialog must show is Points plus PointsN for 2 and 3; the "\n" after
               // it keeps, say, 12 from matching inside 123.
               Assert.Contains("Surface Points: "+surface+"\n", said);
            }
         }
      }

      [Theory]
      [InlineData(21, true)]		// Scenario02: the own M163 site
      [InlineData(20, false)]		// Scenario01: an enemy S-60 site, under fog and not spotted
      public void AAASiteNamesShowTheNamesOfTheSitesTheSideMaySee(int scenario, bool shown)
      {
         using(App app=new App())
         {
            Load(app, scenario);
            AAASite site=app.Control.AAASites[0];
            var p=app.OnMap(site.Coor);
            // Up to five drags of 300 px left bring the site to at most XWidth-100, so the 100 px
            // strip to its right is on the screen; p is read again after each drag.
            for(int i=0; i<5&&p.X>App.XWidth-100; i++, p=app.OnMap(site.Coor))
               app.Run("drag 600 400 300 400");
            Assert.InRange(p.X, 0, App.XWidth-100);
            // At least 30 px down as well, since the count looks up to 30 rows above the site.
            Assert.InRange(p.Y, 30, app.Draw.Height);
            int yellow=Android.Graphics.Color.Rgb(255, 255, 0).ToArgb();
            // Yellow pixels of the name, drawn right of the site.
            Func<int> names=() =>
            {
               Android.Graphics.Bitmap screen=app.Session.Screen();
               int count=0;
               // The box counted: 31 rows from 30 above the site down to its row, and 100 columns
               // from the site rightward.
               for(int y=(int)p.Y-30; y<=p.Y; y++)
                  for(int x=(int)p.X; x<p.X+100; x++)
                     if(screen.GetPixel(x, y)==yellow)
                        count++;
               return count;
            };
            // More than 20 yellow pixels counts as a name drawn.
            Assert.Equal(shown, names()>20);		// the names are on from the start

            app.TapInfo(720, 60);		// Display
            // Display item 9 toggles the AAA site names; they start on, so this turns them off and
            // no yellow pixel may stay.
            app.Run("pick 9");

            Assert.False(app.Draw.HasNameFlag(ForcesDraw.XAAASiteNames));
            Assert.Equal(0, names());
         }
      }

      [Fact]
      public void EnvelopesOutlineTheAAAOfACommandNodeAsTheRingsDo()
      {
         using(App app=new App())
         {
            Load(app, 11);		// Flight07
            CommandNode node=app.Control.CommandNodes.Find(n => n.Name=="Westfield Control and Reporting Centre");
            // Gives the node an S-60 as its AAA weapon, so there is an AAA range to draw around
            // it.
            node.AAAWeapon=Ordnance.ToOrdnance("S-60", Scenario.Ordnances);
            var p=app.OnMap(node.Coor);
            int gray=Android.Graphics.Color.Rgb(64, 64, 64).ToArgb();
            // The AAA pen's pixels about the node, once the envelopes have been rebuilt.
            Func<int> aaa=() =>
            {
               Android.Graphics.Bitmap screen=null;
               // Six renders; only the last one's pixels are counted.
               for(int i=0; i<6; i++)
                  screen=app.Session.Screen();
               int count=0;
               // A 41 by 41 pixel box centred on the node.
               for(int y=(int)p.Y-20; y<=p.Y+20; y++)
                  for(int x=(int)p.X-20; x<=p.X+20; x++)
                     if(screen.GetPixel(x, y)==gray)
                        count++;
               return count;
            };
            Assert.True(app.Draw.IsEnvelopes);
            // The count is taken with envelopes on; with them off, the rings must give exactly as
            // many pixels, and more than 20.
            int envelope=aaa();
            app.Draw.IsEnvelopes=false;
            Assert.Equal(aaa(), envelope);
            Assert.True(envelope>20, "AAA outline: "+envelope+" pixels");
         }
      }
   }
}
