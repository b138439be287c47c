/*
 * Hosts the simulation's two views, a map view laid out on top and an info panel below it, and
 * routes their events into the scenario model held in _control. Taps on the map become orders,
 * direct fire, cyber attacks or selections, while menu rows and dialog choices arrive through
 * OnMenu and the public dialog-data methods. Two Java timers drive play: a 30 ms engine tick
 * advances the model _multiple sub-steps and plays combat sounds, and a 10 s tick plays one
 * aircraft sound. Pause saves the battle to an internal file and stores the preferences, and
 * Resume reloads both and restarts the timers, so the two must be called as a pair.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.OS;
using Android.Views;
using Android.Media;
using Java.Util;

namespace ModernAirPower
{
	public class MainLayout : LinearLayout
	{
		/// <summary>
		/// Pool of XMaxSound players shared by one-shot combat and alert sounds. PlaySoundId reuses
		/// the first slot that is empty or has finished, so at most four of these sounds overlap
		/// and a fifth request is dropped.
		/// </summary>
		private MediaPlayer [] _sound_player = new MediaPlayer[XMaxSound];
		private Context _context;
		private MapView.ForcesDraw _draw;
		private MapView.Info _info;
		private MapModel.Control _control;
		private int _width, _height;
		private Timer _engine_timer;
		private Timer _aircraft_timer;
		/// <summary>
		/// A single player kept apart from the pool, used only for aircraft and ship sounds, so an
		/// engine sound never takes a combat slot and only one plays at a time.
		/// </summary>
		private MediaPlayer _aircraft_player = null;
		/// <summary>
		/// Index into _control.Counters of the flight to reselect after Resume. -1 means no stored
		/// selection, and StartSelCounter then falls back to the counter MidCounter returns.
		/// </summary>
		private int _sel_counter = -1;
		/// <summary>
		/// True only between Resume and Pause. Both timer callbacks test it, so a tick that still
		/// fires after Pause has begun does nothing.
		/// </summary>
		private bool _is_running = false;
		/// <summary>
		/// Number of model sub-steps run per engine tick. 0 stops the simulation while the timers
		/// keep running; 1 is normal speed.
		/// </summary>
		private int _multiple;
		/// <summary>
		/// _watch and _last_time together give the real milliseconds between engine ticks, which
		/// EngineIteration turns into the model time step.
		/// </summary>
		private Stopwatch _watch = new Stopwatch();
		private long _last_time;
		private System.Random _random = new System.Random();
		private Toast _error_message;
		/// <summary>
		/// Hangar contents of the air base or ship last picked in OnSelect. It stays null until the
		/// first pick, and its order sets the row indices used by AirBaseFlights and AirBaseSel.
		/// </summary>
		private List<MapModel.Counter> _air_base_sel;
		/// <summary>
		/// Output lists for Control.Iteration, reused on every engine tick and cleared at the start
		/// of EngineIteration rather than being allocated anew.
		/// </summary>
		private List<MapModel.Shot> _hits = new List<MapModel.Shot>();
		private List<MapModel.Shot> _shots = new List<MapModel.Shot>();
		private List<MapModel.Crashed> _crashed = new List<MapModel.Crashed>();
		private List<MapModel.PTarget> _cyberattacks = new List<MapModel.PTarget>();
		/// <summary>
		/// Author and description of the loaded scenario. They follow the model data in both
		/// scenario and battle files and are written back after it in the same order.
		/// </summary>
		private string _author = "";
		private string _description = "";
		/// <summary>
		/// Rows of the cargo dialog built by MakeCargo. Row i is the i-th entry of the air base
		/// supply, which is why LoadCargo can take the dialog index straight into Supply().
		/// </summary>
		private string[] _cargo = new String[]{};
		private static string MsgNoDispensing = "Selected flight cannot dispense";
		private static string MsgNoTanks = "Selected flight has no fuel tanks";
		private static string MsgErrRead = "Error reading scenario or battle file";
		private static string MsgNoCommand = "You are not in command of selected flight";
		private static string MsgNoAutoFire = "Scenario is restricted from use of Auto-Fire";
		private static string MsgNoAutoReturn = "Scenario is restricted from use of Auto-Return";
		private static string MsgNoAutoIntercept = "Scenario is restricted from use of Auto-Intercept";
		private static string MsgNoAutoRescue = "Scenario is restricted from use of Auto-Rescue";
		private static string MsgNoAutoRefuel = "Scenario is restricted from use of Auto-Refuel";
		private static string MsgNoRefuel = "Selected flight cannot be set for Auto-Refuel";
		private static string MsgNoFire = "Selected flight cannot be set for Auto-Fire";
		private static string MsgNoReturn = "Selected flight cannot be set for Auto-Return";
		private static string MsgNoRescue = "Selected flight cannot be set for Auto-Rescue";
		private static string MsgNoIntercept = "Selected flight cannot be set for Auto-Intercept";
		private static string MsgOnRunway = "Runway";
		private static string MsgPL = " (L)";
		private static string MsgPM = " (P)";
		private static string MsgAIMission = " - AI Mission";
		private static string MsgLocationEmpty = "There are no aircraft at location";
		private static string MsgAirBaseEnemy = "Cannot see flights at enemy air base";
		private static string MsgShipEnemy = "Cannot see flights on enemy ship";
		private static string MsgNoAttack = "Flight cannot attack or recon selected target";
		private static string MsgTimeLimit = "Time limit reached in scenario";
		private static string MsgNoPaxOps = "Passenger ops are not possible with selected flight";
		private static string MsgNoLoadCargo = "Loading cargo is not possible with selected flight";
		private static string MsgNoUnloadCargo = "Unloading cargo is not possible with selected flight";
		private static string MsgUnloadCargo = "Cargo successfully unloaded";
		private static string MsgNoROE = "Scenario has no Rules-of-Engagement";
		private static string MsgNoArrivals = "Scenario has no blue side timed arrivals";
		private static string MsgNoFirstFire = "    No First Fire\n";
		private static string MsgNoFireBVR = "    No Firing Beyond Visual Range\n";
		private static string MsgNuclearHold = "    Nuclear Use Hold\n";
		private static string MsgNuclearTrigger = "    Nuclear Release Trigger\n";
		private static string MsgNuclearTimer = "    Nuclear Release Timer\n";
		private static string MsgWMDShot = " weapon has been fired with WMD warhead";
		private static string MsgSMSiteEnemy = "Cannot toggle enemy missile site";
		private static string MsgNoCyber = "There are no cyber assets in this scenario"; 
		/// <summary>
		/// Per-side latch indexed by (int)side, so the WMD warning and alarm are given at most once
		/// for each side per battle; Startup clears both entries.
		/// </summary>
		private bool[] _has_wmd = new bool[2];
		/// <summary>
		/// Shared scratch builder. Many methods Clear and refill it, so each must take its ToString
		/// result before calling another method that uses it.
		/// </summary>
		private StringBuilder _builder = new StringBuilder(256);
		/// <summary>
		/// Dialog ids passed to Activity.ShowDialog and RemoveDialog; the activity turns each id
		/// into the matching dialog.
		/// </summary>
		public const int XFileLoadDialog = 0;
		public const int XAirBaseDialog = 1;
		public const int XCommandDialog = 2;
		public const int XAboutDialog = 3;
		public const int XBriefingDialog = 4;
		public const int XCargoLoadDialog = 5;
		public const int XVictoryDialog = 6;
		public const int XROEDialog = 7;
		public const int XArrivalsDialog = 8;
		public const int XQuickDialog = 9;
		public const int XStartedDialog = 10;
		public const int XAddGenericDialog = 11;
		public const int XCyberDialog = 12;
		/// <summary>
		/// Milliseconds between engine ticks and between aircraft-sound ticks. Each value is used
		/// both as the first delay and as the repeat period.
		/// </summary>
		private const long XEngineInterval = 30;
		private const long XAircraftInterval = 10000;
		/// <summary>
		/// Name of the shared-preferences file that holds sound, auto-setting and view state.
		/// </summary>
		private const string XPrefsName = "MapPrefsFile";
		private const int XMaxSound = 4;
		/// <summary>
		/// Rows of the cyber dialog built by MakeCyberList. Row i names the same counter that
		/// SelCyber(i) selects.
		/// </summary>
		private string[] _cyber_list = new String[]{};
		/// <summary>
		/// Entry 0 is the scenario loaded on first run, when no saved battle exists; LoadFile takes
		/// an index into this list.
		/// </summary>
		private string[] _scenario_list = new String[]{"!Started.scn", "Flight01_CT.scn", "Flight01_XT.scn", "Flight02_CT.scn",
		                                               "Flight02_XT.scn", "Flight03_CT.scn", "Flight03_XT.scn", "Flight04_CT.scn",
		                                               "Flight04_XT.scn", "Flight05.scn", "Flight06.scn", "Flight07.scn",
	                                                   "Flight08.scn", "Flight09.scn", "Flight10m.scn", "Flight11.scn",
	                                                   "Flight12.scn", "Flight13m.scn", "Flight14_CT.scn", "Flight14_XT.scn",
	                                                   "Scenario01.scn", "Scenario02.scn", "Scenario03.scn", "Scenario04.scn",
	                                                   "Scenario05.scn", "Scenario06.scn", "Scenario07.scn", "Scenario08.scn",
	                                                   "Scenario09.scn"};
	
	    /* Precondition: none.
	       Postcondition: returns the scenario list. */
		public string[] ScenarioList
		{
		    get
			{
				return _scenario_list;
			}
		}
	
	    /* Precondition: none.
	       Postcondition: returns the cyber list. */
		public string[] CyberList
		{
			get
			{
				return _cyber_list;
			}
		}
	    /* Precondition: none.
	       Postcondition: initializes the MainLayout */
		public MainLayout(Context context) : base(context)
		{
			// AssetsFileRead is handed to the model so it can open asset files through this
			// layout's context. The map view needs the control, and the info panel needs both the
			// control and the map view, so they are built in this order.
			_context = context;
			_control = new MapModel.Control(AssetsFileRead);
			_draw = new MapView.ForcesDraw(context, _control);
			_info = new MapView.Info(context, _control, _draw);
			// Initialize wires events on _draw and _info, so it has to run after both exist.
			Initialize ();
		}
	
	    /* Precondition: none.
	       Postcondition: initializes the MainLayout from an AttributeSet. */
		public MainLayout(Context context, IAttributeSet attrs) : base(context, attrs) 
		{
			_context = context;
			_control = new MapModel.Control(AssetsFileRead);
			_draw = new MapView.ForcesDraw(context, attrs, _control);
			_info = new MapView.Info(context, attrs, _control, _draw);
			Initialize ();
		}
	
		/* Precondition: idx is the index of a cyber flight starting with zero.
		   Postcondition: sets the selected flight using the index of a cyber flight. */
		public void SelCyber(int idx)
		{
			// i counts only side-A cyber counters, with the same filter and order as
			// MakeCyberList, so idx matches a cyber dialog row. An idx past the last match leaves
			// the selection unchanged.
			int i = 0;
			foreach(MapModel.Counter counter in _control.Counters)
			{
				MapModel.UnitItem unit = counter.Unit;
				MapModel.Aircraft aircraft = unit.Base;
				if(unit.Side == MapModel.SideValue.XSideA && aircraft.IsCyber())
				{
					if(i++ == idx)
					{
						_draw.SelCounter = counter;
						_draw.Org = counter.Org();
						_info.SelCounter = counter;
						break;
					}
				}	
			}
		}
		
		/* Precondition: none.
	       Postcondition: called by info whenever the size of the map changes.*/ 
	    public void OnScaling()
		{
		    // Tracking on the map view is switched off while both children are relaid out and
		    // switched on again afterwards.
		    _draw.IsTrack = false;
			LayoutChildren();
			_draw.IsTrack = true;
		}
		public void LayoutChildren()
		{
			// The map view takes the top band and the info panel the rest; the split is the total
			// height minus the info panel's reported height.
			int draw_height = _height - (int)_info.InfoHeight();
			_draw.Layout(0, 0, _width, draw_height);
			_info.Layout(0, draw_height, _width, _height);
			
			/* Yes, we need this cruft. */
			int new_draw_height = _height - (int)_info.InfoHeight();
			if(draw_height != new_draw_height)
			{
				_draw.Layout(0, 0, _width, new_draw_height);
				_info.Layout(0, new_draw_height, _width, _height);
			}
			// The shared toast is anchored at the top of the screen and pushed down by the map
			// height, so messages appear at the top edge of the info panel.
			_error_message.SetGravity(GravityFlags.Top | GravityFlags.CenterHorizontal, 0, new_draw_height);
		}
		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			base.OnLayout(changed, left, top, right, bottom);
			// base.OnLayout runs first, then LayoutChildren repositions both children by hand, so
			// the manual split wins over the linear layout's own placement.
			_width = right - left;
			_height = bottom - top;
			LayoutChildren();
		}
		private void SaveOldScenario()
		{
			// The battle file holds the model state from _control.Write, then the author line and
			// the description line, the order StartNewScenario and ReadDescription read back. If
			// the file cannot be opened nothing is written, but the selection is still recorded.
			using(TextWriter ostr = InternalFileWrite("battle.btl"))
			{
				if(ostr != null)
				{
					_control.Write(ostr);
					WriteDescription(ostr);
					ostr.Flush();
					ostr.Close();
				}
			}
			// Must run before SavePreferences, which Pause calls afterwards and which stores
			// _sel_counter.
			SaveSelCounter();
		}
		private void SaveSelCounter()
		{
			MapModel.Counter counter = _info.SelCounter;
			if(counter != null)
			{
				// Kept as an index, not a reference, so it can be looked up again in the counter
				// list of the reloaded battle.
				_sel_counter = _control.IndexOf(counter);
			}
		}
		private void StartSelCounter()
		{
			if(_sel_counter != -1)
			{
				try
				{
					// An index that is not valid for the loaded counters throws here, and the
					// catch selects the counter MidCounter returns instead.
					MapModel.Counter counter = _control.Counters[_sel_counter];
					_draw.SelCounter = counter;
					_draw.Org = counter.Org();
					_info.SelCounter = counter;
				}
				catch
				{
					MapModel.Counter mid = _control.MidCounter();
					if(mid != null)
					{
						_draw.SelCounter = mid;
						_draw.Org = mid.Org();
						_info.SelCounter = mid;
					}
				}
			}
			else
			{
				MapModel.Counter mid = _control.MidCounter();
				if(mid != null)
				{
					_draw.SelCounter = mid;
					_draw.Org = mid.Org();
					_info.SelCounter = mid;
				}
			}
		}
		private void ReadDescription(TextReader istr)
		{
			// Reads what the model left of the stream: the first line is the author, and every
			// later line is joined with single spaces. For example, lines "Strike at dawn" and
			// "Hold the coast" become "Strike at dawn Hold the coast". At end of stream ReadLine
			// gives null, so the author becomes null.
			_author = istr.ReadLine();
			_builder.Clear();
			for(string line = istr.ReadLine(); line != null; line = istr.ReadLine())
			{
				if(_builder.Length != 0)
				{
					_builder.Append(' ');
				}
				_builder.Append(line);
			}
			// Kept as one line so that WriteDescription's single WriteLine reads back unchanged.
			_description = _builder.ToString();
		}
		private void WriteDescription(TextWriter ostr)
		{
			ostr.WriteLine(_author);
			ostr.WriteLine(_description);
		}
		private void SavePreferences()
		{
			// Mode 0 is the private preferences mode; the editor's changes take effect only at
			// Commit.
			ISharedPreferencesEditor editor = _context.GetSharedPreferences(XPrefsName, 0).Edit();
			editor.PutBoolean("sound_on", _info.SoundOn);
			editor.PutBoolean("aircraft_snds", _info.AircraftSnds);
			editor.PutBoolean("combat_snds", _info.CombatSnds);
			editor.PutBoolean("auto_fire", _info.AutoFire);
			editor.PutBoolean("auto_return", _info.AutoReturn);
			editor.PutBoolean("envelopes", _draw.IsEnvelopes);
			SaveInterface(editor);
			// Commit writes synchronously, so the values are stored by the time Pause returns.
			editor.Commit();
		}
		private void SaveInterface(ISharedPreferencesEditor editor)
		{
			// Stores the selection index that SaveSelCounter last recorded, together with the pan
			// and zoom of both views.
			editor.PutInt("sel_counter", _sel_counter);
			editor.PutFloat("draw_left", _draw.LeftEdge);
			editor.PutFloat("draw_top", _draw.TopEdge);
			editor.PutFloat("draw_scale", _draw.Scale);
			editor.PutFloat("info_left", _info.LeftEdge);
			editor.PutFloat("info_top", _info.TopEdge);
			editor.PutFloat("info_scale", _info.Scale);
		}
		private void GetPreferences()
		{
			// Each boolean is read inside its own try, so a stored value that cannot be read as a
			// boolean resets only that setting to true.
			ISharedPreferences settings = _context.GetSharedPreferences(XPrefsName, 0);
			try
			{
				_info.SoundOn = settings.GetBoolean("sound_on", true);
			}
			catch
			{
				_info.SoundOn = true;
			}
			
			try
			{
				_info.AircraftSnds = settings.GetBoolean("aircraft_snds", true);
			}
			catch
			{
				_info.AircraftSnds = true;
			}
			
			try
			{
				_info.CombatSnds = settings.GetBoolean("combat_snds", true);
			}
			catch
			{
				_info.CombatSnds = true;
			}
			
			try
			{
				_info.AutoFire = settings.GetBoolean("auto_fire", true);
			}
			catch
			{
				_info.AutoFire = true;
			}
			
			try
			{
				_info.AutoReturn = settings.GetBoolean("auto_return", true);
			}
			catch
			{
				_info.AutoReturn = true;
			}
			
			try
			{
				_draw.IsEnvelopes = settings.GetBoolean("envelopes", true);
			}
			catch
			{
				_draw.IsEnvelopes = true;
			}			
			GetInterface(settings);
		}
		private void GetInterface(ISharedPreferences settings)
		{
			// With no stored value this is -1, so a first run selects the middle counter.
			_sel_counter = settings.GetInt("sel_counter", -1);
		
			// On a first run both views start at scale 2.0 with both edges at 0.0. Scale is
			// restored before the edges for each view.
			float draw_scale = settings.GetFloat("draw_scale", 2.0f);
			_draw.SetScale(draw_scale, false);
			
			float draw_left = settings.GetFloat("draw_left", 0.0f);
			_draw.SetLeftEdge(draw_left);
			
			float draw_top = settings.GetFloat("draw_top", 0.0f);
			_draw.SetTopEdge(draw_top);
		
			float info_scale = settings.GetFloat("info_scale", 2.0f);
			_info.SetScale(info_scale, false);
			
			float info_left = settings.GetFloat("info_left", 0.0f);
			_info.SetLeftEdge(info_left);
			
			float info_top = settings.GetFloat("info_top", 0.0f);
			_info.SetTopEdge(info_top);
		}
		public StreamReader AssetsFileRead(string file_name)
		{
			Stream stream;
			try
			{
				// A missing asset makes Open throw; returning null lets callers report MsgErrRead
				// instead of failing.
				stream = _context.Assets.Open(file_name);
			}
			catch
			{
				return null;
			}
			// Decoded as ISO-8859-1, so every byte of a scenario file maps to exactly one
			// character and no byte is rejected.
			return new StreamReader(stream, Encoding.GetEncoding("ISO-8859-1"));
		}
		public USStreamWriter InternalFileWrite(string file_name)
		{
			Stream stream;
			try
			{
				// Without the append flag, OpenFileOutput replaces any earlier file of the same
				// name, so each save overwrites the previous battle.
				stream = _context.OpenFileOutput(file_name, FileCreationMode.WorldReadable);
			}
			catch
			{
				return null;
			}
			return new USStreamWriter(stream);
		}
		public StreamReader InternalFileRead(string file_name)
		{
			Stream stream;
			try
			{
				stream = _context.OpenFileInput(file_name);
			}
			catch
			{
				// Null when no battle has been saved yet; StartNewScenario treats that as a first
				// run.
				return null;
			}
			// Uses the reader's default UTF-8 decoding, which matches the default encoding of the
			// StreamWriter base that writes the battle file.
			return new StreamReader(stream);
		}
		/// <summary>
		/// Writes int, uint and double values with en-US formatting, so numbers in the battle file
		/// do not depend on the device locale. Under a locale that uses a decimal comma, 1.5 is
		/// still written as "1.5". Overloads not overridden here keep the base StreamWriter
		/// behaviour.
		/// </summary>
		public class USStreamWriter : StreamWriter
		{
			public USStreamWriter(Stream ostr) : base(ostr) {}
			public override void Write(uint value)
			{
				base.Write(String.Format(CultureInfo.GetCultureInfo("en-US"), "{0}", value));
			}
			public override void Write(int value)
			{
				base.Write(String.Format(CultureInfo.GetCultureInfo("en-US"), "{0}", value));
			}
			public override void Write(double value)
			{
				base.Write(String.Format(CultureInfo.GetCultureInfo("en-US"), "{0}", value));
			}
		}
		public void Pause()
		{
			System.Console.WriteLine("Pause");
			// Cleared first so any timer callback still running becomes a no-op. The battle is
			// saved, which records the selection, before SavePreferences stores it; OnMultiple(0)
			// also means play resumes stopped.
			_is_running = false;
			PauseTimers();
			StopAllSounds();
			StopAircraftSound();
			SaveOldScenario();
			OnMultiple(0);
			SavePreferences();
		}
	    /* Returns title of scenario. */
		public string Resume()
		{
			System.Console.WriteLine("Resume");
			// Preferences come first so _sel_counter is restored before StartNewScenario runs
			// Startup, which reselects that flight.
			GetPreferences();
			StartNewScenario();
			ResumeTimers();
	        _is_running = true;
	        return _control.Title;
		}
		private void StartNewScenario()
		{
			_description = "";
			// A saved battle is preferred; only when none exists is entry 0 of the scenario list
			// loaded as a fresh scenario.
			TextReader istr = InternalFileRead("battle.btl");
			if(istr == null)
			{
				istr = AssetsFileRead(_scenario_list[0]);
				if(istr != null)
				{
					// New parses a fresh scenario from assets, while Read below restores a saved
					// battle; each leaves the stream just past the model data for ReadDescription.
					if(!_control.New(istr))
					{
						ErrorMessage(MsgErrRead);
					}
					else
					{
						ReadDescription(istr);
					}
			    }
				// First-run setup: side B is put under fog of war and AI control, the selection is
				// reset, auto flags are applied, and the ROE, briefing and getting-started dialogs
				// are offered. These steps run even if the scenario failed to read.
				_control.SetFOW(MapModel.SideValue.XSideB, true);
		    	_control.SetAI(MapModel.SideValue.XSideB, true);
				_sel_counter = -1;
				AutoSettings();
				OnROE(false);
				if(_description != "")
				{
					OnScenarioBrief();
				}
				OnGettingStarted();
			}
			else if(!_control.Read(istr))
			{
				ErrorMessage(MsgErrRead);
			}
			else
			{
				ReadDescription(istr);
			}
			if(istr != null)
			{
				istr.Close();
			}
			// Runs on every path, including after a read error, so the views always restart with
			// some selection.
			Startup();
		}
		private void Startup()
		{
			// The selection is restored before the views start, and the WMD latch is reset so the
			// new or reloaded battle can announce WMD use again.
			StartSelCounter();
			_draw.Startup();
			_info.Startup();
			_has_wmd[0] = _has_wmd[1] = false;
		}
		public void ToggleSound()
		{
			// Switching sound off stops both the pooled sounds and the aircraft sound; switching
			// it on plays nothing until the next sound request.
			_info.SoundOn = !_info.SoundOn;
			if(!_info.SoundOn)
			{
				StopAllSounds();
				StopAircraftSound();
			}	
		}
		public bool SoundOn()
		{
			return _info.SoundOn;
		}
		/// <summary>
		/// Applied only when a scenario is newly loaded, from the first-run branch and from
		/// LoadFile, not when a saved battle is restored.
		/// </summary>
		private void AutoSettings()
		{
			if(ShouldAllAutoFire())
			{
			    AllAutoFire();
			}
			if(ShouldAllAutoReturn())
			{
			    AllAutoReturn();
			}
			if(ShouldAllAutoIntercept())
			{
			    AllAutoIntercept();
			}
			if(ShouldAllAutoRescue())
			{
			    AllAutoRescue();
			}
			if(ShouldAllAutoRefuel())
			{
			    AllAutoRefuel();
			}
		}
		/// <summary>
		/// A scenario that sets the auto-fire flag decides on its own; otherwise the player's
		/// preference from the settings menu is used.
		/// </summary>
		private bool ShouldAllAutoFire()
		{
			if(_control.HasAutoSet(MapModel.Scenario.XSetAutoFire))
			{
				return _control.HasAutoIs(MapModel.Scenario.XSetAutoFire);
			}
			else
			{
				return _info.AutoFire;
			}
		}
		private bool ShouldAllAutoReturn()
		{
	        if(_control.HasAutoSet(MapModel.Scenario.XSetAutoReturn))
			{
				return _control.HasAutoIs(MapModel.Scenario.XSetAutoReturn);
			}
			else
			{
				return _info.AutoReturn;
			}
		}
		/// <summary>
		/// Unlike fire and return, intercept, rescue and refuel have no player preference: they are
		/// off unless the scenario sets them on.
		/// </summary>
		private bool ShouldAllAutoIntercept()
		{
	        if(_control.HasAutoSet(MapModel.Scenario.XSetAutoIntercept))
			{
				return _control.HasAutoIs(MapModel.Scenario.XSetAutoIntercept);
			}
			else
			{
				return false;
			}
		}
		private bool ShouldAllAutoRescue()
		{
	        if(_control.HasAutoSet(MapModel.Scenario.XSetAutoRescue))
			{
				return _control.HasAutoIs(MapModel.Scenario.XSetAutoRescue);
			}
			else
			{
				return false;
			}
		}
		private bool ShouldAllAutoRefuel()
		{
	        if(_control.HasAutoSet(MapModel.Scenario.XSetAutoRefuel))
			{
				return _control.HasAutoIs(MapModel.Scenario.XSetAutoRefuel);
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// Only counters on a human side that are in command and able to fire get auto-fire.
		/// </summary>
		private void AllAutoFire()
		{
			foreach(MapModel.Counter counter in _control.Counters)
			{
				MapModel.SideValue side = counter.Unit.Side;
				if(!_control.IsAI(side) && InCommand(counter) && counter.CanFire())
				{
					counter.AddAuto(MapModel.Counter.XAutoFire);
				}
			}
		}
		/// <summary>
		/// Ships, satellites, cyber and land units are excluded, so only flying counters get
		/// auto-return; AllAutoRefuel uses the same filter.
		/// </summary>
		private void AllAutoReturn()
		{
			foreach(MapModel.Counter counter in _control.Counters)
			{
				MapModel.SideValue side = counter.Unit.Side;
				if(!_control.IsAI(side) && InCommand(counter) && !MapModel.Counter.IsShip(counter) &&
				   !MapModel.Counter.IsSatellite(counter) && !MapModel.Counter.IsCyber(counter) && !MapModel.Counter.IsLand(counter))
				{
					counter.AddAuto(MapModel.Counter.XAutoReturn);
				}
			}
		}
		private void AllAutoRefuel()
		{
			foreach(MapModel.Counter counter in _control.Counters)
			{
				MapModel.SideValue side = counter.Unit.Side;
				if(!_control.IsAI(side) && InCommand(counter) && !MapModel.Counter.IsShip(counter) &&
				   !MapModel.Counter.IsSatellite(counter) && !MapModel.Counter.IsCyber(counter) && !MapModel.Counter.IsLand(counter))
				{
					counter.AddAuto(MapModel.Counter.XAutoRefuel);
				}
			}
		}
		/// <summary>
		/// Also requires an air-superiority mission and CanIntercept, on top of the flying-counter
		/// filter.
		/// </summary>
		private void AllAutoIntercept()
		{
			foreach(MapModel.Counter counter in _control.Counters)
			{
				MapModel.SideValue side = counter.Unit.Side;
				if(!_control.IsAI(side) && InCommand(counter) && MapModel.MissionClass.IsMissionAirSup(counter) && 
				   !MapModel.Counter.IsShip(counter) && !MapModel.Counter.IsSatellite(counter) && !MapModel.Counter.IsCyber(counter) &&
				   !MapModel.Counter.IsLand(counter) && counter.CanIntercept())
				{
					counter.AddAuto(MapModel.Counter.XAutoIntercept);
				}
			}
		}
		/// <summary>
		/// Only counters on a rescue mission are given auto-rescue.
		/// </summary>
		private void AllAutoRescue()
		{
			foreach(MapModel.Counter counter in _control.Counters)
			{
				MapModel.SideValue side = counter.Unit.Side;
				if(!_control.IsAI(side) && InCommand(counter) && MapModel.MissionClass.IsMissionRescue(counter))
				{
					counter.AddAuto(MapModel.Counter.XAutoRescue);
				}
			}
		}
		/// <summary>
		/// A counter is commanded only if its side is neither AI nor under fog of war, it is not on
		/// an AI mission, and it has none of the out-of-comms, radiation or C3-failure flags. For
		/// example, a side-A flight with the C3-failure flag is refused with MsgNoCommand by OnPoke
		/// and OnPump.
		/// </summary>
		bool InCommand(MapModel.Counter counter)
		{
			MapModel.SideValue side = counter.Unit.Side;
			if(_control.IsAI(side) || _control.IsFOW(side))
			{
				return false;
			}
			if(counter.HasFlag(MapModel.Counter.XAIMission))
			{
				return false;
			}
			if(counter.HasXFlag(MapModel.Counter.XXOutOfCom | MapModel.Counter.XXRadiation | MapModel.Counter.XXC3Failure))
			{
				return false;
			}
			return true;
		}
		private void OnAltitude()
		{
			MapModel.Counter counter = _info.SelCounter;
			if(counter != null)
			{
				// The low-flying flag decides the direction: a low flight is sent high, any other
				// flight is sent low.
				if(counter.HasFlag(MapModel.Counter.XLowFlying))
				{
				    counter.HighAltitude();
				}
				else
				{	
				    counter.LowAltitude();
				}
			}
		}
		private void OnOrdnance(int idx)
		{
			MapModel.Counter counter = _info.SelCounter;
			if(counter != null)
			{
			    // The chosen ordnance index is written to both Active and ActiveTS.
			    counter.Active = counter.ActiveTS = idx;
			}
		}
		private void PauseTimers()
		{
			_info.Pause();
			_draw.Pause();
			// The stopwatch is stopped so paused time is not counted. A cancelled Java Timer
			// cannot schedule again, so ResumeTimers creates new ones.
			_watch.Stop();
			_engine_timer.Cancel();
			_aircraft_timer.Cancel();
		}
		private void ResumeTimers()
		{
			_info.Resume();
			_draw.Resume();
			// _last_time is set to the current elapsed time before restarting, so the first tick
			// measures only time since resume. Paused at 5000 ms, the next tick at 5030 ms gives a
			// 30 ms step.
			_last_time = _watch.ElapsedMilliseconds;
			_watch.Start();
			
			_engine_timer = new Timer();
			EngineTimerTask engine_task = new EngineTimerTask(this);
			// A Java Timer runs its tasks on its own background thread, so EngineCallback and
			// AircraftCallback run off the UI thread.
			_engine_timer.Schedule(engine_task, XEngineInterval, XEngineInterval);
			
			_aircraft_timer = new Timer();
			AircraftTimerTask aircraft_task = new AircraftTimerTask(this);
			_aircraft_timer.Schedule(aircraft_task, XAircraftInterval, XAircraftInterval);
		}
		/* Precondition: none.
		   Postcondition: returns data for briefing dialog. Called by MapView::Activity. */
		public string Briefing()
		{
			_builder.Clear();
			_builder.Append("Author: ");
			_builder.Append(_author);
			_builder.Append("\n\n");
			string scenario = _description;
			// A backslash in the description marks a line break; "Day one\Strike the port" shows
			// as two lines under the "Author:" line and a blank line.
			for(int i = 0; i < scenario.Length; ++i)
			{
				char ch = scenario[i];
				if(ch != '\\')
				{
					_builder.Append(ch);
				}
				else
				{
					_builder.Append('\n');
				}
			}
			return _builder.ToString();
		}
		/* Precondition: none.
		   Postcondition: returns data for the victory dialog. called by MapView::Activity. */
		public string Victory()
		{
			_builder.Clear();
			string side_a = _control.SideString(MapModel.SideValue.XSideA);
			string side_b = _control.SideString(MapModel.SideValue.XSideB);
			int victory_points = _control.VPoints();
			_builder.AppendFormat("{0} Victory Points: {1}\n",side_a, victory_points);
			_builder.AppendFormat("Victory Levels: {0} {1} {2} {3}\n", _control.MajorDefeat, _control.MinorDefeat,
				                  _control.MinorVictory, _control.MajorVictory);
			// The thresholds are tested from highest to lowest. With levels -10, -5, 5 and 10, a
			// score of 7 is a minor victory, 0 a draw, -7 a minor defeat and -12 a major defeat.
			if(victory_points >= _control.MajorVictory)
			{
				_builder.AppendFormat("Outcome: {0} Major Victory\n\n", side_a);
			}
			else if(victory_points >= _control.MinorVictory)
			{
				_builder.AppendFormat("Outcome: {0} Minor Victory\n\n", side_a);
			}
			else if(victory_points >= _control.MinorDefeat)
			{
				_builder.Append("Outcome: Draw\n\n");
			}
			else if(victory_points >= _control.MajorDefeat)
			{
				_builder.AppendFormat("Outcome: {0} Minor Defeat\n\n", side_a);
			}
			else
			{
				_builder.AppendFormat("Outcome: {0} Major Defeat\n\n", side_a);
			}
			_builder.AppendFormat("{0}:\n", side_a);
			// Point categories 0 and 1 are summed as aircraft points; categories 2 and 3 of
			// Points, plus the same categories of PointsN, are summed as surface points.
			_builder.AppendFormat("    Aircraft Points: {0}\n", _control.Points(MapModel.SideValue.XSideA, 0) + _control.Points(MapModel.SideValue.XSideA, 1));
			_builder.AppendFormat("    Surface Points: {0}\n", _control.Points(MapModel.SideValue.XSideA, 2) + _control.Points(MapModel.SideValue.XSideA, 3) + 
				                  _control.PointsN(MapModel.SideValue.XSideA, 2) + _control.PointsN(MapModel.SideValue.XSideA, 3));
			_builder.AppendFormat("    Recon Points: {0}\n", _control.ReconPoints(MapModel.SideValue.XSideA));
			_builder.AppendFormat("    Rescue Points: {0}\n", _control.RescuePoints(MapModel.SideValue.XSideA));
			_builder.AppendFormat("    Airspace Points: {0}\n", _control.FZPoints(MapModel.SideValue.XSideA));
			_builder.Append("\n");
			_builder.AppendFormat("{0}:\n", side_b);
			_builder.AppendFormat("    Aircraft Points: {0}\n", _control.Points(MapModel.SideValue.XSideB, 0) + _control.Points(MapModel.SideValue.XSideB, 1));
			_builder.AppendFormat("    Surface Points: {0}\n", _control.Points(MapModel.SideValue.XSideB, 2) + _control.Points(MapModel.SideValue.XSideB, 3) + 
				                  _control.PointsN(MapModel.SideValue.XSideB, 2) + _control.PointsN(MapModel.SideValue.XSideB, 3));
			_builder.AppendFormat("    Recon Points: {0}\n", _control.ReconPoints(MapModel.SideValue.XSideB));
			_builder.AppendFormat("    Rescue Points: {0}\n", _control.RescuePoints(MapModel.SideValue.XSideB));
			_builder.AppendFormat("    Airspace Points: {0}\n", _control.FZPoints(MapModel.SideValue.XSideB));
			return _builder.ToString();
		}
		/* Precondition: none.
		   Postcondition: gets cargo for selected flight. Called by MapView::Activty. */
		public string[] Cargo
		{
			get
			{
				return _cargo;
			}
		}
		/* Precondition: none.
		   Postcondition: returns the timed arrivals of the blue side for the arrivals dialog. */
		public string Arrivals()
		{
			_builder.Clear();
			foreach(MapModel.Arrival arrival in _control.Arrivals)
			{
				// arrival.Flight indexes _control.Counters; a bad index is skipped by the empty
				// catch. Each side-A arrival gives one line of the form "description at date".
				int idx = arrival.Flight;
				try
				{
					MapModel.Counter counter = _control.Counters[idx];
					if(counter.Unit.Side == MapModel.SideValue.XSideA)
					{
						_builder.Append(counter.Desc());
						_builder.Append(" at ");
						_builder.Append(MapModel.Date.FormatDate(arrival.When));
						_builder.Append("\n");
					}
				}
				catch{}
			}
			return _builder.ToString();
		}
		/* Precondition: none.
		   Postcondition: returns the rules of engagement of both sides for the ROE dialog. */
		public string ROE()
		{
			_builder.Clear();
			// A side's section appears only when its ROE value is non-zero, and a blank line
			// separates the two sections only when both appear.
			if(_control.ROE[0] != 0)
			{
				_builder.AppendFormat("{0} Side:\n", _control.SideString(MapModel.SideValue.XSideA));
				AppendROE(MapModel.SideValue.XSideA);
				if(_control.ROE[1] != 0)
				{
					_builder.Append("\n");
				}
			}
			if(_control.ROE[1] != 0)
			{
				_builder.AppendFormat("{0} Side:\n", _control.SideString(MapModel.SideValue.XSideB));
				AppendROE(MapModel.SideValue.XSideB);
			}
			return _builder.ToString();
		}
		private void AppendROE(MapModel.SideValue side)
		{
			// Appends one indented line for each rule the side has, always in this fixed order.
			if(_control.HasROE(MapModel.Scenario.XROENoFirstFire, side))
			{
				_builder.Append(MsgNoFirstFire);
			}
			if(_control.HasROE(MapModel.Scenario.XROENoFireBVR, side))
			{
				_builder.Append(MsgNoFireBVR);
			}
			if(_control.HasROE(MapModel.Scenario.XROENuclearHold, side))
			{
				_builder.Append(MsgNuclearHold);
			}
			if(_control.HasROE(MapModel.Scenario.XROENuclearTrigger, side))
			{
				_builder.Append(MsgNuclearTrigger);
			}
			if(_control.HasROE(MapModel.Scenario.XROENuclearTimer, side))
			{
				_builder.Append(MsgNuclearTimer);
			}
		}
		/* Precondition: none.
		   Postcondition: returns the names of the generic orders of the blue side. */
		public string[] Generic()
		{
			// Side-A orders only, in the order of _control.Generic; AddGeneric(int) indexes this
			// same filtered list.
			List<string> names = new List<string>();
			foreach(MapModel.GenericOrder generic in _control.Generic)
			{
				if(generic.Side == MapModel.SideValue.XSideA)
				{
					names.Add(generic.Name);
				}
			}
			return names.ToArray();
		}
		/* Precondition: idx is the index of a generic order starting with zero.
		   Postcondition: adds the generic order to the selected flight. */
		public void AddGeneric(int idx)
		{
			MapModel.Counter counter = _info.SelCounter;
			if(counter != null)
			{
				try
				{
					// A bad index is ignored. idx indexes the side-A orders that Generic() lists.
					MapModel.GenericOrder generic = _control.Generic.FindAll(g => g.Side == MapModel.SideValue.XSideA)[idx];
					AddGeneric(generic, counter);
				}
				catch{}
				// The map selection is reassigned even when idx was bad and no order was added.
				_draw.SelCounter = counter;
			}
		}
		private void AddGeneric(MapModel.GenericOrder generic, MapModel.Counter counter)
		{
			// A generic order with no steps does nothing. Otherwise _control.AddGeneric fills a
			// temporary list with orders for this counter, and each is added with the immediate
			// flag false.
			if(generic.Orders.Count != 0)
			{
				List<MapModel.Order> orders = new List<MapModel.Order>();
				_control.AddGeneric(generic, counter, orders);
				foreach(MapModel.Order order in orders)
				{
					_control.AddOrder(order, false, true);
				}
			}
		}
		public string[] AirBaseFlights()
		{
			// Null before the first OnSelect, so the air base dialog has no rows to show.
			if(_air_base_sel == null)
			{
				return null;
			}
			string[] flights = new String[_air_base_sel.Count];
			int idx = 0;
			foreach(MapModel.Counter counter in _air_base_sel)
			{
				flights[idx++] = FormatFlight(counter);
			}
			return flights;
		}
		private string FormatFlight(MapModel.Counter counter)
		{
			MapModel.UnitItem unit = counter.Unit;
			MapModel.Aircraft aircraft = unit.Base;
			MapModel.Date takeoff = _control.TakeoffTime(counter);
			_builder.Clear();
			
			// A runway flag gives a "[Runway]" prefix, else a takeoff time later than now gives an
			// hour prefix, else none. A four-aircraft package lead on the runway reads "[Runway]
			// Name (4 x Notation) (L)", and an AI mission adds " - AI Mission".
			if(counter.HasFlag(MapModel.Counter.XOnRunway))
			{
				_builder.AppendFormat("[{0}] {1} ({2} x {3})", MsgOnRunway, unit.Name, counter.Number, aircraft.Notation);
			}
			else if(_control.Current < takeoff)
			{
				_builder.AppendFormat("[{0}] {1} ({2} x {3})", MapModel.Date.FormatHour(takeoff), unit.Name, counter.Number, aircraft.Notation);
			}
			else
			{
				_builder.AppendFormat("{0} ({1} x {2})", unit.Name, counter.Number, aircraft.Notation);
			}
			if(counter.HasXFlag(MapModel.Counter.XXPackageLead))
			{
				_builder.Append(MsgPL);
			}
			else if(counter.HasXFlag(MapModel.Counter.XXPackageMember))
			{
				_builder.Append(MsgPM);
			}
			if(counter.HasFlag(MapModel.Counter.XAIMission))
			{
				_builder.Append(MsgAIMission);
			}
			return _builder.ToString();
		}
		private void OnVictory()
		{
			try
			{
				// RemoveDialog discards the cached dialog so ShowDialog builds it again from fresh
				// Victory() text. If the context is not an Activity, the cast throws and the catch
				// ignores it.
				Activity activity = (Activity)_context;
				activity.RemoveDialog(XVictoryDialog);
				activity.ShowDialog(XVictoryDialog);
			}
			catch {}	
		}
		private void OnCyber()
		{
			// The row list is built first; when there are no side-A cyber counters a toast is
			// shown instead of an empty dialog.
			if(!MakeCyberList())
			{
				ErrorMessage(MsgNoCyber);
				return;
			}
			try
			{
				Activity activity = (Activity)_context;
				activity.RemoveDialog(XCyberDialog);
				activity.ShowDialog(XCyberDialog);
			}
			catch {}	
		}
		private bool MakeCyberList()
		{
			List<string> cyber_list = new List<string>();
			foreach(MapModel.Counter counter in _control.Counters)
			{
				MapModel.UnitItem unit = counter.Unit;
				MapModel.Aircraft aircraft = unit.Base;
				MapModel.SideValue side = unit.Side;
				if(side == MapModel.SideValue.XSideA && aircraft.IsCyber())
				{
					_builder.Clear();
					// Counters with the on-ground flag get a "[Mission] " prefix, so a row reads
					// like "[Mission] 2x Name, Side".
					if(counter.HasFlag(MapModel.Counter.XOnGround))
					{
						_builder.Append("[Mission] ");
					}
					_builder.AppendFormat("{0}x {1}, {2}", counter.Number, unit.Name, _control.SideString(side));
					cyber_list.Add(_builder.ToString());
				}
			}
			_cyber_list = cyber_list.ToArray();
			return cyber_list.Count != 0;
		}
		/* Precondition: idx is the index of the cargo selected starting with zero.
		   Postcondition: add selected cargo to selected flight. Called by MapView::Activty.*/
		public void LoadCargo(int idx)
		{
			MapModel.Counter counter = _info.SelCounter;
			if(counter == null)
			{
				return;
			}
			MapModel.Aircraft aircraft = counter.Unit.Base;
			// The 0.001 radius finds only an air base at the counter's own position, the same
			// search MakeCargo uses, so the dialog rows refer to this base.
			double range = 0.001;
			MapModel.AirBase air_base = _control.FindAirBase(counter.Coor, ref range);
			if(air_base == null)
			{
				return;
			}
			try
			{
				// ElementAt(idx) walks the same supply enumeration MakeCargo listed, so the row
				// index selects the same entry. An index out of range throws, and the catch
				// ignores the choice.
				MapModel.Inventory inv = air_base.Supply().ElementAt(idx);
				MapModel.Ordnance weapon = inv.Weapon;
				int quantity = inv.Number;
				// The load per aircraft is quantity times Explosive divided by the flight size,
				// capped at Capacity. With 8 in stock, Explosive 4, two aircraft and Capacity 10,
				// 8*4/2 = 16 exceeds 10, so the quantity becomes (int)(10*2/4) = 5.
				if(quantity * weapon.Explosive / counter.Number > aircraft.Capacity)
				{
					quantity = (int)(aircraft.Capacity * counter.Number / weapon.Explosive);
				}
			    // Moves the chosen quantity from the base supply into the flight's cargo.
			    MapModel.Inventory.AddToInventory(quantity, weapon, counter.Cargo);
			    MapModel.Inventory.TakeFromInventory(quantity, weapon, air_base.Supply(), true);
			}
			catch{}
		}	
		/* Precondition: idx is the index of the air base supply selected by the player starting with zero.
		   Postcondition: sets selected flight by index of air base supply. */
		public void AirBaseSel(int idx)
		{
			if(_air_base_sel != null)
			{
				try
				{
					// idx is a row of the air base dialog, which matches the order of
					// _air_base_sel; a bad index is ignored.
					MapModel.Counter counter = _air_base_sel[idx];
			        _draw.SelCounter = counter;
			        _draw.Org = counter.Org();
			        _info.SelCounter = counter;
				}
				catch{}
			}
		}
		/* Precondition: idx is the index of the order selected in the command dialog starting with zero.
		   Postcondition: gives the order to the selected flight at the hot location. */
		public void CommandSel(int idx)
		{
			MapModel.Counter counter = _info.SelCounter;
			int index = _control.IndexOf(counter);
			MapModel.Coordinate hot = _draw.Hot;
			// Rows 0 to 12 build orders with immediate false, unlike the map-tap path in
			// DetermineOrder, which passes true. Row 13 deletes the flight's orders and row 14
			// opens the generic-order dialog when side A has any generic orders.
			switch(idx)
			{
			case 0: MakeFlyToOrder(counter, index, hot, false); break;
			case 1: MakePatrolOrder(counter, index, hot, false); break;
			case 2: MakeAttackOrder(counter, index, hot, false); break;
			case 3: MakeInterceptOrder(counter, index, hot, false); break;
			case 4: MakeEscortOrder(counter, index, hot, false); break;
			case 5: MakeFollowOrder(counter, index, hot, false); break;
			case 6: MakeReturnOrder(counter, index, hot, false); break;
			case 7: MakeLandOrder(counter, index, hot, false); break;
			case 8: MakeFlyHighOrder(counter, index, hot, false); break;
			case 9: MakeFlyLowOrder(counter, index, hot, false); break;
			case 10: MakeIncSpeedOrder(counter, index, hot, false); break;
			case 11: MakeDecSpeedOrder(counter, index, hot, false); break;
			case 12: MakeChaffOrder(counter, index, hot, false); break;
			case 13:
				_control.DeleteOrder(counter);
				_draw.SelCounter = counter;
				break;
			case 14:
				if(Generic().Length == 0)
				{
					ErrorMessage("There are no Generic Orders in this scenario");
					break;
				}
				try
				{
					Activity activity = (Activity)_context;
					activity.RemoveDialog(XAddGenericDialog);
					activity.ShowDialog(XAddGenericDialog);
				}
				catch{}
				break;
			}
		}
		/* Precondition: none.
		   Postcondition: dispatches a menu selection from MapView::Info. */
		public void OnMenu(MapView.MenuValue menu, int idx)
		{
			// Each menu value goes to its own handler, with idx as the chosen row of that menu.
			switch(menu)
			{
			case MapView.MenuValue.XCommandMenu: OnCommandMenu(idx); break;
			case MapView.MenuValue.XFunctionMenu: OnFunctionMenu(idx); break;
			case MapView.MenuValue.XStatusMenu: OnStatusMenu(idx); break;
			case MapView.MenuValue.XViewMenu: OnViewMenu(idx); break;
			case MapView.MenuValue.XDisplayMenu: OnDisplayMenu(idx); break;
			case MapView.MenuValue.XSettingsMenu: OnSettingsMenu(idx); break;
			case MapView.MenuValue.XHelpMenu: OnHelpMenu(idx); break;
			}
		}
		private void OnFuelTanks(MapModel.Counter counter)
		{
			// Drops the tanks when the flight has any, otherwise shows a toast.
			if(counter.HasTanks())
			{
				counter.DropTanks();
		    }
		    else
		    {
			    ErrorMessage(MsgNoTanks);
		    }
		}
		private void OnDispense(MapModel.Counter counter)
		{
			// Toggles dispensing; it can be switched on only while the flight carries chaff.
			if(counter.HasFlag(MapModel.Counter.XIsDispensing))
			{
				counter.DelFlag(MapModel.Counter.XIsDispensing);
			}
			else if(counter.TotalChaff() != 0)
			{
				counter.AddFlag(MapModel.Counter.XIsDispensing);
			}
			else
			{
				ErrorMessage(MsgNoDispensing);
			}
		}
		private void OnLoadPax(MapModel.Counter counter)
		{
			// MaxPassenger's sign picks the operation: positive loads, negative unloads, zero is
			// refused. A load is capped at flight size times Pax(); with 3 aircraft of 20 seats
			// and 100 offered, 60 are loaded. Unloads are not capped here.
			int pax = _control.MaxPassenger(counter);
			if(pax == 0)
			{				
				ErrorMessage(MsgNoPaxOps);
			}
			else
			{
				if(pax > counter.Number * counter.Pax())
				{
					pax = counter.Number * counter.Pax();
				}
				_control.LoadPax(counter, pax);
				_builder.Clear();
				if(pax > 0)
				{
					_builder.AppendFormat("{0} passengers loaded", pax);
				}
				else
				{
					_builder.AppendFormat("{0} passengers unloaded", -pax);
				}	
				ErrorMessage(_builder.ToString());
			}
		}
		private void OnLoadCargo(MapModel.Counter counter)
		{
			
			// The cargo dialog opens only when the flight may load and an air base lies at its
			// position; MakeCargo returns false without a toast otherwise.
			if(!_control.CanLoadCargo(counter))
			{
				ErrorMessage(MsgNoLoadCargo);
			}
			else if(MakeCargo(counter))
			{
			    try
			    {
			        Activity activity = (Activity)_context;
			        activity.RemoveDialog(XCargoLoadDialog);
			        activity.ShowDialog(XCargoLoadDialog);
			    }
			    catch{}
			}
		}
		private bool MakeCargo(MapModel.Counter counter)
		{
			List<string> weapons = new List<string>();
			double range = 0.001;
			MapModel.AirBase air_base = _control.FindAirBase(counter.Coor, ref range);
			if(air_base == null)
			{
				return false;
			}
			// One row per supply entry, such as "12 x Notation", in supply order.
			foreach(MapModel.Inventory inventory in air_base.Supply())
			{
				_builder.Clear();
				_builder.AppendFormat("{0} x {1}", inventory.Number, inventory.Weapon.Notation);
				weapons.Add(_builder.ToString());
			}
			_cargo = weapons.ToArray();
			return true;
		}
		private void OnUnloadCargo(MapModel.Counter counter)
		{
			// Moves the whole cargo of the flight into the supply of the air base at its position,
			// then confirms with a toast.
			if(!_control.CanUnloadCargo(counter))
			{
				ErrorMessage(MsgNoUnloadCargo);
				return;
			}
			double range = 0.001;
			MapModel.AirBase air_base = _control.FindAirBase(counter.Coor, ref range);
			if(air_base == null)
			{
				return;
			}
			// The loop reads First again after each move and relies on TakeFromInventory removing
			// the emptied node; it ends when the cargo list is empty.
			for(LinkedListNode<MapModel.Inventory> node = counter.Cargo.First; node != null; node = counter.Cargo.First)
			{
				MapModel.Inventory inventory = node.Value;
				int quantity = inventory.Number;
				MapModel.Ordnance weapon = inventory.Weapon;
				MapModel.Inventory.TakeFromInventory(quantity, weapon, counter.Cargo, true);
			    MapModel.Inventory.AddToInventory(quantity, weapon, air_base.Supply());
			}
			ErrorMessage(MsgUnloadCargo);
		}
		private void OnCommandMenu(int idx)
		{
			MapModel.Counter counter = _info.SelCounter;
			if(counter == null)
			{
				return;
			}
			// Rows: 0 fuel tanks, 1 dispensing, 2 passengers, 3 load cargo, 4 unload cargo.
			switch(idx)
			{
			case 0: OnFuelTanks(counter); break;
			case 1: OnDispense(counter); break;
			case 2: OnLoadPax(counter); break;
			case 3: OnLoadCargo(counter); break;
		    case 4: OnUnloadCargo(counter); break;
			}
		}
		private void OnFunctionMenu(int idx)
		{
			MapModel.Counter counter = _info.SelCounter;
			if(counter == null)
			{
				return;
			}
			switch(idx)
			{
			case 0: OnAutoFire(counter); break;
			case 1: OnAutoReturn(counter); break;
			case 2: OnAutoIntercept(counter); break;
			case 3: OnAutoRescue(counter); break;
			case 4: OnAutoRefuel(counter); break;
			}
		}
		private void OnAutoFire(MapModel.Counter counter)
		{
			// The checks run in a fixed order: a scenario ban comes first, then command, then
			// switching the flag off when it is set, and only then whether the flight can take it.
			if(_control.HasAutoSet(MapModel.Scenario.XSetAutoFire) && !_control.HasAutoIs(MapModel.Scenario.XSetAutoFire))
			{
				ErrorMessage(MsgNoAutoFire);
			}
			else if(!InCommand(counter))
			{
				ErrorMessage(MsgNoCommand);
			}
			else if(counter.HasAuto(MapModel.Counter.XAutoFire))
			{
				counter.DelAuto(MapModel.Counter.XAutoFire);
			}
			else if(counter.CanFire())
			{
				counter.AddAuto(MapModel.Counter.XAutoFire);
			}
			else
			{
				ErrorMessage(MsgNoFire);
			}
		}
		private void OnAutoReturn(MapModel.Counter counter)
		{
			// Same order of checks as OnAutoFire; auto-return can be set only on flying counters,
			// not on ships, satellites, cyber or land units.
			if(_control.HasAutoSet(MapModel.Scenario.XSetAutoReturn) && !_control.HasAutoIs(MapModel.Scenario.XSetAutoReturn))
			{
				ErrorMessage(MsgNoAutoReturn);
			}
			else if(!InCommand(counter))
			{
				ErrorMessage(MsgNoCommand);
			}
			else if(counter.HasAuto(MapModel.Counter.XAutoReturn))
			{
				counter.DelAuto(MapModel.Counter.XAutoReturn);
			}
			else if(!MapModel.Counter.IsShip(counter) && !MapModel.Counter.IsSatellite(counter) && !MapModel.Counter.IsCyber(counter)
				    && !MapModel.Counter.IsLand(counter))
			{
				counter.AddAuto(MapModel.Counter.XAutoReturn);
			}
			else
			{
				ErrorMessage(MsgNoReturn);
			}
		}
		private void OnAutoIntercept(MapModel.Counter counter)
		{
			// Same order of checks; auto-intercept also needs the flying-counter filter and
			// CanIntercept.
			if(_control.HasAutoSet(MapModel.Scenario.XSetAutoIntercept) && !_control.HasAutoIs(MapModel.Scenario.XSetAutoIntercept))
			{
				ErrorMessage(MsgNoAutoIntercept);
			}
			else if(!InCommand(counter))
			{
				ErrorMessage(MsgNoCommand);
			}
			else if(counter.HasAuto(MapModel.Counter.XAutoIntercept))
			{
				counter.DelAuto(MapModel.Counter.XAutoIntercept);
			}
			else if(!MapModel.Counter.IsShip(counter) && !MapModel.Counter.IsSatellite(counter) && !MapModel.Counter.IsCyber(counter) 
				    && !MapModel.Counter.IsLand(counter) && counter.CanIntercept())
			{
				counter.AddAuto(MapModel.Counter.XAutoIntercept);
			}
			else
			{
				ErrorMessage(MsgNoIntercept);
			}
		}
		private void OnAutoRescue(MapModel.Counter counter)
		{
			// Same order of checks; auto-rescue can be set only on a rescue mission.
			if(_control.HasAutoSet(MapModel.Scenario.XSetAutoRescue) && !_control.HasAutoIs(MapModel.Scenario.XSetAutoRescue))
			{
				ErrorMessage(MsgNoAutoRescue);
			}
			else if(!InCommand(counter))
			{
				ErrorMessage(MsgNoCommand);
			}
			else if(counter.HasAuto(MapModel.Counter.XAutoRescue))
			{
				counter.DelAuto(MapModel.Counter.XAutoRescue);
			}
			else if(MapModel.MissionClass.IsMissionRescue(counter))
			{
				counter.AddAuto(MapModel.Counter.XAutoRescue);
			}
			else
			{
				ErrorMessage(MsgNoRescue);
			}
		}
		private void OnAutoRefuel(MapModel.Counter counter)
		{
			// Same order of checks and the same flying-counter filter as auto-return.
			if(_control.HasAutoSet(MapModel.Scenario.XSetAutoRefuel) && !_control.HasAutoIs(MapModel.Scenario.XSetAutoRefuel))
			{
				ErrorMessage(MsgNoAutoRefuel);
			}
			else if(!InCommand(counter))
			{
				ErrorMessage(MsgNoCommand);
			}
			else if(counter.HasAuto(MapModel.Counter.XAutoRefuel))
			{
				counter.DelAuto(MapModel.Counter.XAutoRefuel);
			}
			else if(!MapModel.Counter.IsShip(counter) && !MapModel.Counter.IsSatellite(counter) && !MapModel.Counter.IsCyber(counter) 
				    && !MapModel.Counter.IsLand(counter))
			{
				counter.AddAuto(MapModel.Counter.XAutoRefuel);
			}
			else
			{
				ErrorMessage(MsgNoRefuel);
			}
		}
		private void OnStatusMenu(int idx)
		{
			switch(idx)
			{
			case 0: OnROE(); break;
			case 1: OnArrivals(); break;
			case 2: OnVictory(); break;
			case 3: OnCyber(); break;
			}
		}
		private void OnROE(bool show_error = true)
		{
			// With show_error false, as on scenario load, a scenario without ROE shows nothing
			// instead of a toast.
			if(_control.HasROE())
			{
				try
				{
					Activity activity = (Activity)_context;
					activity.RemoveDialog(XROEDialog);
					activity.ShowDialog(XROEDialog);
				}
				catch{}
			}
			else if(show_error)
			{
				ErrorMessage(MsgNoROE);
			}
		}
		private void OnArrivals()
		{
			// Uses the same test as Arrivals(): the dialog opens only if at least one arrival
			// names a valid side-A counter.
			bool arrivals = false;
			foreach(MapModel.Arrival arrival in _control.Arrivals)
			{
				int idx = arrival.Flight;
				try
				{
			        if(_control.Counters[idx].Unit.Side == MapModel.SideValue.XSideA)
			        {
				        arrivals = true;
				        break;
			        }
				}
			    catch{}			
		    }
			if(arrivals)
			{
		        try
			    {
				    Activity activity = (Activity)_context;
				    activity.RemoveDialog(XArrivalsDialog);
				    activity.ShowDialog(XArrivalsDialog);
			    }
			    catch {}
		    }
		    else
		    {
			    ErrorMessage(MsgNoArrivals);
		    }
		}
		private void OnViewMenu(int idx)
		{
			switch(idx)
			{
			// Each row toggles one overlay flag on the map view.
			case 0: _draw.IsRange = !_draw.IsRange; break;
			case 1: _draw.IsRadar = !_draw.IsRadar; break;
			case 2: _draw.IsWeapon = !_draw.IsWeapon; break;
			case 3: _draw.IsNames = !_draw.IsNames; break;
			case 4: _draw.IsStatus = !_draw.IsStatus; break;
			case 5: _draw.IsElevations = !_draw.IsElevations; break;
			case 6: _draw.IsMap = !_draw.IsMap; break;
			case 7: _draw.IsCommands = !_draw.IsCommands; break;
			case 8: _draw.IsGeneric = !_draw.IsGeneric; break;
			case 9: _draw.IsMissions = !_draw.IsMissions; break;
			case 10: _draw.IsZone = !_draw.IsZone; break;
			}
		}
	        
		private void OnDisplayMenu(int idx)
		{
			switch(idx)
			{
			// Rows 0 to 3 choose a highlight mode, and rows 4 to 11 toggle one name-display bit
			// each.
			case 0: SetHighlight(MapView.HighlightValue.XOrgHigh); break;
			case 1: SetHighlight(MapView.HighlightValue.XBingoHigh); break;
			case 2: SetHighlight(MapView.HighlightValue.XWinchesterHigh); break;
			case 3: SetHighlight(MapView.HighlightValue.XPackageHigh); break;
			case 4: ToggleNames(MapView.MapDraw.XLocationNames); break; 
			case 5: ToggleNames(MapView.MapDraw.XUnitNames); break; 
			case 6: ToggleNames(MapView.MapDraw.XBaseNames); break; 
			case 7: ToggleNames(MapView.MapDraw.XTargetNames); break; 
			case 8: ToggleNames(MapView.MapDraw.XSMSiteNames); break; 
			case 9: ToggleNames(MapView.MapDraw.XAAASiteNames); break; 	
			case 10: ToggleNames(MapView.MapDraw.XRadarNames); break; 	
			case 11: ToggleNames(MapView.MapDraw.XCommandNames); break; 					
			}
		}
		private void SetHighlight(MapView.HighlightValue highlight)
		{
			// The org highlight takes its group from the current selection before the mode is
			// applied.
			if(highlight == MapView.HighlightValue.XOrgHigh)
			{
				MapModel.Counter counter = _info.SelCounter;
				if(counter != null)
				{
					_draw.Org = counter.Org();
				}
			}
			_draw.SetHighlight(highlight);
		}
		private void ToggleNames(uint flag)
		{
			// Each name flag is a bit; testing it decides whether to clear it or set it.
			if(_draw.HasNameFlag(flag))
			{
				_draw.DelNameFlag(flag);
			}
			else
			{
				_draw.AddNameFlag(flag);
			}
		}
		private void OnSettingsMenu(int idx)
		{
			switch(idx)
			{
			case 0: OnAircraftSounds(); break;
			case 1: OnCombatSounds(); break;
			case 2: OnAutoFireInitial(); break;
			case 3: OnAutoReturnInitial(); break;
			case 4: _draw.IsEnvelopes = !_draw.IsEnvelopes; break;
			}
		}
		private void OnAircraftSounds()
		{
			// A click turns aircraft sound off only when it and master sound are both on.
			// Otherwise it turns aircraft sound and master sound on; if master sound was off,
			// combat sound is switched off so aircraft sound alone comes back.
			if(_info.AircraftSnds && _info.SoundOn)
			{
				_info.AircraftSnds = false;
				StopAircraftSound();
		    }
		    else
		    {
			    if(!_info.SoundOn)
			    {
				    _info.CombatSnds = false;
			    }
			    _info.AircraftSnds = _info.SoundOn = true;
		    }	
		}
		private void OnCombatSounds()
		{
			// The mirror image of OnAircraftSounds: turning combat sound on from silence leaves
			// aircraft sound off.
			if(_info.CombatSnds && _info.SoundOn)
			{
				_info.CombatSnds = false;
				StopAllSounds();
		    }
		    else
		    {
			    if(!_info.SoundOn)
			    {
				    _info.AircraftSnds = false;
			    }
			    _info.CombatSnds = _info.SoundOn = true;
		    }
		}
		private void OnAutoFireInitial()
		{
			// Only changes the default that AutoSettings applies to the next newly loaded
			// scenario; counters already on the map keep their flags.
			_info.AutoFire = !_info.AutoFire;
		}
		private void OnAutoReturnInitial()
		{
			_info.AutoReturn = !_info.AutoReturn;
		}
		private void OnHelpMenu(int idx)
		{
			switch(idx)
			{
			case 0: OnQuickReference(); break;
			case 1: OnScenarioBrief(); break;
			case 2: OnGettingStarted(); break;
			case 3: OnUserManual(); break;
			case 4: OnAbout(); break;
			}
		}
		private void OnQuickReference()
		{
			try
			{
		        ((Activity)_context).ShowDialog(XQuickDialog);		
			}
			catch{}
		}
		private void OnScenarioBrief()
		{
			// Does nothing when the scenario has no description.
			if(_description != "")
			{
				try
				{				
					Activity activity = (Activity)_context;
					activity.RemoveDialog(XBriefingDialog);
					activity.ShowDialog(XBriefingDialog);
				}
				catch{}
			}
		}
		private void OnGettingStarted()
		{
			try
			{
		        ((Activity)_context).ShowDialog(XStartedDialog);		
			}
			catch{}
		}
		private void OnUserManual()
		{
		    Android.Net.Uri uri = Android.Net.Uri.Parse("http://www.flightsim.example/ModernAirPower/user/index.html");
            Intent intent = new Intent(Intent.ActionView, uri);
            // Opens the user manual through a view intent, so an installed browser shows it
            // outside the app.
            _context.StartActivity(intent);
		}
		private void OnAbout()
		{
			try
			{
		        ((Activity)_context).ShowDialog(XAboutDialog);		
			}
			catch{}
		}
		private void ErrorMessage(string message)
		{
			// The same toast is reused, so each message replaces the text of the one before.
			_error_message.SetText(message);
			_error_message.Show();
		}
		private void StopAllSounds()
		{
			try
			{
				// Players are stopped but not released; PlaySoundId releases a slot's old player
				// when it reuses that slot.
				for(int ii = 0; ii < XMaxSound; ++ii)
				{
					MediaPlayer player = _sound_player[ii];
					if(player != null)
					{
				        player.Stop();
					}
				}
			}
			catch
			{
			    System.Console.WriteLine("StopAllSounds EXCEPTION");
			}
		}
		private void StopAircraftSound()
		{
			try
			{
				MediaPlayer player = _aircraft_player;
				if(player != null)
				{
					player.Stop();
				}
			}
			catch{System.Console.WriteLine("StopAircraftSound EXCEPTION");}
		}
		private bool EngineIteration(long interval)
		{
			bool ended = false;
			_hits.Clear();
			_shots.Clear();
			_crashed.Clear();
			_cyberattacks.Clear();
			// Every sub-step advances the model by the same real interval. A 30 ms tick at
			// _multiple 4 runs four steps of 0.03 s, 0.12 s of model time.
			double seconds = interval / 1000.0;
			string message = "";
			for(int ii = 0; ii < _multiple; ++ii)
			{
			    // Iteration returns false once the game ends; the remaining sub-steps are skipped
			    // and the caller runs EndOfGame.
			    if(!_control.Iteration(seconds, _crashed, _hits, _shots, _cyberattacks, ref message))
				{
					ended = true;
					break;
				}
				// _shots is not cleared between sub-steps, so earlier shots are seen again; the
				// WMD latch and the lasered flag keep each of them from being handled twice.
				SpecialShots(_shots);
			}
			// Sounds and map effects are produced once per tick, after all sub-steps, from the
			// combined lists.
			Cyberattacks(_cyberattacks);
		    FireSound(_shots);		
		    HitsSound(_hits);
		    SetCrashedHits(_crashed, _hits, message);
			return ended;
		}
		private void Cyberattacks(List<MapModel.PTarget> cyberattacks)
		{
		    // The cyber sound plays only when HasCyberattack accepts the list, but the map view is
		    // always given the list, even an empty one.
		    if(_control.HasCyberattack(cyberattacks))
			{
				CyberSound();
			}
			_draw.SetCyber(cyberattacks);
		}
		private void SpecialShots(List<MapModel.Shot> shots)
		{
			foreach(MapModel.Shot shot in shots)
			{
				SpecialShots(shot);
			}
		}
		private void SpecialShots(MapModel.Shot shot)
		{
			MapModel.Ordnance weapon = shot.Weapon;
			MapModel.SideValue side = _control.GetFiringSide(shot);
			// The first WMD shot from a side adds a map message and an alarm; a directed-energy
			// shot is drawn as a laser once and then flagged.
			if(MapModel.Ordnance.IsWMD(weapon) && !_has_wmd[(int)side])
			{
				string message = _control.SideString(side);
				message += MsgWMDShot;
				_draw.AddMessage(message);
				PlaySoundId(Resource.Raw.AlarmWMD);
				_has_wmd[(int)side] = true;
			}
			if(MapModel.Ordnance.IsDirectedEnergy(weapon) && !shot.HasFlag(MapModel.Shot.XShotLasered))
			{
				_draw.MakeLaser(shot);
				shot.AddFlag(MapModel.Shot.XShotLasered);
			}
		}
		private void EndOfGame()
		{
			// Runs on the engine timer thread: the simulation stops, fog of war and AI are lifted
			// from both sides, and the victory dialog is posted to the UI thread.
			OnMultiple(0);
			StopAircraftSound();
			OnMan(MapModel.SideValue.XSideA);
			OnMan(MapModel.SideValue.XSideB);
			Activity activity = (Activity)_context;
			activity.RunOnUiThread(() => OnVictory());
		}
		private void OnMan(MapModel.SideValue side)
		{
		    _control.SetFOW(side, false);
		    _control.SetAI(side, false);
		}
		private void FireSound(MapModel.Shot shot)
		{
			MapModel.Ordnance weapon = shot.Weapon;
			if(weapon != null)
			{
			    FireSound(weapon);
			}
		}
		private void FireSound(MapModel.Ordnance ordnance)
		{
			// A fire sound of -1, or one WeaponSoundId does not map, plays nothing.
			int fire_sound = ordnance.FireSound;
			if(fire_sound != -1)
			{
				int sound_id = WeaponSoundId(fire_sound);
				if(sound_id != -1)
				{
			        PlaySoundId(sound_id);
				}
			}
		}
		private void PlaySoundId(int id)
		{
			// Nothing plays with master sound off. Otherwise the first slot that is empty or
			// finished gets a new player, and if all four are still playing the request is
			// dropped.
			if(!_info.SoundOn){return;}
			try
			{
				for(int ii = 0; ii < XMaxSound; ++ii)
				{
					if(_sound_player[ii] == null || !_sound_player[ii].IsPlaying)
					{
						if(_sound_player[ii] != null)
						{
							_sound_player[ii].Release();
						}
						// When MediaPlayer.Create returns null the search stops, so that request
						// makes no sound.
						_sound_player[ii] = MediaPlayer.Create(_context, id);
						if(_sound_player[ii] == null)
						{
							break;
						}
						_sound_player[ii].Start();
						break;
					}
				}
			}
			catch
			{System.Console.WriteLine("PlaySoundId EXCEPTION");}
		}
		private void HitsSound(List<MapModel.Shot> hits)
		{
			// Combat sound must be on. Each distinct HitSound id plays once per tick, and the
			// first hit with that id decides the land or water variant.
			if(!_info.SoundOn || !_info.CombatSnds) {return;}
			List<int> played = new List<int>();
			foreach(MapModel.Shot shot in hits)
			{
				MapModel.Ordnance weapon = shot.Weapon;
				bool is_land = _control.Area(shot.Coor) != MapModel.AreaValue.XWaterArea;
				if(weapon != null && !played.Contains(weapon.HitSound))
				{
					HitSound(weapon, is_land);
					played.Add(weapon.HitSound);
				}
			}
		}
		private void HitSound(MapModel.Ordnance ordnance, bool is_land)
		{
			int hit_sound = ordnance.HitSound;
			if(hit_sound != -1)
			{
				// The land or water suffix only changes the result for hit sound 12; every other
				// id has one sound.
				char suffix = is_land ? 'l' : 'w';
				int sound_id = ExplosionSoundId(hit_sound, suffix);
				if(sound_id != -1)
				{
			        PlaySoundId(sound_id);
				}
			}
		}
		private void AircraftSound(MapModel.Counter counter)
		{
			// Only while the simulation runs and the counter is neither crashed nor in a hangar.
			// The aircraft class picks the sound family, and the prop flag picks the propeller
			// variant for planes.
			if(_multiple != 0 && !counter.HasFlag(MapModel.Counter.XCrashed | MapModel.Counter.XInHangar))
			{
			    MapModel.Aircraft aircraft = counter.Unit.Base;
			    switch(aircraft.Class)
			    {
			    case MapModel.AircraftClass.XLgPlane: 
					if(aircraft.HasFlag(MapModel.Aircraft.XProp))
					{
						LgPlanePSound(); 
					}
					else
					{
						LgPlaneSound(); 
					}
					break;
				case MapModel.AircraftClass.XSmPlane: 
					if(aircraft.HasFlag(MapModel.Aircraft.XProp))
					{
					    SmPlanePSound(); 									
					}
					else
					{
					    SmPlaneSound(); 
					}
					break;
				case MapModel.AircraftClass.XLgCopter: LgCopterSound(); break;
				case MapModel.AircraftClass.XSmCopter: SmCopterSound(); break;
				case MapModel.AircraftClass.XShip: ShipSound(); break;
			    }
			}
		}
		private void LgPlaneSound()
		{
			PlayAircraftSound(BomberSoundId());
		}
		private void SmPlaneSound()
		{
			PlayAircraftSound(FighterSoundId());
		}
		private void LgPlanePSound()
		{
			PlayAircraftSound(BomberPSoundId());
		}
		private void SmPlanePSound()
		{
			PlayAircraftSound(FighterPSoundId());
		}
		private void LgCopterSound()
		{
			PlayAircraftSound(HvyCopterSoundId());
		}
		private void SmCopterSound()
		{
			PlayAircraftSound(LtCopterSoundId());
		}
		private void ShipSound()
		{
			PlayAircraftSound(ShipSoundId());
		}
		private int WeaponSoundId(int fire_sound)
		{
			// Only the listed fire-sound ids have a resource; any other value returns -1 and stays
			// silent.
			switch(fire_sound)
			{
			case 0: return Resource.Raw.Weapon0;
			case 1: return Resource.Raw.Weapon1;
			case 2: return Resource.Raw.Weapon2;
			case 5: return Resource.Raw.Weapon5;
			case 7: return Resource.Raw.Weapon7;
			case 12: return Resource.Raw.Weapon12;
			case 14: return Resource.Raw.Weapon14;
			case 17: return Resource.Raw.Weapon17;
			case 19: return Resource.Raw.Weapon19;
			case 20: return Resource.Raw.Weapon20;
			default: return -1;
			}
		}
	    private int ExplosionSoundId(int hit_sound, char suffix)
		{
			// Only the listed hit-sound ids have a resource, with ids 16 and 17 among those
			// returning -1.
			switch (hit_sound)
			{
			    case 0: return Resource.Raw.Explosion0;
			    case 1: return Resource.Raw.Explosion1;
				case 2: return Resource.Raw.Explosion2;
				case 3: return Resource.Raw.Explosion3;
				case 4: return Resource.Raw.Explosion4;
				case 5: return Resource.Raw.Explosion5;
				case 6: return Resource.Raw.Explosion6;
				case 7: return Resource.Raw.Explosion7;
				case 8: return Resource.Raw.Explosion8;
				case 9: return Resource.Raw.Explosion9;
				case 10: return Resource.Raw.Explosion10;
				case 11: return Resource.Raw.Explosion11;
			    case 12: return suffix == 'l' ?  Resource.Raw.Explosion12l : Resource.Raw.Explosion12w;
				case 13: return Resource.Raw.Explosion13;
				case 14: return Resource.Raw.Explosion14;
				case 15: return Resource.Raw.Explosion15;
				case 18: return Resource.Raw.Explosion18;
				default: return -1;
			}
		}
		private int FighterSoundId()
		{
			// Next(10) returns 0 to 9 with equal odds, so each of the ten fighter sounds is
			// equally likely; the other picker methods do the same with their own counts.
			switch(_random.Next(10))
			{
			    case 0: return Resource.Raw.Fighter0;
			    case 1: return Resource.Raw.Fighter1;
				case 2: return Resource.Raw.Fighter2;
				case 3: return Resource.Raw.Fighter3;
				case 4: return Resource.Raw.Fighter4;
				case 5: return Resource.Raw.Fighter5;
				case 6: return Resource.Raw.Fighter6;
				case 7: return Resource.Raw.Fighter7;
				case 8: return Resource.Raw.Fighter8;
				case 9: return Resource.Raw.Fighter9;
				default: return Resource.Raw.Fighter0;
			}
		}
		private int FighterPSoundId()
		{
			switch(_random.Next(4))
			{
			case 0: return Resource.Raw.FighterP0;
			case 1: return Resource.Raw.FighterP1;
			case 2: return Resource.Raw.FighterP2;
			case 3: return Resource.Raw.FighterP3;
			default: return Resource.Raw.FighterP0;
			}
		}
		private int BomberSoundId()
		{
			switch(_random.Next(8))
			{
			    case 0: return Resource.Raw.Bomber0;
			    case 1: return Resource.Raw.Bomber1;
				case 2: return Resource.Raw.Bomber2;
				case 3: return Resource.Raw.Bomber3;
				case 4: return Resource.Raw.Bomber4;
				case 5: return Resource.Raw.Bomber5;
				case 6: return Resource.Raw.Bomber6;
				case 7: return Resource.Raw.Bomber7;
				default: return Resource.Raw.Bomber0;
			}
		}
		private int BomberPSoundId()
		{
			switch(_random.Next(4))
			{
			case 0: return Resource.Raw.BomberP0;
			case 1: return Resource.Raw.BomberP1;
			case 2: return Resource.Raw.BomberP2;
			case 3: return Resource.Raw.BomberP3;
			default: return Resource.Raw.BomberP0;
			}
		}
		private int HvyCopterSoundId()
		{
			switch(_random.Next(6))
			{
			    case 0: return Resource.Raw.HvyCopter0;
			    case 1: return Resource.Raw.HvyCopter1;
				case 2: return Resource.Raw.HvyCopter2;
				case 3: return Resource.Raw.HvyCopter3;
				case 4: return Resource.Raw.HvyCopter4;
				case 5: return Resource.Raw.HvyCopter5;
				default: return Resource.Raw.HvyCopter0;
			}
		}
		private int LtCopterSoundId()
		{
			switch(_random.Next(7))
			{
			    case 0: return Resource.Raw.LtCopter0;
			    case 1: return Resource.Raw.LtCopter1;
				case 2: return Resource.Raw.LtCopter2;
				case 3: return Resource.Raw.LtCopter3;
				case 4: return Resource.Raw.LtCopter4;
				case 5: return Resource.Raw.LtCopter5;
				case 6: return Resource.Raw.LtCopter6;
				default: return Resource.Raw.LtCopter0;
			}
		}
		private int ShipSoundId()
		{
			switch(_random.Next(3))
			{
			    case 0: return Resource.Raw.Ship0;
			    case 1: return Resource.Raw.Ship1;
				case 2: return Resource.Raw.Ship2;
				default: return Resource.Raw.Ship0;
			}
		}
		private void FireSound(List<MapModel.Shot> shots)
		{
			// Per tick, recon shots give one recon sound, weaponless shots one dogfight sound, and
			// each distinct fire-sound id plays once; radar-warning and lock checks run for every
			// shot.
			if (!_info.SoundOn || !_info.CombatSnds)
			{
				return;
			}
			bool played_fire = false;
			bool played_recon = false;
			List<int> fire_sounds = new List<int>();
			foreach (MapModel.Shot shot in shots)
			{
				MapModel.Ordnance weapon = shot.Weapon;
				if (shot.HasFlag(MapModel.Shot.XShotRecon))
				{
					if (!played_recon)
					{
						ReconSound();
					}
					played_recon = true;
				}
				else if (weapon == null)
				{
					if (!played_fire)
					{
						DogfightSound(shot);
					}
					played_fire = true;
				}
				else if(!fire_sounds.Contains(weapon.FireSound))
				{
					FireSound(weapon);
					fire_sounds.Add(weapon.FireSound);
				}
				RWRSound(shot);
				LockSound(shot);
			}
		}
		private void DogfightSound(MapModel.Shot shot)
		{
			try
			{
				// Shooter indexes _control.Counters; a bad index throws and the catch leaves the
				// dogfight silent. Propeller aircraft and helicopters get the propeller dogfight
				// sound.
				MapModel.Aircraft aircraft = _control.Counters[shot.Shooter].Unit.Base;
				if(aircraft.HasFlag(MapModel.Aircraft.XProp) || aircraft.IsCopter())
				{
					PlaySoundId(Resource.Raw.DogfightP);
				}
				else
				{
					PlaySoundId(Resource.Raw.Dogfight);
				}
			}
		    catch{}
	    }
		private void PlayAircraftSound(int id)
		{
		    try
		    {
				// Needs master sound, aircraft sound and a running layout. While the current
				// aircraft sound is still playing a new request is dropped; otherwise the old
				// player is released and a new one started.
				if(_info.SoundOn && _info.AircraftSnds && _is_running)
			    {
				    if(_aircraft_player == null || !_aircraft_player.IsPlaying)
				    {
					    if(_aircraft_player != null)
					    {
						    _aircraft_player.Release();
					    }
					    _aircraft_player = MediaPlayer.Create(_context, id);
					    if(_aircraft_player != null)
					    {
						    _aircraft_player.Start();
						}				
					}	
			    }
    		}
		    catch{System.Console.WriteLine("PlayAircraftSound EXCEPTION");}
		}
		private void RWRSound(MapModel.Shot shot)
		{
			MapModel.Ordnance weapon = shot.Weapon;
			// Warns only for a radar-using weapon that is not AAA and not a laser, aimed at an air
			// target that carries RWR and is the selected flight.
			if(weapon != null && weapon.UsesRadar() && !weapon.IsAAA() && !weapon.HasFlag(MapModel.Ordnance.XLaser) && shot.TargetIndex == MapModel.IndexValue.XAirIndex)
			{
		        try
		        {
			        MapModel.Counter counter = _control.Counters[shot.Target];
			        if(counter.Unit.Base.HasFlag(MapModel.Aircraft.XHasRWR) && counter == _info.SelCounter)
			        {
				        RWRSound();
		        	}
			    }
		        catch{}
            }
		}
		private void LockSound(MapModel.Shot shot)
		{
			MapModel.Ordnance weapon = shot.Weapon;
			// Plays only for an unguided air-to-ground weapon that is neither EMP nor laser, fired
			// by the selected flight.
			if(weapon != null && !weapon.IsGuided() && !weapon.HasFlag(MapModel.Ordnance.XEMPulse | MapModel.Ordnance.XLaser) && weapon.Type == MapModel.OrdnanceValue.XAirToGround)
			{
		        try
		        {
			        MapModel.Counter counter = _control.Counters[shot.Shooter];
			        if(counter == _info.SelCounter)
			        {
				        LockSound();
		        	}
			    }
		        catch{}
            }
		}
		private void RWRSound()
		{
			PlaySoundId(Resource.Raw.RWR);
		}
		private void LockSound()
		{
			PlaySoundId(Resource.Raw.Lock);
		}
		private void ELTSound()
		{
			PlaySoundId(Resource.Raw.ELT);
		}
		private void ReconSound()
		{
			PlaySoundId(Resource.Raw.Recon);
		}
		private void InjectSound()
		{
			PlaySoundId(Resource.Raw.Inject);
		}
		private void CyberSound()
		{
			PlaySoundId(Resource.Raw.Cyberattack);
		}
		private void SetCrashedHits(List<MapModel.Crashed> crashed, List<MapModel.Shot> hits, string message)
		{
			// The map view is updated only when there is something to show. A non-empty message
			// also triggers the ELT sound.
			if(crashed.Count != 0 || hits.Count != 0 || message != "")
			{
			    _draw.SetCrashedHits(crashed, hits, message);
			}
			if(message != "")
			{
				ELTSound();
			}
		}
		private void MakeCyberOrder(MapModel.Counter counter)
		{
			MapModel.Coordinate hot = _draw.Hot;
			if(MapModel.Counter.IsShip(counter))
			{
				return;
			}
			bool clear = false;
			// The 16-pixel tap radius is converted to map miles. range is passed by reference
			// through each search in turn, so any search can change the radius the next one uses.
			double range = _draw.PixelsToMiles(16.0f);
			MapModel.RadarSite radar_site = _control.FindRadarSite(hot, ref range, false);
			MapModel.SMSite sm_site = _control.FindSMSite(hot, ref range, false);
			MapModel.AirBase air_base = _control.FindAirBase(hot, ref range);
			MapModel.Target target = _control.FindTarget(hot, ref range, false);
			MapModel.AAASite aaa_site = _control.FindAAASite(hot, ref range, false);
			MapModel.CommandNode command_node = _control.FindCommandNode(hot, ref range, false);
			// The first attackable object wins, in the order target, air base, missile site, radar
			// site, AAA site, command node. The map marks it and the cyber sound plays only when
			// MakeCyberOrder succeeds.
			if(target != null && _control.CanAttack(counter, target))
			{
				MapModel.PTarget what = new MapModel.PTarget(_control.IndexOf(target), MapModel.IndexValue.XGroundIndex);
				if(_control.MakeCyberOrder(counter, what, clear))
				{
					_draw.SetCyber(what);
					CyberSound();
				}
			}
			else if(air_base != null && _control.CanAttack(counter, air_base))
			{
				MapModel.PTarget what = new MapModel.PTarget(_control.IndexOf(air_base), MapModel.IndexValue.XAirBaseIndex);
				if(_control.MakeCyberOrder(counter, what, clear))
				{
					_draw.SetCyber(what);
					CyberSound();
				}
			}
			else if(sm_site != null && _control.CanAttack(counter, sm_site))
			{
				MapModel.PTarget what = new MapModel.PTarget(_control.IndexOf(sm_site), MapModel.IndexValue.XSMSiteIndex);
				if(_control.MakeCyberOrder(counter, what, clear))
				{
					_draw.SetCyber(what);
					CyberSound();
				}
			}
			else if(radar_site != null && _control.CanAttack(counter, radar_site))
			{
				MapModel.PTarget what = new MapModel.PTarget(_control.IndexOf(radar_site), MapModel.IndexValue.XRadarSiteIndex);
			    if(_control.MakeCyberOrder(counter, what, clear))
				{
					_draw.SetCyber(what);
					CyberSound();
				}
			}
			else if(aaa_site != null && _control.CanAttack(counter, aaa_site))
			{
				MapModel.PTarget what = new MapModel.PTarget(_control.IndexOf(aaa_site), MapModel.IndexValue.XAAASiteIndex);
				if(_control.MakeCyberOrder(counter, what, clear))
				{
					_draw.SetCyber(what);
					CyberSound();
				}
			}
			else if(command_node != null && _control.CanAttack(counter, command_node))
			{
				MapModel.PTarget what = new MapModel.PTarget(_control.IndexOf(command_node), MapModel.IndexValue.XCommandNodeIndex);
				if(_control.MakeCyberOrder(counter, what, clear))
				{
					_draw.SetCyber(what);
					CyberSound();
				}
			}
			else
			{
				// Tapping where nothing attackable lies cancels the flight's cyber order.
				_control.DeleteCyberOrder(counter);
			}
			// A counter with the on-ground flag moves the hot point back to its own position.
			if(counter.HasFlag(MapModel.Counter.XOnGround))
			{
				_draw.Hot = counter.Coor;
			}
		}
		private void DetermineOrder(MapModel.Counter selected, int index, MapModel.Coordinate hot)
		{
			// A tap gives the first order that fits: land, then intercept, then attack, then
			// fly-to as the fallback, each with immediate true.
			if(!MakeLandOrder(selected, index, hot, true) && !MakeInterceptOrder(selected, index, hot, true) &&
			   !MakeAttackOrder(selected, index, hot, true))
			{
				MakeFlyToOrder(selected, index, hot, true);
			}
		}
		private bool MakeLandOrder(MapModel.Counter selected, int index, MapModel.Coordinate hot, bool immediate)
		{
			// Surface units never land. The first fitting destination is the air base, then the
			// target, then the ship under the tap.
			if(MapModel.Counter.IsSurface(selected))
			{
				return false;
			}
			double range = _draw.PixelsToMiles(16.0f);
			MapModel.Target target = _control.FindTarget(hot, ref range, false);
			MapModel.AirBase air_base = _control.FindAirBase(hot, ref range);
			MapModel.Counter ship = _control.FindShip(hot, ref range);
			MapModel.Coordinate to = MapModel.Coordinate.Invalid;
			if(air_base != null && _control.CanLand(selected, air_base))
			{
				to = air_base.Coor;
			}
			else if(target != null && _control.CanLand(selected, target))
			{
				to = target.Coor;
			}
			else if(ship != null && _control.CanLand(selected, ship))
			{
				to = ship.Coor;
			}
			if(!MapModel.Coordinate.IsValid(to))
			{
				return false;
			}
			// A land order carries only the destination and the counter index; the second
			// coordinate pair is zero and the target is -1.
			MapModel.Order order = new MapModel.Order(MapModel.OrderValue.XLandOrder, to.X, to.Y, 0.0, 0.0, index, -1, 0.0, 0, MapModel.ProfileValue.XDefaultAttack);
			_control.AddOrder(order, immediate, true);
			_draw.SelCounter = selected;
			return true;
		}
		private bool MakeReturnOrder(MapModel.Counter selected, int index, MapModel.Coordinate hot, bool immediate)
		{
			if(MapModel.Counter.IsSurface(selected))
			{
				return false;
			}
			MapModel.UnitItem unit = selected.Unit;
			// Searches around the counter's Base coordinate, not the tap, and accepts only a base
			// or ship on the flight's own side.
			MapModel.Coordinate home = selected.Base;
			double range = _draw.PixelsToMiles(16.0f);
			MapModel.AirBase air_base = _control.FindAirBase(home, ref range);
			MapModel.Counter ship = _control.FindShip(home, ref range);
			MapModel.Coordinate to = MapModel.Coordinate.Invalid;
			if(air_base != null && air_base.Side == unit.Side)
			{
				to = air_base.Coor;
			}
			else if(ship != null && ship.Unit.Side == unit.Side)
			{
				to = ship.Coor;
			}
			if(!MapModel.Coordinate.IsValid(to))
			{
				return false;
			}
			MapModel.Order order = new MapModel.Order(MapModel.OrderValue.XLandOrder, to.X, to.Y, 0.0, 0.0, index, -1, 0.0, 0, MapModel.ProfileValue.XDefaultAttack);
			_control.AddOrder(order, immediate, true);
			_draw.SelCounter = selected;
			return true;
		}
		private bool MakePatrolOrder(MapModel.Counter selected, int index, MapModel.Coordinate hot, bool immediate)
		{
			// The patrol runs from where the last queued order ends, or from the current position
			// when there are none.
			MapModel.Coordinate from = selected.Coor;
			LinkedListNode<MapModel.Order> last = _control.LastOrder(index, null);
			if(last != null)
			{
				from = last.Value.To;
			}
			// Ships may patrol only to water, and land units only to a point that is not water.
			if(MapModel.Counter.IsShip(selected) && _control.Area(hot) != MapModel.AreaValue.XWaterArea)
			{
				return false;
			}
			if(MapModel.Counter.IsLand(selected) && _control.Area(hot) == MapModel.AreaValue.XWaterArea)
			{
				return false;
			}
			MapModel.Order order = new MapModel.Order(MapModel.OrderValue.XPatrolOrder, hot.X, hot.Y, from.X, from.Y, index, -1, 0.0, 0, MapModel.ProfileValue.XDefaultAttack);
			_control.AddOrder(order, immediate, true);
			_draw.SelCounter = selected;
			return true;
		}
		private bool MakeInterceptOrder(MapModel.Counter selected, int index, MapModel.Coordinate hot, bool immediate)
		{
			double range = _draw.PixelsToMiles(16.0f);
			// Any counter near the tap other than the selected one becomes the intercept target,
			// given by its index in the counter list.
			MapModel.Counter counter = _control.FindCounter(selected, range, hot);
			if(counter != null && counter != selected)
			{
				int target = _control.IndexOf(counter);
				MapModel.Order order = new MapModel.Order(MapModel.OrderValue.XInterceptOrder, hot.X, hot.Y, 0.0, 0.0, index, target, 0.0, 0, MapModel.ProfileValue.XDefaultAttack);
				_control.AddOrder(order, immediate, true);
				_draw.SelCounter = selected;
				AircraftSound(selected);
				return true;
			}
			return false;
		}
		private bool MakeAttackOrder(MapModel.Counter selected, int index, MapModel.Coordinate hot, bool immediate)
		{
			// Ships cannot take an attack order and use MakeFiring instead. The search order below
			// matches MakeCyberOrder, but the attack order goes to the chosen object's
			// coordinates.
			if(MapModel.Counter.IsShip(selected))
			{
				return false;
			}
			double range = _draw.PixelsToMiles(16.0f);
			MapModel.RadarSite radar_site = _control.FindRadarSite(hot, ref range, false);
			MapModel.SMSite sm_site = _control.FindSMSite(hot, ref range, false);
			MapModel.AirBase air_base = _control.FindAirBase(hot, ref range);
			MapModel.Target target = _control.FindTarget(hot, ref range, false);
			MapModel.AAASite aaa_site = _control.FindAAASite(hot, ref range, false);
			MapModel.CommandNode command_node = _control.FindCommandNode(hot, ref range, false);
			MapModel.Coordinate to = MapModel.Coordinate.Invalid;
			if(target != null && _control.CanAttack(selected, target))
			{
				to = target.Coor;
			}
			else if(air_base != null && _control.CanAttack(selected, air_base))
			{
				to = air_base.Coor;
			}
			else if(sm_site != null && _control.CanAttack(selected, sm_site))
			{
				to = sm_site.Coor;
			}
			else if(radar_site != null && _control.CanAttack(selected, radar_site))
			{
				to = radar_site.Coor;
			}
			else if(aaa_site != null && _control.CanAttack(selected, aaa_site))
			{
				to = aaa_site.Coor;
			}
			else if(command_node != null && _control.CanAttack(selected, command_node))
			{
				to = command_node.Coor;
			}
			if(MapModel.Coordinate.IsValid(to))
			{
				MapModel.Order order = new MapModel.Order(MapModel.OrderValue.XAttackOrder, to.X, to.Y, 0.0, 0.0, index, 0, 0.0, 0, MapModel.ProfileValue.XDefaultAttack);
				_control.AddOrder(order, immediate, true);
				_draw.SelCounter = selected;
				AircraftSound(selected);
				return true;
			}
			// The error toast appears only when something was found but none of it can be
			// attacked; an empty tap returns false quietly so DetermineOrder falls through to
			// fly-to.
			if(target != null || air_base != null || sm_site != null || command_node != null || aaa_site != null || radar_site != null)
			{
				ErrorMessage(MsgNoAttack);
			}
			return false;
		}
		private void MakeFlyToOrder(MapModel.Counter selected, int index, MapModel.Coordinate hot, bool immediate)
		{
			double range = _draw.PixelsToMiles(16.0f);
			// A tap near a generic order moves the destination to that order's origin, and the
			// generic order's steps are appended after the fly-to.
			MapModel.GenericOrder generic = _control.FindGeneric(hot, range);
			if(generic != null)
			{
				hot = generic.Origin();
			}
			MapModel.Order order = new MapModel.Order(MapModel.OrderValue.XFlyToOrder, hot.X, hot.Y, 0.0, 0.0, index, -1, 0.0, 0, MapModel.ProfileValue.XDefaultAttack);
			_control.AddOrder(order, immediate, true);
			if(generic != null)
			{
				AddGeneric(generic, selected);
			}
			_draw.SelCounter = selected;
			AircraftSound(selected);
		}
		private bool MakeFlyHighOrder(MapModel.Counter selected, int index, MapModel.Coordinate hot, bool immediate)
		{
			// Surface units and aircraft with the high-ceiling flag cannot change altitude by
			// order; the order sits where the last queued order ends.
			if(MapModel.Counter.IsSurface(selected) || selected.Unit.Base.HasFlag(MapModel.Aircraft.XHighCeiling))
			{
				return false;
			}
			MapModel.Coordinate at = selected.Coor;
			LinkedListNode<MapModel.Order> last = _control.LastOrder(index, null);
			if(last != null)
			{
				at = last.Value.To;
			}
			MapModel.Order order = new MapModel.Order(MapModel.OrderValue.XFlyHighOrder, at.X, at.Y, 0.0, 0.0, index, -1, 0.0, 0, MapModel.ProfileValue.XDefaultAttack);
			_control.AddOrder(order, immediate, true);
			_draw.SelCounter = selected;
			return true;
		}
		private bool MakeFlyLowOrder(MapModel.Counter selected, int index, MapModel.Coordinate hot, bool immediate)
		{
			if(MapModel.Counter.IsSurface(selected) || selected.Unit.Base.HasFlag(MapModel.Aircraft.XHighCeiling))
			{
				return false;
			}
			MapModel.Coordinate at = selected.Coor;
			LinkedListNode<MapModel.Order> last = _control.LastOrder(index, null);
			if(last != null)
			{
				at = last.Value.To;
			}
			MapModel.Order order = new MapModel.Order(MapModel.OrderValue.XFlyLowOrder, at.X, at.Y, 0.0, 0.0, index, -1, 0.0, 0, MapModel.ProfileValue.XDefaultAttack);
			_control.AddOrder(order, immediate, true);
			_draw.SelCounter = selected;
			return true;
		}
		private bool MakeChaffOrder(MapModel.Counter selected, int index, MapModel.Coordinate hot, bool immediate)
		{
			// Needs chaff on board; the order sits where the last queued order ends, or at the
			// current position.
			if(selected.TotalChaff() == 0)
			{
				return false;
			}
			MapModel.Coordinate at = selected.Coor;
			LinkedListNode<MapModel.Order> last = _control.LastOrder(index, null);
			if(last != null)
			{
				at = last.Value.To;
			}
			MapModel.Order order = new MapModel.Order(MapModel.OrderValue.XChaffOrder, at.X, at.Y, 0.0, 0.0, index, -1, 0.0, 0, MapModel.ProfileValue.XDefaultAttack);
			_control.AddOrder(order, immediate, true);
			_draw.SelCounter = selected;
			return true;
		}
		private bool MakeIncSpeedOrder(MapModel.Counter selected, int index, MapModel.Coordinate hot, bool immediate)
		{
			MapModel.Coordinate at = selected.Coor;
			// The speed change is placed where the last queued order ends, or at the current
			// position when there is none.
			LinkedListNode<MapModel.Order> last = _control.LastOrder(selected, null);
			if(last != null)
			{
				at = last.Value.To;
			}
			MapModel.Order order = new MapModel.Order(MapModel.OrderValue.XIncSpeedOrder, at.X, at.Y, 0.0, 0.0, index, -1, 0.0, 0, MapModel.ProfileValue.XDefaultAttack);
			_control.AddOrder(order, immediate, true);
			_draw.SelCounter = selected;
			return true;
		}
		private bool MakeDecSpeedOrder(MapModel.Counter selected, int index, MapModel.Coordinate hot, bool immediate)
		{
			MapModel.Coordinate at = selected.Coor;
			LinkedListNode<MapModel.Order> last = _control.LastOrder(selected, null);
			if(last != null)
			{
				at = last.Value.To;
			}
			MapModel.Order order = new MapModel.Order(MapModel.OrderValue.XDecSpeedOrder, at.X, at.Y, 0.0, 0.0, index, -1, 0.0, 0, MapModel.ProfileValue.XDefaultAttack);
			_control.AddOrder(order, immediate, true);
			_draw.SelCounter = selected;
			return true;
		}
		private bool MakeEscortOrder(MapModel.Counter selected, int index, MapModel.Coordinate hot, bool immediate)
		{
			MapModel.SideValue side = selected.Unit.Side;
			double range = _draw.PixelsToMiles(16.0f);
			MapModel.Counter counter = _control.FindCounter(selected, range, hot);
			_draw.SelCounter = selected;
			// The other counter must be interceptable for the flight's side and not the flight
			// itself; the order points at its current position and stores its index.
			if(counter != null && counter.Interceptable(side) && counter != selected)
			{
				int target = _control.IndexOf(counter);
				MapModel.Order order = new MapModel.Order(MapModel.OrderValue.XEscortOrder, counter.Coor.X, counter.Coor.Y, 0.0, 0.0, index, target, 0.0, 0, MapModel.ProfileValue.XDefaultAttack);
				_control.AddOrder(order, immediate, true);
				_draw.SelCounter = selected;
				return true;
			}
			return false;
		}
		private bool MakeFollowOrder(MapModel.Counter selected, int index, MapModel.Coordinate hot, bool immediate)
		{
			MapModel.SideValue side = selected.Unit.Side;
			double range = _draw.PixelsToMiles(16.0f);
			MapModel.Counter counter = _control.FindCounter(selected, range, hot);
			_draw.SelCounter = selected;
			if(counter != null && counter.Interceptable(side) && counter != selected)
			{
				int target = _control.IndexOf(counter);
				MapModel.Order order = new MapModel.Order(MapModel.OrderValue.XFollowOrder, counter.Coor.X, counter.Coor.Y, 0.0, 0.0, index, target, 0.0, 0, MapModel.ProfileValue.XDefaultAttack);
				_control.AddOrder(order, immediate, true);
				_draw.SelCounter = selected;
				return true;
			}
			return false;
		}
		/* Precondition: none.
		   Postcondition: selects the known flight at the hot location, or clears the selection. */
		public void OnPeek()
		{
			MapModel.Coordinate hot = _draw.Hot;
			double range = _draw.PixelsToMiles(16.0f);
			MapModel.Counter selected = _draw.SelCounter;
			// Only a counter the player's side knows about can be picked. A known counter is
			// selected in both views and plays its aircraft sound.
			MapModel.Counter counter = _control.FindCounter(selected, range, hot);
			if(counter != null && _control.KnownFlight(counter))
			{
				_draw.SelCounter = counter;
				_draw.Org = counter.Org();
				_info.SelCounter = counter;
				AircraftSound(counter);
			}
			else
			{
				// Only the map view's selection is cleared; the info panel keeps its selected
				// flight.
				_draw.SelCounter = null;
			}
		}
		/* Precondition: none.
		   Postcondition: gives the selected flight an order for the hot location. */
		public void OnPoke()
		{
			MapModel.Counter counter = _info.SelCounter;
			if(counter == null)
			{
				return;
			}
			if(!InCommand(counter))
			{
				ErrorMessage(MsgNoCommand);
				return;
			}
			int index = _control.IndexOf(counter);
			MapModel.Coordinate hot = _draw.Hot;
			MapModel.Aircraft aircraft = counter.Unit.Base;
			// Cyber flights make cyber orders, a ship tapping non-water fires directly, and
			// everything else goes through DetermineOrder.
			if(aircraft.IsCyber())
			{
				MakeCyberOrder(counter);
			}
			else if(aircraft.IsShip() && _control.Area(hot) != MapModel.AreaValue.XWaterArea)
			{
				MakeFiring(counter);
			}
			else
			{
				DetermineOrder(counter, index, hot);
			}
		}
		/* Precondition: none.
		   Postcondition: shows the command dialog for the selected flight. */
		public void OnPump()
		{
			MapModel.Counter counter = _info.SelCounter;
			if(counter == null)
			{
				return;
			}
			if(!InCommand(counter))
			{
				ErrorMessage(MsgNoCommand);
				return;
			}
			try
			{
				((Activity)_context).ShowDialog(XCommandDialog);
			}
			catch{}
		}
		/* Precondition: none.
		   Postcondition: shows the flights at the air base or ship at the hot location, or toggles the missile site there. */
		public void OnSelect()
		{
		    MapModel.Coordinate hot = _draw.Hot;
		    double range = _draw.PixelsToMiles(16.0f);
			MapModel.AirBase air_base = _control.FindAirBase(hot, ref range);
			MapModel.Counter ship = _control.FindShip(hot, ref range);
			MapModel.SMSite sm_site = _control.FindSMSite(hot, ref range, false);
			// An air base at the tap wins over a ship, and a ship over a missile site.
			if(air_base != null)
			{
				hot = air_base.Coor;
				// The hangar list is stored even when the base is under fog of war and the dialog
				// is refused.
				_air_base_sel = _control.InHangar(hot);
				if(_control.IsFOW(air_base.Side))
				{
					ErrorMessage(MsgAirBaseEnemy);
				}
				else if(_air_base_sel.Count == 0)
				{
					ErrorMessage(MsgLocationEmpty);
				}
				else
				{
					try
					{
						Activity activity = (Activity)_context;
						activity.RemoveDialog(XAirBaseDialog);
						activity.ShowDialog(XAirBaseDialog);
					}
					catch{}
				}
			}
			else if(ship != null)
			{
				MapModel.SideValue side = ship.Unit.Side;
				hot = ship.Coor;
				_air_base_sel = _control.InHangar(hot);
				if(_control.IsFOW(side))
				{
					ErrorMessage(MsgShipEnemy);
				}
				else if(_air_base_sel.Count == 0)
				{
					ErrorMessage(MsgLocationEmpty);
				}
				else
				{
					try
					{
						Activity activity = (Activity)_context;
						activity.RemoveDialog(XAirBaseDialog);
						activity.ShowDialog(XAirBaseDialog);
					}
					catch{}
				}
			}
			else if(sm_site != null)
			{
				hot = sm_site.Coor;
				if(_control.IsFOW(sm_site.Side))
				{
					ErrorMessage(MsgSMSiteEnemy);
				}
				else if(sm_site.HasFlag(MapModel.SMSite.XSMInactive))
				{
					sm_site.DelFlag(MapModel.SMSite.XSMInactive);
				}
				else
				{
					sm_site.AddFlag(MapModel.SMSite.XSMInactive);
				}
			}
		}
		/* Precondition: none.
		   Postcondition: called by MapView::Info after a new flight has been selected. */
		public void OnSelChange()
		{
			MapModel.Counter counter = _info.SelCounter;
			if(counter != null)
			{
				_draw.SelCounter = counter;
				_draw.Org = counter.Org();
				// The map view is then asked to bring the counter's position into view through
				// MinimalTo.
				_draw.MinimalTo(counter.Coor);
				AircraftSound(counter);
			}
		}
		/* Precondition: none.
	       Postcondition: called by Info::Activity when speed increase/decrease button pressed. */
		public void OnMultiple(int idx)
		{
			// The same number is both the sub-step count for the engine and the speed shown in the
			// info panel; 0 stops play.
			_multiple = idx;
			_info.Speed = idx;
		}
		/* Precondition: none.
	       Postcondition: called by Info::Activity when Speed Up/Down button is pressed. */
		public void OnSpeed(double x)
		{
			MapModel.Counter counter = _info.SelCounter;
			if(counter != null)
			{
				counter.SetSpeed(x);
			}
		}
		/* Precondition: none.
		   Postcondition: called by MapView::Info when Load button pressed. */
		public void OnLoad()
		{
			OnMultiple(0);
			try
			{
		        ((Activity)_context).ShowDialog(XFileLoadDialog);		
			}
			catch{}
		}
		/* Precondition: idx > 0 is index of scenario in list of scenarios (e.g. 1 = Flight01, etc.)
		   Postcondition: stops simulation then loads scenario by index. */
		public string LoadFile(int idx)
		{
			OnMultiple(0);
			_description = "";
			TextReader istr = AssetsFileRead(_scenario_list[idx]);
			if(istr == null || !_control.New(istr))
			{
				ErrorMessage(MsgErrRead);
			}
			else
			{
				ReadDescription(istr);
			}	   
			if(istr != null)
			{
				istr.Close();
			}
			// The scripted order runs after the load and before side B is set to fog of war and
			// AI.
			AIScript(idx);
 		    _control.SetFOW(MapModel.SideValue.XSideB, true);
		    _control.SetAI(MapModel.SideValue.XSideB, true);
			_sel_counter = -1;
			AutoSettings();
			OnROE(false);
			if(_description != "")
			{
				OnScenarioBrief();
			}
			Startup();
			return _control.Title;
		}
		private void AIScript(int idx)
		{
			// Only one scenario index gets a fixed cyber order, from counter 2 against air base 1;
			// any failure is swallowed.
			if(idx == 14)
			{
				try
				{
					MapModel.Counter counter = _control.Counters[2];
					MapModel.PTarget what = new MapModel.PTarget(1, MapModel.IndexValue.XAirBaseIndex);
					bool clear = false;
					_control.MakeCyberOrder(counter, what, clear);
				}
				catch{}
			}
		}
		private void MakeFiring(MapModel.Counter counter)
		{
			// Holds the first refusal from CanFireX, so the toast explains the earliest candidate
			// that could not be hit.
			string message = "";
			MapModel.Coordinate hot = _draw.Hot;
			double range = _draw.PixelsToMiles(16.0f);
			MapModel.SMSite sm_site = _control.FindSMSite(hot, ref range, false);
			// Candidates are tried in order: missile site, radar site, known air base, known
			// target, AAA site, command node. The first one CanFireX accepts with an empty string
			// is fired on, sounded, and run through SpecialShots.
			if(sm_site != null)
			{
				string fire_message = _control.CanFireX(counter, sm_site);
				if(fire_message == "")
				{
				    MapModel.Shot shot = new MapModel.Shot();
				    _control.MakeShot(shot, counter, sm_site);
			        FireSound(shot);
					SpecialShots(shot);
				    return;
				}
				if(message == "")
				{
					message = fire_message;
				}
			}
			MapModel.RadarSite radar_site = _control.FindRadarSite(hot, ref range, false);
			if(radar_site != null)
			{
				MapModel.Coordinate coordinate = radar_site.Coor;
				MapModel.SideValue side = radar_site.Side;
				bool moving = radar_site.HasFlag(MapModel.RadarSite.XRadarIsMobile);
				string fire_message = _control.CanFireX(counter, side, coordinate, true, false, false, moving);
				if(fire_message == "")
				{
				    MapModel.Shot shot = new MapModel.Shot();
				    _control.MakeShot(shot, counter, radar_site);
			        FireSound(shot);
					SpecialShots(shot);
				    return;
				}
				if(message == "")
				{
					message = fire_message;
				}
			}
			MapModel.AirBase air_base = _control.FindAirBase(hot, ref range);
			if(air_base != null && _control.KnownAirBase(air_base))
			{
				MapModel.Coordinate coordinate = air_base.Coor;
				MapModel.SideValue side = air_base.Side;
				// An air base counts as radar-bearing for CanFireX when its Range() is non-zero.
				bool sead = air_base.Range() != 0.0;
				string fire_message = _control.CanFireX(counter, side, coordinate, sead, false, false, false);
				if(fire_message == "")
				{
				    MapModel.Shot shot = new MapModel.Shot();
				    _control.MakeShot(shot, counter, air_base);
			        FireSound(shot);
					SpecialShots(shot);
				    return;
				}
				if(message == "")
				{
					message = fire_message;
				}
			}
			MapModel.Target target = _control.FindTarget(hot, ref range, false);
			if(target != null && _control.KnownTarget(target))
			{
				MapModel.Coordinate coordinate = target.Coor;
				MapModel.SideValue side = target.Side;
				bool sead = target.HasRadar();
				bool is_sub = target.IsUnderwater();
				bool anti_ship = (target.Asset == MapModel.AssetValue.XNavalAsset);
				// A target whose asset type has a non-zero maximum speed is passed as moving;
				// naval assets are passed as anti-ship, underwater targets as submarine.
				bool moving = _control.MaxSpeed(target.Asset) != 0.0;
				string fire_message = _control.CanFireX(counter, side, coordinate, sead, is_sub, anti_ship, moving);
				if(fire_message == "")
				{
				    MapModel.Shot shot = new MapModel.Shot();
				    _control.MakeShot(shot, counter, target);
			        FireSound(shot);
					SpecialShots(shot);
				    return;
				}
				if(message == "")
				{
					message = fire_message;
				}
			}
			MapModel.AAASite aaa_site = _control.FindAAASite(hot, ref range, false);
			if(aaa_site != null)
			{
				MapModel.Coordinate coordinate = aaa_site.Coor;
				MapModel.SideValue side = aaa_site.Side;
				bool sead = aaa_site.HasRadar();
				string fire_message = _control.CanFireX(counter, side, coordinate, sead, false, false, false);
				if(fire_message == "")
				{
				    MapModel.Shot shot = new MapModel.Shot();
				    _control.MakeShot(shot, counter, aaa_site);
			        FireSound(shot);
					SpecialShots(shot);
				    return;
				}
				if(message == "")
				{
					message = fire_message;
				}
			}
			MapModel.CommandNode command_node = _control.FindCommandNode(hot, ref range, false);
			if(command_node != null)
			{
				MapModel.Coordinate coordinate = command_node.Coor;
				MapModel.SideValue side = command_node.Side;
				bool moving = command_node.HasFlag(MapModel.CommandNode.XNodeIsMobile); 
				string fire_message = _control.CanFireX(counter, side, coordinate, false, false, false, moving);
				if(fire_message == "")
				{
				    MapModel.Shot shot = new MapModel.Shot();
				    _control.MakeShot(shot, counter, command_node);
			        FireSound(shot);
				    SpecialShots(shot);
				    return;
				}
				if(message == "")
				{
					message = fire_message;
				}
			}
			// With no candidate accepted, the first refusal message is shown; with no candidates
			// at all, nothing is shown.
			if(message != "")
			{
			    ErrorMessage(message);
			}
			
		}
		public void AircraftCallback()
		{
			if(_multiple != 0 && _is_running)
			{
				// selection.Select() is asked once for each visible counter, and the last counter
				// for which it returned true gets the aircraft sound.
				Clash.Selection selection = new Clash.Selection();
				    MapModel.Counter selected = null;
			    foreach(MapModel.Counter counter in _control.Counters)
			    {
				    if(_control.VisibleFlight(counter) && selection.Select())
				    {
				        selected = counter;
				    }
			    }
			    if(selected != null)
			    {
				    AircraftSound(selected);
				}
    		}
		}
		public void EngineCallback()
		{
			if(_is_running)
			{
			    long now = _watch.ElapsedMilliseconds;
				// Measured between ticks rather than assumed to be XEngineInterval, so a late tick
				// advances the model by the time that actually passed.
				long interval = now - _last_time;
			    bool ended = EngineIteration(interval);
				_last_time = now;
			    if(ended)
			    {			
				    EndOfGame();
			    }
			}
		}
		/* Precondition: none.
		   Postcondition: toggles the simulation between running and stopped. */
		public void ToggleRun()
		{
			int speed;
			// Only 0 and 1 are used: any running speed, even above 1, stops, and a stop restarts
			// at normal speed.
			if(_multiple != 0)
			{
				speed = 0;
			}
			else
			{
				speed = 1;
			}
			OnMultiple(speed);	
		}
		/* Precondition: none.
		   Postcondition: called by MapView::Activity. Returns true if running and false if stopped. */
		public bool IsRunning()
		{
			return _multiple != 0;
		}
		/* Precondition: none.
		   Postcondition: called by MapView::Activity. Shows quick reference dialog. */
		public void OnHelp()
		{
			OnQuickReference();
		}
		private void Initialize()
		{
			// Loads area data and the outline and picture tables, subscribes to the views' events,
			// and resets speed, selection and timing before the views are added.
			_control.SetAreaName("Main.dat");
			InitOutlines();
			_info.OnScaling += OnScaling;
			_info.OnSelChange += OnSelChange;
			_info.OnMultiple += OnMultiple;
			_info.OnSpeed += OnSpeed;
			_info.OnAltitude += OnAltitude;
			_info.OnOrdnance += OnOrdnance;
			_info.OnLoad += OnLoad;
			_info.OnMenu += OnMenu;
			InitPictures();
			_draw.OnPeek += OnPeek;
			_draw.OnPoke += OnPoke;
			_draw.OnPump += OnPump;
			_draw.OnSelect += OnSelect;
			_draw.SetMainBitmap(Resource.Drawable.Main_50, 2);
			_multiple = 0;
			_sel_counter = -1;
			_last_time = 0;
			// One toast is created here and reused by ErrorMessage for every message.
			_error_message = Toast.MakeText(_context, "", ToastLength.Short);
			int width = LinearLayout.LayoutParams.MatchParent;
			int height = LinearLayout.LayoutParams.MatchParent;
			// The map view is added before the info panel; OnLayout then places both by hand.
			base.AddView(_draw, new LinearLayout.LayoutParams(width, height));
			base.AddView(_info, new LinearLayout.LayoutParams(width, height));
		}
		
		private void InitOutlines()
		{
			// Each name maps to an outline index, and names that share an index reuse the same
			// drawing.
			_draw.AddOutline("F-22_A", 0);
			_draw.AddOutline("F-35_A", 1);
			_draw.AddOutline("B-52_A", 2);
			_draw.AddOutline("F-16_A", 3);
			_draw.AddOutline("CH-47_A", 4);
			_draw.AddOutline("Su-27_B", 5);
			_draw.AddOutline("Su-30_B", 5);
			_draw.AddOutline("E-2_A", 6);
			_draw.AddOutline("KC-135_A", 7);
			_draw.AddOutline("B-2_A", 8);
			_draw.AddOutline("E-3_A", 9);
			_draw.AddOutline("U-2_A", 10);
			_draw.AddOutline("A-10_A", 11);
			_draw.AddOutline("KJ-2000_B", 12);
			_draw.AddOutline("J-11_B", 13);
			_draw.AddOutline("KC-46_A", 14);
			_draw.AddOutline("P-8_A", 14);
			_draw.AddOutline("MQ-47B_A", 15);
			_draw.AddOutline("MiG-17_B", 16);
			_draw.AddOutline("MiG-19_B", 17);
			_draw.AddOutline("J-7_B", 18);
			_draw.AddOutline("MiG-21_B", 18);
			_draw.AddOutline("F-15_A", 19);
			_draw.AddOutline("CV-22_A", 20);
			_draw.AddOutline("RC-135_A", 21);
			_draw.AddOutline("C-130_A", 22);
			_draw.AddOutline("EC-130_A", 22);
			_draw.AddOutline("SSBN_Jin_B", 23);
			_draw.AddOutline("MQ-9B_Reaper_A", 24);
			_draw.AddOutline("Quickbird_A", 25);
			_draw.AddOutline("CVN_Nimitz_A", 26);
			_draw.AddOutline("CG_Ticonderoga_A", 27);
			_draw.AddOutline("F/A-18E/F_A", 28);
			_draw.AddOutline("EA-777_A", 29);
			_draw.AddOutline("MQ-170_Sentinel_A", 30);
			_draw.AddOutline("Dark_Sword_B", 31);
	    }	
		/* Precondition: none.
	       Postcondition: called when the simulation is initialized. */
		private void InitPictures()
		{
			// Each name maps to a picture index for the info panel; several names share an index
			// and show the same picture.
			_info.AddPicture("F-22", 0);
			_info.AddPicture("F-35", 1);
			_info.AddPicture("B-52", 2);
			_info.AddPicture("F-16", 3);
			_info.AddPicture("CH-47", 4);
			_info.AddPicture("J-11", 5);
			_info.AddPicture("Su-27", 5);
			_info.AddPicture("E-2", 6);
			_info.AddPicture("KC-135", 7);
			_info.AddPicture("B-2", 8);
			_info.AddPicture("E-3", 9);
			_info.AddPicture("U-2", 10);
			_info.AddPicture("A-10", 11);
			_info.AddPicture("Su-30", 12);
			_info.AddPicture("J-7_UAV", 13);
			_info.AddPicture("KC-46", 14);
			_info.AddPicture("J-8", 14);
			_info.AddPicture("MQ-47B", 15);
			_info.AddPicture("KJ-2000", 16);
			_info.AddPicture("MiG-17", 17);
			_info.AddPicture("MiG-19", 18);
			_info.AddPicture("MiG-21", 19);
			_info.AddPicture("F-15E", 20);
			_info.AddPicture("F-15C", 21);
			_info.AddPicture("CV-22", 22);
			_info.AddPicture("RC-135", 23);
			_info.AddPicture("C-130", 24);
			_info.AddPicture("EC-130", 24);
			_info.AddPicture("SSBN_Jin", 25);
			_info.AddPicture("P-8", 26);
			_info.AddPicture("Cyber_Flight", 27);
			_info.AddPicture("Quickbird", 28);
			_info.AddPicture("MQ-9B_Reaper", 29);
			_info.AddPicture("F/A-18E/F", 30);
			_info.AddPicture("CVN_Nimitz", 31);
			_info.AddPicture("CG_Ticonderoga", 32);
			_info.AddPicture("MQ-170_Sentinel", 33);
			_info.AddPicture("EA-777", 34);
			_info.AddPicture("Dark_Sword", 35);
	    }
	    /// <summary>
	    /// Each task keeps the layout and calls back into it on the timer's thread; a new task is
	    /// made each time ResumeTimers schedules one.
	    /// </summary>
	    private class EngineTimerTask : TimerTask
	    {
		    private MainLayout _main;
		    public EngineTimerTask(MainLayout main)
		    {
			    _main = main;
		    }
		    public override void Run()
		    {
			    _main.EngineCallback();
		    }
	    }
	    private class AircraftTimerTask : TimerTask
	    {
		    private MainLayout _main;
		    public AircraftTimerTask(MainLayout main)
		    {
			    _main = main;
		    }
		    public override void Run()
		    {
			    _main.AircraftCallback();
		    }
	    }
	}
}
