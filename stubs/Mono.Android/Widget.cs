// Stand-in for Xamarin's Mono.Android: views and widgets with the events that Android raises.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Host;
using Android.Views;
using Android.Widget;

namespace Android
{
	/// <summary>
	/// The host's own resource ids, with Android's numbers.
	/// </summary>
	public static class Resource
	{
		public static class Id
		{
			public const int List = 16908298;
			public const int TabContent = 16908305;
			public const int TabHost = 16908306;
			public const int Tabs = 16908307;
		}

		public static class Layout
		{
			public const int SimpleSpinnerItem = 17367048;
			public const int SimpleSpinnerDropDownItem = 17367049;
		}
	}
}

namespace Android.Text
{
	public class TextChangedEventArgs : EventArgs
	{
	}

	public class AfterTextChangedEventArgs : EventArgs
	{
	}
}

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8
	}

	public enum SoftInput
	{
		AdjustResize = 16
	}

	public class View : Java.Lang.Object
	{
		public Context Context { get; private set; }
		public int Id { get; set; }
		public ViewStates Visibility { get; set; }
		public bool Enabled { get; set; }
		public ViewGroup Parent { get; internal set; }
		public event EventHandler Click;

		public View(Context context)
		{
			Context = context;
			Enabled = true;
		}

		internal bool Shown
		{
			get { return Visibility == ViewStates.Visible && (Parent == null || Parent.Shown); }
		}

		/// <summary>
		/// Returns true even when no Click handler is attached, where Android returns false in that
		/// case.
		/// </summary>
		public virtual bool PerformClick()
		{
			if (Click != null)
				Click(this, EventArgs.Empty);
			return true;
		}

		public T FindViewById<T>(int id) where T : View
		{
			var view = Descendants().FirstOrDefault(v => v.Id == id);
			return view == null ? null : (T)(object)view;
		}

		internal virtual IEnumerable<View> Descendants()
		{
			yield return this;
		}

		internal virtual string State()
		{
			return "";
		}
	}

	public class ViewGroup : View
	{
		internal readonly List<View> Children = new List<View>();

		public ViewGroup(Context context) : base(context)
		{
		}

		/// <summary>
		/// A child that already has a parent is added again here, where Android throws
		/// IllegalStateException; a SurfaceView has its surface callbacks posted to the UI thread
		/// as soon as it is added.
		/// </summary>
		public virtual void AddView(View child)
		{
			Children.Add(child);
			child.Parent = this;
			var surface = child as SurfaceView;
			if (surface != null)
				UiThread.Post(surface.Created);
		}

		internal override IEnumerable<View> Descendants()
		{
			return new[] { (View)this }.Concat(Children.SelectMany(c => c.Descendants()));
		}
	}

	public interface ISurfaceHolder
	{
		void AddCallback(ISurfaceHolderCallback callback);
	}

	public interface ISurfaceHolderCallback
	{
		void SurfaceCreated(ISurfaceHolder holder);
		void SurfaceChanged(ISurfaceHolder holder, Format format, int width, int height);
		void SurfaceDestroyed(ISurfaceHolder holder);
	}

	public class SurfaceView : View
	{
		private readonly SurfaceHolder _holder = new SurfaceHolder();

		public SurfaceView(Context context) : base(context)
		{
		}

		public ISurfaceHolder Holder
		{
			get { return _holder; }
		}

		internal void Created()
		{
			foreach (var callback in _holder.Callbacks.ToList())
			{
				callback.SurfaceCreated(_holder);
				// Every callback is told of a fixed 800 by 480 Rgb565 surface, whatever the view's
				// size.
				callback.SurfaceChanged(_holder, Format.Rgb565, 800, 480);
			}
		}

		internal void Destroyed()
		{
			foreach (var callback in _holder.Callbacks.ToList())
				callback.SurfaceDestroyed(_holder);
		}

		private class SurfaceHolder : ISurfaceHolder
		{
			internal readonly List<ISurfaceHolderCallback> Callbacks = new List<ISurfaceHolderCallback>();

			public void AddCallback(ISurfaceHolderCallback callback)
			{
				Callbacks.Add(callback);
			}
		}
	}

	public class LayoutInflater : Java.Lang.Object
	{
		private readonly Context _context;

		internal LayoutInflater(Context context)
		{
			_context = context;
		}

		/// <summary>
		/// Returns the inflated view even when it is attached to root, where Android returns root
		/// in that case.
		/// </summary>
		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var view = Device.Inflate(_context, resource);
			if (root != null && attachToRoot)
				root.AddView(view);
			return view;
		}
	}
}

namespace Android.Webkit
{
	public class WebSettings : Java.Lang.Object
	{
		public bool UseWideViewPort { get; set; }
		public bool BuiltInZoomControls { get; set; }
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual void OnPageFinished(WebView view, string url)
		{
		}
	}

	/// <summary>
	/// Records the address it loads and reports the page as finished; nothing is rendered.
	/// </summary>
	public class WebView : View
	{
		private WebViewClient _client = new WebViewClient();
		public WebSettings Settings { get; private set; }
		public string Url { get; private set; }

		public WebView(Context context) : base(context)
		{
			Settings = new WebSettings();
		}

		public void SetInitialScale(int scaleInPercent)
		{
		}

		public void SetWebViewClient(WebViewClient client)
		{
			_client = client;
		}

		public void LoadUrl(string url)
		{
			Url = url;
			UiThread.Post(() => _client.OnPageFinished(this, url));
		}

		internal override string State()
		{
			return " url=" + Url;
		}
	}
}

namespace Android.Widget
{
	public class TextView : View
	{
		private string _text = "";
		public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;
		public event EventHandler<Android.Text.AfterTextChangedEventArgs> AfterTextChanged;

		public TextView(Context context) : base(context)
		{
		}

		public string Text
		{
			get { return _text; }
			set
			{
				_text = value ?? "";
				if (TextChanged != null)
					TextChanged(this, new Android.Text.TextChangedEventArgs());
				if (AfterTextChanged != null)
					AfterTextChanged(this, new Android.Text.AfterTextChangedEventArgs());
			}
		}

		internal override string State()
		{
			return " \"" + Text + "\"";
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
		}
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context)
		{
		}
	}

	/// <summary>
	/// Checking one radio button of a RadioGroup unchecks the others; a click only checks.
	/// </summary>
	public class RadioButton : Button
	{
		private bool _checked;

		public RadioButton(Context context) : base(context)
		{
		}

		public bool Checked
		{
			get { return _checked; }
			set
			{
				_checked = value;
				if (value && Parent is RadioGroup)
					foreach (var other in Parent.Children.OfType<RadioButton>().Where(r => r != this))
						other._checked = false;
			}
		}

		public override bool PerformClick()
		{
			Checked = true;
			return base.PerformClick();
		}

		internal override string State()
		{
			return base.State() + (Checked ? " checked" : "");
		}
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context)
		{
		}

		/// <summary>
		/// The bitmap is ignored and nothing is shown, unlike Android, which displays it.
		/// </summary>
		public void SetImageBitmap(Bitmap bitmap)
		{
		}
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context)
		{
		}
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context)
		{
		}
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context)
		{
		}
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context)
		{
		}
	}

	public class RadioGroup : LinearLayout
	{
		public RadioGroup(Context context) : base(context)
		{
		}
	}

	public class TabWidget : LinearLayout
	{
		public TabWidget(Context context) : base(context)
		{
		}
	}

	/// <summary>
	/// Shows one tab's activity at a time, creating it when its tab is first shown.
	/// </summary>
	public class TabHost : FrameLayout
	{
		internal readonly List<TabSpec> Tabs = new List<TabSpec>();
		private int _currentTab = -1;

		public TabHost(Context context) : base(context)
		{
		}

		public TabSpec NewTabSpec(string tag)
		{
			return new TabSpec(tag);
		}

		public void AddTab(TabSpec tabSpec)
		{
			Tabs.Add(tabSpec);
			if (_currentTab < 0)
				CurrentTab = 0;
		}

		public int CurrentTab
		{
			get { return _currentTab; }
			// An index out of range, such as -1 from SetCurrentTabByTag with an unknown tag,
			// throws here, where Android ignores it.
			set
			{
				_currentTab = value;
				var tab = Tabs[value];
				if (tab.Activity == null)
					tab.Activity = Device.CreateTab((Android.App.TabActivity)Context, tab.Content);
			}
		}

		public void SetCurrentTabByTag(string tag)
		{
			CurrentTab = Tabs.FindIndex(t => t.Tag == tag);
		}

		internal TabSpec Current
		{
			get { return _currentTab < 0 ? null : Tabs[_currentTab]; }
		}

		internal override IEnumerable<View> Descendants()
		{
			return base.Descendants().Concat(Current != null && Current.Activity.Content != null ? Current.Activity.Content.Descendants() : new View[0]);
		}

		internal override string State()
		{
			return " tabs=" + string.Join(",", Tabs.Select(t => t.Tag)) + " current=" + (Current == null ? "" : Current.Tag);
		}

		public class TabSpec : Java.Lang.Object
		{
			public string Tag { get; private set; }
			internal string Label;
			internal Intent Content;
			internal Android.App.Activity Activity;

			internal TabSpec(string tag)
			{
				Tag = tag;
			}

			public TabSpec SetIndicator(string label, Android.Graphics.Drawables.Drawable icon)
			{
				Label = label;
				return this;
			}

			public TabSpec SetContent(Intent intent)
			{
				Content = intent;
				return this;
			}
		}
	}

	public abstract class BaseAdapter : Java.Lang.Object
	{
		internal event Action Changed;

		public abstract int Count { get; }
		public abstract long GetItemId(int position);

		public virtual Java.Lang.Object GetItem(int position)
		{
			return null;
		}

		public virtual View GetView(int position, View convertView, ViewGroup parent)
		{
			return null;
		}

		internal virtual object ItemAt(int position)
		{
			return GetItem(position);
		}

		public void NotifyDataSetChanged()
		{
			if (Changed != null)
				Changed();
		}
	}

	public class ArrayAdapter<T> : BaseAdapter
	{
		private readonly IList<T> _objects;

		/// <summary>
		/// The context and resource id are ignored and GetView is not overridden, so it gives null,
		/// where Android's ArrayAdapter builds a view for the item.
		/// </summary>
		public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
		{
			_objects = objects;
		}

		public void SetDropDownViewResource(int resource)
		{
		}

		public int GetPosition(T item)
		{
			return _objects.IndexOf(item);
		}

		public override int Count
		{
			get { return _objects.Count; }
		}

		internal override object ItemAt(int position)
		{
			return _objects[position];
		}

		public override long GetItemId(int position)
		{
			return position;
		}
	}

	public class ItemEventArgs : EventArgs
	{
	}

	/// <summary>
	/// Selects item 0 when the first item comes and keeps a valid selection as items go (-1 when
	/// empty).
	/// </summary>
	public class AdapterView : ViewGroup
	{
		private BaseAdapter _adapter;
		private int _selected = -1;

		public AdapterView(Context context) : base(context)
		{
		}

		public BaseAdapter Adapter
		{
			get { return _adapter; }
			// A null adapter throws here, while Android accepts null to clear the view.
			set
			{
				_adapter = value;
				_selected = -1;
				value.Changed += DataSetChanged;
				DataSetChanged();
			}
		}

		private void DataSetChanged()
		{
			int count = _adapter.Count;
			if (count == 0)
				_selected = -1;
			else if (_selected < 0)
				_selected = 0;
			else if (_selected >= count)
				_selected = count - 1;
			SelectionChanged();
		}

		public int SelectedItemPosition
		{
			get { return _selected; }
		}

		public object SelectedItem
		{
			get { return _selected < 0 ? null : _adapter.ItemAt(_selected); }
		}

		public void SetSelection(int position)
		{
			_selected = position;
			SelectionChanged();
		}

		internal virtual void SelectionChanged()
		{
		}

		internal override string State()
		{
			return " selection=" + _selected + (_selected >= 0 && _adapter.ItemAt(_selected) is string ? " \"" + _adapter.ItemAt(_selected) + "\"" : "") + " items=" + (_adapter == null ? 0 : _adapter.Count);
		}
	}

	/// <summary>
	/// Reports ItemSelected on the UI thread after a change, once per change of position.
	/// </summary>
	public class Spinner : AdapterView
	{
		private int _reported = -1;
		public event EventHandler<ItemEventArgs> ItemSelected;

		public Spinner(Context context) : base(context)
		{
		}

		internal override void SelectionChanged()
		{
			UiThread.Post(() =>
			              	{
			              		if (SelectedItemPosition == _reported)
			              			return;
			              		_reported = SelectedItemPosition;
			              		if (ItemSelected != null && _reported >= 0)
			              			ItemSelected(this, new ItemEventArgs());
			              	});
		}
	}

	public class Gallery : AdapterView
	{
		public Gallery(Context context) : base(context)
		{
		}
	}

	public class ListView : AdapterView
	{
		public ListView(Context context) : base(context)
		{
		}
	}
}
