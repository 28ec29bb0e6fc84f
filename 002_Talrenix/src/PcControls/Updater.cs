using System;
using System.Collections.Generic;
using System.Reflection;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;

namespace Talrenix.PcControls {
	public static class Updater {
		private static IPAddress   _serverip;
		private static String      _username;
		private static String      _password;
		private static String      _downloadpath;
		private static String      _changelog = "changelog.txt";
		private static bool        _initialized;

		public static event EventHandler<UpdaterEventArgs> UpdateInfoAvailable;

		public static String Username {
			get { return _username; }
		}

		public static String Password {
			get { return _password; }
		}

		public static String DownloadPath {
			get { return _downloadpath; }
		}

		public static string ChangelogFilename {
			get { return _changelog; }
			set { _changelog = value; }
		}

		/// <summary>
		/// downloadpath must be non-empty. The trailing slash lets the changelog name be appended
		/// directly, e.g. "files" + "changelog.txt" becomes "files/changelog.txt".
		/// </summary>
		public static void Initialize (IPAddress serverIP, string downloadpath, string username, string password) {
			// ensures the download path ends with a slash
			if (downloadpath[downloadpath.Length - 1] != '/')
				downloadpath += "/";

			_serverip     = serverIP;
			_downloadpath = downloadpath;
			_username     = username;
			_password     = password;
			_initialized  = true;
		}
		
		/// <summary>
		/// Queries the initialized server and path for the changelog.
		/// Uses a Thread Pool Thread to do the downloading, and fires an event when the query is complete.
		/// This method uses the calling assembly's version.
		/// </summary>
		/// <returns>Returns false if there was an error contacting the server.</returns>
		public static bool CheckForUpdates () {
			// Compares against the version of the assembly that called this method, not against
			// this library's own version.
			return CheckForUpdates(Assembly.GetCallingAssembly().GetName().Version.ToString());
		}


		/// <summary>
		/// Queries the initialized server for the changelog. The first line of the changelog will be read and compared
		/// to the specified version.
		/// Uses a Thread Pool Thread to do the downloading, and fires an event when the query is complete.
		/// This method uses the specified version to compare.
		/// </summary>
		/// <param name="programversion">Program Version.</param>
		/// <returns>Returns false if there was an error contacting the server.</returns>
		public static bool CheckForUpdates (string programversion) {
			if (_initialized == false)
				throw new InvalidOperationException("The update has not been initialized yet.");

			// The server is pinged first with a 1000 ms timeout. If it does not answer, the user
			// sees a message box, false is returned, and UpdateInfoAvailable is never raised.
			using (Ping p = new Ping()) {
				PingReply reply = p.Send(_serverip, 1000);

				if (reply.Status == IPStatus.Success) {
					// The result comes back later through UpdateInfoAvailable on a thread-pool
					// thread. Handlers that touch controls must marshal to the UI thread.
					ThreadPool.QueueUserWorkItem(new WaitCallback(CheckForLatest), programversion);
					return true;
				} else {
					MessageBox.Show("An error occured when trying to contact the server.", "Update Check", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}
			}
		}

		/// <summary>
		/// The first changelog line is the server version and every later line is a change entry.
		/// Any failure is stored in e.Exception, and the event still fires from finally.
		/// </summary>
		private static void CheckForLatest (object state) {
			UpdaterEventArgs e = new UpdaterEventArgs();
			string serverversion;
			string programversion = state as string;
			List<string> changes = new List<string>();

			try {
				string localfilepath = DownloadChangelog(new System.Uri(_downloadpath + _changelog));		

				using (StreamReader sr = new StreamReader(localfilepath)) { //Reads the downloaded changelog from local disk
					serverversion = sr.ReadLine();

					string line;
					while ((line = sr.ReadLine()) != null) {
						changes.Add(line);
					}
				}
					
				// The file is deleted only after the reader is closed, because an open reader
				// would hold it.
				File.Delete(localfilepath);

				e.Changes = changes;
				// Version1 is the local version and Version2 is the server's, so a negative
				// Compare means the local program is older.
				e.Parse(programversion, serverversion);
			} catch (Exception ex) {
				e.Exception = ex;
			} finally {
				// The sender is always null.
				if (UpdateInfoAvailable != null)
					UpdateInfoAvailable(null, e);
			}
		}

		private static string DownloadChangelog (Uri path) {
			// GetTempFileName creates an empty file, which DownloadFile then overwrites.
			string localfilepath = Path.GetTempFileName();

			using (WebClient client = new WebClient()) {
				client.Credentials = new NetworkCredential(_username, _password);
				client.DownloadFile(path, localfilepath);
				client.Dispose();
			}
			return localfilepath;
		}

		public static void StartInstaller (string exepath) {
			// A copy of the updater is launched, replacing any earlier copy. Both paths are
			// relative to the current working directory.
			File.Copy(@"AutoUpdate.exe", @"AutoUpdateTemp.exe", true);

			int    id  = Process.GetCurrentProcess().Id;
			string app = "AutoUpdateTemp.exe";

			// The installer receives this process's id, a space, then exepath.
			System.Diagnostics.ProcessStartInfo startinfo = new System.Diagnostics.ProcessStartInfo(app, id + " " + exepath);
			startinfo.WindowStyle = ProcessWindowStyle.Hidden;
			System.Diagnostics.Process.Start(startinfo);
		}
	}

	public class UpdaterEventArgs : EventArgs {
		private string _v1;
		private string _v2;
		private int _compare;
		private Exception _e;
		private IList<string> _changes;

		public string Version1 {
			get { return _v1; }
		}

		public string Version2 {
			get { return _v2; }
		}

		public int Compare {
			get { return _compare; }
		}

		public Exception Exception {
			get { return _e; }
			internal set { _e = value; }
		}

		public IList<string> Changes {
			get { return _changes; }
			set { _changes = value; }
		}

		internal UpdaterEventArgs () { }

		internal void Parse (string version1, string version2) {
			_v1 = version1;
			_v2 = version2;
			_compare = CompareVersions(version1, version2);
		}

		/// <summary>
		/// If both strings parse as System.Version, the result is reduced to -1, 0 or 1. Otherwise
		/// characters are compared one by one: "1.10a" against "1.9a" gives -1 because '1' &lt;
		/// '9'.
		/// </summary>
		private static int CompareVersions (string version1, string version2) {
			Version parsed1, parsed2;
			if (Version.TryParse(version1, out parsed1) && Version.TryParse(version2, out parsed2))
				return Math.Sign(parsed1.CompareTo(parsed2));

			for (int i = 0; i < version1.Length && i < version2.Length; i++) {
				if (version1[i] < version2[i])
					return -1; // Local is older
				else if (version1[i] > version2[i])
					return 1; // Server is older
			}

			// A version1 that is a strict prefix of version2 counts as older.
			if (version1.Length < version2.Length)
				return -1;

			return 0;
		}
	}
}
