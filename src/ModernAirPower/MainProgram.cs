/*
 * The Android entry activity, which hands all game display and logic to a MainLayout view and acts
 * as a host for menus and dialogs. OnCreate builds the view, which later calls for dialogs by id;
 * OnCreateDialog sends each id to a builder method that fills title and content from the view's
 * current data. Selections in list dialogs go back to the view as the chosen index, and menu items
 * call toggle and run methods on the view. Life-cycle events pause, resume and dispose the view.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Webkit;

namespace ModernAirPower
{
	/// <summary>
	/// Handling orientation changes in the activity stops Android from recreating it on rotation,
	/// so the existing MainLayout and game state stay alive.
	/// </summary>
	[Activity (Label = "MAP: Modern", MainLauncher = true, Icon = "@drawable/Icon", ConfigurationChanges=Android.Content.PM.ConfigChanges.Orientation)]
	public class MainProgram : Activity
	{

		// MainProgram: Main activity of program using Xamarin MonoAndroid library.

		private const int	XRunItem    = 1;
		/// <summary>
		/// These ids link the menu items made in OnCreateOptionsMenu with the cases in
		/// OnOptionsItemSelected.
		/// </summary>
		private const int	XRun5Item   = 2;
		private const int	XRun10Item  = 3;
		private const int	XLoadItem   = 4;	
		private const int	XSoundItem  = 5;	
		private const int	XHelpItem   = 6;

		/// <summary>
		/// Made in OnCreate; every dialog and menu method below depends on it, so none of them may
		/// run before OnCreate.
		/// </summary>
		private MainLayout	_view;

		private void  CreateAddGenericDialog (AlertDialog.Builder builder) {
			builder.SetTitle("Select a Generic Order");
			// The chosen index, not the text, goes to AddGeneric, so the order of Generic's list
			// decides which entry is added.
			builder.SetItems(_view.Generic(), GenericListClicked);
		} 

		private void GenericListClicked (object sender,
                                     DialogClickEventArgs args) {
			int  sel_idx = args.Which;
			_view.AddGeneric(sel_idx);
		}

		private void  CreateStartedDialog (AlertDialog.Builder builder) {
			// Any failure while building the web view leaves the dialog with just its title,
			// already set.
			try {
				builder.SetTitle("Getting Started");
				WebView  hlp_view = new WebView(this);
				// The help page is a bundled asset under the app's assets folder, shown in an
				// embedded browser.
				hlp_view.LoadUrl("file:///android_asset/Hlp/started.html");
				builder.SetView(hlp_view);
			} catch {}
		} 

		private void  CreateQuickDialog (AlertDialog.Builder builder) {
			builder.SetTitle("Quick Reference");
			builder.SetMessage("Main Chart (top of screen):\n"+
 "* Press, move, and swipe to scroll chart.\n"+
 "* Pinch to zoom chart.\n"+
 "* Tap to select flight.\n"+
 "* Double tap air base to see list of flights.\n"+
 "* Long press, move, release to give immediate order to selected flight.\n"+
 "* Double tap with long press, move, release to give deferred order to "+
 "selected flight.\n\n"+
 "Info Area (bottom of screen):\n"+
 "* Press, move, and swipe to scroll area.\n"+
 "* Pinch to zoom area.\n"+
 "* Double tap to toggle zoom-in.\n"+
 "* Tap to select flight speed, " +
 "altitude, ordnance, game speed, new scenario, or command.");
		} 

		private void  CreateROEDialog (AlertDialog.Builder builder) {
			builder.SetTitle("Rules-of-Engagement");
			builder.SetMessage(_view.ROE());
		} 

		private void  CreateArrivalsDialog (AlertDialog.Builder builder) {
			builder.SetTitle("Timed Arrivals");
			builder.SetMessage(_view.Arrivals());
		} 

		private void  CreateVictoryDialog (AlertDialog.Builder builder) {
			builder.SetTitle("Victory Dialog");
			builder.SetMessage(_view.Victory());
		} 

		private void  CreateCyberDialog (AlertDialog.Builder builder) {
			string[]  cyber = _view.CyberList;
			builder.SetTitle("Select a Cyber Asset");
			builder.SetItems(cyber, CyberListClicked);
		} 

		private void CyberListClicked (object sender,
                                   DialogClickEventArgs args) {
			int  sel_idx = args.Which;
			_view.SelCyber(sel_idx);
		}

		private void  CreateBriefingDialog (AlertDialog.Builder builder) {
			builder.SetTitle("Scenario Briefing");
			builder.SetMessage(_view.Briefing());
		} 

		private void  CreateAboutDialog (AlertDialog.Builder builder) {
			builder.SetTitle("About MAP: Modern");
			builder.SetMessage("Modern Air Power, Android Version 1.11\n" +
                         "Copyright (c) 2016, Northwind Games\n" +
                         "support@northwindgames.example");
		}

		private void  CreateFileLoadDialog (AlertDialog.Builder builder) {
			string[]  scenario_list = _view.ScenarioList;
			// Every scenario file is opened in turn to fill the list, so the dialog costs one
			// asset read per scenario.
			int  n = Enumerable.Count(scenario_list);
			string[]  desc_list = new string[n];
			for (int i = 0; i < n; i++) {
				TextReader  istr = _view.AssetsFileRead(scenario_list[i]);
				if (istr == null) desc_list[i] = "";
				else {
					// The first line is skipped; the second is taken as the entry text, and a file
					// that cannot be opened shows an empty entry at its index so the indices still
					// line up.
					istr.ReadLine();
					desc_list[i] = istr.ReadLine();	// scenario's description
					istr.Close();
				}
			}
			builder.SetTitle("Select a new scenario");
			builder.SetItems(desc_list, FileLoadListClicked);
		} 

		private void FileLoadListClicked (object sender,
                                      DialogClickEventArgs args) {
			int  sel_idx = args.Which;
			// The activity title becomes the string LoadFile returns for the chosen scenario.
			Title = _view.LoadFile(sel_idx);
		}

		private void  CreateCargoLoadDialog (AlertDialog.Builder builder) {
			builder.SetTitle("Select cargo to load");
			string[] cargo = _view.Cargo;
			builder.SetItems(cargo, CargoLoadListClicked);
		} 

		private void CargoLoadListClicked (object sender,
                                       DialogClickEventArgs args) {
			int  sel_idx = args.Which;
			_view.LoadCargo(sel_idx);
		}

		private void  CreateAirBaseDialog (AlertDialog.Builder builder) {
			builder.SetTitle("Select a flight");
			string[] list = _view.AirBaseFlights();
			// When the view reports no flights, the dialog shows only its title.
			if (list != null)
				builder.SetItems(list, AirBaseListClicked);
		} 

		private void AirBaseListClicked (object sender,
                                     DialogClickEventArgs args) {
			int  sel_idx = args.Which;
			_view.AirBaseSel(sel_idx);
		}

		private void  CreateCommandDialog (AlertDialog.Builder builder) {
			builder.SetTitle("Select a command");
			// CommandSel is given the position, so the order of this array must match the order
			// the view expects.
			string[] commands = new string[] {
	      "Fly To", "Patrol", "Attack", "Intercept", "Escort", "Follow",
        "Return", "Land", "Fly High", "Fly Low", "Inc Speed", "Dec Speed",
        "Dispensing", "Delete", "Add Generic"	};
			builder.SetItems(commands, CommandListClicked);
		}

		private void CommandListClicked (object sender,
                                     DialogClickEventArgs args) {
			int  sel_idx = args.Which;
			_view.CommandSel(sel_idx);
		}


		/////////////////////////////////////////////////////
		// Android activity life cycle methods.
		/////////////////////////////////////////////////////

		protected override void OnCreate (Bundle bundle) {
      Console.WriteLine("OnCreate");
			base.OnCreate(bundle);
      _view = new MainLayout(this);
      SetContentView(_view);		// replace area with _view
    }

		protected override void OnDestroy () {
      Console.WriteLine("OnDestroy");
      // The null check covers a destroy that comes before OnCreate has set the view.
      if (_view != null) _view.Dispose();
      base.OnDestroy();
    }

		/// <summary>
		/// The builder is filled according to the id the view asked for; an id not listed gives an
		/// empty dialog.
		/// </summary>
		protected override Dialog OnCreateDialog (int idx) {
			AlertDialog.Builder  builder = new AlertDialog.Builder(this);
			switch (idx) {
			  case MainLayout.XFileLoadDialog:	CreateFileLoadDialog(builder);	break;
			  case MainLayout.XAirBaseDialog:	CreateAirBaseDialog(builder);		break;
			  case MainLayout.XCommandDialog:	CreateCommandDialog(builder);		break;
			  case MainLayout.XAboutDialog:	CreateAboutDialog(builder);			break;
			  case MainLayout.XBriefingDialog:	CreateBriefingDialog(builder);	break;
			  case MainLayout.XCargoLoadDialog:	CreateCargoLoadDialog(builder);	break;
			  case MainLayout.XVictoryDialog:	CreateVictoryDialog(builder);		break;
			  case MainLayout.XCyberDialog:	CreateCyberDialog(builder);			break;
			  case MainLayout.XROEDialog:	CreateROEDialog(builder);				break;
			  case MainLayout.XArrivalsDialog:	CreateArrivalsDialog(builder);	break;
			  case MainLayout.XQuickDialog:	CreateQuickDialog(builder);			break;
			  case MainLayout.XStartedDialog:	CreateStartedDialog(builder);		break;
			  case MainLayout.XAddGenericDialog:	CreateAddGenericDialog(builder);break;
			}
			return  builder.Create();
		}

		protected override void OnPause() {
			base.OnPause();
			// The view is paused after the base call; OnResume restores it and uses the string it
			// returns as the title.
			_view.Pause();
		}

    protected override void OnResume () {
      base.OnResume();
      Title = _view.Resume();
    }


    /////////////////////////////////////////////////////
    // Android menu methods.
    /////////////////////////////////////////////////////

		public override bool OnCreateOptionsMenu (Android.Views.IMenu menu) {
			base.OnCreateOptionsMenu(menu);
      menu.Add(0, XRunItem,   0, Resource.String.run_item);
      menu.Add(0, XRun5Item,  0, Resource.String.run5_item);
      menu.Add(0, XRun10Item, 0, Resource.String.run10_item);
      menu.Add(0, XLoadItem,  0, Resource.String.load_item);
      // The sound item names the action it will take, so it reads "off" while sound is on.
      menu.Add(0, XSoundItem, 0, _view.SoundOn() ?
                                 Resource.String.soundoff_item :
                                 Resource.String.soundon_item);
      menu.Add(0, XHelpItem,  0, Resource.String.help_item);
			return true;
		}

		/// <summary>
		/// Runs before the menu is shown, refreshing the run and sound titles, which change while
		/// the game is played.
		/// </summary>
		public override bool OnPrepareOptionsMenu (Android.Views.IMenu menu) {
			base.OnPrepareOptionsMenu(menu);
      menu.FindItem(XRunItem).SetTitle(_view.IsRunning() ?
                                       Resource.String.pause_item :
                                       Resource.String.run_item);
      menu.FindItem(XSoundItem).SetTitle(_view.SoundOn() ?
                                         Resource.String.soundoff_item :
                                         Resource.String.soundon_item);
			return true;
		}

    public override bool OnOptionsItemSelected (Android.Views.IMenuItem item) {
      base.OnOptionsItemSelected(item);
      // Handled ids return true; anything else returns false, leaving the item to default
      // handling.
      switch (item.ItemId) {
        case XRunItem:    _view.ToggleRun();          return true;
        case XRun5Item:   _view.OnMultiple(5);        return true;
        case XRun10Item:  _view.OnMultiple(10);       return true;
        case XLoadItem:   _view.OnLoad();             return true;
        case XSoundItem:  _view.ToggleSound();        return true;
        case XHelpItem:   _view.OnHelp();             return true;
      }
      return false;
    }

  } // class MainProgram
}  // namespace ModernAirPower
