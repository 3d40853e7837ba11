using JALMELIO.Observation;
using System.Collections.Generic;
using UnityEngine;
using JALMELIO;

public class ConnectivityStore : KrakenBaseStore<ConnectivityStore> {

	/// <summary>
	/// Holds the internet connection status.
	/// This is updated using Response Hooks & Periodic Updates & Connecticvity check in case if 
	/// we lost the access to the Unity Connectivity event.
	/// </summary>
    public readonly ObservableObject<bool> Internet;

	/// <summary>
	/// Both start at -1, meaning no message yet; the check then treats the current time as the last
	/// response.
	/// </summary>
	private double serverTimeLastTimestamp = -1;			/// Last Timestamp of server_time in Client time
	private double globalMessageLastTimestamp = -1;			/// Last Timestamp of global_messages in Client time
	
	/// <summary>
	/// Example: with a 10 s period, a disconnect is declared after 10*2+5 = 25 s of silence.
	/// </summary>
	private static readonly double PACKET_COUNT = 2;		/// Number of missed packets tolerated
	private static readonly double BUFFER_TIME = 5;			/// Additional 5 Sec for the latency, etc
	
	/// <summary>
	/// Holds the status of the subscription channel connection.
	/// This is built based on two-connection:
	/// 1. Response of server_time - the heart-beat when subscription is on
	/// 2. Response of global_messages - polled when subscription is off
	/// </summary>
	public readonly ObservableObject<bool> Subscription;		/// Holds the status of the Sub
	
	public bool InternetConnected { get { return this.Internet.val; } }
	public bool SubscriptionConnected { get { return this.Subscription.val; } }
	
	public ConnectivityStore() {
		this.storeTrx.Add(this.Internet = new ObservableObject<bool>());
		this.storeTrx.Add(this.Subscription = new ObservableObject<bool>());
		
		RemoteClient remote = KrakenApplication.Instance.remoteClient;
		
        remote.AddResponseHook<int>("server_time", this, this.ServerTimeCallback, null, null);
        remote.AddResponseHook<List<GlobalMessage>>("global_messages", this, this.GlobalMessageCallback, null, null);
		
		/// Init it to True for now
		Internet.val = true;
	}
	
	/// <summary>
	/// Updates the internet connectivity.
	/// </summary>
	/// <param name="connected">If set to <c>true</c> connected.</param>	
	public void UpdateInternetConnectivity(bool connected) {
		// Returns early on no change so the subscription is not restarted repeatedly on every
		// heartbeat.
		if(this.Internet.val == connected) return;
		
		Internet.val = connected;
		
		/// Restart or Stop the subscription
		if(!connected && Subscription.val) {
			Subscription.val = false;
		}
		// Regaining the internet while the subscription is down triggers a restart.
		if(connected && !Subscription.val) {
			/// Update the connectivity
			/// And restart the subscription if needed
			KrakenApplication.Instance.RestartSubscription(true);
		}
	}

	/// <summary>
	/// Updates the subscription connectivity.
	/// </summary>
	/// <param name="connected">If set to <c>true</c> connected.</param>	
	public void UpdateSubscriptionConnectivity(bool connected) {
		if(this.Subscription.val == connected) return;
		
		Subscription.val = connected;
	}
	
	/// <summary>
	/// Since 1.1.0, 'server_time' is the heart-beat of the subscription channel.
	/// </summary>
	/// <param name="data">Data.</param>
	public void ServerTimeCallback(int data) {
		UpdateInternetConnectivity(true);
		serverTimeLastTimestamp = Singleton<TimeSyncStore>.Instance.CurrentClientTimestamp;
	}
	
	/// <summary>
	/// Update the connectivity automatically when a message is received in the subscription channel
	/// </summary>
	/// <param name="data">Data.</param>
	private void GlobalMessageCallback(List<GlobalMessage> data) {
		UpdateInternetConnectivity(true);
		globalMessageLastTimestamp = Singleton<TimeSyncStore>.Instance.CurrentClientTimestamp;
	}
	
	/// <summary>
	/// Checks the internet connectivity.
	/// </summary>
	public void CheckInternetConnectivity() {
		bool disconnect = false;

		/// Disconnect if there is no internet available
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			disconnect = true;
		} else {
			/// Call this periodically for Sub ON and OFF case
			double currentTimeInClientTime = Singleton<TimeSyncStore>.Instance.CurrentClientTimestamp;
			double lastResponse = 0;
			double period = 0;
			
			// With the subscription on, the server_time heartbeat and pingPeriod are watched;
			// otherwise the polled global_messages and chatPollPeriod are.
			if(Subscription.val) {
				/// In the Subscription channel, 'server_time' acts as a packet
				/// 'last-packet-received-time' need to be stored in the client
				/// It wait till it receives two packet
				
				lastResponse = serverTimeLastTimestamp > 0 ? serverTimeLastTimestamp : currentTimeInClientTime;				
				period = Singleton<ConfigStore>.Instance.pingPeriod;
			} else {
				/// Update the connectivity automatically when a message is received in the subscription channel
				lastResponse = globalMessageLastTimestamp > 0 ? globalMessageLastTimestamp : currentTimeInClientTime;				
				period = Singleton<ConfigStore>.Instance.chatPollPeriod;
			}
			
			/// Check to see if the last response is older than the allowed packet periods plus the buffer time
			disconnect = (currentTimeInClientTime - lastResponse) > ((period * PACKET_COUNT) + BUFFER_TIME);
		}
		
		/// Update the connectivity state
		if (disconnect) {
			UpdateInternetConnectivity(false);
		}
	}
}
