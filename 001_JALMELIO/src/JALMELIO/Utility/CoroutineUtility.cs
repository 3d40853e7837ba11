using UnityEngine;
using System.Collections;
using System;

namespace JALMELIO.Utility
{
	public static class CoroutineUtility
	{
		public delegate void IteratorCompletionCallback(Exception exception);
		/// <summary>
		/// Instead of escaping, an exception from the creator or the iterator is passed to the
		/// callback and ends the iteration. On normal completion the callback receives null.
		/// </summary>
		static IteratorCompletionCallback me;
		public static IteratorCompletionCallback SuppressExceptionCompletionCallback = (Exception e) => { };
		public delegate IEnumerator IteratorCreator();

		public static IEnumerator IteratorWithCompletionCallback(IteratorCreator creator, IteratorCompletionCallback done)
		{
			// Make sure all exceptions thrinw are re-thrown OUTSIDE the Unity iterator execution mechanism.
			yield return null;
			var enumerator = default(IEnumerator);
			try
			{
				enumerator = creator();
			}
			catch (Exception exception)
			{
				done(exception);
				yield break;
			}

			// Unity runs this nested iterator to completion before this one resumes.
			yield return IteratorWithCompletionCallback(enumerator, done);
		}
		public static IEnumerator IteratorWithCompletionCallback(IEnumerator enumerator, IteratorCompletionCallback done)
		{
			// Since we're yielding a new IEnumerator iterator, we need to wrap that same iterator,
			// so even IEnumerators that are yielded in the clients top interator will properly
			// suppress exceptions.  Note that we do not need to yield null between the yields, since
			// the Unity coroutine mechanism already guarantees that does not happen.
			while (true)
			{
				var current = default(object);
				try
				{
					if (!enumerator.MoveNext())
					{
						break;
					}
					current = enumerator.Current;
				}
				catch (Exception exception)
				{
					done(exception);
					yield break;
				}
				// Yielded outside the try because C# forbids yield return inside a try block that
				// has a catch clause.
				yield return current;
			}

			done(null);
		}
	}
}
