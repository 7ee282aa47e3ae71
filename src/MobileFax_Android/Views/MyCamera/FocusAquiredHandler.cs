/*
 * Turns the Android camera's autofocus callback into a .NET event: the camera calls OnAutoFocus,
 * which passes the success flag on to FocusAquired subscribers.
 */
using System;
using Android.Hardware;
using MobileFax_Android.Views.MyCamera;

namespace MobileFax_Android.Views.MyCamera
{
    public sealed class FocusAquiredHandler:Java.Lang.Object, Android.Hardware.Camera.IAutoFocusCallback
    {

        #region Event Handler
        public event FocusAquiredEventHandler FocusAquired;
        public void OnFocusAquired(bool Success)
        {
            // Copying to a local before the null check means an unsubscribe on another thread
            // can't null the delegate between the check and the call.
            var Handler = FocusAquired;

            if (Handler != null)
                Handler(this, Success);
            
        }
        #endregion



        public void OnAutoFocus(bool success, Android.Hardware.Camera camera)
        {
            OnFocusAquired(success);
        }
    }
}
