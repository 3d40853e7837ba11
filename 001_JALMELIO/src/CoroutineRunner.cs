/*
 * Runs coroutines on an owner MonoBehaviour, which is this runner by default, and refuses to start
 * a function already running for that owner. ExecuteCoroutine wraps each function: it adds the
 * function to the owner's set in runningCoroutines when it starts and removes it when it finishes.
 * wrappedCoroutines keeps the Coroutine handle that StopCoroutine and OnDestroy use to halt it.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using JALMELIO.Utility;
using JALMELIO.Extension;

public delegate IEnumerator CoroutineFunction();

public class CoroutineRunner : SingletonBehaviour<CoroutineRunner>
{
	private readonly Dictionary<MonoBehaviour, HashSet<CoroutineFunction>> runningCoroutines = new Dictionary<MonoBehaviour, HashSet<CoroutineFunction>>();
	/// <summary>
	/// Keyed by the function alone, so starting the same delegate under two owners keeps only the
	/// later handle.
	/// </summary>
	private readonly Dictionary<CoroutineFunction, Coroutine> wrappedCoroutines = new Dictionary<CoroutineFunction, Coroutine>();

	/// <summary>
	/// Stops every tracked coroutine on its owner. A destroyed owner compares equal to null and is
	/// skipped.
	/// </summary>
	protected override void OnDestroy()
	{
		foreach (var coroutineOwner in runningCoroutines)
		{
			foreach (var coroutineFunction in coroutineOwner.Value)
			{
				Coroutine wrappedCoroutine = null;
				wrappedCoroutines.TryGetValue(coroutineFunction, out wrappedCoroutine);
				if (wrappedCoroutine != null)
				{
					// Possible for the key to be null as well
					if (coroutineOwner.Key != null)
					{
						coroutineOwner.Key.StopCoroutine(wrappedCoroutine);
					}
				}
			}
		}
		base.OnDestroy();
	}

	/// <summary>
	/// Creates and stores an empty set on first use, so even a plain running check adds an entry
	/// for the owner.
	/// </summary>
	private HashSet<CoroutineFunction> GetRunningCoroutines(MonoBehaviour owner)
	{
		var coroutines = runningCoroutines.GetValueOrDefault(owner);
		if (null == coroutines)
		{
			coroutines = new HashSet<CoroutineFunction>();
			runningCoroutines[owner] = coroutines;
		}
		return coroutines;
	}

	private bool IsCoroutineRunning(MonoBehaviour owner, CoroutineFunction coroutineFunction, bool remove = false)
	{
		var coroutines = GetRunningCoroutines(owner);
		if (remove)
		{
			return coroutines.Remove(coroutineFunction);
		}
		else
		{
			return coroutines.Contains(coroutineFunction);
		}
	}

	/// <summary>
	/// Unity runs this up to its first yield inside StartCoroutine, so the function is marked
	/// running before StartCoroutine returns. Yielding enumerator.Current passes waits and nested
	/// iterators through to Unity.
	/// </summary>
	private IEnumerator ExecuteCoroutine(MonoBehaviour owner, CoroutineFunction trackedFunction, CoroutineFunction coroutineFunction)
	{
		var coroutines = GetRunningCoroutines(owner);
		coroutines.Add(trackedFunction);

		var enumerator = coroutineFunction();
		while (enumerator.MoveNext())
		{
			yield return enumerator.Current;
		}

		coroutines.Remove(trackedFunction);
	}

	public void StartCoroutine(
		CoroutineFunction coroutineFunction,
		MonoBehaviour owner = null
	)
	{
		if (owner == null)
		{
			owner = this;
		}
		var alreadyRunning = IsCoroutineRunning(owner, coroutineFunction);
		if (!alreadyRunning)
		{
			var wrappedCoroutine = owner.StartCoroutine(ExecuteCoroutine(owner, coroutineFunction, coroutineFunction));
			wrappedCoroutines[coroutineFunction] = wrappedCoroutine;
		}
	}

	public void StartCoroutineWithCompletionCallback(
		CoroutineFunction coroutineFunction,
		MonoBehaviour owner,
		CoroutineUtility.IteratorCompletionCallback callback
	)
	{
		if (owner == null)
		{
			owner = this;
		}
		var alreadyRunning = IsCoroutineRunning(owner, coroutineFunction);
		if (!alreadyRunning)
		{
			// The original delegate stays the tracked key, while the wrapper that reports
			// completion is what actually runs. This lets StopCoroutine still be called with the
			// original delegate.
			var wrappedCoroutineFunction = new CoroutineFunction(() =>
				CoroutineUtility.IteratorWithCompletionCallback(new CoroutineUtility.IteratorCreator(coroutineFunction.Invoke), callback)
			);
			var wrappedCoroutine = owner.StartCoroutine(ExecuteCoroutine(owner, coroutineFunction, wrappedCoroutineFunction));
			wrappedCoroutines[coroutineFunction] = wrappedCoroutine;
		}
	}

	public void StopCoroutine(CoroutineFunction coroutineFunction, MonoBehaviour owner = null)
	{
		if (owner == null)
		{
			owner = this;
		}
		// The removal here is needed because the stopped wrapper never reaches its own Remove
		// call.
		var alreadyRunning = IsCoroutineRunning(owner, coroutineFunction, true);
		if (alreadyRunning)
		{
			var wrappedCoroutine = wrappedCoroutines.GetValueOrDefault(coroutineFunction);
			if (wrappedCoroutine != null)
			{
				owner.StopCoroutine(wrappedCoroutine);
				wrappedCoroutines.Remove(coroutineFunction);
			}
		}
	}
}
