/*
 * Opens the system's data link dialog through COM late binding and returns the connection string
 * the user builds, optionally without its provider segment.
 */
using System;
using System.Text;
using System.Security;
using System.Reflection;
using System.Windows.Forms;
using System.Net.Sockets;

using Talrenix;
using Talrenix.Imaging;

namespace Talrenix.PcControls {
	public static class Utils {
		public static string GetConnectionStringFromDataLinks (bool removeProvider) {
			Type   t    = Type.GetTypeFromProgID("DataLinks");
			object o    = Activator.CreateInstance(t);
			object conn = t.InvokeMember("PromptNew", System.Reflection.BindingFlags.InvokeMethod, null, o, null);

			// Returns null when the prompt yields no connection object.
			if (conn == null) return null;

			object  cs = conn.GetType().InvokeMember("ConnectionString", System.Reflection.BindingFlags.GetProperty, null, conn, null);
			StringBuilder connString = new StringBuilder();
			connString.Append(cs.ToString());

			// Keeps each semicolon-separated segment that does not contain "Provider"
			// (case-sensitive), then drops the final semicolon: "Provider=P;Data Source=x;" yields
			// "Data Source=x;".
			if (removeProvider) {
				string[] ss = connString.ToString().Split(';');

				connString.Remove(0, connString.Length);

				foreach (string s in ss) {
					if (!s.Contains("Provider")) {
						connString.Append(s);
						connString.Append(';');
					}
				}

				connString.Remove(connString.Length - 1, 1);
			}

			return connString.ToString();
		}
	} //End Utils Class
} //End Project namespace
