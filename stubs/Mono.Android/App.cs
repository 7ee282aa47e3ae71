// Stand-in for Xamarin's Mono.Android: contexts, activities, intents, dialogs and toasts. The
// host (Android.Host.Device) creates the activities and delivers their results.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Content.PM
{
	public enum ScreenOrientation
	{
		Landscape = 0,
		Portrait = 1
	}

	[Flags]
	public enum ConfigChanges
	{
		KeyboardHidden = 32,
		Orientation = 128
	}
}

namespace Android.Content
{
	[Flags]
	public enum ActivityFlags
	{
		NewTask = 268435456
	}

	public class ContentResolver : Java.Lang.Object
	{
	}

	public class DialogClickEventArgs : EventArgs
	{
	}

	public class Context : Java.Lang.Object
	{
		public const string TelephonyService = "phone";

		public ContentResolver ContentResolver
		{
			get { return Device.Resolver; }
		}

		public string PackageName
		{
			get { return Device.PackageName; }
		}

		public Android.Content.Res.Resources Resources
		{
			get { return Device.Resources; }
		}

		public Java.Lang.Object GetSystemService(string name)
		{
			// Only the telephony service name gives a service in this stub; any other name gives
			// null, unlike Android, which returns the matching system service.
			return name == TelephonyService ? new Android.Telephony.TelephonyManager() : null;
		}
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionPick = "android.intent.action.PICK";

		private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();
		internal Type Component;
		public string Action { get; private set; }
		public string Type { get; private set; }
		public Android.Net.Uri Data { get; set; }

		public Intent()
		{
		}

		public Intent(Context context, Type type)
		{
			Component = type;
		}

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Android.Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		public Intent SetType(string type)
		{
			Type = type;
			return this;
		}

		public Intent AddFlags(ActivityFlags flags)
		{
			// The flags are dropped in this stub, unlike Android, where AddFlags adds them to the
			// intent's flags.
			return this;
		}

		public Intent PutExtra(string name, int value)
		{
			_extras[name] = value;
			return this;
		}

		public Intent PutExtra(string name, long value)
		{
			_extras[name] = value;
			return this;
		}

		public Intent PutExtra(string name, string value)
		{
			_extras[name] = value;
			return this;
		}

		public int GetIntExtra(string name, int defaultValue)
		{
			object value;
			return _extras.TryGetValue(name, out value) && value is int ? (int)value : defaultValue;
		}

		public long GetLongExtra(string name, long defaultValue)
		{
			object value;
			return _extras.TryGetValue(name, out value) && value is long ? (long)value : defaultValue;
		}

		public string GetStringExtra(string name)
		{
			object value;
			_extras.TryGetValue(name, out value);
			return value as string;
		}
	}
}

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		/// <summary>
		/// Loads Resources/drawable/name.png shipped with the app; throws when it is missing.
		/// </summary>
		public Android.Graphics.Drawables.Drawable GetDrawable(int id)
		{
			var name = Device.ResourceName("Drawable", id);
			var path = System.IO.Path.Combine(Device.AppFolder, "Resources", "drawable", name + ".png");
			if (name == null || !System.IO.File.Exists(path))
				throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
			// The drawable is an empty object; the PNG is only checked for, never decoded, unlike
			// Android, which loads the image.
			return new Android.Graphics.Drawables.Drawable();
		}

		public class NotFoundException : Java.Lang.RuntimeException
		{
			public NotFoundException(string message) : base(message)
			{
			}
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		internal Drawable()
		{
		}
	}
}

namespace Android.App
{
	public enum Result
	{
		Canceled = 0,
		Ok = -1
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public SoftInput WindowSoftInputMode { get; set; }
	}

	public class Activity : Context
	{
		internal View Content;
		internal Activity Caller;
		internal TabActivity TabParent;
		internal int RequestCode = -1;
		internal Result ResultCode = Result.Canceled;
		internal Intent ResultData;
		internal bool Finishing;

		public Intent Intent { get; set; }

		public LayoutInflater LayoutInflater
		{
			get { return new LayoutInflater(this); }
		}

		internal void Create()
		{
			OnCreate(null);
		}

		internal void Restart()
		{
			OnRestart();
		}

		internal void ActivityResult(int requestCode, Result resultCode, Intent data)
		{
			OnActivityResult(requestCode, resultCode, data);
		}

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnRestart()
		{
		}

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}

		public virtual void OnBackPressed()
		{
			Finish();
		}

		public void SetContentView(int layoutResID)
		{
			Content = Device.Inflate(this, layoutResID);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return Content == null ? null : Content.FindViewById<T>(id);
		}

		public void RunOnUiThread(Action action)
		{
			UiThread.Run(action);
		}

		public void StartActivityForResult(Intent intent, int requestCode)
		{
			Device.Start(this, intent, requestCode);
		}

		public void SetResult(Result resultCode)
		{
			SetResult(resultCode, null);
		}

		public void SetResult(Result resultCode, Intent data)
		{
			ResultCode = resultCode;
			ResultData = data;
		}

		/// <summary>
		/// An activity shown in a tab finishes its TabActivity.
		/// </summary>
		public void Finish()
		{
			if (TabParent != null)
			{
				TabParent.Finish();
				return;
			}
			if (Finishing)
				return;
			Finishing = true;
			UiThread.Post(() => Device.Finished(this));
		}

		public Android.Database.ICursor ManagedQuery(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
		{
			// The selection, its arguments and the sort order are ignored here, unlike Android,
			// which passes them on to the provider's query.
			return Android.Provider.Providers.Query(uri, projection);
		}
	}

	public class TabActivity : Activity
	{
		public TabHost TabHost
		{
			get { return FindViewById<TabHost>(Android.Resource.Id.TabHost); }
		}
	}

	public class ListActivity : Activity
	{
		public ListView ListView
		{
			get { return FindViewById<ListView>(Android.Resource.Id.List); }
		}

		public BaseAdapter ListAdapter
		{
			set { ListView.Adapter = value; }
		}

		internal void ListItemClick(int position)
		{
			OnListItemClick(ListView, ListView.Adapter.GetView(position, null, ListView), position, ListView.Adapter.GetItemId(position));
		}

		protected virtual void OnListItemClick(ListView l, View v, int position, long id)
		{
		}
	}

	public class Dialog : Java.Lang.Object
	{
		internal Activity Owner;
		internal bool Cancelable;

		public void Show()
		{
			Device.Show(this);
		}

		public void Dismiss()
		{
			Device.Dismiss(this);
		}
	}

	public class ProgressDialog : Dialog
	{
		public string Message { get; private set; }

		public static ProgressDialog Show(Context context, string title, string message, bool indeterminate)
		{
			// The title and the indeterminate flag are ignored in this stub; Android shows the
			// title.
			var dialog = new ProgressDialog { Owner = context as Activity, Message = message };
			dialog.Show();
			return dialog;
		}
	}

	public class AlertDialog : Dialog
	{
		public string Message { get; private set; }
		internal readonly List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>> Buttons = new List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();

		public IEnumerable<string> ButtonTexts
		{
			get { return Buttons.Select(b => b.Key); }
		}

		internal void Press(string text)
		{
			var index = Buttons.FindIndex(b => b.Key == text);
			if (index < 0)
				throw new ArgumentException("no button " + text);
			Dismiss();
			Buttons[index].Value?.Invoke(this, new DialogClickEventArgs());
		}

		public class Builder
		{
			private readonly AlertDialog _dialog;

			public Builder(Context context)
			{
				_dialog = new AlertDialog { Owner = context as Activity, Cancelable = true };
			}

			public Builder SetMessage(string message)
			{
				_dialog.Message = message;
				return this;
			}

			public Builder SetCancelable(bool cancelable)
			{
				_dialog.Cancelable = cancelable;
				return this;
			}

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				_dialog.Buttons.Insert(0, new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler));
				return this;
			}

			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				_dialog.Buttons.Add(new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler));
				return this;
			}

			public AlertDialog Create()
			{
				// Each call gives back the same dialog in this stub, unlike Android, where every
				// call to create builds a new one.
				return _dialog;
			}
		}
	}
}

namespace Android.Widget
{
	public enum ToastLength
	{
		Short = 0,
		Long = 1
	}

	public class Toast : Java.Lang.Object
	{
		private string _text;

		public static Toast MakeText(Context context, string text, ToastLength duration)
		{
			return new Toast { _text = text };
		}

		public void Show()
		{
			Device.AddToast(_text);
		}
	}
}
