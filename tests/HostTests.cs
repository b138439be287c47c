using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

using Host;
using MapModel;
using MapView;
using ModernAirPower;
using Xunit;


namespace Tests
{
   // The host's stand-in keeps its output, data folder and UI thread in statics: one session at
   // a time, and apart from the other tests.
   [CollectionDefinition("Host", DisableParallelization=true)]
   public class HostCollection
   {
   }

   // The program as the host runs it, on a fresh data folder of its own: the session, and the
   // objects the activity's content holds (MainLayout, its map and info panel, its Control).
   internal sealed class App: IDisposable
   {
      public const int XWidth=720;
      public const int XHeight=1280;

      public readonly string Data;
      public readonly StringWriter Out=new StringWriter();
      public readonly Session Session;

      private readonly bool _own_data;
      private int _read;

      public App(string data=null, bool close_dialogs=true)
      {
         _own_data=data==null;
         Data=data??System.IO.Path.Combine(System.IO.Path.GetTempPath(), "t2-"+Guid.NewGuid().ToString("N"));
         Directory.CreateDirectory(Data);
         Session=new Session(Out, XWidth, XHeight, Data, typeof(MainProgram).Assembly);
         Session.Start();
         if(close_dialogs)
            CloseDialogs();
      }

      public MainLayout Layout { get { return (MainLayout)Session.Activity.ContentView; } }
      public ForcesDraw Draw { get { return (ForcesDraw)Layout.GetChildAt(0); } }
      public Info Info { get { return (Info)Layout.GetChildAt(1); } }

      // MainLayout keeps the model private and hands it to no one but its views.
      public Control Control
      {
         get { return (Control)typeof(MainLayout).GetField("_control", BindingFlags.NonPublic|BindingFlags.Instance).GetValue(Layout); }
      }

      public Counter Flight(string name)
      {
         foreach(Counter counter in Control.Counters)
            if(counter.Desc()==name)
               return counter;
         throw new ArgumentException("no flight "+name);
      }

      // Runs host command lines; a line the host cannot run fails the test.
      public void Run(params string[] lines)
      {
         foreach(string line in lines)
         {
            int before=Out.ToString().Length;
            Session.Run(line);
            Assert.DoesNotContain("host: ", Out.ToString().Substring(before));
         }
      }

      // What the program printed since the last call.
      public string Said()
      {
         string all=Out.ToString();
         string said=all.Substring(_read);
         _read=all.Length;
         return said;
      }

      public void CloseDialogs()
      {
         while(Session.Activity.TopDialog!=null)
            Session.Run("back");
      }

      // Screen pixel of a map point (the map view is at the top of the screen).
      public (float X, float Y) OnMap(Coordinate coor)
      {
         ForcesDraw draw=Draw;
         return (draw.MilesToPixels(coor.X)*draw.Scale-draw.LeftEdge+draw.Left,
                           draw.MilesToPixels(coor.Y)*draw.Scale-draw.TopEdge+draw.Top);
      }

      // Screen pixel of an info panel content point.
      public (float X, float Y) OnInfo(float x, float y)
      {
         Info info=Info;
         return (x*info.Scale-info.LeftEdge+info.Left, y*info.Scale-info.TopEdge+info.Top);
      }

      // Taps the info panel's content point (x,y), first dragging the panel sideways until the
      // point is in view, as a user would.
      public void TapInfo(float x, float y)
      {
         for(int i=0; i<10; i++)
         {
            var p=OnInfo(x, y);
            if(p.X>=20&&p.X<XWidth-20)
               break;
            float mid=XWidth/2f;
            float row=Info.Top+Info.Height/2f;
            float shift=Math.Max(-300, Math.Min(300, mid-p.X));
            Run(Line("drag", mid, row, mid+shift, row));
         }
         var q=OnInfo(x, y);
         Assert.InRange(q.X, 0, XWidth-1);
         Run(Line("tap", q.X, q.Y));
      }

      public static string Line(string command, params float[] values)
      {
         string line=command;
         foreach(float v in values)
            line+=" "+v.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
         return line;
      }

      public void Quit()
      {
         if(!Session.IsQuit)
            Session.Run("quit");
      }

      public void Dispose()
      {
         Quit();
         if(_own_data)
         {
            try { Directory.Delete(Data, true); } catch {}
         }
      }
   }

   // Issue 10: the program starts under the host, and its battle lives on from one start to the next.
   [Collection("Host")]
   public class HostTests
   {
      [Fact]
      public void FirstRunLoadsGettingStartedShowsItsDialogsDrawsAndRuns()
      {
         using(App app=new App(close_dialogs: false))
         {
            string said=app.Said();
            Assert.Contains("dialog: Scenario Briefing", said);
            Assert.Contains("Viper 2 waits on the ramp with bombs.", said);
            Assert.Contains("dialog: Getting Started", said);
            Assert.Contains("web: file:///android_asset/Hlp/started.html", said);
            Assert.DoesNotContain("(not found)", said);
            Assert.Equal("Getting Started: Defend Westfield", app.Session.Activity.Title);
            Assert.Equal(new[] { "Viper 1", "Viper 2", "Fishbed 1", "Fresco 1" }, app.Control.Counters.ConvertAll(c => c.Desc()));
            app.CloseDialogs();

            // The shot is the screen: the map with the selected flight, the info panel under it.
            string png=System.IO.Path.Combine(app.Data, "first.png");
            app.Run("shot "+png);
            Android.Graphics.Bitmap shot=Android.Graphics.BitmapFactory.DecodeFile(png);
            Assert.Equal(App.XWidth, shot.Width);
            Assert.Equal(App.XHeight, shot.Height);
            Android.Graphics.Bitmap screen=app.Session.Screen();
            for(int y=0; y<App.XHeight; y+=37)
               for(int x=0; x<App.XWidth; x+=29)
                  Assert.Equal(screen.GetPixel(x, y), shot.GetPixel(x, y));
            Assert.Equal(1120, app.Info.Top);
            Assert.Equal(new Android.Graphics.Color(32, 32, 32).ToArgb(), shot.GetPixel(460, 1124));	// the panel's background by the flight text
            Counter viper=app.Flight("Viper 1");
            Assert.Same(viper, app.Info.SelCounter);
            var at=app.OnMap(viper.Coor);
            int marks=0;
            int blank=shot.GetPixel(360, 900);
            for(int y=(int)at.Y-20; y<=at.Y+20; y++)
               for(int x=Math.Max(0, (int)at.X-20); x<=at.X+20; x++)
                  if(shot.GetPixel(x, y)!=blank)
                     marks++;
            Assert.True(marks>20, "the flight's marks are drawn ("+marks+" pixels)");

            // Run: the clock goes and the flights fly.
            Assert.False(app.Layout.IsRunning());
            double time=app.Control.Current.Total();
            var from=new Dictionary<string, Coordinate>();
            foreach(Counter c in app.Control.Counters)
               from[c.Desc()]=c.Coor;
            app.Run("menu 1");
            Assert.True(app.Layout.IsRunning());
            app.Said();
            app.Run("menu");
            Assert.Contains("  1: Pause", app.Said());
            app.Run("wait 1500", "menu 1", "wait 100");
            Assert.False(app.Layout.IsRunning());
            Assert.InRange(app.Control.Current.Total()-time, 0.5, 3);
            foreach(string name in new[] { "Viper 1", "Fishbed 1", "Fresco 1" })
               Assert.NotEqual(from[name], app.Flight(name).Coor);
         }
      }

      [Fact]
      public void QuitSavesTheBattleAndTheNextStartResumesIt()
      {
         string data=System.IO.Path.Combine(System.IO.Path.GetTempPath(), "t2-"+Guid.NewGuid().ToString("N"));
         try
         {
            var at=new Dictionary<string, Coordinate>();
            double time;
            string briefing;
            using(App app=new App(data))
            {
               app.Run("menu 1", "wait 700", "menu 1", "wait 100");
               app.TapInfo(260, 60);		// next flight: Viper 2
               Assert.Equal("Viper 2", app.Info.SelCounter.Desc());
               app.Run("pinch 360 1200 0.3", "drag 500 1240 400 1240");	// the panel at scale 1, scrolled
               app.Run("pinch 360 560 0.75");				// the map at scale 1.5
               Assert.Equal(1, app.Info.Scale);
               Assert.Equal(100, app.Info.LeftEdge);
               foreach(Counter c in app.Control.Counters)
                  at[c.Desc()]=c.Coor;
               time=app.Control.Current.Total();
               briefing=app.Layout.Briefing();
               app.Run("quit");
               Assert.True(app.Session.IsQuit);
            }
            Assert.True(File.Exists(System.IO.Path.Combine(data, "files", "battle.btl")));

            using(App app=new App(data, close_dialogs: false))
            {
               string said=app.Said();
               Assert.DoesNotContain("dialog:", said);
               Assert.Null(app.Session.Activity.TopDialog);
               Assert.Equal("Getting Started: Defend Westfield", app.Session.Activity.Title);
               Assert.Equal(time, app.Control.Current.Total(), 6);
               Assert.Equal(at.Count, app.Control.Counters.Count);
               foreach(Counter c in app.Control.Counters)
               {
                  Assert.Equal(at[c.Desc()].X, c.Coor.X, 6);
                  Assert.Equal(at[c.Desc()].Y, c.Coor.Y, 6);
               }
               Assert.Equal("Viper 2", app.Info.SelCounter.Desc());
               Assert.Same(app.Info.SelCounter, app.Draw.SelCounter);
               Assert.Equal(briefing, app.Layout.Briefing());
               Assert.True(app.Control.IsAI(SideValue.XSideB));
               Assert.True(app.Control.IsFOW(SideValue.XSideB));
               Assert.True(app.Flight("Viper 1").HasAuto(Counter.XAutoFire));
               Assert.False(app.Layout.IsRunning());
               Assert.Equal(1, app.Info.Scale);
               Assert.Equal(100, app.Info.LeftEdge);
               Assert.Equal(App.XHeight-80, app.Info.Top);
               Assert.Equal(App.XHeight-80, app.Draw.Height);
               Assert.Equal(1.5f, app.Draw.Scale, 3);
            }
         }
         finally
         {
            try { Directory.Delete(data, true); } catch {}
         }
      }
   }
}
