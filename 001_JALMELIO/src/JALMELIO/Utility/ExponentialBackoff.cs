using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JALMELIO.Utility
{
	public class InvalidConfigurationException : System.Exception
	{
		public InvalidConfigurationException(string message) : base(message) { }
	}

	/// <summary>
	/// Simple class for exponential backoff.  Useful for re-attempting something periodically if it keeps failing.
	/// 
	/// Example:
	/// 
	/// var backoff = new ExponentialBackoff(0.5f, 2f, 10f);
	/// DoSomethingRetry()
	/// {
	///		if (!DoSomething())
	///		{
	///			StartCoroutine(DoSomethingAfterWait(backoff.Current));
	///			backoff.MoveNext();
	///		}
	///	}
	/// 
	/// </summary>
	public class ExponentialBackoff : IEnumerable<float>
	{
		/// <summary>
		/// A negative max means the value grows without a limit.
		/// </summary>
		public ExponentialBackoff(float baseValue, float multiplier = 2f, float max = -1)
		{
			BaseValue = baseValue;
			Multiplier = multiplier;
			Max = max;
			Current = baseValue;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public float BaseValue { get; private set; }
		public float Multiplier { get; private set; }
		public float Max { get; private set; }
		public float Current { get; private set; }

		/// <summary>
		/// Move to the next number in the sequence.
		/// </summary>
		/// <returns>true, always.</returns>
		public bool MoveNext()
		{
			// The value can overshoot max once; for example base 4, multiplier 2, max 10 gives 4,
			// 8, 16 and then stays at 16.
			if (Max < 0 || Current < Max)
				Current *= Multiplier;
			
			return true;
		}

		/// <summary>
		/// Reset the backoff to the base value.
		/// </summary>
		public void Reset()
		{
			Current = BaseValue;
		}

		/// <summary>
		/// Generator to iterate over the sequence, e.g. with "foreach".
		/// </summary>
		public IEnumerator<float> GetEnumerator()
		{
			while (true)
			{
				// The enumerator never ends and yields at most max, so callers must break out of
				// the loop. It also advances the shared Current.
				if (Max < 0 || Current < Max)
					yield return Current;
				else
					yield return Max; 
				MoveNext();
			}
		}
	}
}
