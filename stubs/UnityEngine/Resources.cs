// Stand-in for UnityEngine's Resources, ResourceRequest and TextAsset (Unity is absent). The game's art and sound are
// not here: a load gives a blank asset of the type asked for, named after the path's last part.
using System;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public TextAsset() : this("") { }
		public TextAsset(string text) { this.text = text; }
		public string text { get; private set; }
	}

	public class ResourceRequest : AsyncOperation
	{
		internal ResourceRequest(Object asset) { this.asset = asset; isDone = true; }
		public Object asset { get; private set; }
	}

	public static class Resources
	{
		public static Object Load(string path, Type systemTypeInstance)
		{
			Object asset = (Object)Activator.CreateInstance(systemTypeInstance);
			asset.name = path.Substring(path.LastIndexOf('/') + 1);
			return asset;
		}

		public static ResourceRequest LoadAsync(string path) { return new ResourceRequest(Load(path, typeof(Object))); }

		public static void UnloadAsset(Object assetToUnload) { }

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
	}
}
