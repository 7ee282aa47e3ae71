/*
 * Collects the cover page fields, with today's date and the PagesNo extra (1 when absent) filled
 * in. On OK it draws them as black text on a white A4-sized bitmap, saves that as a JPEG at the
 * FileName extra's path, replacing any file there, and returns Ok.
 */
using System;
using System.IO;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Widget;

namespace MobileFax_Android.Views
{
	/// <summary>
	/// Draws the cover page into the FileName extra, as a JPEG that MainActivity uploads as page 0.
	/// </summary>
	[Activity(Label = "CoverPage", MainLauncher = false, Theme = "@android:style/Theme.Black.NoTitleBar.Fullscreen", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden)]
	public class CoverPageActivity : Activity
	{
		/// <summary>
		/// A4 at 150 dpi: 2,174,960 pixels, so the page is never downsampled.
		/// </summary>
		const int PageWidth = 1240;
		const int PageHeight = 1754;

		private EditText _to;
		private EditText _from;
		private EditText _sentDate;
		private EditText _pagesNo;
		private EditText _comments;
		private Button _ok;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.CoverPage);
			AssociateUI();

			_sentDate.Text = DateTime.Now.ToShortDateString();
			_pagesNo.Text = Intent.GetIntExtra("PagesNo", 1).ToString();

			_ok.Click += (sender, e) =>
			             	{
			             		DrawCoverPage(Intent.GetStringExtra("FileName"));
			             		SetResult(Result.Ok);
			             		Finish();
			             	};
		}

		private void DrawCoverPage(string fileName)
		{
			// Rgb565 has no alpha and uses 2 bytes per pixel: 1240 × 1754 × 2 = 4,349,920 bytes
			// while drawing.
			var page = Bitmap.CreateBitmap(PageWidth, PageHeight, Bitmap.Config.Rgb565);
			var canvas = new Canvas(page);
			canvas.DrawColor(Color.White);
			var paint = new Paint { Color = Color.Black, TextSize = 40 };

			// DrawText does not break lines, so the text is split on '\n' and each piece,
			// including lines typed into the comments, is drawn separately.
			var lines = ("FAX\nTo: " + _to.Text + "\nFrom: " + _from.Text + "\nDate: " + _sentDate.Text + "\nPages: " + _pagesNo.Text + "\n\n" + _comments.Text).Split('\n');
			for (int i = 0; i < lines.Length; i++)
				canvas.DrawText(lines[i], 100, 200 + i * 60, paint);

			using (var stream = new FileStream(fileName, FileMode.Create))
				page.Compress(Bitmap.CompressFormat.Jpeg, 90, stream);
			// The stream is closed by the using block before the pixels are freed here.
			page.Recycle();
		}

		protected void AssociateUI()
		{
			_to = FindViewById<EditText>(Resource.Id.CoverPage_To);
			_from = FindViewById<EditText>(Resource.Id.CoverPage_From);
			_sentDate = FindViewById<EditText>(Resource.Id.CoverPage_SentDate);
			_pagesNo = FindViewById<EditText>(Resource.Id.CoverPage_PagesNo);
			_comments = FindViewById<EditText>(Resource.Id.CoverPage_Comments);
			_ok = FindViewById<Button>(Resource.Id.CoverPage_Ok);
		}
	}
}
