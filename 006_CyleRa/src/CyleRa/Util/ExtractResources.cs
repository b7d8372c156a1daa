/*
 * Reads an embedded resource of the calling assembly into a byte array with one read of the stream
 * length; a missing resource yields an empty array.
 */
using System.IO;
using System.Reflection;

namespace CyleRa.Util
{
	public static class ExtractResources
	{
		public static byte[] ImageDataFromResource(string pResourceName)
		{
			Assembly assembly = Assembly.GetCallingAssembly();
			byte[] buffer = new byte[] { };
			var names = assembly.GetManifestResourceNames();
			using (Stream strm = assembly.GetManifestResourceStream(pResourceName))
			{
				if (strm != null)
				{
					long strmLen = strm.Length;
					buffer = new byte[(int)strmLen];
					strm.Read(buffer, 0, (int)strmLen);
				}
			}
			return buffer;
		}
	}

}
