/*
 * Collects registration details, checks them locally, then creates the account on the server from
 * a background task while a progress dialog blocks the screen. The server's reply message is
 * always shown in a dialog. Only when the reply has no error does pressing "ok" store the user
 * info and credentials through the global permanent storage and finish the activity with
 * Result.Ok. On an error, the dialog closes and the form stays filled in so the user can retry.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Views;
using Android.Widget;
using MobileFax_WCF.Models;
using MobileFax_General.Wrappers;
using MobileFax_Android;
using MobileFax_Android.Wrappers;
using MobileFax_Android.Wrappers.MobileFax_WP7.Model;
using MobileFax_Android.Models;

namespace MobileFax_Android.Views
{
	[Activity(Label = "CreateUser", ConfigurationChanges=Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, MainLauncher = false, Theme = "@android:style/Theme.Black.NoTitleBar.Fullscreen")]
	public class CreateUserActivity : Activity
	{
		protected Button CreateUser;
        protected ProgressDialog Busy;
		protected EditText Email;
		protected EditText Password1;
		protected EditText Password2;
		protected EditText FirstName;
		protected EditText LastName;
		protected Spinner Country;

		protected override void OnCreate(Bundle bundle)
		{
            base.OnCreate(bundle);

			SetContentView(Resource.Layout.CreateUser);

			AssociateUI();

			// The spinner lists the country names from CountryWrapper in that list's order.
			// "United States" is preselected by looking up its position in the adapter that is
			// then attached to the spinner.
			var countries = CountryWrapper.Countries.Select(p => p.CountryName).ToList();
			var adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, countries);
			adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			var index = adapter.GetPosition ("United States");
			Country.Adapter = adapter;
			Country.SetSelection (index);

			CreateUser.Click += delegate (object sender, EventArgs e) { 
				if (CheckForValidData()) {
                    // The dialog stays up until the continuation dismisses it on the UI thread. No
                    // local dialog flow is started unless CheckForValidData has passed.
                    Busy = ProgressDialog.Show(this, "", "creating account...", false);
                    Task.Factory.StartNew<RemoteUserInfoModel>(() =>
                        {
							// When the Android ID equals this fixed value, it is replaced by the
							// TelephonyManager device ID. Both values are logged with the SDK
							// level.
							string deviceId = Settings.Secure.GetString(ContentResolver, Settings.Secure.AndroidId);
							if (deviceId == "9774d56d682e549c") {
								Android.Util.Log.Info("MobileFax", "modificat:" + deviceId + " / " + Android.OS.Build.VERSION.SdkInt);
								var telephonyManager = GetSystemService(Context.TelephonyService) as Android.Telephony.TelephonyManager;
	  							deviceId = telephonyManager.DeviceId;
								Android.Util.Log.Info("MobileFax", "modificat2:" + deviceId + " / " + Android.OS.Build.VERSION.SdkInt);
							}
                            // The spinner and text fields are read here on the background thread.
                            // WebServiceWrapper.CreateUser fills in the CRC and returns an error
                            // model instead of throwing when the server can't be reached.
                            return WebServiceWrapper.CreateUser(Global.ServerPath,
                                    new CreateUserParams()
                                    {
                                        Country = Country.SelectedItem.ToString(),
                                        DeviceId = deviceId,
										Email = Email.Text,
										FirstName = FirstName.Text,
										LastName = LastName.Text,
                                        OS = "Android " + Android.OS.Build.VERSION.SdkInt,
										Password = Password1.Text,
										Version = ApplicationsVersionModel.Android
                                    });
                        }).ContinueWith((rez) =>
                        {
                            // ContinueWith runs off the UI thread, so dismissing the busy dialog
                            // and building the alert must be marshalled back with RunOnUiThread.
                            RunOnUiThread(() => 
                                    {
                                        Busy.Dismiss();
                                        var dlg = new Android.App.AlertDialog.Builder(this);
                                        dlg.SetMessage(rez.Result.Message);
                                        dlg.SetCancelable(false);
                                        dlg.SetPositiveButton("ok", delegate(object sender2, DialogClickEventArgs e2) { 
                                            // The stored email comes from the server's reply, and
                                            // the stored password comes from the first password
                                            // field. Save writes them to encrypted storage before
                                            // the activity reports Result.Ok and closes.
                                            if (!rez.Result.Error) {
                                                Global.RemoteUserInfo = rez.Result;
                                                Global.PermanentStorage.Settings.User.Email = rez.Result.Email;
                                                Global.PermanentStorage.Settings.User.Password = Password1.Text;
                                                Global.PermanentStorage.Save();
                                                SetResult(Result.Ok, null);
                                                Global.FinishApp = false;
                                                Finish();
                                            }
                                        });
                                        var alert = dlg.Create();
                                        alert.Show();
                                    });
                        }); 
				}
			};
		}
	
		/// <summary>
		/// The checks run in a fixed order: email, passwords, first name, then last name. Each
		/// later check is guarded by ret, so only the first failure's message is shown. For
		/// example, an empty email together with mismatched passwords toasts only "Invalid Email".
		/// </summary>
		private Boolean CheckForValidData()
		{
			Boolean ret = true;
			String errMsg = null;

			if (ret) {
				if (Email.Text.Length == 0) {
					errMsg = "Invalid Email";
					ret = false;
				} else if (!Email.Text.Contains("@") || !Email.Text.Contains(".")) {
					errMsg = "Invalid Email";
					ret = false;
				}
			}

			if (ret) {
				if (Password1.Text == Password2.Text) {
					// Length is checked only after the two fields match, and the bounds are
					// inclusive. "abcd" (4 chars) passes, while "abc" and an 11-char password both
					// fail.
					if ((Password1.Text.Length < 4) || (Password1.Text.Length > 10)) {
						errMsg = "Password must be between 4 and 10 chars";
						ret = false;
					}
				} else {
					errMsg = "Passwords does not match";
					ret = false;
				}
			}

			if (ret && (FirstName.Text.Length == 0)) {
				errMsg = "First name is empty";
				ret = false;
			}

			if (ret && (LastName.Text.Length == 0)) {
				errMsg = "Last name is empty";
				ret = false;
			}

			if (!ret) {
				Toast.MakeText (this, errMsg, ToastLength.Long).Show ();
			}
			return ret;
		}

		private void AssociateUI()
		{
			CreateUser = FindViewById<Button> (Resource.Id.CreateUser_CreateUser);
            Email = FindViewById<EditText>(Resource.Id.CreateUser_Email);
            Password1 = FindViewById<EditText>(Resource.Id.CreateUser_Password1);
            Password2 = FindViewById<EditText>(Resource.Id.CreateUser_Password2);
            FirstName = FindViewById<EditText>(Resource.Id.CreateUser_FirstName);
            LastName = FindViewById<EditText>(Resource.Id.CreateUser_LastName);
			Country = FindViewById<Spinner> (Resource.Id.CreateUser_Country);
		}
	}
}
