using System.Collections.Generic;

/// <summary>
/// The root behaviour of an additively loaded scene (City, Realm): NavigationController starts its
/// content loading, waits on the returned loading statuses, and then enables or disables the
/// scene as the player moves between scenes.
/// </summary>
public interface ISceneLoadingController {
    /// <summary>
    /// Starts loading what the scene needs; the statuses tell when it is done (null for nothing).
    /// </summary>
    List<LoadingStatus> StartInternalSceneLoad();

    void EnableScene();

    void DisableScene();

    /// <summary>
    /// Frees what StartInternalSceneLoad loaded, before the scene is unloaded.
    /// </summary>
    void StartInternalSceneUnload();
}
