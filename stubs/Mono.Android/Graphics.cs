// Stand-in for Xamarin's Mono.Android: bitmaps drawn, decoded and compressed by SkiaSharp, and
// a camera that delivers real JPEG pictures of the size that the app sets.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Host;
using SkiaSharp;

namespace Android.Graphics
{
	public enum Format
	{
		Rgb565 = 4
	}

	public struct Color
	{
		internal readonly SKColor Value;

		private Color(SKColor value)
		{
			Value = value;
		}

		public static Color White
		{
			get { return new Color(SKColors.White); }
		}

		public static Color Black
		{
			get { return new Color(SKColors.Black); }
		}
	}

	public class Paint : Java.Lang.Object
	{
		public Color Color { get; set; }
		public float TextSize { get; set; }
	}

	public class Bitmap : Java.Lang.Object
	{
		internal SKBitmap Pixels;

		public enum Config
		{
			Rgb565
		}

		public enum CompressFormat
		{
			Jpeg
		}

		internal Bitmap(SKBitmap pixels)
		{
			Pixels = pixels;
			Width = pixels.Width;
			Height = pixels.Height;
		}

		public int Width { get; private set; }
		public int Height { get; private set; }

		public static Bitmap CreateBitmap(int width, int height, Config config)
		{
			// The config is ignored here; SkiaSharp's default colour type is used instead of the
			// RGB_565 that Android would give.
			return new Bitmap(new SKBitmap(width, height));
		}

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			using (var data = Pixels.Encode(SKEncodedImageFormat.Jpeg, quality))
				data.SaveTo(stream);
			return true;
		}

		public void Recycle()
		{
			Pixels.Dispose();
		}
	}

	public static class BitmapFactory
	{
		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int InSampleSize { get; set; }
			public Bitmap.Config InPreferredConfig { get; set; }
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
		}

		/// <summary>
		/// With InJustDecodeBounds only the size is read; with InSampleSize n the picture is
		/// decoded at 1/n of each side. Null when the file is not a picture.
		/// </summary>
		public static Bitmap DecodeFile(string pathName, Options opts)
		{
			using (var codec = SKCodec.Create(pathName))
			{
				if (codec == null)
				{
					opts.OutWidth = opts.OutHeight = -1;
					return null;
				}
				opts.OutWidth = codec.Info.Width;
				opts.OutHeight = codec.Info.Height;
				if (opts.InJustDecodeBounds)
					return null;
				var full = SKBitmap.Decode(codec);
				// Any sample size is used as given, unlike Android, whose decoder rounds it down
				// to a power of two; InPreferredConfig is ignored too.
				int sample = Math.Max(1, opts.InSampleSize);
				if (sample == 1)
					return new Bitmap(full);
				using (full)
					return new Bitmap(full.Resize(new SKImageInfo(full.Width / sample, full.Height / sample), new SKSamplingOptions(SKFilterMode.Linear)));
			}
		}
	}

	public class Canvas : Java.Lang.Object
	{
		private readonly SKCanvas _canvas;

		public Canvas(Bitmap bitmap)
		{
			_canvas = new SKCanvas(bitmap.Pixels);
		}

		public void DrawColor(Color color)
		{
			_canvas.Clear(color.Value);
		}

		public void DrawText(string text, float x, float y, Paint paint)
		{
			using (var font = new SKFont(SKTypeface.Default, paint.TextSize))
			using (var skPaint = new SKPaint { Color = paint.Color.Value, IsAntialias = true })
				_canvas.DrawText(text, x, y, font, skPaint);
			_canvas.Flush();
		}
	}
}

namespace Android.Hardware
{
	/// <summary>
	/// One camera: it can be opened again only once released. Its picture sizes lie around 5.5
	/// megapixels, some under and some over.
	/// </summary>
	public class Camera : Java.Lang.Object
	{
		private static Camera _open;
		private readonly Parameters _parameters = new Parameters();

		public static Camera Open()
		{
			lock (typeof(Camera))
			{
				if (_open != null)
					throw new Java.Lang.RuntimeException("Fail to connect to camera service");
				return _open = new Camera();
			}
		}

		internal static void ReleaseAll()
		{
			_open = null;
		}

		public Parameters GetParameters()
		{
			return new Parameters { PictureSize = _parameters.PictureSize };
		}

		public void SetParameters(Parameters parameters)
		{
			_parameters.PictureSize = parameters.PictureSize;
		}

		public void SetPreviewDisplay(Android.Views.ISurfaceHolder holder)
		{
		}

		public void StartPreview()
		{
		}

		public void StopPreview()
		{
		}

		public void Release()
		{
			lock (typeof(Camera))
				if (_open == this)
					_open = null;
		}

		public void AutoFocus(IAutoFocusCallback cb)
		{
			// Focus always reports success in this stub, where a real camera can report failure.
			UiThread.Post(() => cb.OnAutoFocus(true, this));
		}

		/// <summary>
		/// Delivers a JPEG of the picture size on the UI thread: a white page with a line of text.
		/// </summary>
		public void TakePicture(IShutterCallback shutter, IPictureCallback raw, IPictureCallback jpeg)
		{
			// The shutter and raw callbacks are never called, unlike Android, which calls each one
			// that is not null.
			var size = _parameters.PictureSize;
			using (var picture = new SKBitmap(size.Width, size.Height))
			using (var canvas = new SKCanvas(picture))
			using (var font = new SKFont(SKTypeface.Default, size.Height / 20))
			using (var paint = new SKPaint { Color = SKColors.Black })
			{
				canvas.Clear(SKColors.White);
				canvas.DrawText("page taken " + DateTime.Now, size.Width / 10, size.Height / 5, font, paint);
				canvas.Flush();
				var data = picture.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray();
				UiThread.Post(() => jpeg.OnPictureTaken(data, this));
			}
		}

		public interface IAutoFocusCallback
		{
			void OnAutoFocus(bool success, Camera camera);
		}

		public interface IPictureCallback
		{
			void OnPictureTaken(byte[] data, Camera camera);
		}

		public interface IShutterCallback
		{
			void OnShutter();
		}

		public class Size : Java.Lang.Object
		{
			public int Width;
			public int Height;

			public Size(int width, int height)
			{
				Width = width;
				Height = height;
			}
		}

		public class Parameters : Java.Lang.Object
		{
			internal Size PictureSize = new Size(640, 480);

			public IList<Size> SupportedPictureSizes
			{
				get { return new[] { new Size(3264, 2448), new Size(640, 480), new Size(2592, 1944), new Size(2816, 2112), new Size(1600, 1200) }; }
			}

			public void SetPictureSize(int width, int height)
			{
				PictureSize = new Size(width, height);
			}
		}
	}
}
