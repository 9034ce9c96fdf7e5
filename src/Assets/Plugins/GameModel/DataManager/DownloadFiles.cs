/*
 * Fetches a URL over HTTP as a whole string or byte array, and copies between streams. Each
 * request disables keep-alive, uses default credentials and one timeout for both connecting and
 * reading.
 */
using System.IO;
using System.Net;
using UnityEngine;

static class DownloadFiles
{
	/// <summary>
	/// Blocks until the whole body is read; network and timeout errors are thrown to the caller.
	/// </summary>
	public static string DownloadTextFile(string url, int timeout, LogBase log)
	{
		WebResponse myResp = null;
		try
		{
			var myReq = (HttpWebRequest)WebRequest.Create(url);
			myReq.KeepAlive = false;
			myReq.Credentials = CredentialCache.DefaultCredentials;
			myReq.Timeout = timeout;
			myReq.ReadWriteTimeout = timeout;
			myResp = myReq.GetResponse();
			using (var ResponseStream = myResp.GetResponseStream())
			{
				using (var reader = new StreamReader(ResponseStream))
				{
					var documentContents = reader.ReadToEnd();
					return documentContents;
				}
			}
		}
		finally
		{
			if (myResp != null)
			{
				myResp.Close();
				myResp = null;
			}
		}
	}


	public static byte[] DownloadBinaryFile(string url, int timeout, LogBase log)
	{
		WebResponse myResp = null;
		try
		{
			var myReq = (HttpWebRequest)WebRequest.Create(url);
			myReq.KeepAlive = false;
			myReq.Credentials = CredentialCache.DefaultCredentials;
			myReq.Timeout = timeout;
			myReq.ReadWriteTimeout = timeout;
			myResp = myReq.GetResponse();
			using (var resultStream = myResp.GetResponseStream())
			{
				var bytes = Utils.ReadFully(resultStream);
				return bytes;
			}
		}
		finally
		{
			if (myResp != null)
			{
				myResp.Close();
				myResp = null;
			}
		}
	}

	public static void CopyStream(Stream input, Stream output)
	{
		// Copies in 32 KB chunks until Read returns 0, writing only the bytes each read returned.
		var buffer = new byte[32768];
		int read;
		while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
		{
			output.Write(buffer, 0, read);
		}
	}
}
