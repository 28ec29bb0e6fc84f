/*
 * Builds RCI XML requests for a device server and posts them over HTTP with basic credentials,
 * blocking the caller until a response is parsed or a timeout passes. SendRequest packs the
 * request, a wait event and the XML body into an AsyncPasser and starts the request.
 * RequestCallback writes the body and asks for the response. ResponseCallback loads the reply into
 * an XmlDocument, signals the event and raises ResponseParsed. Exceptions in either callback are
 * swallowed, so the caller only sees false once the timeout runs out.
 */
using System;
using System.Net;
using System.IO;
using System.Xml;
using System.Text;
using System.Threading;

namespace Talrenix.Communications.Digi
{
	public static class DigiConfig
	{
		/// <summary>
		/// Carries the web request, its completion event and the body text from SendRequest through
		/// both callbacks; Dispose closes the event.
		/// </summary>
		private class AsyncPasser : IDisposable
		{
			private WebRequest _req;
			private ManualResetEvent _evt;
			private string _xml;

			public WebRequest Request { get { return _req; } }
			public ManualResetEvent Reset { get { return _evt; } }
			public string Xml { get { return _xml; } set { _xml = value; } }

			public AsyncPasser(string ipaddress, string username, string password)
			{
				_evt = new ManualResetEvent(false);

				string uri = "http://" + ipaddress + "/";

				// basic digest prevents us from disabling password after inactivity
				CredentialCache cred = new CredentialCache();
				cred.Add(new Uri(uri), "Basic", new NetworkCredential(username, password));
					
				_req = WebRequest.Create(uri + "UE/rci");
				_req.PreAuthenticate = true;
				_req.Method = "POST";
				_req.ContentType = "text/xml";
				_req.Credentials = cred;
			}

			public void Dispose()
			{
				_evt.Close();
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Raised on the callback thread after the wait event is set, so handlers may still be
		/// running after SendRequest has returned true.
		/// </summary>
		public static event Action<XmlDocument> ResponseParsed;

		/// <summary>
		/// Asks for every setting and every state group at once.
		/// </summary>
		public static string GenerateCompleteConfigRequest()
		{
			var sb = new StringBuilder();

			sb.Append("<rci_request version=\"1.1\">");
			sb.Append("   <query_setting/>");
			sb.Append("   <query_state/>");
			sb.Append("</rci_request>");

			return sb.ToString();
		}

		/// <summary>
		/// Asks only for the system settings and the device_info state, the two groups DigiInfo
		/// reads.
		/// </summary>
		public static string GenerateSystemAndDeviceInfoRequest()
		{
			var sb = new StringBuilder();

			sb.Append("<rci_request version=\"1.1\">");
			sb.Append("   <query_setting>");
			sb.Append("      <system/>");
			sb.Append("   </query_setting>");
			sb.Append("   <query_state>");
			sb.Append("      <device_info/>");
			sb.Append("   </query_state>");
			sb.Append("</rci_request>");

			return sb.ToString();
		}

		public static bool SendRequest(string xmlrequest, string ipaddress)
		{
			// default username and password of the device server
			return SendRequest(xmlrequest, ipaddress, "root", "dbps", 5000);
		}

		/// <summary>
		/// Returns true only if a response was received and loaded as XML within timeout
		/// milliseconds; any exception or timeout gives false.
		/// </summary>
		public static bool SendRequest(string xmlrequest, string ipaddress, string username, string password, int timeout)
		{
			try
			{
				using (var passer = new AsyncPasser(ipaddress, username, password))
				{
					passer.Xml = xmlrequest;
					passer.Request.BeginGetRequestStream(RequestCallback, passer);
					if (passer.Reset.WaitOne(timeout, false))
						return true;
					// An unanswered request is aborted, so it holds no connection to the device.
					passer.Request.Abort();
				}
			}
			catch { }

			return false;
		}

		private static void RequestCallback(IAsyncResult async)
		{
			try
			{
				var passer = async.AsyncState as AsyncPasser;
				using (var stream = passer.Request.EndGetRequestStream(async))
				{
					// The body is written before BeginGetResponse is called, since the request
					// stream must be complete before the response can be read.
					var data = CommOps.GetBytes(passer.Xml);
					stream.Write(data, 0, data.Length);
				}
				// The response is asked for once the request body is written.
				passer.Request.BeginGetResponse(ResponseCallback, passer);
			}
			catch { }
		}

		private static void ResponseCallback(IAsyncResult async)
		{
			try
			{
				var passer = async.AsyncState as AsyncPasser;
				var response = passer.Request.EndGetResponse(async);

				var doc = new XmlDocument();
				// With no resolver, loading the reply fetches no external DTDs or entities.
				doc.XmlResolver = null;
				using (var stream = response.GetResponseStream())
				{
					doc.Load(stream);
				}

				// Set only after the document loaded, so an unreadable reply leaves SendRequest
				// waiting until its timeout and returning false.
				passer.Reset.Set();

				if (ResponseParsed != null) { ResponseParsed(doc); }
			}
			catch { }
		}
	}
}
