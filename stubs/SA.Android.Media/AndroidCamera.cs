// Stand-in for Stan's Assets' Android Native plugin (SA.Android.Media): saving a picture to the
// device gallery. The picture is written as a PNG file under Application.persistentDataPath/gallery
// and its path is reported through OnImageSaved on the next frame.
using System;
using System.IO;
using SA.Common.Pattern;
using UnityEngine;

namespace SA.Android.Media
{
	public class GallerySaveResult
	{
		public bool IsSucceeded { get; private set; }
		public string imagePath { get; private set; }

		public GallerySaveResult(string imagePath, bool succeeded)
		{
			this.imagePath = imagePath;
			IsSucceeded = succeeded;
		}
	}

	public class AndroidCamera : Singleton<AndroidCamera>
	{
		public event Action<GallerySaveResult> OnImageSaved = delegate { };

		public void SaveImageToGallery(Texture2D image, string name)
		{
			GallerySaveResult result;
			try
			{
				string folder = Path.Combine(Application.persistentDataPath, "gallery");
				Directory.CreateDirectory(folder);
				string path = Path.Combine(folder, name + ".png");
				File.WriteAllBytes(path, image.EncodeToPNG());
				result = new GallerySaveResult(path, true);
			}
			catch (Exception e)
			{
				Debug.Log("Saving to the gallery failed: " + e.Message);
				result = new GallerySaveResult(string.Empty, false);
			}
			Engine.Post(() => OnImageSaved(result));
		}
	}
}
