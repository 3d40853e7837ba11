// Stand-in for Tacticsoft's TableViewCell: the base of a row's component; cells are reused by their reuseIdentifier (cellReuseIdentifier if set, else the class name, unless overridden).
using UnityEngine;

namespace Tacticsoft
{
	public class TableViewCell : MonoBehaviour
	{
		/// <summary>When set (e.g. on a cell built in code), the reuseIdentifier the cell is put aside under.</summary>
		public string cellReuseIdentifier;

		public virtual string reuseIdentifier { get { return string.IsNullOrEmpty(cellReuseIdentifier) ? GetType().Name : cellReuseIdentifier; } }

		/// <summary>Called by the table view when the cell leaves view and is put aside for reuse; cleans it.</summary>
		public virtual void StoreForReuse()
		{
			Clean();
		}

		/// <summary>Drops what the cell was showing; cells override it to release their bindings.</summary>
		public virtual void Clean()
		{
		}
	}
}
