// Part of the Player: what each scene of the build holds, since engine scenes are not written. Each root object is
// a blank prefab of the component that the code looks up there, its serialized references filled with blank
// children, as the scene file would hold it.
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;

public static class Scenes
{
    static KrakenConfig config;

    public static void Register(KrakenConfig krakenConfig)
    {
        config = krakenConfig;
        SceneManager.RegisterScene("Splash", 0, Splash);
        SceneManager.RegisterScene("Main", 1, Main);
        SceneManager.RegisterScene("City", 2, City);
        SceneManager.RegisterScene("Realm", 3, Realm);
        SceneManager.RegisterScene("Restart", 4, scene => { });
    }

    static T Spawn<T>(string name) where T : Component
    {
        var copy = Object.Instantiate(BlankAssets.Create<T>(name));
        copy.name = name;
        return copy;
    }

    static void Splash(Scene scene)
    {
        Spawn<CoroutineRunner>("CoroutineRunner");
        Spawn<StringContainerController>("StringContainer");
        Spawn<AssetContainerController>("AssetContainer");
        // The application reads its config in Awake, so it is set before the object wakes.
        var application = new GameObject("KrakenApplication");
        application.SetActive(false);
        var krakenApplication = application.AddComponent<KrakenApplication>();
        krakenApplication.config = config;
        application.SetActive(true);
        Spawn<AudioController>("AudioController");
        Spawn<KrakenSplashScreenController>("SplashScreen");
        Spawn<LoginController>("Login");
    }

    static void Main(Scene scene)
    {
        Spawn<KrakenScreenController>("Screen");
        Spawn<PollController>("PollController");
        Spawn<SubscriptionController>("SubscriptionController");
        Spawn<TimerTrackingController>("TimerTracking");
        Spawn<ResourceUpdateController>("ResourceUpdate");
        Spawn<NavigationController>("Navigation");
    }

    static void City(Scene scene)
    {
        var loading = Spawn<CityLoadingController>("CityLoading");
        loading.gameObject.tag = "SceneLoadingController";
        Spawn<CityLayoutController>("CityLayout");
        Spawn<VillageController>("Village");
    }

    static void Realm(Scene scene)
    {
        Spawn<RealmController>("Realm");
    }
}
