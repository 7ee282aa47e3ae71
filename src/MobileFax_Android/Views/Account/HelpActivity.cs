/*
 * Shows the app version and lets the signed-in user send a share request for an email address to
 * the server. The request runs on a background task and its result is never read, so the user gets
 * no feedback after it is sent.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using MobileFax_Android;
using MobileFax_WCF.Models;
using MobileFax_Android.Wrappers;

namespace MobileFax_Android.Views.Account
{
	[Activity(Label = "Help", Icon = "@drawable/icon", ConfigurationChanges=Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, MainLauncher = false, Theme = "@android:style/Theme.Black.NoTitleBar.Fullscreen")]
	public class HelpActivity : Activity
	{
		private EditText _email;
		private Button _share;
		private TextView _version;

		protected override void OnCreate(Bundle bundle)
		{
            base.OnCreate(bundle);

			SetContentView(Resource.Layout.Help);

			AssociateUI();

			_version.Text = "Version " + ApplicationsVersionModel.Android;

			_share.Click += delegate(object sender, EventArgs e) { 
				if((_email.Text.Contains("@") && (_email.Text.Contains(".")))) { 
					String email = _email.Text;
					Task.Factory.StartNew(() => 
						WebServiceWrapper.ShareApp(Global.ServerPath, new ShareAppWithFriendsParams() { Email = email, Token = Global.RemoteUserInfo.Token }));
					_email.Text = "";
				} else {
					Toast.MakeText(this, "please enter a valid email to share MobileFax with a friend", ToastLength.Long).Show ();
				}
			};
		}

		protected void AssociateUI()
		{
			_email = FindViewById<EditText>(Resource.Id.Help_Email);
			_share = FindViewById<Button> (Resource.Id.Help_Share);
			_version = FindViewById<TextView>(Resource.Id.Help_Version);
		}
	}
}
