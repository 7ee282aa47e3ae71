/*
 * Lists the last week's faxes from Global.UserAccount through RowAdapterModel. The refresh button
 * fetches the account on a worker task, then on the UI thread replaces Global.UserAccount and
 * rebuilds the list. A null result keeps the old list and shows a toast.
 */
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Widget;
using MobileFax_Android.Models;
using MobileFax_Android.Wrappers;
using MobileFax_WCF.Models;

namespace MobileFax_Android.Views.Account
{
    /// <summary>
    /// The faxes sent in the last week, one row each, from Global.UserAccount.
    /// </summary>
    [Activity(Label = "Log", MainLauncher = false, Theme = "@android:style/Theme.Black.NoTitleBar.Fullscreen", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden)]
    public class LogActivity : ListActivity
    {
        Button _refresh;
        ProgressDialog _busy;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.Log);
            AssociateUI();
            // This runs at once on the account already loaded, so Global.UserAccount must be set
            // before this activity starts.
            ShowLog();

            _refresh.Click += delegate
            {
                _busy = ProgressDialog.Show(this, "", "loading account information...", false);
                // The continuation runs off the UI thread, so dismissing the dialog and touching
                // the list are sent back with RunOnUiThread.
                Task.Factory.StartNew(() => WebServiceWrapper.GetUserAccountInfo(Global.ServerPath, new TokenParams() { Token = Global.RemoteUserInfo.Token })).ContinueWith(rez =>
                    RunOnUiThread(() =>
                    {
                        _busy.Dismiss();
                        if (rez.Result != null)
                        {
                            Global.UserAccount = rez.Result;
                            ShowLog();
                        }
                        else
                            Toast.MakeText(this, "server connection error", ToastLength.Short).Show();
                    }
                ));
            };
        }

        protected void AssociateUI()
        {
            _refresh = FindViewById<Button>(Resource.Id.Log_Refresh);
        }

        protected void ShowLog()
        {
            // A new adapter is built on each call because a refresh replaces the whole account
            // object and its list.
            ListAdapter = new RowAdapterModel<FaxLogModel>(this, Resource.Layout.LogRow, Global.UserAccount.LastWeekFaxes, (row, fax) =>
            {
                row.FindViewById<TextView>(Resource.Id.LogRow_Number).Text = fax.FaxNumber;
                // "g" is the short date and short time of the current culture, e.g. 6/15/2009 1:45
                // PM.
                row.FindViewById<TextView>(Resource.Id.LogRow_Date).Text = fax.SentDate.ToString("g");
                row.FindViewById<TextView>(Resource.Id.LogRow_PageSent).Text = fax.Pages.ToString();
            });
        }
    }
}
