/*
 * Receives the camera's JPEG bytes, writes them to FileName (replacing any existing file), then
 * raises PictureSaved so the screen can update.
 */
using System;
using System.IO;
using Android.Hardware;
using MobileFax_Android.Views.MyCamera;

namespace MobileFax_Android.Views.MyCamera
{
    public sealed class TakenPictureHandler : Java.Lang.Object, Android.Hardware.Camera.IPictureCallback
    {
        public string FileName { get; set; }


        public event PictureSavedEventHandler PictureSaved;
        public void OnPictureSaved(EventArgs e)
        {
            var Handler = PictureSaved;

            if (Handler != null)
                Handler(this, e);
        }




        public void OnPictureTaken(byte[] data, Camera camera)
        {
            try
            {
                using (var fs = new FileStream(FileName, System.IO.FileMode.Create))
                {
                    fs.Write(data, 0, data.Length);
                    fs.Close();
                }
            }
            catch (Exception)
            {
            }

            // This runs whether or not the write succeeded, because any exception from opening or
            // writing the file is caught above.
            OnPictureSaved(EventArgs.Empty);
        }
    }
}
