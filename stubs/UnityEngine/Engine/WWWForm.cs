// Stand-in for Unity's WWWForm: builds an url-encoded (or multipart, with binary data) form body.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class WWWForm
	{
		sealed class Field
		{
			public string Name;
			public byte[] Data;
			public string FileName;
			public string MimeType;
		}

		readonly List<Field> m_Fields = new List<Field>();
		readonly string m_Boundary = "----UnityFormBoundary" + Guid.NewGuid().ToString("N").Substring(0, 16);
		/// <summary>
		/// Nothing sets this: unlike Unity, this stub has no AddBinaryData or headers, so data
		/// always gives the url-encoded body.
		/// </summary>
		bool m_Multipart;

		public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }
		public void AddField(string fieldName, string value, Encoding e) { m_Fields.Add(new Field { Name = fieldName, Data = e.GetBytes(value ?? ""), MimeType = "text/plain; charset=\"utf-8\"" }); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

		public byte[] data
		{
			get
			{
				if (!m_Multipart)
				{
					StringBuilder sb = new StringBuilder();
					foreach (Field f in m_Fields)
					{
						if (sb.Length > 0) sb.Append('&');
						sb.Append(Uri.EscapeDataString(f.Name)).Append('=').Append(Uri.EscapeDataString(Encoding.UTF8.GetString(f.Data)));
					}
					return Encoding.UTF8.GetBytes(sb.ToString());
				}
				MemoryStream ms = new MemoryStream();
				foreach (Field f in m_Fields)
				{
					StringBuilder head = new StringBuilder();
					head.Append("--").Append(m_Boundary).Append("\r\n");
					head.Append("Content-Disposition: form-data; name=\"").Append(f.Name).Append('"');
					if (f.FileName != null) head.Append("; filename=\"").Append(f.FileName).Append('"');
					head.Append("\r\nContent-Type: ").Append(f.MimeType).Append("\r\n\r\n");
					byte[] hb = Encoding.UTF8.GetBytes(head.ToString());
					ms.Write(hb, 0, hb.Length);
					ms.Write(f.Data, 0, f.Data.Length);
					ms.Write(new byte[] { 13, 10 }, 0, 2);
				}
				byte[] end = Encoding.UTF8.GetBytes("--" + m_Boundary + "--\r\n");
				ms.Write(end, 0, end.Length);
				return ms.ToArray();
			}
		}
	}
}
