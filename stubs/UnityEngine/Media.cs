// Stand-in for the engine's textures, camera, material, audio source and video player (Texture, Texture2D,
// RenderTexture, Camera, Material, Graphics, AudioSource, Video.VideoPlayer): not the engine. Nothing is drawn or
// heard: textures keep their size and pixels (row 0 at the bottom, as the engine's), LoadImage and EncodeToJPG use
// System.Drawing, a camera renders nothing, a material keeps the values set on it, an audio source plays for its
// clip's length (a looping one until it is stopped), and a video player keeps its state.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

	public enum TextureFormat { RGB24 = 3 }

	public enum RenderTextureFormat { ARGB32 = 0 }

	public enum RenderTextureReadWrite { Default = 0 }

	public class Texture : Object
	{
		internal Color32[] m_Pixels;
		int m_Width, m_Height;

		public int width { get { return m_Width; } }
		public int height { get { return m_Height; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

		internal void Resize(int width, int height)
		{
			m_Width = width;
			m_Height = height;
			m_Pixels = new Color32[width * height];
		}
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			Resize(width, height);
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

		/// <summary>Decodes a PNG or JPEG; the texture takes the image's size. False when the bytes are no image.</summary>
		public bool LoadImage(byte[] data)
		{
			Bitmap bitmap;
			Size size;
			try {
				bitmap = new Bitmap(new MemoryStream(data));
				size = bitmap.Size;
			} catch (ArgumentException) {
				return false;
			}
			using (bitmap) {
				Resize(size.Width, size.Height);
				var bits = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
				var row = new int[width];
				for (int y = 0; y < height; y++) {
					Marshal.Copy(bits.Scan0 + bits.Stride * y, row, 0, width);
					for (int x = 0; x < width; x++) {
						int c = row[x];
						m_Pixels[(height - 1 - y) * width + x] = new Color32((byte)(c >> 16), (byte)(c >> 8), (byte)c, (byte)(c >> 24));
					}
				}
				bitmap.UnlockBits(bits);
			}
			return true;
		}

		public byte[] EncodeToJPG(int quality)
		{
			using (var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
			using (var stream = new MemoryStream()) {
				var bits = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
				var row = new int[width];
				for (int y = 0; y < height; y++) {
					for (int x = 0; x < width; x++) {
						var c = m_Pixels[(height - 1 - y) * width + x];
						row[x] = 255 << 24 | c.r << 16 | c.g << 8 | c.b;
					}
					Marshal.Copy(row, 0, bits.Scan0 + bits.Stride * y, width);
				}
				bitmap.UnlockBits(bits);
				var jpeg = Array.Find(ImageCodecInfo.GetImageEncoders(), codec => codec.FormatID == ImageFormat.Jpeg.Guid);
				var parameters = new EncoderParameters(1);
				parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
				bitmap.Save(stream, jpeg, parameters);
				return stream.ToArray();
			}
		}

		/// <summary>Copies the source rectangle of RenderTexture.active to (destX, destY); with no active render
		/// texture the source is the screen, which holds no pixels here.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			var from = RenderTexture.active;
			if (from == null) return;
			for (int y = 0; y < (int)source.height; y++) {
				for (int x = 0; x < (int)source.width; x++) {
					int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
					if (sx < from.width && sy < from.height && dx < width && dy < height) {
						m_Pixels[dy * width + dx] = from.m_Pixels[sy * from.width + sx];
					}
				}
			}
		}

		/// <summary>Uploads the pixels to the graphics card, which the stand-in has not: nothing to do.</summary>
		public void Apply() { }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			Resize(width, height);
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
			: this(width, height, depth, format) { }

		public static RenderTexture active { get; set; }

		/// <summary>The pixels are made with the texture, so it is already created.</summary>
		public bool Create()
		{
			return true;
		}
	}

	public class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5f;
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		public RenderTexture targetTexture { get; set; }

		/// <summary>The stand-in draws nothing: the target keeps its pixels.</summary>
		public void Render() { }
	}

	public class Material : Object
	{
		readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();

		public void SetFloat(string name, float value)
		{
			m_Floats[name] = value;
		}

		public void SetTexture(string name, Texture value)
		{
			m_Textures[name] = value;
		}
	}

	public static class Graphics
	{
		/// <summary>Copies the source's pixels to dest, scaled to its size (nearest pixel).</summary>
		public static void Blit(Texture source, RenderTexture dest)
		{
			if (source == null || dest == null) return;
			for (int y = 0; y < dest.height; y++) {
				for (int x = 0; x < dest.width; x++) {
					dest.m_Pixels[y * dest.width + x] = source.m_Pixels[y * source.height / dest.height * source.width + x * source.width / dest.width];
				}
			}
		}

		/// <summary>The material's shader is not run here: the pixels are copied as they are.</summary>
		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
			Blit(source, dest);
		}
	}

	public enum AudioType
	{
		UNKNOWN = 0, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23,
	}

	public class AudioSource : Behaviour
	{
		float m_Volume = 1f;
		bool m_Playing;
		float m_StartTime;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }

		public float volume
		{
			get { return m_Volume; }
			set { m_Volume = Mathf.Clamp(value, 0, 1); }
		}

		/// <summary>From Play until Stop or, unless it loops, the end of the clip.</summary>
		public bool isPlaying
		{
			get { return m_Playing && clip != null && (loop || Time.time - m_StartTime < clip.length); }
		}

		public void Play()
		{
			m_Playing = true;
			m_StartTime = Time.time;
		}

		public void Stop()
		{
			m_Playing = false;
		}
	}
}

namespace UnityEngine.Video
{
	public enum VideoAspectRatio { NoScaling = 0 }

	public enum VideoAudioOutputMode { Direct = 2 }

	public enum VideoRenderMode { RenderTexture = 2 }

	/// <summary>Decodes nothing: a prepared player plays until it is stopped.</summary>
	public sealed class VideoPlayer : Behaviour
	{
		readonly Dictionary<ushort, float> m_TrackVolumes = new Dictionary<ushort, float>();

		public string url { get; set; }
		public bool playOnAwake { get; set; } = true;
		public bool waitForFirstFrame { get; set; } = true;
		public bool isLooping { get; set; }
		public VideoRenderMode renderMode { get; set; }
		public RenderTexture targetTexture { get; set; }
		public VideoAspectRatio aspectRatio { get; set; }
		public VideoAudioOutputMode audioOutputMode { get; set; }
		public bool isPrepared { get; private set; }
		public bool isPlaying { get; private set; }

		public bool canSetDirectAudioVolume
		{
			get { return audioOutputMode == VideoAudioOutputMode.Direct; }
		}

		/// <summary>The stand-in reads no tracks from the movie, so it finds none.</summary>
		public ushort audioTrackCount
		{
			get { return 0; }
		}

		public void SetDirectAudioVolume(ushort trackIndex, float volume)
		{
			m_TrackVolumes[trackIndex] = volume;
		}

		/// <summary>Prepared on the next frame when the movie file is there; otherwise an error, as the engine gives.</summary>
		public void Prepare()
		{
			Frames.Later(() => {
				if (File.Exists(Networking.UnityWebRequest.LocalPath(url))) isPrepared = true;
				else Debug.LogError("VideoPlayer cannot play url : " + url);
			});
		}

		public void Play()
		{
			isPlaying = true;
		}

		/// <summary>Stops and frees what Prepare made, as the engine does.</summary>
		public void Stop()
		{
			isPlaying = false;
			isPrepared = false;
		}
	}
}
