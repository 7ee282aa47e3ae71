using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace MobileFax_Android.Models
{
	/// <summary>
	/// The gallery's pages, in the order of the server's pages. Each page keeps a small thumbnail
	/// of its own, because the file it came from is overwritten by the next capture.
	/// </summary>
	public class ImageAdapterModel : BaseAdapter
	{
		const int ThumbnailSize = 200;

		private readonly Context _context;
		public List<Bitmap> Pages = new List<Bitmap>();

		public ImageAdapterModel(Context context)
		{
			_context = context;
		}

		public void AddPage(string fileName, int pageNo)
		{
			var options = new BitmapFactory.Options { InJustDecodeBounds = true };
			BitmapFactory.DecodeFile(fileName, options);
			int sampleSize = 1;
			while (Math.Max(options.OutWidth, options.OutHeight) / sampleSize > ThumbnailSize)
				sampleSize *= 2;
			Pages.Insert(pageNo, BitmapFactory.DecodeFile(fileName, new BitmapFactory.Options { InSampleSize = sampleSize }));
		}

		public void DeletePage(int position)
		{
			Pages[position].Recycle();
			Pages.RemoveAt(position);
		}

		public override int Count
		{
			get { return Pages.Count; }
		}

		public override Java.Lang.Object GetItem(int position)
		{
			return Pages[position];
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var imageView = new ImageView(_context);
			imageView.SetImageBitmap(Pages[position]);
			return imageView;
		}
	}
}
