// Stand-in for the engine's assets (Resources, AssetBundle, TextAsset, Sprite, U2D.SpriteAtlas, AudioClip): not
// the engine. There is no asset database: an asset is read from its file when it is loaded. Resources reads
// Application.dataPath + "/Resources/<path>.<ext>"; an AssetBundle is a zip archive whose entries are the assets,
// named by resource key. The extension picks the asset: .txt/.json/.csv/.bytes a TextAsset, .png/.jpg a Texture2D
// (a Sprite when a Sprite is asked for), .wav/.ogg/.mp3 an AudioClip; a folder of images is a SpriteAtlas.
// Asynchronous loads read on the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using UnityEngine.U2D;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>();

		/// <summary>Only the stand-in has this: the start hands it the prefabs it built in code, under their
		/// Resources path. A registered asset is found before any file. A GameObject becomes an asset, out of the
		/// scene: it gets no messages and is only ever cloned.</summary>
		public static void Register(string path, Object asset)
		{
			s_Registered[path] = asset;
			var go = asset as GameObject;
			if (go != null) {
				go.m_Asset = true;
				Engine.RefreshTree(go);
			}
		}

		internal static bool IsRegistered(Object asset)
		{
			return s_Registered.ContainsValue(asset);
		}

		public static Object Load(string path)
		{
			return Find(path, typeof(Object));
		}

		/// <summary>A registered GameObject is returned itself, as the engine returns the prefab asset.</summary>
		public static T Load<T>(string path) where T : Object
		{
			return (T)Find(path, typeof(T));
		}

		public static ResourceRequest LoadAsync(string path)
		{
			return LoadAsync<Object>(path);
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			var request = new ResourceRequest();
			Frames.Later(() => {
				request.asset = Find(path, typeof(T));
				request.SetDone();
			});
			return request;
		}

		/// <summary>The stand-in holds nothing of an asset apart from the object, so there is nothing to free; the
		/// object stays usable, as in the engine. GameObjects and components are refused, as the engine does.</summary>
		public static void UnloadAsset(Object assetToUnload)
		{
			if (assetToUnload is GameObject || assetToUnload is Component || assetToUnload is AssetBundle) {
				Debug.LogError("UnloadAsset may only be used on individual assets and can not be used on GameObject's / Components / AssetBundles or GameManagers");
			}
		}

		/// <summary>Assets no longer referenced are freed by the garbage collector here; the operation is done on the
		/// next frame.</summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			Frames.Later(op.SetDone);
			return op;
		}

		static Object Find(string path, Type type)
		{
			Object asset;
			if (s_Registered.TryGetValue(path, out asset) && asset != null) return type.IsInstanceOfType(asset) ? asset : null;
			var file = Path.Combine(Path.Combine(Application.dataPath, "Resources"), path);
			var dir = Path.GetDirectoryName(file);
			var name = Path.GetFileName(file);
			if (Directory.Exists(dir)) {
				foreach (var f in Directory.GetFiles(dir, name + ".*")) {
					if (Path.GetFileNameWithoutExtension(f) != name) continue;
					asset = AssetFiles.Read(name, Path.GetExtension(f), File.ReadAllBytes(f), type);
					if (asset != null) return asset;
				}
			}
			if (Directory.Exists(file) && type.IsAssignableFrom(typeof(SpriteAtlas))) {
				var images = new List<KeyValuePair<string, byte[]>>();
				foreach (var f in Directory.GetFiles(file)) images.Add(new KeyValuePair<string, byte[]>(Path.GetFileName(f), File.ReadAllBytes(f)));
				return AssetFiles.Atlas(name, images);
			}
			return null;
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public class AssetBundle : Object
	{
		readonly ZipArchive m_Archive;
		readonly List<Object> m_Loaded = new List<Object>();

		AssetBundle(ZipArchive archive)
		{
			m_Archive = archive;
		}

		/// <summary>Only the stand-in has this: the editor's bundle build. Packs every file under folder into the zip
		/// archive file, each entry named by its path inside folder.</summary>
		public static void Build(string folder, string file)
		{
			folder = Path.GetFullPath(folder).TrimEnd('/', '\\');
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
			var paths = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
			Array.Sort(paths, StringComparer.Ordinal);
			// Written beside the bundle and moved over it whole, so that a program reading it meanwhile sees the old
			// one or the new one.
			var temp = file + "." + Guid.NewGuid().ToString("N");
			using (var archive = new ZipArchive(File.Create(temp), ZipArchiveMode.Create)) {
				foreach (var path in paths) {
					var name = path.Substring(folder.Length + 1).Replace('\\', '/');
					using (var to = archive.CreateEntry(name).Open())
					using (var from = File.OpenRead(path)) {
						from.CopyTo(to);
					}
				}
			}
			if (File.Exists(file)) File.Replace(temp, file, null);
			else File.Move(temp, file);
		}

		/// <summary>Reads the archive on the next frame; the stream stays the caller's. A stream that is not a zip
		/// archive gives no bundle and an error, as the engine does.</summary>
		public static AssetBundleCreateRequest LoadFromStreamAsync(Stream stream)
		{
			var request = new AssetBundleCreateRequest();
			Frames.Later(() => {
				try {
					request.assetBundle = new AssetBundle(new ZipArchive(stream, ZipArchiveMode.Read, true));
				} catch (Exception e) {
					Debug.LogError("Failed to read data for the AssetBundle: " + e.Message);
				}
				request.SetDone();
			});
			return request;
		}

		public Object LoadAsset(string name)
		{
			return Find(name, typeof(Object));
		}

		public AssetBundleRequest LoadAssetAsync(string name)
		{
			return LoadAssetAsync<Object>(name);
		}

		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
		{
			var request = new AssetBundleRequest();
			Frames.Later(() => {
				request.asset = Find(name, typeof(T));
				request.SetDone();
			});
			return request;
		}

		/// <summary>Frees the bundle; with unloadAllLoadedObjects the assets loaded from it are destroyed too.</summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects) {
				foreach (var asset in m_Loaded) asset.m_Destroyed = true;
			}
			m_Loaded.Clear();
			m_Archive.Dispose();
			m_Destroyed = true;
		}

		/// <summary>The entry whose name without extension is name (letter case aside, as the engine's asset names),
		/// or a SpriteAtlas of the images in the folder name.</summary>
		Object Find(string name, Type type)
		{
			Object asset = null;
			var images = new List<KeyValuePair<string, byte[]>>();
			foreach (var entry in m_Archive.Entries) {
				var ext = Path.GetExtension(entry.FullName);
				var key = entry.FullName.Substring(0, entry.FullName.Length - ext.Length);
				if (string.Equals(key, name, StringComparison.OrdinalIgnoreCase)) {
					asset = AssetFiles.Read(Path.GetFileName(key), ext, Bytes(entry), type);
					if (asset != null) break;
				} else if (key.StartsWith(name + "/", StringComparison.OrdinalIgnoreCase) && key.IndexOf('/', name.Length + 1) < 0) {
					images.Add(new KeyValuePair<string, byte[]>(entry.Name, Bytes(entry)));
				}
			}
			if (asset == null && images.Count > 0 && type.IsAssignableFrom(typeof(SpriteAtlas))) {
				asset = AssetFiles.Atlas(Path.GetFileName(name), images);
			}
			if (asset != null) m_Loaded.Add(asset);
			return asset;
		}

		static byte[] Bytes(ZipArchiveEntry entry)
		{
			using (var from = entry.Open())
			using (var to = new MemoryStream()) {
				from.CopyTo(to);
				return to.ToArray();
			}
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}

	public class AssetBundleRequest : ResourceRequest { }

	public class TextAsset : Object
	{
		public TextAsset(string text)
		{
			this.text = text;
		}

		public string text { get; private set; }
	}

	public class Sprite : Object
	{
		internal Sprite(Texture2D texture)
		{
			this.texture = texture;
		}

		public Texture2D texture { get; private set; }
	}

	public sealed class AudioClip : Object
	{
		internal AudioClip(float length)
		{
			this.length = length;
		}

		/// <summary>Seconds, read from the file's header (the stand-in decodes no sound).</summary>
		public float length { get; private set; }

		/// <summary>The length of a WAV, Ogg Vorbis or (constant bit rate) MP3 file.</summary>
		internal static float LengthOf(byte[] b)
		{
			if (At(b, "RIFF", 0)) {
				int byteRate = 0;
				for (int i = 12; i + 8 <= b.Length; ) {
					var id = Encoding.ASCII.GetString(b, i, 4);
					int size = BitConverter.ToInt32(b, i + 4);
					if (id == "fmt ") byteRate = BitConverter.ToInt32(b, i + 16);
					else if (id == "data") return byteRate == 0 ? 0 : (float)size / byteRate;
					i += 8 + size + (size & 1);
				}
				return 0;
			}
			if (At(b, "OggS", 0)) {
				int header = IndexOf(b, "vorbis", 0);
				int last = b.Length - 4;
				while (last > 0 && !At(b, "OggS", last)) last--;
				int rate = header < 0 ? 0 : BitConverter.ToInt32(b, header + 11);
				return rate == 0 ? 0 : (float)BitConverter.ToInt64(b, last + 6) / rate;
			}
			int start = 0;
			if (b.Length >= 10 && At(b, "ID3", 0)) start = 10 + (b[6] << 21 | b[7] << 14 | b[8] << 7 | b[9]);
			while (start + 3 < b.Length && !(b[start] == 0xFF && (b[start + 1] & 0xE0) == 0xE0)) start++;
			if (start + 3 >= b.Length) return 0;
			bool mpeg1 = (b[start + 1] & 0x18) == 0x18;
			int[] kbps = mpeg1 ? new[] { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 } : new[] { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };
			int index = b[start + 2] >> 4;
			return index == 0 || index >= kbps.Length ? 0 : (b.Length - start) * 8f / (kbps[index] * 1000);
		}

		static int IndexOf(byte[] b, string s, int from)
		{
			for (int i = from; i + s.Length <= b.Length; i++) {
				if (At(b, s, i)) return i;
			}
			return -1;
		}

		static bool At(byte[] b, string s, int i)
		{
			int j = 0;
			while (j < s.Length && i + j < b.Length && b[i + j] == s[j]) j++;
			return j == s.Length;
		}
	}

	/// <summary>Stand-in only: turns an asset file's bytes into the asset its extension names.</summary>
	static class AssetFiles
	{
		static readonly string[] s_Text = { ".txt", ".json", ".csv", ".bytes" };
		static readonly string[] s_Image = { ".png", ".jpg" };
		static readonly string[] s_Audio = { ".wav", ".ogg", ".mp3" };

		/// <summary>The asset, or null when the extension names none or the asset is not a type.</summary>
		internal static Object Read(string name, string ext, byte[] bytes, Type type)
		{
			ext = ext.ToLowerInvariant();
			Object asset;
			if (Array.IndexOf(s_Text, ext) >= 0) {
				using (var reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true)) asset = new TextAsset(reader.ReadToEnd());
			} else if (Array.IndexOf(s_Image, ext) >= 0) {
				var texture = new Texture2D(2, 2);
				if (!texture.LoadImage(bytes)) return null;
				texture.name = name;
				asset = type == typeof(Sprite) ? new Sprite(texture) : (Object)texture;
			} else if (Array.IndexOf(s_Audio, ext) >= 0) {
				asset = new AudioClip(AudioClip.LengthOf(bytes));
			} else {
				return null;
			}
			asset.name = name;
			return type.IsInstanceOfType(asset) ? asset : null;
		}

		/// <summary>A SpriteAtlas of the images among files (file name, bytes), each sprite named by its file.</summary>
		internal static SpriteAtlas Atlas(string name, List<KeyValuePair<string, byte[]>> files)
		{
			var sprites = new List<Sprite>();
			foreach (var file in files) {
				if (Array.IndexOf(s_Image, Path.GetExtension(file.Key).ToLowerInvariant()) < 0) continue;
				var sprite = (Sprite)Read(Path.GetFileNameWithoutExtension(file.Key), Path.GetExtension(file.Key), file.Value, typeof(Sprite));
				if (sprite != null) sprites.Add(sprite);
			}
			return new SpriteAtlas(sprites) { name = name };
		}
	}

	/// <summary>Stand-in only: work for a later frame, run with the main thread's posts of the next frame.</summary>
	static class Frames
	{
		internal static void Later(Action work)
		{
			Engine.EnsureMainThread();
			SynchronizationContext.Current.Post(_ => work(), null);
		}
	}
}

namespace UnityEngine.U2D
{
	public class SpriteAtlas : Object
	{
		readonly List<Sprite> m_Sprites;

		internal SpriteAtlas(List<Sprite> sprites)
		{
			m_Sprites = sprites;
		}

		/// <summary>The sprite of that name, or null.</summary>
		public Sprite GetSprite(string name)
		{
			return m_Sprites.Find(s => s.name == name);
		}
	}
}
