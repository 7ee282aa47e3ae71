/*
 * Fetches the signed-in user's account record on a background task, using the token in
 * Global.RemoteUserInfo, while a blocking progress dialog is shown. Back on the UI thread it
 * stores the record in Global.UserAccount and builds four tabs, each hosting a child activity. The
 * tabs are created only after a successful fetch, so child activities such as BalanceActivity can
 * read Global.UserAccount in their OnCreate. On a null result it shows a toast, clears
 * Global.FinishApp and closes.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Net;
using MobileFax_Android;
using System.Threading.Tasks;
using MobileFax_Android.Wrappers.MobileFax_WP7;
using MobileFax_Android.Wrappers;
using MobileFax_WCF.Models;

namespace MobileFax_Android.Views.Account
{
    [Activity(Label = "Account", Theme = "@android:style/Theme.Black.NoTitleBar.Fullscreen", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden)]
    public class AccountActivity : TabActivity
    { 
        /// <summary>
        /// Modal dialog shown before the fetch and dismissed in the continuation whatever the
        /// result.
        /// </summary>
        ProgressDialog _busy;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.Account);

            _busy = ProgressDialog.Show(this, "", "loading account information...", false);
            // The web call runs off the UI thread. The continuation switches back with
            // RunOnUiThread because the dialog, TabHost and toasts must be touched on the UI
            // thread. A null result is treated as a connection failure.
            Task.Factory.StartNew(() => WebServiceWrapper.GetUserAccountInfo(Global.ServerPath, new TokenParams() { Token = Global.RemoteUserInfo.Token })).ContinueWith(rez =>
                RunOnUiThread(() =>
                {
                    _busy.Dismiss();
                    if (rez.Result != null)
                    {
                        Global.UserAccount = rez.Result;

                        CreateTabs();

                    }
                    else
                    {
                        Toast.MakeText(this, "server connection error", ToastLength.Short).Show();
                        // Cleared before finishing so that SendFaxActivity, which closes itself in
                        // OnActivityResult while this flag is true, stays open.
                        Global.FinishApp = false;
                        Finish();
                    }
                }
            ));
        }

        /// <summary>
        /// Each TabSpec pairs a tag with an indicator label and icon, and uses an Intent for a
        /// child activity as its content. Tabs keep insertion order, so index 0 is the log tab.
        /// </summary>
        protected void CreateTabs()
        {
            //last week log
            Intent intent = null;
            TabHost.TabSpec spec = null;
            intent = new Intent(this, typeof(LogActivity));
            intent.AddFlags(ActivityFlags.NewTask);
            spec = TabHost.NewTabSpec("log");
            spec.SetIndicator("last week log", Resources.GetDrawable(Resource.Drawable.log));
            spec.SetContent(intent);
            TabHost.AddTab(spec);

            //balance
            intent = new Intent(this, typeof(BalanceActivity));
            intent.AddFlags(ActivityFlags.NewTask);
            spec = TabHost.NewTabSpec("balance");
            spec.SetIndicator("balance", Resources.GetDrawable(Resource.Drawable.balance));
            spec.SetContent(intent);
            TabHost.AddTab(spec);

            //user data
            intent = new Intent(this, typeof(SettingsActivity));
            intent.AddFlags(ActivityFlags.NewTask);
            spec = TabHost.NewTabSpec("user data");
            spec.SetIndicator("user data", Resources.GetDrawable(Resource.Drawable.settings));
            spec.SetContent(intent);
            TabHost.AddTab(spec);

            //help
            intent = new Intent(this, typeof(HelpActivity));
            intent.AddFlags(ActivityFlags.NewTask);
            spec = TabHost.NewTabSpec("help");
            spec.SetIndicator("help", Resources.GetDrawable(Resource.Drawable.help));
            spec.SetContent(intent);
            TabHost.AddTab(spec);

            TabHost.CurrentTab = 0;  
        }
    }
}
