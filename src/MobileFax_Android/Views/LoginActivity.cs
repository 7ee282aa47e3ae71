/*
 * Collects an email and password and requests a session token from the server on a background
 * task. On success it stores the returned user info in Global.RemoteUserInfo, saves the email and
 * password to permanent storage, and finishes with Result.Ok. Global.FinishApp is set true on
 * creation and cleared only by a successful login, so leaving this screen any other way leaves it
 * true. The create-user button starts CreateUserActivity, and an Ok result from that activity also
 * finishes this one with Ok.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using MobileFax_Android.Models;
using MobileFax_Android.Views;
using System.Threading.Tasks;
using MobileFax_WCF.Models;
using MobileFax_Android.Wrappers;

namespace MobileFax_Android.Views
{
    [Activity(Label = "Login", MainLauncher = false, Theme = "@android:style/Theme.Black.NoTitleBar.Fullscreen", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden)]
    public class LoginActivity : Activity
    {
        Button _login;
        Button _createUser;
        ProgressDialog _busy;
        EditText _email;
        EditText _password;


        protected override void OnCreate(Bundle bundle)
        {
            // Set before anything else so that backing out of this screen leaves the flag true.
            Global.FinishApp = true;
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.Login);
            AssociateUI();

            // Prefills the fields from the launching intent's extras; a missing extra gives null.
            _email.Text = Intent.GetStringExtra("Email");
            _password.Text = Intent.GetStringExtra("Password");

            //login button event
            _login.Click += delegate
            {
                // An empty field stops the click here, before any dialog or background task is
                // started.
                if (_email.Text.Length == 0 || _password.Text.Length == 0)
                {
                    Toast.MakeText(this, "Please enter your email and password", ToastLength.Long).Show();
                    return;
                }

                _busy = ProgressDialog.Show(this, "", "loging in...", false);

                // The token request runs off the UI thread, and the continuation returns to it
                // before it touches the dialog or views.
                Task.Factory.StartNew(() => WebServiceWrapper.AquireToken(Global.ServerPath, new AquireTokenParams() { Email = _email.Text, Password = _password.Text, OS = "Android " + Android.OS.Build.VERSION.SdkInt, Version = ApplicationsVersionModel.Android })).ContinueWith(rez =>
                    RunOnUiThread(() =>
                    {
                        _busy.Dismiss();
                        // An Error result shows the server's message and keeps the form open for
                        // another attempt.
                        if (rez.Result.Error)
                            Toast.MakeText(this, rez.Result.Message, ToastLength.Short).Show();
                        else
                        {
                            Global.RemoteUserInfo = rez.Result;

                            //save last user info
                            Global.PermanentStorage.Settings.User.Email = rez.Result.Email;
                            // The password is taken from the text box, not from the result, and is
                            // stored exactly as typed.
                            Global.PermanentStorage.Settings.User.Password = _password.Text;
                            Global.PermanentStorage.Save();


                            SetResult(Android.App.Result.Ok);
                            Global.FinishApp = false;
                            Finish();
                        }
                    }
                ));
            };

            //create user from login
            _createUser.Click += delegate
            {
                Intent intent = new Intent(this, typeof(CreateUserActivity));
                StartActivityForResult(intent, (int)REQUEST_CODES.CREATE_USER);
            };
        }

        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Only an Ok result from user creation closes this screen; any other result leaves the
            // login form showing.
            if (requestCode == (int)REQUEST_CODES.CREATE_USER)
            {
                if (resultCode == Android.App.Result.Ok)
                {
                    SetResult(Android.App.Result.Ok);
                    Finish();
                }
            }
        }

        protected void AssociateUI()
        {
            _login = FindViewById<Button>(Resource.Id.Login_Login);
            _createUser = FindViewById<Button>(Resource.Id.Login_CreateUser);
            _email = FindViewById<EditText>(Resource.Id.Login_Email);
            _password = FindViewById<EditText>(Resource.Id.Login_Password);
        }
    }
}
