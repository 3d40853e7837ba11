/*
 * Pairs a URI string with a dictionary of query values keyed by name.
 */
using System.Collections.Generic;

public class SubscriptionCallback 
{
	public Dictionary<string, object> query;
	public string uri;
}
