/*
 * Captures, resizes and deletes photos on Android. AllocatePhotoCaptureContext creates an empty
 * temp JPEG in the current activity's external cache and returns its path in a context.
 * CapturePhotoAsync has the camera app write the full-size image into that file. ResizeAndRead
 * then loads the file, scales it and returns JPEG bytes, and ClearContext deletes it. Resize does
 * the same scaling on bytes already in memory, with no file or activity.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;

using JavaFile = Java.IO.File;

using Xamarin.Essentials;

namespace CustomForms.MediaPicker.Droid
{
  public class MediaPicker : IMediaPicker
  {
		public PhotoCaptureContext AllocatePhotoCaptureContext()
		{
			var activity = Platform.CurrentActivity;
			if(activity is null)
				throw new MediaPickerException("Current activity was not found");

			// The "N" format gives 32 hex digits without hyphens as the file name prefix;
			// CreateTempFile adds its own random part to that prefix.
			var guid = Guid.NewGuid().ToString("N");
			var photoFile = JavaFile.CreateTempFile(guid, ".jpg", activity.ExternalCacheDir);

			if(photoFile is null)
				throw new MediaPickerException("Temp file could not be created for an unknown reason");

			// The file exists but is empty at this point; CapturePhotoAsync needs it to exist, and
			// ResizeAndRead rejects it until something has been written into it.
			return new PhotoCaptureContext(photoFile.AbsolutePath);
    }

		public async Task<bool> CapturePhotoAsync(PhotoCaptureContext context)
		{
			if(context is null) throw new ArgumentNullException(nameof(context));
			if(string.IsNullOrEmpty(context.FilePath)) throw new ArgumentException("Photo's file path should be set", nameof(context));

			try
			{
				var activity = Platform.CurrentActivity;
				if(activity is null)
					throw new MediaPickerException("Current activity was not found");

				var imageFile = new JavaFile(context.FilePath);

				if (!imageFile.Exists())
					throw new MediaPickerException("Temp file not found");

				var imageUri = GetFileUri(imageFile);

				var intent = new Intent(MediaStore.ActionImageCapture);
				// With ExtraOutput set, the camera writes the full image to this URI instead of
				// returning it in the result intent.
				intent.PutExtra(MediaStore.ExtraOutput, imageUri);

				// ResolveActivity returns null when no installed app handles image capture, so the
				// intent is never started.
				if(intent.ResolveActivity(activity.PackageManager) is null)
					throw new MediaPickerException("The device has no camera, or camera is not allowed");

				intent.AddFlags(ActivityFlags.GrantReadUriPermission);
				intent.AddFlags(ActivityFlags.GrantWriteUriPermission);

				// Try to capture image
				await IntermediateActivity.StartAsync(
					intent,
					11003,
					intent => intent.PutExtra(MediaStore.ExtraOutput, imageUri),
					onResult: null); // Do not handle here, because with this image capture intent,
					// onActivityResult outputs only data with Extra named "data", Bitmap

				return true;
      }
			catch(TaskCanceledException)
			{
				// A cancelled capture is reported as false rather than as an error; the temp file
				// then stays empty.
				return false;
      }
			catch (FeatureNotSupportedException)
			{
				// These known exception types are rethrown unchanged, so only other exceptions are
				// wrapped in a MediaPickerException.
				throw;
			}
			catch (PermissionException)
			{
				throw;
      }
			catch (MediaPickerException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new MediaPickerException("Error capturing photo", e);
			}
		}

		public void ClearContext(PhotoCaptureContext context)
		{
			if(context is null) throw new ArgumentNullException(nameof(context));
			if(string.IsNullOrEmpty(context.FilePath)) throw new ArgumentException("Photo's file path should be set", nameof(context));
			
				var photoFile = new JavaFile(context.FilePath);
			// Deletion only happens when the file still exists, so a second ClearContext call on
			// the same context does nothing.
			if(photoFile is not null && photoFile.Exists())
      {
				photoFile.Delete();
        photoFile.Dispose();
			}
		}

		Android.Net.Uri GetFileUri(JavaFile file)
		{
			if (Build.VERSION.SdkInt < BuildVersionCodes.N)
			{
				return Android.Net.Uri.FromFile(file);
			}
			else
			{
				var context = Android.App.Application.Context;
				return FileProvider.GetUriForFile(context, context.ApplicationContext.PackageName + ".fileprovider", file);
			}
		}

		public byte[] ResizeAndRead(PhotoCaptureContext context, ImageReadOptions options)
		{
			if(context is null) throw new ArgumentNullException(nameof(context));
			if(options is null) throw new ArgumentNullException(nameof(options));
			if(string.IsNullOrEmpty(context.FilePath)) throw new ArgumentException("Photo's file path should be set", nameof(context));
			
			// The options are validated before any file access, so bad options fail before the
			// file is touched.
			options.Validate();
			
			var activity = Xamarin.Essentials.Platform.CurrentActivity;
			if(activity is null)
				throw new MediaPickerException("Current activity is null");

			try
			{
				var file = new JavaFile(context.FilePath);

				// A length below 1 means the camera never wrote the file, for example after a
				// cancelled capture.
				if(file is null || !file.Exists() || file.Length() < 1)
					throw new MediaPickerException("File not found");

				var uri = GetFileUri(file);
				using var bitmap = BitmapHelpers.LoadAndResizeBitmap(file, uri, options, activity);
				using var ms = new MemoryStream();
				// The output is always JPEG, with options.Quality used as the compression quality
				// whatever format the source was.
				bitmap.Compress(Bitmap.CompressFormat.Jpeg, options.Quality, ms);
				return ms.ToArray();
			}
			catch(MediaPickerException)
			{
				throw;
			}
			catch(Exception ex)
			{
				throw new MediaPickerException("Could not resize image", ex);
			}
		}

		public byte[] Resize(byte[] imageData, ImageReadOptions options)
		{
			try
			{
				// Any failure while decoding or scaling is wrapped below as "Could not resize",
				// unless it is already a MediaPickerException.
				Bitmap bitmap = BitmapHelpers.FromBytes(imageData);
				Bitmap resizedBitmap = BitmapHelpers.Resize(bitmap, options);

				using var ms = new MemoryStream();
				resizedBitmap.Compress(Bitmap.CompressFormat.Jpeg, options.Quality, ms);
				return ms.ToArray();
			}
			catch (MediaPickerException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new MediaPickerException("Could not resize", ex);
			}
		}
  }
}
