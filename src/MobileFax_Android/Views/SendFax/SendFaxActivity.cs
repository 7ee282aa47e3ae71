/*
 * Builds a fax number from a country code, an area code and a local number, and keeps a country
 * spinner in step with the country code. Each input change calls ComposeFaxNumber, which joins the
 * three parts into the FaxNumber view. The contact picker and fax history screens fill the inputs
 * through OnActivityResult. Sending first asks the server to check the number. SendFaxToServer
 * then records the number in a history capped at 15 entries, saves storage and posts the fax.
 * SelectedByHand stops the spinner handler from overwriting the country code when code, not the
 * user, moved the spinner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Util;
using Android.Database;
using Android.Provider;
using Android.Text;
using System.Threading.Tasks;
using MobileFax_Android.Wrappers.MobileFax_WP7.Model;
using MobileFax_Android.Wrappers.MobileFax_WP7;
using MobileFax_WCF.Models;
using MobileFax_Android.Wrappers;

namespace MobileFax_Android.Views.SendFax
{
    [Activity(Label = "SendFax", MainLauncher = false, Theme = "@android:style/Theme.Black.NoTitleBar.Fullscreen", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden)]
    public class SendFaxActivity : Android.App.Activity
    {
        /// <summary>
        /// True while the next ItemSelected is treated as a user choice. The country-code handler
        /// clears it after moving the spinner, so the spinner's prefix lookup does not replace what
        /// was typed.
        /// </summary>
        private bool SelectedByHand = true;
        protected TextView FaxNumber;
        protected EditText CountryCode;
        protected EditText AreaCode;
        protected EditText LocalNumber;
        protected Button Agenda;
        protected Button History;
        protected Button SendFax;
        protected Spinner CountryName;
        private ProgressDialog _busy;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.SendFax);
            AssociateUI();
            List<string> list = CountryWrapper.Countries.Select(p => p.CountryName).ToList();
            ArrayAdapter<string> adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem, list);

            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            // ArrayAdapter.GetPosition returns -1 when the user's country is not in the list.
            int i = adapter.GetPosition(Global.RemoteUserInfo.Country);

            CountryName.Adapter = adapter;
            CountryName.SetSelection(i);

            ButtonsEvents();
            EditTextEvents();

            // The handlers are attached above, so this assignment also runs the TextChanged
            // handler, which recomposes the number and aligns the spinner.
            CountryCode.Text = CountryWrapper.Countries.Where(p => p.CountryName == (string)CountryName.SelectedItem).Select(p => p.CountryPrefix).FirstOrDefault();
            ComposeFaxNumber();

        }

        protected void EditTextEvents()
        {
            // On a user choice, copies the first matching country's prefix into the code field.
            // The flag is then reset so the next selection counts as manual again.
            CountryName.ItemSelected += new EventHandler<ItemEventArgs>((object sender, ItemEventArgs e) =>
            {
                if (SelectedByHand)
                {
                    CountryCode.Text = CountryWrapper.Countries.Where(p => p.CountryName == (string)CountryName.SelectedItem).Select(p => p.CountryPrefix).FirstOrDefault();
                }

                SelectedByHand = true;
            });

            // Maps a typed prefix back to a country. "1" always selects the US/Canada entry. Any
            // other prefix selects the first country with an exact match; for example, "44"
            // selects the first country whose prefix is "44". With no match, the handler looks up
            // an empty name.
            CountryCode.TextChanged += new EventHandler<Android.Text.TextChangedEventArgs>((object sender, Android.Text.TextChangedEventArgs e) =>
            {
                // Position before the change, compared at the end to tell whether SetSelection
                // actually moved the spinner.
                int previous = CountryName.SelectedItemPosition;
                ComposeFaxNumber();

                if (CountryCode.Text == "1")
                {
                    int i = ((ArrayAdapter<string>)CountryName.Adapter).GetPosition("US/Canada");
                    CountryName.SetSelection(i);
                }
                else
                {
                    var rez = CountryWrapper.Countries.Where(p => p.CountryPrefix == CountryCode.Text).FirstOrDefault();
                    if (rez != null)
                    {
                        int i = ((ArrayAdapter<string>)CountryName.Adapter).GetPosition(rez.CountryName);
                        CountryName.SetSelection(i);

                    }
                    else
                    {
                        int i = ((ArrayAdapter<string>)CountryName.Adapter).GetPosition("");
                        CountryName.SetSelection(i);
                    }
                }

                // Only a change of country reports ItemSelected, which sets the flag back.
                SelectedByHand = CountryName.SelectedItemPosition == previous;
            });

            // Area and local number changes only recompose the number; they never move the
            // spinner.
            AreaCode.AfterTextChanged += new EventHandler<AfterTextChangedEventArgs>((object sender, Android.Text.AfterTextChangedEventArgs e) =>
            {
                ComposeFaxNumber();
            });

            LocalNumber.AfterTextChanged += new EventHandler<AfterTextChangedEventArgs>((object sender, Android.Text.AfterTextChangedEventArgs e) =>
            {
                ComposeFaxNumber();
            });
        }

        protected void ButtonsEvents()
        {
            //history button event
            History.Click += delegate
            {
                Intent intent = new Intent(this, typeof(FaxHistoryActivity));
                StartActivityForResult(intent, (int)REQUEST_CODES.FAX_HISTORY);
            };


            //agenda button event
            Agenda.Click += delegate
            {
                // Opens the contact picker on the phones content URI; the chosen row's URI returns
                // in OnActivityResult under CONTACT_REQUEST.
                var contactIntent = new Intent(Intent.ActionPick, Android.Provider.Contacts.Phones.ContentUri);
                StartActivityForResult(contactIntent, (int)REQUEST_CODES.CONTACT_REQUEST);
            };

            //send fax button event
            this.SendFax.Click += delegate
            {
                // FaxNumber is the join of the three inputs, so it is empty only when all three
                // are empty.
                if (FaxNumber.Text.Length == 0)
                {
                    Toast.MakeText(this, "please enter a fax number", ToastLength.Short).Show();
                }
                else
                {
                    // The check runs in the background. A null CorrectedFaxNumber is treated as a
                    // connection error, and nothing is sent. Otherwise only FaxNumber is
                    // overwritten with the corrected number; the three inputs keep their values.
                    // As a result, the history entry uses the inputs while the request uses the
                    // corrected number. Sending goes ahead directly if IsCorrect is true, or after
                    // the user confirms the server's message.
                    Task.Factory.StartNew(() => WebServiceWrapper.CheckNumber(Global.ServerPath, new CheckNumberParams() { FaxNumber = FaxNumber.Text, Token = Global.RemoteUserInfo.Token })).ContinueWith(rez =>
                        RunOnUiThread(() =>
                        {

                            if (rez.Result.CorrectedFaxNumber != null)
                            {
                                FaxNumber.Text = rez.Result.CorrectedFaxNumber;

                                if (!rez.Result.IsCorrect)
                                {
                                    var alert = new AlertDialog.Builder(this);
                                    alert.SetMessage(rez.Result.Message);
                                    alert.SetCancelable(true);
                                    alert.SetPositiveButton("send", new EventHandler<DialogClickEventArgs>((object sender2, DialogClickEventArgs e2) => SendFaxToServer()));
                                    // Cancel only closes the dialog; nothing is sent and nothing
                                    // is recorded in history.
                                    alert.SetNegativeButton("cancel", new EventHandler<DialogClickEventArgs>((object sender3, DialogClickEventArgs e3) => { return; }));
                                    AlertDialog alertObject = alert.Create();

                                    alertObject.Show();
                                }
                                else
                                {
                                    SendFaxToServer();
                                }
                            }
                            else
                                Toast.MakeText(this, "server connection error", ToastLength.Short).Show();
                        }
                    ));


                }
            };
        }


        /// <summary>
        /// Plain concatenation with no separators, e.g. "44" + "20" + "1234567" gives
        /// "44201234567".
        /// </summary>
        protected void ComposeFaxNumber()
        {
            FaxNumber.Text = CountryCode.Text + AreaCode.Text + LocalNumber.Text;
        }

        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            //contact request resultat
            if (requestCode == (int)REQUEST_CODES.CONTACT_REQUEST && resultCode == Android.App.Result.Ok && data != null)
            {
                // Only the "number" column is requested, so index 0 in the cursor is that column.
                string[] PROJECTION = new string[] { "number" };

                // ManagedQuery ties the cursor's life cycle to this activity.
                ICursor cursor = base.ManagedQuery(data.Data, PROJECTION, null, null, null);
                if (cursor.MoveToFirst())
                {
                    // Clearing CountryCode runs its handler, which recomposes the number and moves
                    // the spinner. The whole cleaned number then ends up in LocalNumber, so
                    // composing gives the same string.
                    CountryCode.Text = "";
                    AreaCode.Text = "";
                    // Strips dashes, parentheses, plus signs and spaces, e.g. "+44 (20) 123-4567"
                    // becomes "44201234567".
                    FaxNumber.Text = cursor.GetString(0).Replace("-", "").Replace("(", "").Replace(")", "").Replace("+", "").Replace(" ", "");

                    // A leading "00" is dropped because SendFaxToServer prepends "00" itself; e.g.
                    // "0044201234567" becomes "44201234567". The length check keeps Substring from
                    // throwing on a one-digit number.
                    if (FaxNumber.Text.Length >= 2)
                        if (FaxNumber.Text.Substring(0, 2) == "00")
                            FaxNumber.Text = FaxNumber.Text.Substring(2);

                    LocalNumber.Text = FaxNumber.Text;
                }
            }

            if (requestCode == (int)REQUEST_CODES.FAX_HISTORY && resultCode == Android.App.Result.Ok && data != null)
            {
                // Index into HistoryNumbers returned by the history screen; -1 is the default when
                // the extra is missing.
                int position = data.GetIntExtra("HistoryNumbersPosition", -1);

                if (position != -1)
                {
                    CountryCode.Text = Global.PermanentStorage.Settings.HistoryNumbers[position].CountryCode;
                    AreaCode.Text = Global.PermanentStorage.Settings.HistoryNumbers[position].AreaCode;
                    LocalNumber.Text = Global.PermanentStorage.Settings.HistoryNumbers[position].LocalNumber;
                    ComposeFaxNumber();
                }

            }

            // Runs after every result, including cancelled ones. While Global.FinishApp is true,
            // this activity closes as well.
            if (Global.FinishApp)
                Finish();
        }

        protected void AssociateUI()
        {
            Agenda = FindViewById<Button>(Resource.Id.SendFax_Agenda);
            History = FindViewById<Button>(Resource.Id.SendFax_History);
            SendFax = FindViewById<Button>(Resource.Id.SendFax_SendFax);
            FaxNumber = FindViewById<TextView>(Resource.Id.SendFax_FaxNumber);
            CountryCode = FindViewById<EditText>(Resource.Id.SendFax_CountryCode);
            AreaCode = FindViewById<EditText>(Resource.Id.SendFax_AreaCode);
            LocalNumber = FindViewById<EditText>(Resource.Id.SendFax_LocalNumber);
            CountryName = FindViewById<Spinner>(Resource.Id.SendFax_CountryName);
        }

        /// <summary>
        /// History is updated before the request, so a number is recorded even if the send fails.
        /// An entry with the same three parts only gets a new timestamp; otherwise a new entry is
        /// added. Above 15 entries, the one with the oldest RecordDate is removed. Each call adds
        /// at most one entry, so a single removal keeps the list at 15.
        /// </summary>
        protected void SendFaxToServer()
        {
            _busy = ProgressDialog.Show(this, "", "sending fax...", false);
            HistoryNumbersModel rec = Global.PermanentStorage.Settings.HistoryNumbers.Where(p => (p.CountryCode == CountryCode.Text && p.AreaCode == AreaCode.Text && p.LocalNumber == LocalNumber.Text)).FirstOrDefault();

            if (rec != null)
            {
                rec.RecordDate = DateTime.Now;
            }
            else
            {
                Global.PermanentStorage.Settings.HistoryNumbers.Add(new HistoryNumbersModel { RecordDate = DateTime.Now, AreaCode = AreaCode.Text, CountryCode = CountryCode.Text, LocalNumber = LocalNumber.Text });
            }

            if (Global.PermanentStorage.Settings.HistoryNumbers.Count() > 15)
            {
                var oldestNumber = Global.PermanentStorage.Settings.HistoryNumbers.OrderBy(o => o.RecordDate).FirstOrDefault();
                Global.PermanentStorage.Settings.HistoryNumbers.Remove(oldestNumber);
            }
            Global.PermanentStorage.Save();

            // The request carries the number with "00" prepended, e.g. "44201234567" is sent as
            // "0044201234567".
            Task.Factory.StartNew(() => WebServiceWrapper.SendFax(Global.ServerPath, new SendFaxParams() { FaxNumber = "00" + FaxNumber.Text, Token = Global.RemoteUserInfo.Token })).ContinueWith(rez =>
                RunOnUiThread(() =>
                {
                    _busy.Dismiss();
                    var alert = new AlertDialog.Builder(this);
                    alert.SetMessage(rez.Result);
                    alert.SetCancelable(false);

                    alert.SetPositiveButton("ok", new EventHandler<DialogClickEventArgs>((object sender2, DialogClickEventArgs e2) =>
                    {
                        // The reply is shown as is. Only a non-null reply starting with "Fax
                        // submitted" opens the account screen when Ok is pressed.
                        if (rez.Result != null && rez.Result.StartsWith("Fax submitted"))
                        {
                            Intent intent = new Intent(this, typeof(Account.AccountActivity));
                            StartActivityForResult(intent, (int)REQUEST_CODES.CHECK_FAX_STATUS);
                        }
                    }));

                    AlertDialog alertObject = alert.Create();
                    alertObject.Show();
                }
            ));

        }

    }
}
