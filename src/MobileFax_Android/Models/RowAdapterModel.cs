/*
 * Adapts any list to a ListView. Count and GetView read the given items by position, and each row
 * is inflated from the one layout and then passed with its item to the fill action, which sets the
 * row's views.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;

namespace MobileFax_Android.Models
{
	/// <summary>
	/// A list's rows: one row layout inflated for each item and filled by the given action.
	/// </summary>
	public class RowAdapterModel<T> : BaseAdapter
	{
		private readonly Activity _activity;
		private readonly int _rowLayout;
		private readonly IList<T> _items;
		private readonly Action<View, T> _fillRow;

		public RowAdapterModel(Activity activity, int rowLayout, IList<T> items, Action<View, T> fillRow)
		{
			_activity = activity;
			_rowLayout = rowLayout;
			// The list is kept by reference, so Count and GetView follow whatever that list holds
			// when the view asks.
			_items = items;
			_fillRow = fillRow;
		}

		public override int Count
		{
			get { return _items.Count; }
		}

		public override Java.Lang.Object GetItem(int position)
		{
			return null;
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// A recycled row still shows its last item until the fill action overwrites it, so the
			// action must set every view it uses.
			var row = convertView ?? _activity.LayoutInflater.Inflate(_rowLayout, parent, false);
			_fillRow(row, _items[position]);
			return row;
		}
	}
}
