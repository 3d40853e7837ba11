/*
 * Switches the game between the City and Realm scenes behind an overlay and a progress bar.
 * NavigateToCity and NavigateToRealm set targetState and start TransitionCoroutine. That coroutine
 * runs the before callback, covers the screen and tears down or unloads the current scene. It then
 * loads the target scene additively unless it is cached, sets up the scene's loading controllers,
 * uncovers the screen and runs the after callback. sceneLoadingControllers holds the cache per
 * scene, and inTransition rejects new navigation while one is running. Each state change is
 * published to the tutorial system as a navigation trigger, and camera observers are told when a
 * scene is torn down and when the new one is ready.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JALMELIO.Observation;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class NavigationController : SingletonBehaviour<NavigationController>
{
	public enum NavigationState
	{
		/// <summary>
		/// Each loading state is one below its in-scene state and each unloading state is one
		/// above. The number is copied into the tutorial trigger's int parameter.
		/// </summary>
		TRANSITION = 1,
		LOADING_CITY = 99,
		IN_CITY = 100,
		UNLOADING_CITY = 101,
		LOADING_REALM = 199,
		IN_REALM = 200,
		UNLOADING_REALM = 201
	}

	[Header("Navigation Components")]
	public Camera uiCamera;

	[Header("Scene Transition Controller")]
	public TransitionOverlayController transitionOverlay;

	public TextMeshProUGUI loadingMessage;

	public ProgressBarStyleController progressBar;

	[Header("Camera References (Don't Assign)")]
	public CityCameraController cityCameraController;

	public RealmCameraController realmCameraController;

	/// <summary>
	/// Starts at TRANSITION, so the first NavigateToCity from Start is treated as the first load.
	/// </summary>
	private NavigationState _navigationState = NavigationState.TRANSITION;

	private bool _sceneTransitioning;

	private bool _inTransition;

	/// <summary>
	/// Keyed by "City" or "Realm". If a key exists, the scene counts as loaded, and LoadCoroutine
	/// skips LoadSceneAsync and only re-enables its controllers.
	/// </summary>
	public Dictionary<string, List<ISceneLoadingController>> sceneLoadingControllers = new Dictionary<string, List<ISceneLoadingController>>();

	private IntTutorialTrigger _navTrigger;

	private SimpleObservable cameraObservable = new SimpleObservable();

	private NavigationState targetState = NavigationState.TRANSITION;

	private Metrics.TimingMetricContext transitionContext;

	public NavigationState currentState
	{
		get
		{
			return _navigationState;
		}
		private set
		{
			// The trigger is removed and added back with the new value so the tutorial system sees
			// a change. This happens only while a tutorial controller is running.
			_navigationState = value;
			if (TutorialController.RunningInstance != null)
			{
				SingletonBehaviour<TutorialController>.Instance.RemoveTrigger(navTrigger);
				_navTrigger.intParameter = (int)value;
				SingletonBehaviour<TutorialController>.Instance.AddTrigger(navTrigger);
			}
		}
	}

	public bool sceneTransitioning
	{
		get
		{
			return _sceneTransitioning;
		}
		private set
		{
			_sceneTransitioning = value;
		}
	}

	public bool inTransition
	{
		get
		{
			return _inTransition;
		}
		private set
		{
			_inTransition = value;
		}
	}

	protected TutorialTrigger navTrigger
	{
		get
		{
			if (_navTrigger == null)
			{
				_navTrigger = new IntTutorialTrigger();
				_navTrigger.triggerType = TutorialTrigger.TriggerType.NAVIGATION_TRIGGER;
				// 1 matches TRANSITION, the initial state.
				_navTrigger.intParameter = 1;
			}
			return _navTrigger;
		}
	}

	public bool inCityView => currentState == NavigationState.IN_CITY && !sceneTransitioning;

	public bool inRealmView => currentState == NavigationState.IN_REALM && !sceneTransitioning;

	/// <summary>
	/// Also true while the realm is unloading and during TRANSITION, unlike the negation of
	/// inRealmView.
	/// </summary>
	public bool notInRealmView
	{
		get
		{
			if (currentState != NavigationState.IN_REALM)
			{
				return currentState != NavigationState.LOADING_REALM;
			}
			return false;
		}
	}

	private void Awake()
	{
		// A second instance destroys its own GameObject and leaves the existing singleton in
		// place.
		if (SingletonBehaviour<NavigationController>.Instance != null && SingletonBehaviour<NavigationController>.Instance != this)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
		else
		{
			SingletonBehaviour<NavigationController>.Instance = this;
		}
	}

	private void Start()
	{
		NavigateToCity();
	}

	public Coroutine NavigateToRealm(Action before = null, Action after = null)
	{
		int realmUnlockTownhallLevel = Singleton<ConfigStore>.Instance.GameConfig.realmUnlockTownhallLevel;
		// Returns null when the realm is locked or a transition is already running, so callers
		// must handle a null coroutine.
		if ((int)Singleton<LandStore>.Instance.townHallLevel < realmUnlockTownhallLevel)
		{
			KrakenScreenController.Instance.ShowAlertModal("Realm Locked!", $"You have to reach Townhall Lv{realmUnlockTownhallLevel} to proceed to the realm.");
		}
		else if (!inTransition)
		{
			targetState = NavigationState.IN_REALM;
			loadingMessage.text = "Loading Realm...";
			return StartCoroutine(TransitionCoroutine(before, after));
		}
		return null;
	}

	public Coroutine NavigateToCity(Action before = null, Action after = null)
	{
		if (!inTransition)
		{
			targetState = NavigationState.IN_CITY;
			loadingMessage.text = "Loading City...";
			return StartCoroutine(TransitionCoroutine(before, after));
		}
		return null;
	}

	private IEnumerator TransitionCoroutine(Action before, Action after)
	{
		inTransition = true;
		progressBar.SetProgressNormalized(0f);
		before?.Invoke();
		// Navigating to the current state runs both callbacks with no overlay and no loading.
		if (currentState == targetState)
		{
			after?.Invoke();
			inTransition = false;
			yield break;
		}
		bool tracking = LogStartTransition(currentState, targetState);
		transitionOverlay.gameObject.SetActive(value: true);
		// TransitionOn is passed true only on the first load, when the state is still TRANSITION.
		Sequence transitionAnimation = transitionOverlay.TransitionOn(currentState == NavigationState.TRANSITION);
		while (transitionAnimation != null && transitionAnimation.IsPlaying())
		{
			yield return null;
		}
		// Set only once the overlay covers the screen. From here, inCityView and inRealmView
		// report false until loading finishes.
		sceneTransitioning = true;
		KrakenScreenController.Instance.HideAll();
		NotifyCameraObservers();
		yield return StartCoroutine(UnloadCoroutine());
		// Between unloading and loading the state sits at TRANSITION while asset bundles are
		// trimmed and unused assets are freed.
		currentState = NavigationState.TRANSITION;
		AssetStore.Instance.TrimAssetBundlesImmediate();
		GC.Collect();
		Resources.UnloadUnusedAssets();
		yield return StartCoroutine(LoadCoroutine());
		currentState = targetState;
		sceneTransitioning = false;
		NotifyCameraObservers();
		// Lets the current frame finish with the new scene enabled before TransitionOff starts.
		yield return new WaitForEndOfFrame();
		transitionAnimation = transitionOverlay.TransitionOff();
		while (transitionAnimation != null && transitionAnimation.IsPlaying())
		{
			yield return null;
		}
		transitionOverlay.gameObject.SetActive(value: false);
		if (tracking)
		{
			LogEndTransition();
		}
		after?.Invoke();
		inTransition = false;
	}

	/// <summary>
	/// Returns false for any state pair it does not track, and the caller then skips
	/// LogEndTransition. Example: IN_CITY to IN_REALM on a device that unloads scenes gives
	/// "transition_times.city_to_realm.unload_scenes".
	/// </summary>
	private bool LogStartTransition(NavigationState beforeState, NavigationState afterState)
	{
		string arg = "keep_loaded_scenes";
		if (Singleton<ConfigStore>.Instance.DeviceConfig.ShouldUnloadScenes)
		{
			arg = "unload_scenes";
		}
		string name = null;
		if (beforeState == NavigationState.TRANSITION && afterState == NavigationState.IN_CITY)
		{
			name = "transition_times.first_load_to_city";
		}
		else if (beforeState == NavigationState.IN_CITY && afterState == NavigationState.IN_REALM)
		{
			name = $"transition_times.city_to_realm.{arg}";
		}
		else
		{
			if (beforeState != NavigationState.IN_REALM || afterState != NavigationState.IN_CITY)
			{
				return false;
			}
			name = $"transition_times.realm_to_city.{arg}";
		}
		transitionContext.name = name;
		KrakenApplication.Instance.loadTimeMetrics.StartContext(ref transitionContext);
		return true;
	}

	private void LogEndTransition()
	{
		KrakenApplication.Instance.loadTimeMetrics.EndContext(ref transitionContext);
	}

	/// <summary>
	/// The camera controller reference is cleared only when the scene will be destroyed, so a kept
	/// scene keeps its camera. On the first load the state matches neither branch and nothing is
	/// torn down.
	/// </summary>
	private IEnumerator UnloadCoroutine()
	{
		AsyncOperation currentOperation = null;
		string sceneName = null;
		if (currentState == NavigationState.IN_CITY)
		{
			if (Singleton<ConfigStore>.Instance.DeviceConfig.ShouldUnloadScenes)
			{
				cityCameraController = null;
			}
			currentState = NavigationState.UNLOADING_CITY;
			sceneName = "City";
		}
		// A separate if, but after the city branch the state is UNLOADING_CITY, so at most one
		// branch runs.
		if (currentState == NavigationState.IN_REALM)
		{
			if (Singleton<ConfigStore>.Instance.DeviceConfig.ShouldUnloadScenes)
			{
				realmCameraController = null;
			}
			currentState = NavigationState.UNLOADING_REALM;
			sceneName = "Realm";
		}
		if (sceneName == null)
		{
			yield break;
		}
		yield return StartCoroutine(SceneTeardownCoroutine(sceneName));
		if (Singleton<ConfigStore>.Instance.DeviceConfig.ShouldUnloadScenes)
		{
			SceneManager.UnloadScene(sceneName);
			while (currentOperation != null && !currentOperation.isDone)
			{
				progressBar.SetProgressNormalized(currentOperation.progress * 0.1f);
				yield return null;
			}
		}
	}

	private IEnumerator SceneTeardownCoroutine(string sceneName)
	{
		List<ISceneLoadingController> loadControllers;
		// Controllers are always disabled. They are told to unload and dropped from the cache only
		// when scenes are unloaded, which forces a full setup on the next visit.
		if (sceneLoadingControllers.TryGetValue(sceneName, out loadControllers))
		{
			for (int i = 0; i < loadControllers.Count; i++)
			{
				loadControllers[i].DisableScene();
				if (Singleton<ConfigStore>.Instance.DeviceConfig.ShouldUnloadScenes)
				{
					loadControllers[i].StartInternalSceneUnload();
				}
			}
			if (Singleton<ConfigStore>.Instance.DeviceConfig.ShouldUnloadScenes)
			{
				sceneLoadingControllers.Remove(sceneName);
			}
		}
		yield break;
	}

	/// <summary>
	/// Progress bands: scene loading maps to 0.1–0.5 and scene contents to 0.5–1.0. Example:
	/// loadOp.progress 0.5 gives 0.1 + 0.2 = 0.3.
	/// </summary>
	private IEnumerator LoadCoroutine()
	{
		string sceneName = null;
		if (targetState == NavigationState.IN_CITY)
		{
			sceneName = "City";
			currentState = NavigationState.LOADING_CITY;
		}
		if (targetState == NavigationState.IN_REALM)
		{
			sceneName = "Realm";
			currentState = NavigationState.LOADING_REALM;
		}
		if (!sceneLoadingControllers.ContainsKey(sceneName))
		{
			AsyncOperation loadOp = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
			while (loadOp != null && !loadOp.isDone)
			{
				progressBar.SetProgressNormalized(0.1f + loadOp.progress * 0.4f);
				yield return null;
			}
		}
		progressBar.SetProgressNormalized(0.5f);
		yield return StartCoroutine(SceneSetupCoroutine(sceneName));
		GC.Collect();
	}

	private IEnumerator SceneSetupCoroutine(string sceneName)
	{
		// Only root objects tagged "SceneLoadingController" that carry an ISceneLoadingController
		// are collected. Each one's StartInternalSceneLoad may return statuses, which are then
		// polled once per frame.
		Scene loadedScene = SceneManager.GetSceneByName(sceneName);
		List<ISceneLoadingController> loadControllers = null;
		if (!sceneLoadingControllers.TryGetValue(sceneName, out loadControllers))
		{
			loadControllers = new List<ISceneLoadingController>();
			sceneLoadingControllers[sceneName] = loadControllers;
			List<LoadingStatus> loadOps = new List<LoadingStatus>();
			GameObject[] roots = loadedScene.GetRootGameObjects();
			for (int i = 0; i < roots.Length; i++)
			{
				if (!roots[i].CompareTag("SceneLoadingController"))
				{
					continue;
				}
				ISceneLoadingController component = roots[i].GetComponent<ISceneLoadingController>();
				if (component == null)
				{
					continue;
				}
				loadControllers.Add(component);
				List<LoadingStatus> list = component.StartInternalSceneLoad();
				if (list != null)
				{
					loadOps.AddRange(list);
				}
			}
			bool loadingSceneContents = true;
			while (loadingSceneContents)
			{
				loadingSceneContents = false;
				float num = 0f;
				for (int j = 0; j < loadOps.Count; j++)
				{
					// An operation counts as finished when its state is DONE or NOT_NEEDED.
					loadingSceneContents = loadingSceneContents || (loadOps[j].state != LoadingState.DONE && loadOps[j].state != LoadingState.NOT_NEEDED);
					num += loadOps[j].GetNormalizedProgress();
				}
				// Average progress over all operations. Example: two operations at 1.0 and 0.5
				// average 0.75, so the bar shows 0.5 + 0.375 = 0.875. With no operations the loop
				// ends on its first pass without using this value.
				num /= (float)loadOps.Count;
				if (loadingSceneContents)
				{
					progressBar.SetProgressNormalized(0.5f + num * 0.5f);
					yield return null;
				}
			}
			progressBar.SetProgressNormalized(1f);
		}
		// Runs on every visit, cached or not, to undo the DisableScene from teardown.
		for (int i = 0; i < loadControllers.Count; i++)
		{
			loadControllers[i].EnableScene();
		}
	}

	/// <summary>
	/// Unloads every cached scene whatever the device config says, then empties the cache.
	/// currentState is left unchanged.
	/// </summary>
	public void UnloadAllScenes()
	{
		Dictionary<string, List<ISceneLoadingController>>.Enumerator enumerator = sceneLoadingControllers.GetEnumerator();
		while (enumerator.MoveNext())
		{
			int count = enumerator.Current.Value.Count;
			for (int i = 0; i < count; i++)
			{
				enumerator.Current.Value[i].DisableScene();
				enumerator.Current.Value[i].StartInternalSceneUnload();
			}
			SceneManager.UnloadScene(enumerator.Current.Key);
		}
		sceneLoadingControllers.Clear();
	}

	private void NotifyCameraObservers()
	{
		cameraObservable.NotifyObserversSafe();
	}

	public void ObserveCamera(ObserverCallback callback)
	{
		cameraObservable.Observe(callback);
	}

	public void RemoveCameraObservation(ObserverCallback callback)
	{
		cameraObservable.RemoveObservation(callback);
	}

	public void ViewTargetInRealm(int x, int y, Action before = null, Action after = null)
	{
		KrakenScreenController.Instance.HideAll();
		// The camera is centered in the after callback, so it runs only once the realm transition
		// completes. If navigation is refused, the callback never runs.
		NavigateToRealm(before, delegate
		{
			realmCameraController.CenterAt(x, y, animated: false);
			after?.Invoke();
		});
	}
}
