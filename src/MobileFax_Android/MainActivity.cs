/*
 * Drives the main screen of a fax composer. It logs the user in, lets them add pages from the
 * camera, the gallery picker or a cover page form, uploads each page as a downscaled JPEG, deletes
 * pages and opens the send screen. Each child screen is started with StartActivityForResult and
 * answered in OnActivityResult, which chains the document-type choice into a second launch.
 * Network calls run on Task.Factory.StartNew, and their continuations return through RunOnUiThread
 * before touching views. Shared state is the page adapter, the progress dialog field, the chosen
 * optimisation level and the session token in Global.RemoteUserInfo.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.IO;
using MobileFax_Android.Models;
using MobileFax_Android.Views;
using MobileFax_Android.Views.Account;
using MobileFax_Android.Views.MyCamera;
using MobileFax_Android.Views.SendFax;
using MobileFax_Android.Wrappers;
using MobileFax_WCF.Models;

namespace MobileFax_Android
{
	/// <summary>
	/// Orientation and keyboard changes are declared as handled here, so rotating does not recreate
	/// the activity and lose the page list, dialog and token held in fields.
	/// </summary>
	[Activity(Label = "MobileFax", MainLauncher = true, Theme = "@android:style/Theme.Black.NoTitleBar.Fullscreen", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden)]
	public class MainActivity : Activity
	{
		/// <summary>
		/// Target pixel count for an uploaded page. SendPageToServer divides the source pixel count
		/// by it to choose a decode sample size, and the camera screen also receives it as a long
		/// extra.
		/// </summary>
		const int OptimalSize = 5500000;
		/// <summary>
		/// Pixel count below which a non-cover page triggers the low-resolution warning. For
		/// example, 2048 x 1536 = 3,145,728 is under it, while 2592 x 1944 = 5,038,848 passes.
		/// </summary>
		const int MinimumSize = 4000000;

		private ProgressDialog _busy;
		private Gallery _imageList;
		private WebView _webView;
		private Button _addPage;
		private Button _delete;
		private Button _send;
		private Button _settings;

		/// <summary>
		/// Optimisation level picked on the document selection screen. It is stored when that
		/// screen returns and passed with each later camera or gallery upload, defaulting to 1 when
		/// the extra is absent.
		/// </summary>
		private int _optimisation;
		/// <summary>
		/// Local list of uploaded pages. Its count is used as the next page number and decides
		/// whether Delete and Send stay enabled.
		/// </summary>
		private ImageAdapterModel _imageAdapter;

		/// <summary>
		/// Every action button starts disabled and is enabled only after a login succeeds, either
		/// through the stored-credential token request below or through the login screen's result.
		/// </summary>
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			
			SetContentView(Resource.Layout.Main);

			AssociateUI();
            
            // Initial scale is a percentage, so the server's page preview opens at 30% over a wide
            // viewport and can be zoomed with the built-in controls.
            _webView.SetInitialScale(30);
			var settings = _webView.Settings;
            settings.UseWideViewPort = true;
            settings.BuiltInZoomControls = true;

			_imageAdapter = new ImageAdapterModel(this);
			_imageList.Adapter = _imageAdapter;
			
			_addPage.Enabled = false;
			_send.Enabled = false;
			_delete.Enabled = false;
			_settings.Enabled = false;

			// Hides the preview because no pages exist yet.
			SetUriImage(false);

			ButtonsEvents();

			// When no saved settings load, the login screen is shown. Otherwise the stored email
			// and password are exchanged for a token behind a progress dialog, which AquireToken
			// dismisses.
			if (!Global.PermanentStorage.Load())
			{
				var intent = new Intent(this, typeof(MobileFax_Android.Views.LoginActivity));
				StartActivityForResult(intent, (int)ActivityType.LogIn);
			}
			else
			{
				_busy = ProgressDialog.Show(this, "", "loging in...", false);
				AquireToken();
			}
		}

		protected void ButtonsEvents()
		{
			_send.Click += (sender, e) =>
								{
									var intent = new Intent(this, typeof(SendFaxActivity));
									StartActivityForResult(intent, (int)ActivityType.Send);
								};
			
			_addPage.Click += (sender, e) =>
								{
									var intent = new Intent(this, typeof(SelectDocumentActivity));
									StartActivityForResult(intent, (int)ActivityType.SelectDocument);
								};
			
			_settings.Click += (sender, e) =>
										{
											var intent = new Intent(this, typeof(AccountActivity));
											StartActivityForResult(intent, (int)ActivityType.Account);
										};
			
			_delete.Click += (sender, e) =>
								{
									// The selected position is read once, so the server and the
									// gallery remove the same page even if the selection changes
									// while the request is in flight.
									var position = _imageList.SelectedItemPosition;
									// SelectedItemPosition is negative when nothing is selected,
									// and then no request is sent.
									if (position >= 0)
									{
										Task.Factory.StartNew(() => WebServiceWrapper.RemovePage(Global.ServerPath, new RemovePageParams
																					   {
																					   	Page = position,
																					   	Token = Global.RemoteUserInfo.Token
																					   }))
											.ContinueWith((Task<bool> rez) => RunOnUiThread(() =>
																								{
																									// Only a true server answer removes the page
																									// locally, which keeps the gallery aligned with the
																									// server's page indexes.
																									if (rez.Result)
																									{
																										_imageAdapter.DeletePage(position);
																										_imageAdapter.NotifyDataSetChanged();
																										// Once the last page is gone, Send and Delete are
																										// disabled and the preview is hidden. Otherwise the
																										// preview is reloaded to show the remaining pages.
																										if (_imageAdapter.Count == 0)
																										{
																											_delete.Enabled = false;
																											_send.Enabled = false;
																											SetUriImage(false);
																										}
																										else
																											SetUriImage(true);
																									}
																									else
																									{
																										Toast.MakeText(this, "server connection error", ToastLength.Long).Show();
																									}
																								}));
									}
								};
		}

		/// <summary>
		/// Requests a session token with the saved email and password, a platform string and the
		/// app version. On success the result becomes the shared session used by every later
		/// upload, delete and preview call.
		/// </summary>
		protected void AquireToken()
		{
			Task.Factory.StartNew(() => WebServiceWrapper.AquireToken(Global.ServerPath, new AquireTokenParams
			                                                                   {
			                                                                   	Email = Global.PermanentStorage.Settings.User.Email,
			                                                                   	Password = Global.PermanentStorage.Settings.User.Password,
			                                                                   	OS = "Android " + Build.VERSION.SdkInt,
																				Version = ApplicationsVersionModel.Android
			                                                                   }))
				.ContinueWith((Task<RemoteUserInfoModel> rez) => RunOnUiThread(() =>
				                                                                   {
				                                                                   	// The dialog was opened in OnCreate before this
				                                                                   	// call, so it is closed whatever the outcome.
				                                                                   	_busy.Dismiss();
																					// On error the login screen is reopened with the
																					// saved email and password prefilled. Its Ok result
																					// then enables the buttons in OnActivityResult.
																					if (rez.Result.Error)
																					{
																						Toast.MakeText(this, "server connection error", ToastLength.Long).Show();
																						var intent = new Intent(this, typeof(LoginActivity));
																						intent.PutExtra("Email", Global.PermanentStorage.Settings.User.Email);
																						intent.PutExtra("Password", Global.PermanentStorage.Settings.User.Password);
																						StartActivityForResult(intent, (int)ActivityType.LogIn);
																					}
																					else
																					{
																						Global.RemoteUserInfo = rez.Result;
																						_addPage.Enabled = true;
																						_settings.Enabled = true;
																					}
																				   }));
		}

		/// <summary>
		/// Tells the camera screen where to write the photo and the optimal pixel count. On return,
		/// OnActivityResult rebuilds the same path and uploads that file.
		/// </summary>
		protected void LaunchCamera()
		{
			var intent = new Intent(this, typeof(MyCameraActivity));
            intent.PutExtra("OptimalSize", (long)OptimalSize);
            // A null uri means external storage is not mounted, so nothing is launched.
            var uri = GenerateCameraImage();
            if (uri == null)
            {
                Toast.MakeText(this, "external storage (SD Card) is required !", ToastLength.Long).Show();
                return;
            }
            intent.PutExtra("FileName", uri.Path);
            StartActivityForResult(intent, (int)ActivityType.MyCamera);
		}

		/// <summary>
		/// Uses the system picker for any image type. The chosen item arrives as a uri in
		/// OnActivityResult.
		/// </summary>
		protected void LaunchGallery()
		{
			var intent = new Intent(Intent.ActionPick);
            intent.SetType("image/*");
            StartActivityForResult(intent, (int)ActivityType.Gallery);
		}

		/// <summary>
		/// The cover page form writes to the same file as the camera. PagesNo is the current page
		/// count plus one, so with three pages added it receives 4.
		/// </summary>
		protected void LaunchCoverPage()
		{
			var intent = new Intent(this, typeof(CoverPageActivity));
			intent.PutExtra("PagesNo", _imageAdapter.Pages.Count + 1);
			var uri = GenerateCameraImage();
			if (uri == null)
			{
				Toast.MakeText(this, "external storage (SD Card) is required !", ToastLength.Long).Show();
				return;
			}
			intent.PutExtra("FileName", uri.Path);
			StartActivityForResult(intent, (int)ActivityType.CoverPage);
		}

		/// <summary>
		/// Handles results in a fixed series of independent checks, and any non-Ok result falls
		/// through without action. After all checks, the activity closes itself if another screen
		/// set Global.FinishApp.
		/// </summary>
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			if (requestCode == (int)ActivityType.LogIn && resultCode == Result.Ok)
			{
				_addPage.Enabled = true;
				_settings.Enabled = true;
			}

			if (requestCode == (int)ActivityType.SelectDocument && resultCode == Result.Ok)
			{
				// Type 1 opens the camera, 2 the gallery picker and 3 the cover page form. A
				// missing extra defaults to the camera, and other values launch nothing.
				switch (data.GetIntExtra("SelectDocumentType", 1))
				{
					case 1:
						LaunchCamera();
						break;
					case 2:
						LaunchGallery();
						break;
					case 3:
						LaunchCoverPage();
						break;
				}
				// Setting this after the launch is enough, because the launched screen's result
				// arrives in a later callback on the UI thread.
				_optimisation = data.GetIntExtra("SelectDocumentOptimization", 1);
			}

			if (requestCode == (int)ActivityType.CoverPage && resultCode == Result.Ok)
			{
				try
				{
					_busy = ProgressDialog.Show(this, "", "processing page...", false);
					// The cover page is uploaded as page 0 with optimisation 9, from the fixed
					// file the form wrote to.
					SendPageToServer(GenerateCameraImage().Path, 0, 9, ActivityType.CoverPage);
				}
				catch (Exception)
				{
					// An exception thrown before the upload task starts would leave the dialog
					// showing, so it is closed here.
					if (_busy != null)
						_busy.Dismiss();
				}
			}

			if (requestCode == (int)ActivityType.MyCamera && resultCode == Result.Ok)
			{
				try
				{
					// Recomputes the fixed file path the camera wrote to. The page number is the
					// current page count, so the first photo becomes page 0 and the second page 1.
					var uri = GenerateCameraImage();
					if (uri == null)
					{
						Toast.MakeText(this, "external storage (SD Card) is required !", ToastLength.Long).Show();
					}
					else
					{
						_busy = ProgressDialog.Show(this, "", "processing page...", false);
						SendPageToServer(uri.Path, _imageAdapter.Count, _optimisation, ActivityType.Camera);
					}
				}
				catch (Exception)
				{
					if (_busy != null)
						_busy.Dismiss();
				}
			}

			if (requestCode == (int)ActivityType.Gallery && resultCode == Result.Ok)
			{
				try
				{
					if (data.Data != null)
					{
						_busy = ProgressDialog.Show(this, "", "processing page...", false);
						// Only content uris are resolved. The MediaStore data column yields a file
						// path, which the decoder in SendPageToServer needs.
						if (data.Data.Scheme == "content")
						{
							var projection = new[] { MediaStore.Images.ImageColumns.Data };
							var cursor = ManagedQuery(data.Data, projection, null, null, null);
							if (cursor.MoveToFirst())
							{
								// When the query finds no row, the dialog is closed and nothing is
								// uploaded.
								SendPageToServer(cursor.GetString(0), _imageAdapter.Count, _optimisation, ActivityType.Gallery);
							}
							else
								_busy.Dismiss();
						}
						else
						{
							Toast.MakeText(this, "sorry, image address not accepted:" + data.Data.Scheme, ToastLength.Short).Show();
							if (_busy != null)
								_busy.Dismiss();
						}
					}
				}
				catch (Exception)
				{
					if (_busy != null)
						_busy.Dismiss();
				}
			}

			// Checked after every result, so a child screen can close the whole app by setting the
			// flag before it finishes.
			if (Global.FinishApp)
				this.Finish();
		}

		/// <summary>
		/// Decodes the image on a background task in two passes, compresses it to JPEG at quality
		/// 70 in memory and uploads it. The server's string reply is handled on the UI thread: "1"
		/// adds the page locally, "2" and "3" show errors, and null shows a connection error.
		/// </summary>
		private void SendPageToServer(string fileName, int pageNo, int optimization, ActivityType activityType)
		{
			// Written by the background task and read only in its continuation, which runs after
			// the task finishes.
			bool IsImageHiRes = true;
			Task.Factory.StartNew(() =>
			                      	{
			                      		using (var ms = new MemoryStream())
			                      		{
											// This first pass reads only the image dimensions and
											// allocates no pixel memory.
											var options = new BitmapFactory.Options { InJustDecodeBounds = true };
											BitmapFactory.DecodeFile(fileName, options);
											if (options.OutWidth * options.OutHeight < MinimumSize)
												IsImageHiRes = false;

											// Example: a 3264 x 2448 photo has 7,990,272 pixels
											// and a ratio of about 1.45, so InSampleSize 2 decodes
											// it at 1632 x 1224. Above ratio 4 (over 22,000,000
											// pixels) each side is quartered, and at ratio 1 or
											// below the image is decoded at full size.
											float ratio = (float)options.OutWidth * options.OutHeight / OptimalSize;
											// Each branch replaces the bounds-only options,
											// clearing InJustDecodeBounds so that the second
											// decode returns pixels. RGB_565 uses two bytes per
											// pixel instead of four.
											if (ratio <= 1)
												options = new BitmapFactory.Options { InSampleSize = 1, InPreferredConfig = Bitmap.Config.Rgb565 };

											if (ratio > 1 && ratio <= 4)
												options = new BitmapFactory.Options { InSampleSize = 2, InPreferredConfig = Bitmap.Config.Rgb565 };

											if (ratio > 4)
												options = new BitmapFactory.Options { InSampleSize = 4, InPreferredConfig = Bitmap.Config.Rgb565 };
											
											var bp = BitmapFactory.DecodeFile(fileName, options);
											// A file that cannot be decoded yields null, which the
											// continuation reports as a connection error.
											if (bp == null)
												return null;

			                      			// The bitmap is freed as soon as the JPEG bytes are in
			                      			// the stream, before the upload, which limits memory
			                      			// use during the request.
			                      			bp.Compress(Bitmap.CompressFormat.Jpeg, 70, ms);
			                      			bp.Recycle();
			                      			bp = null;

			                      			return WebServiceWrapper.UploadPage(Global.ServerPath, ms, new UploadPageParams
			                      			                                                           {
			                      			                                                           	Optimisation = optimization,
			                      			                                                           	PageFormat = "JPG",
																				   						PageNo = pageNo,
			                      			                                                           	Token = Global.RemoteUserInfo.Token
			                      			                                                           });
			                      		}
			                      	})
				.ContinueWith((Task<string> rez) => RunOnUiThread(() =>
				                                                      {
				                                                      	_busy.Dismiss();
				                                                      	if (rez.Result == null)
				                                                      	{
				                                                      		Toast.MakeText(this, "server connection error", ToastLength.Short).Show();
				                                                      		return;
				                                                      	}
																		// The low-resolution warning is skipped for cover
																		// pages, which come from the form rather than from a
																		// photo.
																		if(!IsImageHiRes && activityType != ActivityType.CoverPage)
																			Toast.MakeText(this, "your image is less than 4 megapixels. for best results, please use a higher resolution image.", ToastLength.Long).Show();
				                                                      	// Any other reply string leaves the page list
				                                                      	// unchanged and shows no message.
				                                                      	switch (rez.Result)
				                                                      	{
				                                                      		case "1":
						                                                      		_imageAdapter.AddPage(fileName, pageNo);
						                                                      		_imageAdapter.NotifyDataSetChanged();
						                                                      		_delete.Enabled = true;
						                                                      		_send.Enabled = true;
						                                                      		SetUriImage(true);
						                                                      		break;
				                                                      		case "2":
																				Toast.MakeText(this, "invalid token", ToastLength.Long).Show();
																				break;
				                                                      		case "3":
						                                                      		Toast.MakeText(this, "server connection error", ToastLength.Long).Show();
						                                                      		break;
				                                                      	}
				                                                      }));
		}

		/// <summary>
		/// False hides the preview at once. True first checks in the background that the server is
		/// reachable and, only if it is, shows the server-rendered page set for the current token;
		/// an unreachable server leaves the view as it was.
		/// </summary>
		private void SetUriImage(bool showBrowser)
		{
			if (showBrowser)
				Task.Factory.StartNew(() => WebServiceWrapper.CheckSiteIsUp(Global.ServerPath))
					.ContinueWith((Task<bool> rez) => RunOnUiThread(() =>
					                                                    {
					                                                    	if (rez.Result)
					                                                    	{
					                                                    		_webView.Visibility = ViewStates.Visible;
					                                                    		_webView.LoadUrl(Global.ServerPath + "/Fax/ShowHtmlPage?Token=" + Global.RemoteUserInfo.Token);
					                                                    	}
					                                                    }));
			else
				_webView.Visibility = ViewStates.Invisible;
		}

		protected void AssociateUI()
		{
			_imageList = FindViewById<Gallery>(Resource.Id.Main_ImageList);
			_webView = FindViewById<WebView>(Resource.Id.Main_WebView);
			_addPage = FindViewById<Button>(Resource.Id.Main_AddPage);
			_delete = FindViewById<Button>(Resource.Id.Main_Delete);
			_send = FindViewById<Button>(Resource.Id.Main_Send);
			_settings = FindViewById<Button>(Resource.Id.Main_Settings);
		}

		/// <summary>
		/// Returns a uri for one fixed file on external storage, so each camera shot or cover page
		/// overwrites the previous one. Returns null when storage is not mounted.
		/// </summary>
		protected Android.Net.Uri GenerateCameraImage()
		{
			if(Android.OS.Environment.ExternalStorageState != Android.OS.Environment.MediaMounted)
				return null;

			string file = Android.OS.Environment.ExternalStorageDirectory.ToString() + Java.IO.File.SeparatorChar + "Android/data/" + PackageName + "/files/fax.img";
			Java.IO.File send_file = new Java.IO.File(file);
			try
			{
				// Parent directories are created first because CreateNewFile does not create them.
				// An IOException here is swallowed, and the uri is still returned.
				if (!send_file.Exists())
				{
					send_file.ParentFile.Mkdirs();
					send_file.CreateNewFile();
				}
			}
			catch (Java.IO.IOException)
			{
			}
			return Android.Net.Uri.FromFile(send_file);
		}
	}
}
