/*
 * Shows Global.PermanentStorage.Settings.HistoryNumbers one row each, in list order, and returns
 * the tapped row's position as HistoryNumbersPosition with Ok.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using MobileFax_Android.Models;
using MobileFax_Android.Wrappers.MobileFax_WP7.Model;

namespace MobileFax_Android.Views.SendFax
{
    /// <summary>
    /// Lists the stored history numbers. A chosen row returns its index in HistoryNumbers.
    /// </summary>
    [Activity(Label = "FaxHistory", MainLauncher = false, Theme = "@android:style/Theme.Black.NoTitleBar.Fullscreen", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden)]
    public class FaxHistoryActivity : ListActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.FaxHistory);

            // The adapter reads the stored list itself, so rows follow its order. The returned
            // position only indexes correctly while that list is unchanged.
            ListAdapter = new RowAdapterModel<HistoryNumbersModel>(this, Resource.Layout.FaxHistoryRow, Global.PermanentStorage.Settings.HistoryNumbers, (row, number) =>
            {
                row.FindViewById<TextView>(Resource.Id.FaxHistoryRow_CountryCode).Text = number.CountryCode;
                row.FindViewById<TextView>(Resource.Id.FaxHistoryRow_AreaCode).Text = number.AreaCode;
                row.FindViewById<TextView>(Resource.Id.FaxHistoryRow_LocalNumber).Text = number.LocalNumber;
            });
        }

        protected override void OnListItemClick(ListView l, View v, int position, long id)
        {
            Intent intent = new Intent();
            // The position is the row's index in HistoryNumbers, e.g. tapping the third row
            // returns 2. Back returns Canceled with no extra.
            intent.PutExtra("HistoryNumbersPosition", position);
            SetResult(Result.Ok, intent);
            Finish();
        }
    }
}
