/*
 * Shows the server's credit page for the signed-in user in a WebView, with the token from
 * Global.RemoteUserInfo in the query string, so a login must have set it first. PageLoadedClient
 * hides the progress bar once a page has finished loading.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace MobileFax_Android.Views.Account.ChargeCredit
{
    /// <summary>
    /// The server's credit page, with the progress bar shown until it has loaded.
    /// </summary>
    [Activity(Label = "ChargeCreditUri", MainLauncher = false, Theme = "@android:style/Theme.Black.NoTitleBar.Fullscreen", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden)]
    public class ChargeCreditUriActivity : Activity
    {
        WebView _webView;
        ProgressBar _progressBar;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.ChargeCreditUri);
            // The lookups need the layout set just above; before SetContentView both fields would
            // be null.
            AssociateUI();

            _progressBar.Visibility = ViewStates.Visible;
            // The client is attached before LoadUrl so the first page's OnPageFinished reaches it
            // and hides the bar.
            _webView.SetWebViewClient(new PageLoadedClient(_progressBar));
            _webView.LoadUrl(Global.ServerPath + "/Account/ChargeCredit?Token=" + Global.RemoteUserInfo.Token);
        }

        protected void AssociateUI()
        {
            _webView = FindViewById<WebView>(Resource.Id.ChargeCreditUri_WebView);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.ChargeCreditUri_ProgressBar);
        }

        class PageLoadedClient : WebViewClient
        {
            readonly ProgressBar _progressBar;

            public PageLoadedClient(ProgressBar progressBar)
            {
                _progressBar = progressBar;
            }

            public override void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);
                // This runs for every page that finishes in the view, and hiding an already hidden
                // bar changes nothing.
                _progressBar.Visibility = ViewStates.Gone;
            }
        }
    }
}
