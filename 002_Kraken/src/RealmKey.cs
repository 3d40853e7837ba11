/*
 * Identifies a realm object by its type and id, printed as "(type, id)", which
 * RealmObject.GetObjectKey(string) parses back.
 */
using System;

public class RealmKey : JALMELIO.Tuple<int, int>
{
	public RealmKey(int objectType, int objectId) : base(objectType, objectId) {}

	public override string ToString()
	{
		return string.Format("({0}, {1})", this.First, this.Second);
	}

	public int ObjectType
	{
		get
		{
			return this.First;
		}
	}

	public int ObjectId
	{
		get
		{
			return this.Second;
		}
	}
}
