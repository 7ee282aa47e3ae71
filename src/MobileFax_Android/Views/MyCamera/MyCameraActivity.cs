/*
 * A full-screen landscape camera screen. It opens the device camera and shows a live preview. A
 * tap on the shutter starts a three-second countdown on a thread-pool timer, then the camera
 * autofocuses, takes the picture and writes the JPEG to the path passed in the launching intent.
 * Timer ticks run off the UI thread, so every view change they make goes through RunOnUiThread.
 * Accept returns Result.Ok with an empty intent, so the image reaches the caller only through the
 * file at the path it supplied.
 */
using System.Threading;
using Android.App;
using Android.Content.PM;
using Android.Hardware;
using Android.OS;
using Android.Widget;

namespace MobileFax_Android.Views.MyCamera
{
    [Activity(Label = "MyCamera", Theme = "@android:style/Theme.Black.NoTitleBar.Fullscreen", MainLauncher = false,
        ScreenOrientation = ScreenOrientation.Landscape,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden)]
    public class MyCameraActivity : Activity
    {


        #region Local Vars
        /// <summary>
        /// A new timer is created on each shutter tap and disposed on the last tick of its
        /// countdown.
        /// </summary>
        protected System.Threading.Timer CountDownTimer;

        private Camera      MyCamera;
        private FrameLayout CameraFrameLayout;
        private ImageButton TakePicture;
        private TextView    CountDownText;
        private Button      Accept;
        private TextView    CountDown;
        private string      FileName;
        /// <summary>
        /// Read from a long extra and narrowed to int; it is 0 when the extra is absent and is
        /// handed to the preview unchanged.
        /// </summary>
        private int         OptimalSize;
        #endregion

        #region OnCreate
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Set our view from the "MyCamera" layout resource
            SetContentView(Resource.Layout.MyCamera);



            //assign all of our UI Compenents to their variable
            AssociateUI();

            // At the start only the shutter button shows; the countdown labels and Accept stay
            // hidden until a capture begins or ends.
            TakePicture.Visibility  = Android.Views.ViewStates.Visible;
            CountDown.Visibility    = Android.Views.ViewStates.Invisible;
            CountDownText.Visibility = Android.Views.ViewStates.Invisible;
            Accept.Visibility       = Android.Views.ViewStates.Invisible;



            // This is the destination path for the captured image, and it is null if the launcher
            // passed no such extra.
            FileName        = Intent.GetStringExtra("FileName");
            OptimalSize     = (int)Intent.GetLongExtra("OptimalSize",0);

            // Camera.Open() with no arguments opens the first back-facing camera; this one
            // instance serves the preview, autofocus and capture.
            MyCamera        = Camera.Open();

            //preview
            var MyCameraPreview     = new CameraPreview(this, MyCamera, OptimalSize);
            CameraFrameLayout.AddView(MyCameraPreview);



            //event handler
            TakePicture.Click += (sender, e) =>
                {
                    // Resetting to 3 makes every capture count down from the start; SecondElapsed
                    // decrements it from here.
                    CountDownInt                = 3;
                    CountDown.Text              = CountDownInt.ToString();
                    CountDownText.Text          = "hold steady !";
                    TakePicture.Visibility      = Android.Views.ViewStates.Invisible;
                    CountDown.Visibility        = Android.Views.ViewStates.Visible;
                    CountDownText.Visibility    = Android.Views.ViewStates.Visible;
                    Accept.Visibility           = Android.Views.ViewStates.Invisible;

 
                    // Android stops the preview after a picture is taken, so a retake restarts it
                    // here. The timer below has a due time and period of 1000 ms, so the first
                    // tick comes one second after the tap.
                    MyCameraPreview.Camera.StartPreview();

                    //begin the timer, 3 second countdown, fire every 1 second. 
                    CountDownTimer = new System.Threading.Timer(SecondElapsed,null,1000,1000);
                };

            Accept.Click += (sender, e) =>
            {
                // The result carries no data; it only signals that the user accepted the shot
                // saved at FileName.
                SetResult(Android.App.Result.Ok,new Android.Content.Intent());

                Finish();
            };
        }
        #endregion


        #region Associate UI
        /// <summary>
        /// Must run after SetContentView, because FindViewById searches the inflated layout.
        /// </summary>
        protected void AssociateUI()
        {
            CameraFrameLayout   = FindViewById<FrameLayout>(Resource.Id.MyCamera_CameraFrameLayout);
            TakePicture         = FindViewById<ImageButton>(Resource.Id.MyCamera_TakePicture);
            CountDown           = FindViewById<TextView>(Resource.Id.MyCamera_CountDown);
            CountDownText       = FindViewById<TextView>(Resource.Id.MyCamera_CountDownText);
            Accept              = FindViewById<Button>(Resource.Id.MyCamera_Accept);
        }
        #endregion

        #region Seconds Elapsed

        /// <summary>
        /// It is set on the UI thread when the shutter is tapped and decremented on the timer
        /// thread.
        /// </summary>
        private int CountDownInt = 3;
        /// <summary>
        /// Trace from 3: the first tick shows 2, the second shows 1, and the third finds 1 not
        /// above 1, so it hides the count and starts capture about three seconds after the tap.
        /// </summary>
        protected void SecondElapsed(object p)
        {
           if(CountDownInt > 1)
           {

               CountDownInt--;
               RunOnUiThread(() => 
                   {

                       CountDown.Text = CountDownInt.ToString();
                   });

           }
           else
           {
               RunOnUiThread(() =>
                   {

                       CountDown.Visibility    = Android.Views.ViewStates.Invisible;
                       CountDownText.Text      = "working...";
                   });


                // Stops the periodic timer so later ticks don't start another capture.
                CountDownTimer.Dispose();

                // A fresh pair of callback objects is made for each capture; the picture handler
                // carries the target path.
                var TakenPictureHandler       = new TakenPictureHandler {FileName = FileName};
                var FocusAquiredHandler       = new FocusAquiredHandler();

                // After the write attempt, the shutter comes back and Accept shows, so the user
                // can keep this shot or take another.
                TakenPictureHandler.PictureSaved += new PictureSavedEventHandler(
                    (sender2,e2) => 
                        {
                            this.RunOnUiThread(
                                () =>
                                    {

                                         Accept.Visibility          = Android.Views.ViewStates.Visible;
                                         TakePicture.Visibility     = Android.Views.ViewStates.Visible;
                                         CountDown.Visibility       = Android.Views.ViewStates.Invisible;
                                         CountDownText.Visibility   = Android.Views.ViewStates.Invisible;
                                    });
                        });


                // The capture goes ahead even when focus fails; the toast only warns the user. The
                // focus callback object is disposed first, since it serves this one capture only.
                FocusAquiredHandler.FocusAquired += new FocusAquiredEventHandler((sender3,Success) => {

                    FocusAquiredHandler.Dispose();

                    if (!Success)
                        Toast.MakeText(this, "focus failed. please try again.", ToastLength.Short).Show();

                    // With null shutter and raw callbacks, only the JPEG callback is supplied, so
                    // TakenPictureHandler receives the compressed image bytes.
                    MyCamera.TakePicture(null,null,TakenPictureHandler);

                });

                // Autofocus starts here, and the chain continues in the FocusAquired handler
                // above.
                MyCamera.AutoFocus(FocusAquiredHandler);
            }
        }
        #endregion
    }
}
