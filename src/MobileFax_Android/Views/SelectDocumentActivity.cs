/*
 * Three buttons end the same way: ReturnDocumentType stores the chosen source and the optimisation
 * choice in the result intent under SelectDocumentType and SelectDocumentOptimization, then
 * returns Ok and finishes.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;

namespace MobileFax_Android.Views
{
	/// <summary>
	/// Chooses where the next page comes from: 1 camera, 2 gallery, 3 cover page, with the
	/// optimisation the server applies to it: 1 text, 2 image.
	/// </summary>
	[Activity(Label = "SelectDocument", MainLauncher = false, Theme = "@android:style/Theme.Black.NoTitleBar.Fullscreen", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden)]
	public class SelectDocumentActivity : Activity
	{
		private Button _camera;
		private Button _gallery;
		private Button _coverPage;
		private RadioButton _textOptimization;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.SelectDocument);
			AssociateUI();

			_camera.Click += (sender, e) => ReturnDocumentType(1);
			_gallery.Click += (sender, e) => ReturnDocumentType(2);
			_coverPage.Click += (sender, e) => ReturnDocumentType(3);
		}

		private void ReturnDocumentType(int documentType)
		{
			var intent = new Intent();
			intent.PutExtra("SelectDocumentType", documentType);
			// Only the text radio button is read, so any other state, even none checked, gives 2.
			intent.PutExtra("SelectDocumentOptimization", _textOptimization.Checked ? 1 : 2);
			SetResult(Result.Ok, intent);
			// Leaving with Back sets no result, so the caller receives Canceled and no extras.
			Finish();
		}

		protected void AssociateUI()
		{
			_camera = FindViewById<Button>(Resource.Id.SelectDocument_Camera);
			_gallery = FindViewById<Button>(Resource.Id.SelectDocument_Gallery);
			_coverPage = FindViewById<Button>(Resource.Id.SelectDocument_CoverPage);
			_textOptimization = FindViewById<RadioButton>(Resource.Id.SelectDocument_TextOptimization);
		}
	}
}
