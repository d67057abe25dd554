using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace CytaNex.WebControls.Tests
{
	/// <summary>
	/// A site in a temporary folder that ASP.NET itself hosts in-process: the tests write small .aspx pages
	/// into it and have ASP.NET parse, compile and render them as it would for a browser.
	/// </summary>
	public class Site : MarshalByRefObject
	{
		/// <summary>
		/// A new folder each run keeps pages from earlier runs out of the site.
		/// </summary>
		private static readonly string _folder = Path.Combine(Path.GetTempPath(), "cx-site-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// The host is created once, on first request, and then shared by every test.
		/// </summary>
		private static readonly Lazy<Site> _host = new Lazy<Site>(Start);

		private static Site Start()
		{
			// The new application domain loads assemblies from the site's bin, including the one
			// that defines Site, so they are copied there first.
			Directory.CreateDirectory(Path.Combine(_folder, "bin"));
			foreach (string dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
				File.Copy(dll, Path.Combine(_folder, "bin", Path.GetFileName(dll)));
			return (Site)ApplicationHost.CreateApplicationHost(typeof(Site), "/", _folder);
		}

		/// <summary>Writes a page that registers the panel and holds the given markup in its form.</summary>
		public static string Page(string name, string markup)
		{
			// Page may run before the host exists, so the folder is created here too.
			Directory.CreateDirectory(_folder);
			File.WriteAllText(Path.Combine(_folder, name + ".aspx"),
				"<%@ Page Language=\"C#\" %>\n" +
				"<%@ Register Assembly=\"CytaNex.WebControls\" Namespace=\"CytaNex.WebControls\" TagPrefix=\"cx\" %>\n" +
				"<html><body><form id=\"f\" runat=\"server\">\n" + markup + "\n</form></body></html>");
			return name + ".aspx";
		}

		/// <summary>Asks ASP.NET for a path; a form body makes it a POST. Gives the status, content type and body.</summary>
		public static string[] Get(string path, string query = "", string form = null)
		{
			return _host.Value.Process(path, query, form);
		}

		public string[] Process(string path, string query, string form)
		{
			Request request = new Request(path, query, form);
			HttpRuntime.ProcessRequest(request);
			// Processing can finish on another thread; this waits for EndOfRequest for up to 60
			// seconds and then returns whatever arrived.
			request.Done.WaitOne(60000);
			// Latin-1 maps each byte to one character, so binary image bytes survive in the
			// string.
			return new[] { request.Status.ToString(), request.ContentType, Encoding.GetEncoding(28591).GetString(request.Output.ToArray()) };
		}

		public override object InitializeLifetimeService()
		{
			// A null lease keeps the cross-domain proxy alive for the whole test run.
			return null;
		}

		private class Request : SimpleWorkerRequest
		{
			private readonly byte[] _form;
			public readonly ManualResetEvent Done = new ManualResetEvent(false);
			public readonly MemoryStream Output = new MemoryStream();
			/// <summary>
			/// It stays 200 if ASP.NET never sends a status.
			/// </summary>
			public int Status = 200;
			public string ContentType;

			/// <summary>
			/// Output goes to SendResponseFromMemory, so the base writer is discarded.
			/// </summary>
			public Request(string path, string query, string form) : base(path, query, TextWriter.Null)
			{
				_form = form == null ? null : Encoding.ASCII.GetBytes(form);
			}

			public override string GetHttpVerbName() { return _form == null ? "GET" : "POST"; }

			public override string GetKnownRequestHeader(int index)
			{
				// A GET reports no body headers.
				if (_form == null) return base.GetKnownRequestHeader(index);
				if (index == HeaderContentType) return "application/x-www-form-urlencoded";
				if (index == HeaderContentLength) return _form.Length.ToString();
				return base.GetKnownRequestHeader(index);
			}

			public override byte[] GetPreloadedEntityBody() { return _form; }
			public override bool IsEntireEntityBodyIsPreloaded() { return true; }
			public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }

			public override void SendKnownResponseHeader(int index, string value)
			{
				// Only the content type is kept; other headers are dropped.
				if (index == HeaderContentType) ContentType = value;
			}

			public override void SendResponseFromMemory(byte[] data, int length) { Output.Write(data, 0, length); }
			public override void EndOfRequest() { Done.Set(); }
		}
	}
}
