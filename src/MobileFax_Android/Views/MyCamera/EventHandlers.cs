/*
 * Delegate signatures for the camera screen's picture-saved and autofocus-finished events.
 */
using System;

namespace MobileFax_Android.Views.MyCamera
{

    public delegate void PictureSavedEventHandler(object sender, EventArgs e);
    public delegate void FocusAquiredEventHandler(object sender, bool Success);
}
