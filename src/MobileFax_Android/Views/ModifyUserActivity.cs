/*
 * Lets a logged-in user edit their account. The form is filled from the stored email and password
 * and the session's name and country, checked locally, then sent to the server on a background
 * task. On success the returned user info replaces the shared session, the stored credentials are
 * updated and saved, and the activity ends with an Ok result for its caller. On a server error its
 * message is shown and the form stays open.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Widget;
using MobileFax_Android.Models;
using MobileFax_Android.Wrappers;
using MobileFax_WCF.Models;

namespace MobileFax_Android.Views
{
	[Activity(Label = "ModifyUser", MainLauncher = false, Theme = "@android:style/Theme.Black.NoTitleBar.Fullscreen", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden)]
	public class ModifyUserActivity : Activity
	{
		protected Button ModifyUser;
		protected ProgressDialog Busy;
		/// <summary>
		/// A TextView, so the email is shown but not edited here and is sent back unchanged.
		/// </summary>
		protected TextView Email;
		/// <summary>
		/// Two password fields that must match; only Password1 is sent and saved.
		/// </summary>
		protected EditText Password1, Password2;
		protected EditText FirstName;
		protected EditText LastName;
		protected Spinner Country;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			
			SetContentView(Resource.Layout.ModifyUser);
			AssociateUI();

			Email.Text = Global.PermanentStorage.Settings.User.Email;
			// The stored password prefills both fields, so saving without touching them passes the
			// match check.
			Password1.Text = Global.PermanentStorage.Settings.User.Password;
			Password2.Text = Global.PermanentStorage.Settings.User.Password;
			FirstName.Text = Global.RemoteUserInfo.FirstName;
			LastName.Text = Global.RemoteUserInfo.LastName;

		    // The spinner's items are the country names in the order CountryWrapper.Countries
		    // lists them.
		    var countryNames = CountryWrapper.Countries.Select(p => p.CountryName).ToList();
            var dataAdapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, countryNames);
            dataAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            // The session's country is looked up by name, and GetPosition returns -1 when that
            // name is not in the list.
            int position = dataAdapter.GetPosition(Global.RemoteUserInfo.Country);
            Country.Adapter = dataAdapter;
            Country.SetSelection(position);

			ModifyUser.Click += (sender, e) =>
			                               	{
			                               		// Invalid input shows its message from
			                               		// CheckForValidData, and nothing is sent.
			                               		if (CheckForValidData())
			                               		{
			                               			Busy = ProgressDialog.Show(this, "", "saving changes...", false);
			                               			Task.Factory.StartNew(() =>
			                               			                      	{
			                               			                      		Android.Provider.Settings.Secure.GetString(ContentResolver, Android.Provider.Settings.Secure.AndroidId);
			                               			                      		return WebServiceWrapper.ModifyUser(Global.ServerPath, new ModifyUserParamas
			                               			                      		                                                      	{
			                               			                      		                                                      		Country = Country.SelectedItem.ToString(),
			                               			                      		                                                      		Email = Email.Text,
			                               			                      		                                                      		FirstName = FirstName.Text,
			                               			                      		                                                      		LastName = LastName.Text,
			                               			                      		                                                      		OS = "Android " + Build.VERSION.SdkInt,
			                               			                      		                                                      		Password = Password1.Text,
			                               			                      		                                                      		Token = Global.RemoteUserInfo.Token,
			                               			                      		                                                      	    Version = ApplicationsVersionModel.Android
			                               			                      		                                                      	});
			                               			                      	})
												.ContinueWith((Task<RemoteUserInfoModel> rez) => RunOnUiThread(() =>
												                                                                   {
												                                                                   	// The dialog opened before the task is closed before
												                                                                   	// either outcome is handled.
												                                                                   	Busy.Dismiss();

												                                                                   	if (rez.Result.Error)
												                                                                   	{
																														Toast.MakeText(this, rez.Result.Message, ToastLength.Long).Show();
																														return;
												                                                                   	}
																												// The server's returned email is what gets stored,
																												// while the stored password is the one typed in,
																												// since the reply is not used for it.
																												Global.RemoteUserInfo = rez.Result;
																												Global.PermanentStorage.Settings.User.Email = rez.Result.Email;
																												Global.PermanentStorage.Settings.User.Password = Password1.Text;
																												// Persisting the new credentials lets the next
																												// launch of the main screen log in with them.
																												Global.PermanentStorage.Save();
																												// The Ok result tells the calling screen that the
																												// account changed.
																												SetResult(Result.Ok);
																												Finish();
																					                               	}));
			                               		}
			                               	};
		}

		/// <summary>
		/// Checks run in order and stop at the first failure, so only one message is shown.
		/// Passwords must match, then be 4 to 10 characters inclusive, then first and last name
		/// must be non-empty.
		/// </summary>
		private bool CheckForValidData()
		{
			bool rez = true;
			var errorMessage = "";

			if (rez)
			{
				if (Password1.Text == Password2.Text)
				{
					// Example: "abc" (3 characters) and an 11-character password fail, while
					// "abcd" (4 characters) passes.
					if (Password1.Text.Length < 4 || Password1.Text.Length > 10)
					{
						errorMessage = "Password must be between 4 and 10 chars";
						rez = false;
					}
				}
				else
				{
					errorMessage = "Passwords does not match";
					rez = false;
				}
			}

			// Names are checked only for emptiness, so a single space passes.
			if (rez)
				if (FirstName.Text.Length == 0)
				{
					errorMessage = "First name is empty";
					rez = false;
				}

			if (rez)
				if (LastName.Text.Length == 0)
				{
					errorMessage = "Last name is empty";
					rez = false;
				}

			if (!rez)
				Toast.MakeText(this, errorMessage, ToastLength.Long).Show();

			return rez;
		}

		protected void AssociateUI()
		{
			ModifyUser = FindViewById<Button>(Resource.Id.ModifyUser_ModifyUser);
			
			Email = FindViewById<TextView>(Resource.Id.ModifyUser_Email);
			Password1 = FindViewById<EditText>(Resource.Id.ModifyUser_Password1);
			Password2 = FindViewById<EditText>(Resource.Id.ModifyUser_Password2);
			FirstName = FindViewById<EditText>(Resource.Id.ModifyUser_FirstName);
			LastName = FindViewById<EditText>(Resource.Id.ModifyUser_LastName);
			Country = FindViewById<Spinner>(Resource.Id.ModifyUser_Country);
		}
	}
}
