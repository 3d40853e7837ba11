/*
 * Attribute holding a key plus indexing, cumulative and scale settings. By default it is
 * cumulative, scale is 1, and IndexType is the enum's zero value. IsIndexed is true whenever
 * IndexType isn't NONE.
 */
using System;

namespace Kraken.Data
{
	public class AttributeMeta : Attribute
	{
		public readonly string Key;

		private AttributeIndexType indexType;

		private bool isCumulative = true;

		private float scale = 1f;

		public AttributeMeta(string key)
		{
			this.Key = key;
		}

		public bool IsCumulative
		{
			get { return this.isCumulative; }
			set { this.isCumulative = value; }
		}

		public AttributeIndexType IndexType
		{
			get { return this.indexType; }
			set { this.indexType = value; }
		}

		public bool IsIndexed
		{
			get { return this.indexType != AttributeIndexType.NONE; }
			// This setter ignores its value; IsIndexed is always derived from IndexType.
			private set { }
		}

		public float Scale
		{
			get { return this.scale; }
			set { this.scale = value; }
		}
	}
}
