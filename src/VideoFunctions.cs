using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Records the webcam while Game waits for the photo (Game.RecordVideo): StartRecordingVideo keeps
/// a copy of each new webcam frame, at most framesPerSecond and maxFrames; StopRecordingVideo ends
/// it and writes the frames as numbered JPGs into a new folder "Video_&lt;time&gt;" under
/// persistentDataPath. Frames of another size than the first are skipped.
/// </summary>
public class VideoFunctions : MonoBehaviour
{
	public const string VideoFolderPrefix = "Video_";
	public float framesPerSecond = 10f;
	public int maxFrames = 100;

	private WebCamTexture cam;
	private bool recording;
	private List<Color32[]> frames = new List<Color32[]>();
	private int frameWidth, frameHeight;
	private float nextFrameTime;

	public void StartRecordingVideo(ref WebCamTexture wTex)
	{
		cam = wTex;
		frames.Clear();
		frameWidth = 0;
		frameHeight = 0;
		nextFrameTime = Time.time;
		recording = cam != null;
	}

	void Update()
	{
		if (!recording || !cam.isPlaying || !cam.didUpdateThisFrame) { return; }
		if (frames.Count >= maxFrames || Time.time < nextFrameTime) { return; }
		if (frames.Count == 0)
		{
			frameWidth = cam.width;
			frameHeight = cam.height;
		}
		if (cam.width != frameWidth || cam.height != frameHeight) { return; }
		frames.Add(cam.GetPixels32());
		nextFrameTime = Time.time + 1f / framesPerSecond;
	}

	public void StopRecordingVideo()
	{
		recording = false;
		cam = null;
		if (frames.Count == 0) { return; }

		string folder = Application.persistentDataPath + "/" + VideoFolderPrefix + System.DateTime.Now.ToString("yyyyMMdd_HHmmss");
		Directory.CreateDirectory(folder);
		Texture2D tex = new Texture2D(frameWidth, frameHeight, TextureFormat.RGB24, false);
		for (int i = 0; i < frames.Count; i++)
		{
			tex.SetPixels32(frames[i]);
			tex.Apply();
			File.WriteAllBytes(folder + "/frame_" + i.ToString("0000") + ".jpg", tex.EncodeToJPG(75));
		}
		Destroy(tex);
		Debug.Log("Saved " + frames.Count + " video frames to " + folder);
		frames.Clear();
	}
}
