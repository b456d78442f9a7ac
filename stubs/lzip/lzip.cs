// Stand-in for the lzip zip plugin (global class lzip): reads one entry of a zip file with
// System.IO.Compression.
using System.IO;
using System.IO.Compression;

#pragma warning disable CS8981 // the plugin's own lower-case name
public class lzip
#pragma warning restore CS8981
{
	/// <summary>
	/// The bytes of entry in the zip file zipArchive (or in the zip held in FileBuffer when given);
	/// null when the file or the entry is missing or the file is no zip.
	/// </summary>
	public static byte[] entry2Buffer(string zipArchive, string entry, byte[] FileBuffer = null)
	{
		try
		{
			using (Stream file = FileBuffer != null ? new MemoryStream(FileBuffer) : (Stream)File.OpenRead(zipArchive))
			using (var zip = new ZipArchive(file, ZipArchiveMode.Read))
			{
				ZipArchiveEntry e = zip.GetEntry(entry);
				if (e == null)
					return null;
				using (Stream s = e.Open())
				using (var bytes = new MemoryStream())
				{
					s.CopyTo(bytes);
					return bytes.ToArray();
				}
			}
		}
		catch (IOException)
		{
			return null;
		}
		catch (InvalidDataException)
		{
			return null;
		}
		catch (System.UnauthorizedAccessException)
		{
			return null;
		}
	}
}
