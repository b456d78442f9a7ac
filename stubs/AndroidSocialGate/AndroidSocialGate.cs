// Stand-in for Stan's Assets' Android Native plugin share intent (global class AndroidSocialGate):
// what is shared is written under Application.persistentDataPath/shared: the text as a .txt file and
// the picture, when there is one, as a .png file of the same name.
using System;
using System.IO;
using UnityEngine;

public class AndroidSocialGate
{
	static int shareCount;

	public static void StartShareIntent(string caption, string message, string subject)
	{
		Share(message, null);
	}

	public static void StartShareIntent(string caption, string message, Texture2D texture, string packageNamePattern)
	{
		Share(message, texture);
	}

	static void Share(string message, Texture2D texture)
	{
		string folder = Path.Combine(Application.persistentDataPath, "shared");
		Directory.CreateDirectory(folder);
		shareCount++;
		string name = Path.Combine(folder, "share_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + "_" + shareCount);
		File.WriteAllText(name + ".txt", message ?? string.Empty);
		if (texture != null)
			File.WriteAllBytes(name + ".png", texture.EncodeToPNG());
		Debug.Log("Shared: " + name + ".txt" + (texture != null ? " and .png" : string.Empty));
	}
}
