// Stand-in for Steamworks.NET (Steam platform API): SteamUtils (app id, images behind avatar handles).
namespace Steamworks
{
	public static class SteamUtils
	{
		public static AppId_t GetAppID()
		{
			if (!SteamAPI.Ready)
				return AppId_t.Invalid;
			return new AppId_t(UnityStandIn.SteamSim.AppId);
		}

		public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
		{
			lock (SteamState.Sync)
				return SteamState.ImageSize(iImage, out pnWidth, out pnHeight);
		}

		/// <summary>
		/// Fills the buffer with the image's RGBA bytes (a blank, opaque grey square); fails when
		/// the handle is unknown or the buffer is smaller than width*height*4.
		/// </summary>
		public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
		{
			uint w, h;
			if (!GetImageSize(iImage, out w, out h) || pubDest == null)
				return false;
			int needed = (int)(w * h * 4);
			if (nDestBufferSize < needed || pubDest.Length < needed)
				return false;
			for (int i = 0; i < needed; i += 4)
			{
				pubDest[i] = 128;
				pubDest[i + 1] = 128;
				pubDest[i + 2] = 128;
				pubDest[i + 3] = 255;
			}
			return true;
		}
	}
}
