/*
 * Creates folders and reads or writes objects as XML with XmlSerializer. Read failures are logged
 * only when GeneralLog.DrawLogs is set, and the caller gets a converted null instead of an
 * exception. Save errors are always logged and reported by a false return. Readers ignore DTDs and
 * have no resolver, so no external resources are fetched while parsing.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace TerrainEngine
{
	public static class XmlMgr
	{
		
		/// <summary>
		/// Returns true for a null or empty path without creating anything, true after creating a
		/// missing directory, and false if it already exists.
		/// </summary>
		public static bool CheckFolders (string Path)
		{
			if (Path == null || Path.Length <= 0) {
				return true;
			}
			if (!Directory.Exists (Path)) {
				Console.WriteLine("[Loading] Creating Directory : " + Path);
				Directory.CreateDirectory (Path);
				return true;
			}
			return false;
		}
		
		public static bool ExistFile (string Path)
		{
			return File.Exists (Path);
		}

		static XmlReader CreateSafeReader (Stream stream)
		{
			XmlReaderSettings settings = new XmlReaderSettings ();
			settings.DtdProcessing = DtdProcessing.Ignore;
			settings.XmlResolver = null;
			return XmlReader.Create (stream, settings);
		}
		
		/// <summary>
		/// Any exception, from a missing file, malformed XML or a type mismatch, is caught.
		/// Convert.ChangeType(null, T) then yields null for reference types.
		/// </summary>
		public static T GetXMLFile<T> (string path)
		{
			XmlSerializer xs = new XmlSerializer (typeof(T));
			object o = null;
			
			try {
				using (FileStream file = File.OpenRead(path)) {
					if (GeneralLog.DrawLogs) {
						GeneralLog.Log ("[Loading] : Loaded XML : " + path);
					}
					using (XmlReader reader = CreateSafeReader (file)) {
						o = xs.Deserialize (reader);
					}
					file.Close ();
				}
			} catch (Exception ex) {
				if (GeneralLog.DrawLogs) {
					GeneralLog.Log ("XML Not Found : " + path + "\n" + ex.ToString ());
				}
				return (T)Convert.ChangeType (null, typeof(T));
			}
			
			return (T)o;
		}
		
		/// <summary>
		/// The serializer uses the runtime type, and the result is cast to T, so type must be T or
		/// derived from it.
		/// </summary>
		public static T GetXMLFile<T> (Type type, string path)
		{
			XmlSerializer xs = new XmlSerializer (type);
			object o = null;
			
			try {
				using (FileStream file = File.OpenRead(path)) {
					if (GeneralLog.DrawLogs) {
						GeneralLog.Log ("[Loading] : Loaded XML : " + path);
					}
					using (XmlReader reader = CreateSafeReader (file)) {
						o = xs.Deserialize (reader);
					}
					file.Close ();
				}
			} catch (Exception ex) {
				if (GeneralLog.DrawLogs) {
					GeneralLog.Log ("XML Not Found : " + path + "\n" + ex.ToString ());
				}
				return (T)Convert.ChangeType (null, type);
			}
			
			return (T)o;
		}
		
		/// <summary>
		/// Creates the target folder first; File.Create overwrites an existing file. A null obj
		/// throws at GetType inside the try, so the method returns false.
		/// </summary>
		public static bool SaveXMLFile (string path, object obj)
		{
			if (GeneralLog.DrawLogs) {
				GeneralLog.Log ("[XmlMgr] SaveXML : " + path);
			}

			try {
				
				XmlSerializer xs = new XmlSerializer (obj.GetType ());
				CheckFolders (Path.GetDirectoryName (path));

				using (FileStream file = File.Create(path)) {
					if (GeneralLog.DrawLogs) {
						GeneralLog.Log ("[XmlMgr] Created XML : " + path);
					}
					xs.Serialize (file, obj);
					file.Close ();
				}
			} catch (Exception ex) {
				GeneralLog.Log ("[XmlMgr] Error : " + path + "\n" + ex.ToString ());
				return false;
			}
			return true;
		}
	}
}
