/*
 * Fetches a JSON document synchronously over HTTP and reports whether the built-in version number
 * 1000 is at least the document's version field.
 */
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json;

namespace CallAdmin.Core.Updater;

internal class VersionChecker
{
	private static readonly int Version = 1000;

	private static readonly string CheckServer = "https://updates.example/calladmin/version.json";

	public static bool IsUpToDate()
	{
		using WebResponse webResponse = WebRequest.Create(CheckServer).GetResponse();
		using Stream stream = webResponse.GetResponseStream();
		using StreamReader streamReader = new StreamReader(stream);
		dynamic versionInfo = JsonConvert.DeserializeObject(streamReader.ReadToEnd());
		// A remote version of 1001 makes this return false, and network or parse failures
		// propagate as exceptions.
		return Version >= ((Newtonsoft.Json.Linq.JValue)versionInfo.version).ToObject<int>();
	}
}
