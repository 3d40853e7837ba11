// Stand-in for BestHTTP's HTTPResponse: status, headers and body of a finished request.
using System.Collections.Generic;
using System.Text;

namespace BestHTTP
{
	public class HTTPResponse
	{
		internal HTTPResponse(int statusCode, string message, byte[] data, Dictionary<string, List<string>> headers)
		{
			StatusCode = statusCode;
			Message = message;
			Data = data;
			Headers = headers;
		}

		public int StatusCode { get; private set; }
		public string Message { get; private set; }
		public byte[] Data { get; private set; }
		public Dictionary<string, List<string>> Headers { get; private set; }

		/// <summary>2xx, or 304 Not Modified.</summary>
		public bool IsSuccess { get { return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304; } }

		public string DataAsText { get { return Data == null ? string.Empty : Encoding.UTF8.GetString(Data); } }
	}
}
