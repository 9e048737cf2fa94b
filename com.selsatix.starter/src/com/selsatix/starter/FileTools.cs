/*
 * Copies directory trees and packs or unpacks zip archives through Ionic.Zip, with entry names
 * encoded as UTF-8 in both directions.
 */
using System.IO;

using Ionic.Zip;
using System.Text;

namespace com.selsatix.starter {
	public class FileTools {
		public static void CopyDir(string srcDir, string dstDir) {
			// Any existing destination is deleted first, so afterwards it holds only what srcDir
			// holds; each subdirectory recurses through CopyDir, which clears and recreates it the
			// same way.
			if (Directory.Exists(dstDir)) {
				Directory.Delete(dstDir, true);
			}
			Directory.CreateDirectory(dstDir);
			foreach (string dir in Directory.GetDirectories(srcDir)) {
				CopyDir(dir, dstDir + "/" + new DirectoryInfo(dir).Name);
			}
			foreach (string file in Directory.GetFiles(srcDir)) {
				File.Copy(file, dstDir + "/" + new FileInfo(file).Name);
			}
		}

		/// <summary>
		/// Entry names are read as UTF-8 so that non-ASCII file names come out intact. Files already in
		/// dstDir are overwritten.
		/// </summary>
		public static void UnzipFile(string zipFile, string dstDir, string filter = null) {
			var arg = new ReadOptions() { Encoding = Encoding.UTF8 };
			using (ZipFile zip = Ionic.Zip.ZipFile.Read(zipFile, arg)) {
				zip.ExtractAll(dstDir, ExtractExistingFileAction.OverwriteSilently);
			}
		}

		public static void ZipFile(string srcDir, string zipFile, string filter = null) {
			if (File.Exists(zipFile)) {
				File.Delete(zipFile);
			}

			var zip = new ZipFile(zipFile, Encoding.UTF8);
			// AddDirectory adds srcDir's files and subdirectories recursively, and Save then
			// writes the archive to zipFile.
			zip.AddDirectory(srcDir);
			zip.Save();
		}
	}
}
