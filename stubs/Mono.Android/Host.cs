// Stand-in for the Android host: the one UI thread, the activity stack, layouts built from the
// app's .axml files, dialogs, toasts and pickers, and what the device shell or a test does as
// the user (click, type, select, back, ...).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace Android.Host
{
	/// <summary>
	/// Runs posted work one at a time, in order. The app's tasks started from it are counted
	/// while they run, so that the host knows when the UI is idle.
	/// </summary>
	public static class UiThread
	{
		private static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
		private static readonly CountingScheduler Scheduler = new CountingScheduler();
		private static readonly Thread Thread;
		private static int _pending;
		private static int _running;

		static UiThread()
		{
			Thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
			Thread.Start();
		}

		public static bool IsCurrent
		{
			get { return System.Threading.Thread.CurrentThread == Thread; }
		}

		public static bool Idle
		{
			get { return _pending == 0 && _running == 0; }
		}

		public static void Post(Action action)
		{
			Interlocked.Increment(ref _pending);
			Queue.Add(action);
		}

		/// <summary>
		/// Runs at once on the UI thread, else posts.
		/// </summary>
		public static void Run(Action action)
		{
			if (IsCurrent)
				action();
			else
				Post(action);
		}

		/// <summary>
		/// Runs on the UI thread and waits; the action's exception reaches the caller.
		/// </summary>
		public static T Invoke<T>(Func<T> func)
		{
			if (IsCurrent)
				return func();
			T result = default(T);
			ExceptionDispatchInfo error = null;
			using (var done = new ManualResetEventSlim())
			{
				Post(() =>
				     	{
				     		try
				     		{
				     			result = func();
				     		}
				     		catch (Exception e)
				     		{
				     			error = ExceptionDispatchInfo.Capture(e);
				     		}
				     		finally
				     		{
				     			done.Set();
				     		}
				     	});
				done.Wait();
			}
			if (error != null)
				error.Throw();
			return result;
		}

		public static void Invoke(Action action)
		{
			Invoke(() => { action(); return 0; });
		}

		private static void Loop()
		{
			foreach (var action in Queue.GetConsumingEnumerable())
			{
				var task = new Task(action);
				task.RunSynchronously(Scheduler);
				// An exception from posted work is only logged in Errors, and the loop goes on,
				// unlike Android, where an uncaught exception on the main thread ends the app's
				// process.
				if (task.Exception != null)
					Device.Crashed(task.Exception.InnerException);
				Interlocked.Decrement(ref _pending);
			}
		}

		private class CountingScheduler : TaskScheduler
		{
			protected override void QueueTask(Task task)
			{
				Interlocked.Increment(ref _running);
				ThreadPool.UnsafeQueueUserWorkItem(_ =>
				                                   	{
				                                   		TryExecuteTask(task);
				                                   		Interlocked.Decrement(ref _running);
				                                   	}, null);
			}

			protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
			{
				return !taskWasPreviouslyQueued && TryExecuteTask(task);
			}

			protected override IEnumerable<Task> GetScheduledTasks()
			{
				return Enumerable.Empty<Task>();
			}
		}
	}

	/// <summary>
	/// A picker of another app (gallery, contacts) waiting for the user's answer.
	/// </summary>
	public class Picker
	{
		internal Activity Caller;
		internal int RequestCode;
		public Intent Intent { get; internal set; }

		public string Kind
		{
			get { return Intent.Data == null ? Intent.Type : Intent.Data.ToString(); }
		}
	}

	/// <summary>
	/// The device: it launches the app, keeps its activities, dialogs and toasts, and takes the
	/// user's touches. Every touch runs on the UI thread.
	/// </summary>
	public static class Device
	{
		private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
		private static readonly List<Activity> Stack = new List<Activity>();
		private static readonly List<Dialog> Dialogs = new List<Dialog>();
		private static Type _resource;
		private static int _toastsSeen;

		internal static readonly ContentResolver Resolver = new ContentResolver();
		internal static readonly Android.Content.Res.Resources Resources = new Android.Content.Res.Resources();
		public static string AppFolder { get; private set; }
		public static string PackageName { get; private set; }
		public static readonly List<string> Toasts = new List<string>();
		public static readonly List<Exception> Errors = new List<Exception>();
		public static Picker Picker { get; private set; }

		/// <summary>
		/// Starts the app anew from the activity whose [Activity] has MainLauncher = true.
		/// </summary>
		public static void Launch(Assembly app)
		{
			UiThread.Invoke(() =>
			                	{
			                		CloseApp();
			                		Dialogs.Clear();
			                		Toasts.Clear();
			                		Errors.Clear();
			                		_toastsSeen = 0;
			                		Android.Hardware.Camera.ReleaseAll();
			                		_resource = app.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
			                		AppFolder = Path.GetDirectoryName(app.Location);
			                		PackageName = (string)XDocument.Load(Path.Combine(AppFolder, "Properties", "AndroidManifest.xml")).Root.Attribute("package");
			                		var launcher = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>() != null && t.GetCustomAttribute<ActivityAttribute>().MainLauncher);
			                		Start(null, new Intent(null, launcher), -1);
			                	});
		}

		public static bool Ended
		{
			get { return UiThread.Invoke(() => Stack.Count == 0); }
		}

		/// <summary>
		/// The activity on top; for a TabActivity, the activity of its current tab.
		/// </summary>
		public static Activity Current
		{
			get
			{
				return UiThread.Invoke(() =>
				                       	{
				                       		var top = Stack.LastOrDefault();
				                       		var tabs = top is TabActivity && top.Content != null ? ((TabActivity)top).TabHost : null;
				                       		return tabs != null && tabs.Current != null ? tabs.Current.Activity : top;
				                       	});
			}
		}

		public static Dialog Dialog
		{
			get { return UiThread.Invoke(() => Dialogs.LastOrDefault()); }
		}

		/// <summary>
		/// No queued UI work, none of the app's tasks running and no progress dialog showing.
		/// </summary>
		public static bool Idle
		{
			get { return UiThread.Idle && UiThread.Invoke(() => !Dialogs.OfType<ProgressDialog>().Any()) && UiThread.Idle; }
		}

		public static bool WaitIdle(double seconds)
		{
			var end = DateTime.Now.AddSeconds(seconds);
			while (DateTime.Now < end)
			{
				if (Idle)
				{
					Thread.Sleep(20);
					if (Idle)
						return true;
				}
				Thread.Sleep(20);
			}
			return false;
		}

		public static T View<T>(string id) where T : View
		{
			return UiThread.Invoke(() =>
			                       	{
			                       		var top = Stack.Last();
			                       		var view = top.Content.FindViewById<T>(id.StartsWith("@android:id/") ? IdValue(id.Substring(12), true) : IdValue(id));
			                       		if (view == null)
			                       			throw new ArgumentException("no view " + id + " on " + Current.GetType().Name);
			                       		return view;
			                       	});
		}

		public static void Click(string id)
		{
			var view = View<View>(id);
			UiThread.Invoke(() =>
			                	{
			                		if (!view.Enabled || !view.Shown)
			                			throw new InvalidOperationException(id + " is " + (view.Enabled ? "not shown" : "disabled"));
			                		view.PerformClick();
			                	});
		}

		public static void Type(string id, string text)
		{
			var view = View<TextView>(id);
			UiThread.Invoke(() =>
			                	{
			                		if (!view.Enabled)
			                			throw new InvalidOperationException(id + " is disabled");
			                		view.Text = text;
			                	});
		}

		/// <summary>
		/// Selects the item with that text, else the item at that position.
		/// </summary>
		public static void Select(string id, string item)
		{
			var view = View<AdapterView>(id);
			UiThread.Invoke(() =>
			                	{
			                		int position = Enumerable.Range(0, view.Adapter.Count).Where(i => view.Adapter.ItemAt(i) is string && (string)view.Adapter.ItemAt(i) == item).DefaultIfEmpty(-1).First();
			                		view.SetSelection(position >= 0 ? position : int.Parse(item));
			                	});
		}

		public static void Item(int position)
		{
			UiThread.Invoke(() => ((ListActivity)Current).ListItemClick(position));
		}

		public static void Tab(string tag)
		{
			UiThread.Invoke(() => ((TabActivity)Stack.Last()).TabHost.SetCurrentTabByTag(tag));
		}

		public static void PressDialog(string button)
		{
			UiThread.Invoke(() => Dialogs.OfType<AlertDialog>().Last().Press(button));
		}

		/// <summary>
		/// Answers the waiting picker: a URI is returned as it is; a path or number is stored as
		/// a row of the media or contacts provider, and its content URI is returned.
		/// </summary>
		public static void Pick(string answer)
		{
			UiThread.Invoke(() =>
			                	{
			                		var picker = Picker;
			                		Picker = null;
			                		var uri = Regex.IsMatch(answer, "^[a-zA-Z][a-zA-Z0-9+.-]*:")
			                		          	? Android.Net.Uri.Parse(answer)
			                		          	: picker.Intent.Data == null
			                		          	  	? Android.Provider.Providers.Insert(Android.Provider.MediaStore.Images.Media.ExternalContentUri, Android.Provider.MediaStore.Images.ImageColumns.Data, answer)
			                		          	  	: Android.Provider.Providers.Insert(picker.Intent.Data, "number", answer);
			                		Deliver(picker.Caller, picker.RequestCode, Result.Ok, new Intent { Data = uri });
			                	});
		}

		/// <summary>
		/// Back: cancels a waiting picker, else closes a cancelable dialog, else goes back from
		/// the current activity. A progress dialog can't be cancelled.
		/// </summary>
		public static void Back()
		{
			UiThread.Invoke(() =>
			                	{
			                		var dialog = Dialogs.LastOrDefault();
			                		if (Picker != null)
			                		{
			                			var picker = Picker;
			                			Picker = null;
			                			Deliver(picker.Caller, picker.RequestCode, Result.Canceled, null);
			                		}
			                		else if (dialog != null)
			                		{
			                			if (dialog.Cancelable)
			                				dialog.Dismiss();
			                		}
			                		else
			                			Current.OnBackPressed();
			                	});
		}

		/// <summary>
		/// The toasts shown since the last call.
		/// </summary>
		public static List<string> NewToasts()
		{
			return UiThread.Invoke(() =>
			                       	{
			                       		var toasts = Toasts.Skip(_toastsSeen).ToList();
			                       		_toastsSeen = Toasts.Count;
			                       		return toasts;
			                       	});
		}

		/// <summary>
		/// The screen as text: the foreground activity, each of its views with an id, the dialog,
		/// the toasts since the last screen and a waiting picker.
		/// </summary>
		public static string Screen()
		{
			return UiThread.Invoke(() =>
			                       	{
			                       		var text = new StringBuilder();
			                       		if (Stack.Count == 0)
			                       			return "(the app is closed)\n";
			                       		var top = Stack.Last();
			                       		text.AppendLine("== " + top.GetType().Name + (Current != top ? " / " + Current.GetType().Name : ""));
			                       		foreach (var view in top.Content == null ? new View[0] : top.Content.Descendants())
			                       		{
			                       			if (view.Id == 0)
			                       				continue;
			                       			text.AppendLine(IdName(view.Id) + " " + view.GetType().Name + view.State() + (view.Enabled ? "" : " disabled") + (view.Visibility == ViewStates.Visible ? "" : " " + view.Visibility.ToString().ToLower()));
			                       			var list = view as ListView;
			                       			for (int i = 0; list != null && list.Adapter != null && i < list.Adapter.Count; i++)
			                       				text.AppendLine("  [" + i + "] " + string.Join(" | ", list.Adapter.GetView(i, null, list).Descendants().OfType<TextView>().Select(t => t.Text)));
			                       		}
			                       		foreach (var dialog in Dialogs)
			                       		{
			                       			var alert = dialog as AlertDialog;
			                       			text.AppendLine(alert != null ? "dialog: " + alert.Message + " " + string.Join(" ", alert.ButtonTexts.Select(b => "[" + b + "]")) : "progress: " + ((ProgressDialog)dialog).Message);
			                       		}
			                       		foreach (var toast in NewToasts())
			                       			text.AppendLine("toast: " + toast);
			                       		if (Picker != null)
			                       			text.AppendLine("picker: " + Picker.Kind + " waits for an answer (pick ... or cancel)");
			                       		return text.ToString();
			                       	});
		}

		internal static void Crashed(Exception error)
		{
			Errors.Add(error);
			Console.Error.WriteLine("E/AndroidRuntime: " + error);
		}

		internal static void AddToast(string text)
		{
			UiThread.Run(() => Toasts.Add(text));
		}

		internal static void Show(Dialog dialog)
		{
			Dialogs.Add(dialog);
		}

		internal static void Dismiss(Dialog dialog)
		{
			Dialogs.Remove(dialog);
		}

		internal static void Start(Activity caller, Intent intent, int requestCode)
		{
			UiThread.Post(() =>
			              	{
			              		if (intent.Component == null)
			              		{
			              			// Only a pick intent without a component is served, as a
			              			// Picker; any other implicit intent throws, and it throws
			              			// later on the UI loop rather than from
			              			// StartActivityForResult. Android instead looks for an
			              			// installed activity that handles the intent and throws at
			              			// once only when there is none.
			              			if (intent.Action != Intent.ActionPick)
			              				throw new ActivityNotFoundException("No Activity found to handle " + intent.Action);
			              			Picker = new Picker { Caller = caller, RequestCode = requestCode, Intent = intent };
			              			return;
			              		}
			              		var activity = (Activity)Activator.CreateInstance(intent.Component);
			              		activity.Intent = intent;
			              		activity.Caller = caller;
			              		activity.RequestCode = requestCode;
			              		Stack.Add(activity);
			              		// Only OnCreate runs for the new activity, and the activity below
			              		// gets no pause or stop, unlike Android's lifecycle.
			              		activity.Create();
			              	});
		}

		internal static Activity CreateTab(TabActivity parent, Intent intent)
		{
			var activity = (Activity)Activator.CreateInstance(intent.Component);
			activity.Intent = intent;
			activity.TabParent = parent;
			activity.Create();
			return activity;
		}

		/// <summary>
		/// A finished activity leaves the stack and its caller gets OnRestart and its result.
		/// The launcher finishing ends the app.
		/// </summary>
		internal static void Finished(Activity activity)
		{
			if (!Stack.Contains(activity))
				return;
			// Finishing the launcher closes every activity on the stack here, unlike Android,
			// where finishing the root activity removes only that one.
			if (activity == Stack[0])
			{
				CloseApp();
				return;
			}
			Destroy(activity);
			Stack.Remove(activity);
			Deliver(activity.Caller, activity.RequestCode, activity.ResultCode, activity.ResultData);
		}

		private static void CloseApp()
		{
			foreach (var activity in Stack.ToList())
				Destroy(activity);
			Stack.Clear();
			Picker = null;
		}

		private static void Deliver(Activity caller, int requestCode, Result resultCode, Intent data)
		{
			if (caller == null || !Stack.Contains(caller.TabParent ?? caller))
				return;
			caller.Restart();
			if (requestCode >= 0)
				caller.ActivityResult(requestCode, resultCode, data);
		}

		private static void Destroy(Activity activity)
		{
			// No OnPause, OnStop or OnDestroy is called on a finished activity or on its tabs
			// here, unlike Android; only their dialogs are removed and their surfaces destroyed.
			var tabs = activity is TabActivity && activity.Content != null ? ((TabActivity)activity).TabHost.Tabs.Select(t => t.Activity).Where(a => a != null) : new Activity[0];
			foreach (var each in tabs.Concat(new[] { activity }).ToList())
			{
				Dialogs.RemoveAll(d => d.Owner == each);
				foreach (var surface in each.Content == null ? new SurfaceView[0] : each.Content.Descendants().OfType<SurfaceView>())
					surface.Destroyed();
			}
		}

		/// <summary>
		/// Builds the views of Resources/layout/name.axml shipped with the app, one view for each
		/// element, of the widget class that the element names.
		/// </summary>
		internal static View Inflate(Context context, int layoutId)
		{
			var name = ResourceName("Layout", layoutId);
			if (name == null)
				throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + layoutId.ToString("x"));
			return Build(context, XDocument.Load(Path.Combine(AppFolder, "Resources", "layout", name + ".axml")).Root);
		}

		private static View Build(Context context, XElement element)
		{
			var type = typeof(View).Assembly.GetTypes().FirstOrDefault(t => t.Name == element.Name.LocalName && typeof(View).IsAssignableFrom(t));
			if (type == null)
				throw new InvalidOperationException("Binary XML file: Error inflating class " + element.Name.LocalName);
			// Only the id, text, visibility, enabled and checked attributes are applied; sizes,
			// margins, styles and every other attribute are ignored, unlike Android's inflater.
			var view = (View)Activator.CreateInstance(type, context);
			var id = (string)element.Attribute(AndroidNs + "id");
			if (id != null)
				view.Id = IdValue(id.Substring(id.IndexOf('/') + 1), id.StartsWith("@android:"));
			var text = (string)element.Attribute(AndroidNs + "text");
			if (text != null && view is TextView)
				((TextView)view).Text = text;
			var visibility = (string)element.Attribute(AndroidNs + "visibility");
			if (visibility != null)
				view.Visibility = (ViewStates)Enum.Parse(typeof(ViewStates), visibility, true);
			view.Enabled = (string)element.Attribute(AndroidNs + "enabled") != "false";
			foreach (var child in element.Elements())
				((ViewGroup)view).AddView(Build(context, child));
			if ((string)element.Attribute(AndroidNs + "checked") == "true")
				((RadioButton)view).Checked = true;
			return view;
		}

		private static int IdValue(string name, bool host = false)
		{
			var field = (host ? typeof(Android.Resource.Id) : _resource.GetNestedType("Id")).GetFields().FirstOrDefault(f => string.Equals(f.Name, name, host ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
			if (field == null)
				throw new ArgumentException("no id " + name);
			return (int)field.GetValue(null);
		}

		private static string IdName(int id)
		{
			return ResourceName("Id", id) ?? "@android:id/" + typeof(Android.Resource.Id).GetFields().First(f => (int)f.GetValue(null) == id).Name.ToLower();
		}

		internal static string ResourceName(string kind, int id)
		{
			return _resource.GetNestedType(kind).GetFields().Where(f => f.IsLiteral && (int)f.GetValue(null) == id).Select(f => f.Name).FirstOrDefault();
		}
	}
}

namespace Android.Content
{
	public class ActivityNotFoundException : Java.Lang.RuntimeException
	{
		public ActivityNotFoundException(string message) : base(message)
		{
		}
	}
}
