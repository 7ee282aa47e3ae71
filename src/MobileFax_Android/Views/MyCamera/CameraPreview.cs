using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Hardware;
using Android.Views;

namespace MobileFax_Android.Views.MyCamera
{
    /// <summary>
    /// The camera's preview surface. It sets the picture size when the surface exists and
    /// releases the camera when the surface goes.
    /// </summary>
    public class CameraPreview : SurfaceView, ISurfaceHolderCallback
    {
        public Camera Camera { get; private set; }
        private readonly int OptimalSize;

        public CameraPreview(Context context, Camera camera, int optimalSize) : base(context)
        {
            Camera = camera;
            OptimalSize = optimalSize;
            Holder.AddCallback(this);
        }

        public void SurfaceCreated(ISurfaceHolder holder)
        {
            // The picture size with the most pixels not above the optimal size, or the smallest
            // size when all are above it.
            var parameters = Camera.GetParameters();
            var sizes = parameters.SupportedPictureSizes.OrderBy(s => s.Width * s.Height).ToList();
            var size = sizes.LastOrDefault(s => s.Width * s.Height <= OptimalSize) ?? sizes.First();
            parameters.SetPictureSize(size.Width, size.Height);
            Camera.SetParameters(parameters);

            Camera.SetPreviewDisplay(holder);
            Camera.StartPreview();
        }

        public void SurfaceChanged(ISurfaceHolder holder, Format format, int width, int height)
        {
        }

        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            Camera.StopPreview();
            Camera.Release();
        }
    }
}
