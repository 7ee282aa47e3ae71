/*
 * Shows available pages, pages sent and expiration date from Global.UserAccount, which the hosting
 * AccountActivity loads before it creates this tab. OnCreate fills the labels from that cached
 * record without a network call. OnRestart runs when the activity returns after being stopped; it
 * fetches the account again in the background and rewrites both Global.UserAccount and the labels.
 * The buy-credits button opens the charge-credit page for a result.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using MobileFax_Android.Models;
using MobileFax_Android;
using System.Threading.Tasks;
using MobileFax_Android.Wrappers;
using MobileFax_WCF.Models;

namespace MobileFax_Android.Views.Account
{
    [Activity(Label = "Balance", MainLauncher = false, Icon = "@drawable/icon", Theme = "@android:style/Theme.Black.NoTitleBar.Fullscreen", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden)]
    public class BalanceActivity : Activity
    {
        TextView _availablePages;
        ProgressDialog _busy;
        TextView _pagesSent;
        TextView _accountExpiration;
        Button _buyCredis;

        /// <summary>
        /// This does not run on first creation, only after a stop. The first display therefore
        /// depends entirely on the value AccountActivity cached.
        /// </summary>
        protected override void OnRestart()
        {
            base.OnRestart();
            //refresh account status when user comes back on this activity
            _busy = ProgressDialog.Show(this, "", "loading account information...", false);
            Task.Factory.StartNew(() => WebServiceWrapper.GetUserAccountInfo(Global.ServerPath, new TokenParams() { Token = Global.RemoteUserInfo.Token })).ContinueWith(rez =>
                RunOnUiThread(() =>
                {
                    _busy.Dismiss();
                    // A null result means the call failed; the labels keep their previous values
                    // and only a toast appears.
                    if (rez.Result != null)
                    {
                        Global.UserAccount = rez.Result;
                        _availablePages.Text = Global.UserAccount.Account.AvailablePages;
                        _pagesSent.Text = Global.UserAccount.Account.PagesSent;
                        _accountExpiration.Text = Global.UserAccount.Account.ExpirationDate.ToShortDateString();
                    }
                    else
                        Toast.MakeText(this, "server connection error", ToastLength.Short).Show();
                }
            ));
        }
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.Balance);
            // Must run before the labels are set, because the view fields stay null until they are
            // bound here.
            AssociateUI();
            _availablePages.Text = Global.UserAccount.Account.AvailablePages;
            _pagesSent.Text = Global.UserAccount.Account.PagesSent;
            _accountExpiration.Text = Global.UserAccount.Account.ExpirationDate.ToShortDateString();

            _buyCredis.Click += delegate
            {
                //call for charge credit link page
                Intent intent = new Intent(this, typeof(ChargeCredit.ChargeCreditUriActivity));
                StartActivityForResult(intent, (int)REQUEST_CODES.FINISH_APP);
            };
        }

        /// <summary>
        /// Binds fields to views in the Balance layout; each ID must exist in that layout or
        /// FindViewById returns null.
        /// </summary>
        protected void AssociateUI()
        {
            _availablePages = this.FindViewById<TextView>(Resource.Id.Balance_AvailablePages);
            _pagesSent = FindViewById<TextView>(Resource.Id.Balance_PagesSent);
            _accountExpiration = FindViewById<TextView>(Resource.Id.Balance_AccountExpiration);
            _buyCredis = FindViewById<Button>(Resource.Id.Balance_BuyCredits);
        }
    }
}
