// Stand-in for the Android API (Android.App): only the members the project calls, plus the system
// side (Perform*) that the host calls in place of Android.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public ActivityAttribute() {}

		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public string Icon { get; set; }
		public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
	}

	public class Activity : Context
	{
		private string _title;
		private View _content_view;
		private Dictionary<int, Dialog> _managed_dialogs = new Dictionary<int, Dialog>();
		private List<Dialog> _showing = new List<Dialog>();
		private Menu _menu;

		public Activity()
		{
			if (StandIn.AppAssembly == null) StandIn.AppAssembly = GetType().Assembly;
			if (StandIn.UiThread == null) StandIn.UiThread = System.Threading.Thread.CurrentThread;
			ActivityAttribute a = (ActivityAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ActivityAttribute));
			if (a != null) _title = a.Label;	// the title starts as the activity's label
		}

		// Setting a new title prints "title: TEXT".
		public string Title
		{
			get { return _title; }
			set
			{
				if (value != _title) StandIn.Print("title: " + value);
				_title = value;
			}
		}

		public void SetContentView(View view) { _content_view = view; }

		protected virtual void OnCreate(Bundle savedInstanceState) {}
		protected virtual void OnResume() {}
		protected virtual void OnPause() {}
		protected virtual void OnDestroy() {}

		public virtual bool OnCreateOptionsMenu(IMenu menu) { return true; }
		public virtual bool OnPrepareOptionsMenu(IMenu menu) { return true; }
		public virtual bool OnOptionsItemSelected(IMenuItem item) { return false; }

		protected virtual Dialog OnCreateDialog(int id) { return null; }

		// Builds the dialog through OnCreateDialog the first time (or after RemoveDialog), then shows it.
		public void ShowDialog(int id)
		{
			Dialog dialog;
			if (!_managed_dialogs.TryGetValue(id, out dialog))
			{
				dialog = OnCreateDialog(id);
				if (dialog == null) throw new ArgumentException("Activity#onCreateDialog did not create a dialog for id " + id);
				_managed_dialogs[id] = dialog;
			}
			dialog.Show();
		}

		// Drops the cached dialog (dismissing it if showing) so that the next ShowDialog builds it anew.
		public void RemoveDialog(int id)
		{
			Dialog dialog;
			if (_managed_dialogs.TryGetValue(id, out dialog))
			{
				if (dialog.IsShowing) dialog.Dismiss();
				_managed_dialogs.Remove(id);
			}
		}

		// On the UI thread runs the action at once; from another thread queues it for the host's UI loop.
		public void RunOnUiThread(Action action)
		{
			if (StandIn.OnUiThread()) action();
			else StandIn.PostToUi(action);
		}

		internal void DialogShown(Dialog dialog) { _showing.Remove(dialog); _showing.Add(dialog); }
		internal void DialogDismissed(Dialog dialog) { _showing.Remove(dialog); }

		///////////////////////////////////////////////////////////
		// System side (not Android API): what the host calls.
		///////////////////////////////////////////////////////////

		public void PerformCreate(Bundle savedInstanceState) { OnCreate(savedInstanceState); }
		public void PerformResume() { OnResume(); }
		public void PerformPause() { OnPause(); }
		public void PerformDestroy() { OnDestroy(); }

		// The view given to SetContentView.
		public View ContentView { get { return _content_view; } }

		// The dialog showing on top.
		public Dialog TopDialog { get { return _showing.Count == 0 ? null : _showing[_showing.Count - 1]; } }

		// Opens the options menu: OnCreateOptionsMenu the first time, OnPrepareOptionsMenu each time.
		// Returns null when the activity shows no menu.
		public IMenu PerformOpenOptionsMenu()
		{
			if (_menu == null)
			{
				Menu menu = new Menu(this);
				if (!OnCreateOptionsMenu(menu)) return null;
				_menu = menu;
			}
			if (!OnPrepareOptionsMenu(_menu)) return null;
			return _menu;
		}

		// Selects item id of the options menu (opening it first). False when there is no such item.
		public bool PerformOptionsItemSelected(int id)
		{
			IMenu menu = PerformOpenOptionsMenu();
			IMenuItem item = menu == null ? null : menu.FindItem(id);
			if (item == null) return false;
			OnOptionsItemSelected(item);
			return true;
		}
	}

	public class Dialog
	{
		private Context _context;
		private bool _showing;

		public Dialog(Context context) { _context = context; }

		public bool IsShowing { get { return _showing; } }

		// Shows the dialog on top and prints it ("dialog: TITLE", the message, the items numbered from 0).
		public void Show()
		{
			Activity activity = _context as Activity;
			if (activity != null) activity.DialogShown(this);
			if (_showing) return;
			_showing = true;
			PrintShown();
		}

		public void Dismiss()
		{
			if (!_showing) return;
			_showing = false;
			Activity activity = _context as Activity;
			if (activity != null) activity.DialogDismissed(this);
			StandIn.Print("dialog closed: " + DialogTitle);
		}

		public void Cancel() { Dismiss(); }

		internal virtual string DialogTitle { get { return ""; } }
		internal virtual void PrintShown() { StandIn.Print("dialog: " + DialogTitle); }

		// Stand-in: clicks item which of a list dialog (the handler runs, then the dialog closes, as on
		// Android). False when the dialog has no such item.
		public virtual bool PerformItemClick(int which) { return false; }
	}

	public class AlertDialog : Dialog
	{
		private string _title;
		private string _message;
		private string[] _items;
		private EventHandler<DialogClickEventArgs> _on_click;

		protected AlertDialog(Context context) : base(context) {}

		public string Title { get { return _title; } }
		public IList<string> Items { get { return _items == null ? new string[0] : (IList<string>)Array.AsReadOnly(_items); } }

		internal override string DialogTitle { get { return _title ?? ""; } }

		internal override void PrintShown()
		{
			base.PrintShown();
			if (!string.IsNullOrEmpty(_message))
				foreach (string line in _message.Replace("\r\n", "\n").Split('\n')) StandIn.Print(line);
			if (_items != null)
				for (int i = 0; i < _items.Length; i++) StandIn.Print("  " + i + ": " + _items[i]);
		}

		public override bool PerformItemClick(int which)
		{
			if (_items == null || which < 0 || which >= _items.Length) return false;
			if (_on_click != null) _on_click(this, new DialogClickEventArgs(which));
			Dismiss();
			return true;
		}

		public class Builder
		{
			private Context _context;
			private string _title;
			private string _message;
			private string[] _items;
			private EventHandler<DialogClickEventArgs> _on_click;

			public Builder(Context context) { _context = context; }

			public Builder SetTitle(string title) { _title = title; return this; }
			public Builder SetMessage(string message) { _message = message; return this; }
			public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { _items = items; _on_click = handler; return this; }
			public Builder SetView(View view) { return this; }	// the stand-in prints no views

			public AlertDialog Create()
			{
				AlertDialog d = new AlertDialog(_context);
				d._title = _title;
				d._message = _message;
				d._items = _items == null ? null : (string[])_items.Clone();
				d._on_click = _on_click;
				return d;
			}

			public AlertDialog Show()
			{
				AlertDialog d = Create();
				d.Show();
				return d;
			}
		}
	}

	internal class Menu : IMenu
	{
		private Context _context;
		private List<MenuItem> _items = new List<MenuItem>();

		public Menu(Context context) { _context = context; }

		public IMenuItem Add(int groupId, int itemId, int order, int titleRes) { return Add(groupId, itemId, order, _context.GetString(titleRes)); }

		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			MenuItem item = new MenuItem(_context, itemId, order, title);
			int at = _items.Count;
			while (at > 0 && _items[at - 1].Order > order) at--;
			_items.Insert(at, item);
			return item;
		}

		public IMenuItem FindItem(int id)
		{
			foreach (MenuItem item in _items) if (item.ItemId == id) return item;
			return null;
		}

		public IMenuItem GetItem(int index) { return _items[index]; }
		public int Size() { return _items.Count; }
	}

	internal class MenuItem : IMenuItem
	{
		private Context _context;

		public MenuItem(Context context, int itemId, int order, string title)
		{
			_context = context; ItemId = itemId; Order = order; Title = title;
		}

		public int ItemId { get; private set; }
		public int Order { get; private set; }
		public string Title { get; private set; }

		public IMenuItem SetTitle(int titleRes) { Title = _context.GetString(titleRes); return this; }
	}
}
