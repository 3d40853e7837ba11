using JALMELIO.SharedAuthManager;

public class BaseAuthStore : BaseStore<BaseAuthStore> {
    public static ILoginAuth overrideLogin = null;

    public BaseAuthStore(){
        // So they can't join as a logged in user but without an access token.
        isLoggedIn = false;
    }

    // shortcuts to PlayerPref store
    public string refreshToken  { 
        get { return Singleton<BasePreferenceStore>.Instance.refreshToken; }
        set { Singleton<BasePreferenceStore>.Instance.refreshToken = value; }
    }
    
    public string accessToken { get; set; }
    public bool isLoggedIn { get; set; }

    // Return whether we logged in successfully or not
    public bool ProcessLoginPacket(BaseLoginPacket packet){
        // An empty refresh token in the packet keeps the stored one rather than clearing it.
        if (!string.IsNullOrEmpty(packet.refreshToken)){
            refreshToken = packet.refreshToken;
        }

        // Logged-in state follows only the access token, so a packet carrying just a refresh token
        // still reports failure.
        if (!string.IsNullOrEmpty(packet.accessToken)){
            accessToken = packet.accessToken;
            isLoggedIn = true;

            // Late observation starts on every successful login packet, including repeated ones.
            BaseApplication.Instance.observerController.StartLateObservation();
        } else {
            isLoggedIn = false;
        }
        
        return isLoggedIn;
    }
}

/** A simple JSON converter to replace the returned object with an existing one.
    Used when we have observables that need to handle state and we want to 
    automatically deserialize the object.
*/
public class InsertionConverter<T> : Newtonsoft.Json.Converters.CustomCreationConverter<T> {
    /// <summary>
    /// The same object is handed back for every Create call, so deserialization fills the existing
    /// instance in place and observers keep their reference.
    /// </summary>
    T insertionObj = default(T);
    public InsertionConverter(T existingObj){
        insertionObj = existingObj;
    }

    public override T Create(System.Type objType){
        return insertionObj;
    }
}
