/*
 * Shows the user from Global.RemoteUserInfo and opens ModifyUserActivity for a result, redrawing
 * the fields when it returns Ok. Log out deletes the stored login and sets Global.FinishApp before
 * finishing, so the activity that regains control knows to close the app.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace MobileFax_Android.Views.Account
{
    /// <summary>
    /// The user data tab: shows the user, starts ModifyUser, and logs out by deleting the stored
    /// login and closing the app.
    /// </summary>
    [Activity(Label = "Settings", MainLauncher = false, Theme = "@android:style/Theme.Black.NoTitleBar.Fullscreen", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden)]
    public class SettingsActivity : Activity
    {
        TextView _email;
        TextView _firstName;
        TextView _lastName;
        TextView _country;
        Button _modifyUser;
        Button _logOut;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.Settings);
            AssociateUI();
            ShowUserData();

            _modifyUser.Click += delegate
            {
                Intent intent = new Intent(this, typeof(ModifyUserActivity));
                // The request code is the ActivityType value, which OnActivityResult compares
                // against to recognise this return.
                StartActivityForResult(intent, (int)ActivityType.ModifyUser);
            };

            _logOut.Click += delegate
            {
                // Deleting the stored email and password means the next start finds no login to
                // reuse.
                Global.PermanentStorage.Delete();
                Global.FinishApp = true;
                Finish();
            };
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // ShowUserData re-reads Global.RemoteUserInfo, so new values appear only if ModifyUser
            // stored them there. Any other result leaves the fields as they are.
            if (requestCode == (int)ActivityType.ModifyUser && resultCode == Result.Ok)
                ShowUserData();
        }

        protected void ShowUserData()
        {
            _email.Text = Global.RemoteUserInfo.Email;
            _firstName.Text = Global.RemoteUserInfo.FirstName;
            _lastName.Text = Global.RemoteUserInfo.LastName;
            _country.Text = Global.RemoteUserInfo.Country;
        }

        protected void AssociateUI()
        {
            _email = FindViewById<TextView>(Resource.Id.Settings_Email);
            _firstName = FindViewById<TextView>(Resource.Id.Settings_FirstName);
            _lastName = FindViewById<TextView>(Resource.Id.Settings_LastName);
            _country = FindViewById<TextView>(Resource.Id.Settings_Country);
            _modifyUser = FindViewById<Button>(Resource.Id.Settings_ModifyUser);
            _logOut = FindViewById<Button>(Resource.Id.Settings_LogOut);
        }
    }
}
