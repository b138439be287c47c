// Stand-in for the Android API (Android.Content, Android.Content.PM, Android.Content.Res): only the
// members the project calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using Android.Runtime;

namespace Android.Content
{
	public enum FileCreationMode
	{
		WorldReadable = 1,
	}

	public abstract class Context
	{
		private Android.Content.Res.Resources _resources;
		private Android.Content.Res.AssetManager _assets;

		protected Context() {}

		internal Assembly AppAssembly
		{
			get { return StandIn.AppAssembly ?? GetType().Assembly; }
		}

		internal string AppDir
		{
			get { return System.IO.Path.GetDirectoryName(AppAssembly.Location); }
		}

		public virtual Android.Content.Res.Resources Resources
		{
			get
			{
				if (_resources == null) _resources = new Android.Content.Res.Resources(AppAssembly, AppDir);
				return _resources;
			}
		}

		public virtual Android.Content.Res.AssetManager Assets
		{
			get
			{
				if (_assets == null) _assets = new Android.Content.Res.AssetManager(System.IO.Path.Combine(AppDir, "Assets"));
				return _assets;
			}
		}

		public string GetString(int resId) { return Resources.GetString(resId); }

		// Internal files live in the data folder. A missing file throws FileNotFoundException.
		public virtual Stream OpenFileInput(string name)
		{
			return new FileStream(InternalPath(name), FileMode.Open, FileAccess.Read);
		}

		public virtual Stream OpenFileOutput(string name, FileCreationMode mode)
		{
			return new FileStream(InternalPath(name), FileMode.Create, FileAccess.Write);
		}

		private static string InternalPath(string name)
		{
			if (name.IndexOf('/') >= 0) throw new ArgumentException("File " + name + " contains a path separator");
			string dir = System.IO.Path.Combine(StandIn.DataDir, "files");
			Directory.CreateDirectory(dir);
			return System.IO.Path.Combine(dir, name);
		}

		// Kept in shared_prefs/NAME.xml of the data folder, in Android's format.
		public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
		{
			// Reads the file again on each call and returns a new object, unlike Android, which
			// hands out one shared instance per name.
			return SharedPreferences.Open(name);
		}

		// Prints "intent: ACTION URL".
		public virtual void StartActivity(Intent intent)
		{
			// Only prints the action and data; Android would start an activity that handles the
			// intent.
			StandIn.Print("intent: " + intent.Action + (intent.Data != null ? " " + intent.Data.ToString() : ""));
		}
	}

	public class Intent
	{
		public const string ActionView = "android.intent.action.VIEW";

		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

		public string Action { get; private set; }
		public Android.Net.Uri Data { get; private set; }
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { Which = which; }

		public int Which { get; private set; }
	}

	public interface ISharedPreferences
	{
		bool GetBoolean(string key, bool defValue);
		int GetInt(string key, int defValue);
		float GetFloat(string key, float defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor PutInt(string key, int value);
		ISharedPreferencesEditor PutFloat(string key, float value);
		bool Commit();
	}

	internal class SharedPreferences : ISharedPreferences
	{
		private static readonly object _lock = new object();
		private string _file;
		private Dictionary<string, object> _map;

		private SharedPreferences(string file, Dictionary<string, object> map) { _file = file; _map = map; }

		internal static SharedPreferences Open(string name)
		{
			string dir = System.IO.Path.Combine(StandIn.DataDir, "shared_prefs");
			string file = System.IO.Path.Combine(dir, name + ".xml");
			Dictionary<string, object> map = new Dictionary<string, object>();
			lock (_lock)
			{
				if (File.Exists(file))
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(file);
					foreach (XmlNode node in doc.DocumentElement.ChildNodes)
					{
						XmlElement e = node as XmlElement;
						if (e == null) continue;
						string key = e.GetAttribute("name");
						string v = e.GetAttribute("value");
						switch (e.Name)
						{
							case "boolean": map[key] = v == "true"; break;
							case "int": map[key] = int.Parse(v, CultureInfo.InvariantCulture); break;
							case "float": map[key] = float.Parse(v, CultureInfo.InvariantCulture); break;
						}
					}
				}
			}
			return new SharedPreferences(file, map);
		}

		private T Get<T>(string key, T defValue)
		{
			lock (_lock)
			{
				object v;
				if (!_map.TryGetValue(key, out v)) return defValue;
				return (T)v;	// a value of another type throws, as Android's ClassCastException
			}
		}

		public bool GetBoolean(string key, bool defValue) { return Get(key, defValue); }
		public int GetInt(string key, int defValue) { return Get(key, defValue); }
		public float GetFloat(string key, float defValue) { return Get(key, defValue); }
		public ISharedPreferencesEditor Edit() { return new Editor(this); }

		private void Write()
		{
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_file));
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", "yes"));
			XmlElement root = doc.CreateElement("map");
			doc.AppendChild(root);
			foreach (KeyValuePair<string, object> kv in _map)
			{
				string type = kv.Value is bool ? "boolean" : kv.Value is int ? "int" : "float";
				XmlElement e = doc.CreateElement(type);
				e.SetAttribute("name", kv.Key);
				e.SetAttribute("value", kv.Value is bool ? ((bool)kv.Value ? "true" : "false") :
				                        Convert.ToString(kv.Value, CultureInfo.InvariantCulture));
				root.AppendChild(e);
			}
			XmlWriterSettings settings = new XmlWriterSettings { Encoding = new System.Text.UTF8Encoding(false), Indent = true };
			using (XmlWriter w = XmlWriter.Create(_file, settings)) doc.Save(w);
		}

		private class Editor : ISharedPreferencesEditor
		{
			private SharedPreferences _prefs;
			private Dictionary<string, object> _changes = new Dictionary<string, object>();

			public Editor(SharedPreferences prefs) { _prefs = prefs; }

			private ISharedPreferencesEditor Put(string key, object value) { _changes[key] = value; return this; }

			public ISharedPreferencesEditor PutBoolean(string key, bool value) { return Put(key, value); }
			public ISharedPreferencesEditor PutInt(string key, int value) { return Put(key, value); }
			public ISharedPreferencesEditor PutFloat(string key, float value) { return Put(key, value); }

			public bool Commit()
			{
				lock (_lock)
				{
					foreach (KeyValuePair<string, object> kv in _changes) _prefs._map[kv.Key] = kv.Value;
					_changes.Clear();
					_prefs.Write();
				}
				// Always true in this stub, where a failed write throws from Write instead;
				// Android's Commit returns false when the values could not be written.
				return true;
			}
		}
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges
	{
		Orientation = 0x80,
	}
}

namespace Android.Content.Res
{
	// Opens files of the app's Assets/ folder; a missing asset throws FileNotFoundException.
	public class AssetManager
	{
		private string _root;

		internal AssetManager(string root) { _root = root; }

		public Stream Open(string fileName)
		{
			string path = System.IO.Path.Combine(_root, fileName.Replace('/', System.IO.Path.DirectorySeparatorChar));
			if (!File.Exists(path)) throw new FileNotFoundException(fileName);
			return new FileStream(path, FileMode.Open, FileAccess.Read);
		}
	}

	// Resource ids are turned into names through the app's generated Resource class (its nested
	// Drawable, String and Raw classes). Strings come from Resources/values/Strings.xml, drawables
	// from Resources/drawable/NAME.png next to the app's assembly.
	public class Resources
	{
		public class NotFoundException : Exception
		{
			public NotFoundException(string message) : base(message) {}
		}

		private Assembly _app;
		private string _dir;
		private Dictionary<int, KeyValuePair<string, string>> _ids;
		private Dictionary<string, string> _strings;

		internal Resources(Assembly app, string appDir)
		{
			_app = app;
			_dir = System.IO.Path.Combine(appDir, "Resources");
		}

		public string GetResourceEntryName(int id) { return Entry(id).Value; }

		public string GetResourceTypeName(int id) { return Entry(id).Key; }

		// The kind ("drawable", "string", "raw") and the name of a resource id; an unknown id throws
		// NotFoundException.
		private KeyValuePair<string, string> Entry(int id)
		{
			KeyValuePair<string, string> e;
			if (!Ids().TryGetValue(id, out e)) throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
			return e;
		}

		public string GetString(int id)
		{
			string name = GetResourceEntryName(id);
			if (_strings == null) _strings = ReadStrings(System.IO.Path.Combine(_dir, "values", "Strings.xml"));
			string text;
			if (!_strings.TryGetValue(name, out text)) throw new NotFoundException("String resource " + name + " not in Resources/values/Strings.xml");
			return text;
		}

		// Path of Resources/drawable/NAME.png for a drawable id (throws NotFoundException when missing).
		internal string DrawableFile(int id)
		{
			string name = GetResourceEntryName(id);
			string path = System.IO.Path.Combine(_dir, "drawable", name + ".png");
			if (!File.Exists(path)) throw new NotFoundException("File Resources/drawable/" + name + ".png for id #0x" + id.ToString("x"));
			return path;
		}

		private Dictionary<int, KeyValuePair<string, string>> Ids()
		{
			if (_ids != null) return _ids;
			Dictionary<int, KeyValuePair<string, string>> ids = new Dictionary<int, KeyValuePair<string, string>>();
			List<Assembly> assemblies = new List<Assembly>();
			if (_app != null) assemblies.Add(_app);
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				if (!assemblies.Contains(a)) assemblies.Add(a);
			foreach (Assembly a in assemblies)
			{
				if (a.IsDynamic) continue;
				Type[] types;
				try { types = a.GetTypes(); } catch (ReflectionTypeLoadException ex) { types = ex.Types; }
				foreach (Type t in types)
				{
					if (t == null || t.Name != "Resource" || t.IsNested) continue;
					foreach (Type nested in t.GetNestedTypes(BindingFlags.Public))
					{
						string kind = nested.Name == "Drawable" ? "drawable" : nested.Name == "String" ? "string" : nested.Name == "Raw" ? "raw" : null;
						if (kind == null) continue;
						foreach (FieldInfo f in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
						{
							if (f.FieldType != typeof(int)) continue;
							int id = f.IsLiteral ? (int)f.GetRawConstantValue() : (int)f.GetValue(null);
							if (!ids.ContainsKey(id)) ids[id] = new KeyValuePair<string, string>(kind, f.Name);
						}
					}
				}
			}
			_ids = ids;
			return ids;
		}

		private static Dictionary<string, string> ReadStrings(string file)
		{
			Dictionary<string, string> map = new Dictionary<string, string>();
			if (!File.Exists(file)) return map;
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				XmlElement e = node as XmlElement;
				if (e == null || e.Name != "string") continue;
				string text = e.InnerText.Trim();
				if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"') text = text.Substring(1, text.Length - 2);
				text = text.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"");
				map[e.GetAttribute("name")] = text;
			}
			return map;
		}
	}
}
