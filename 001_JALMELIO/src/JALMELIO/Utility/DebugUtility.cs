/*
 * Formats objects for debug output: a GameObject's path from the scene root, and a list's items
 * joined by a separator.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JALMELIO.Utility
{
	public static class DebugUtility
	{
		/// <summary>
		/// Prepends each parent's name, so "Button" under "Canvas" gives "/Canvas/Button".
		/// </summary>
		public static string GetPathInHierarchy(GameObject obj)
		{
			string path = "/" + obj.name;
			while (obj.transform.parent != null)
			{
				obj = obj.transform.parent.gameObject;
				path = "/" + obj.name + path;
			}
			return path;
		}

		/// <summary>
		/// A null list gives "null", and an empty one gives an empty string.
		/// </summary>
		public static string ConvertListToString<T>(List<T> list, string separator = ", ")
		{
		    string str = string.Empty;
		    if(null != list)
		    {
			    for(int i = 0; i < list.Count; ++i)
			    {
				    str += list[i].ToString();
				    if(i != list.Count - 1)
				    {
					    str += separator;
				    }
			    }
		    }
		    else
		    {
		        str = "null";
		    }
			return str;
		}
	}
}
