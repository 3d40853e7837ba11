/*
 * A Unity asset that holds the login screen's texts. Its string fields and status list can be
 * edited on each asset. GetMessage picks a text for an asset download status: it takes the first
 * list entry with that status and a non-empty message. If there is none, it falls back to the
 * error or download text, depending on where the status sits in the enum order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Texts of the login and download screen: the fixed messages, and one message per asset download
/// status (a status without its own text shows the default download message, or the generic error
/// for error statuses).
/// </summary>
[Serializable]
public class LoginStringContainer : ScriptableObject
{
	/// <summary>
	/// Marked serializable so Unity can save the list entries with the asset and show them in the
	/// inspector.
	/// </summary>
	[Serializable]
	public class StatusMessage
	{
		public AssetDownloadStatus.Status status;
		public string message;
	}

	public string serverLoginMessage = "Connecting to the server...";
	public string defaultAssetBundleMessage = "Downloading game data...";
	public string gameLoadingMessage = "Loading the game...";
	public string restartMessage = "The cache will be cleared. Please restart the game.";
	public string defaultErrorMessage = "The game data could not be downloaded. Please check your connection and try again.";

	/// <summary>
	/// These initializers only give a new asset its starting entries; once the asset is saved, its
	/// serialized list replaces them. Several statuses share the same text on purpose, and a status
	/// may appear more than once.
	/// </summary>
	public List<StatusMessage> statusMessages = new List<StatusMessage>
	{
		new StatusMessage { status = AssetDownloadStatus.Status.INITIALIZING, message = "Preparing..." },
		new StatusMessage { status = AssetDownloadStatus.Status.INDEXING_LOCAL_ASSETS, message = "Checking game data..." },
		new StatusMessage { status = AssetDownloadStatus.Status.UPDATING_LOCAL_ASSET_LIST, message = "Checking game data..." },
		new StatusMessage { status = AssetDownloadStatus.Status.REMOVING_UNUSED_ASSETS, message = "Removing old game data..." },
		new StatusMessage { status = AssetDownloadStatus.Status.CALCULATING_DOWNLOAD, message = "Checking for updates..." },
		new StatusMessage { status = AssetDownloadStatus.Status.DOWNLOADING_MANIFEST, message = "Checking for updates..." },
		new StatusMessage { status = AssetDownloadStatus.Status.DOWNLOADING_MANIFEST_RETRY, message = "Checking for updates (retrying)..." },
		new StatusMessage { status = AssetDownloadStatus.Status.COPYING_PRELOADED_BUNDLE, message = "Unpacking game data..." },
		new StatusMessage { status = AssetDownloadStatus.Status.DOWNLOADING_BUNDLE_RETRY, message = "Downloading game data (retrying)..." },
		new StatusMessage { status = AssetDownloadStatus.Status.SUCCESS, message = "Download complete." },
		new StatusMessage { status = AssetDownloadStatus.Status.CLEARING_CACHE, message = "Clearing the cache..." },
		new StatusMessage { status = AssetDownloadStatus.Status.DOWNLOAD_ITERATION_RETRY_WAIT, message = "Connection lost, retrying shortly..." },
		new StatusMessage { status = AssetDownloadStatus.Status.SPACE_NEEDED_ERROR, message = "Not enough free space on the device to download the game data." },
	};

	public string GetMessage(AssetDownloadStatus status)
	{
		// A null status reads as the plain download message rather than an error.
		if (status == null)
		{
			return defaultAssetBundleMessage;
		}
		if (statusMessages != null)
		{
			foreach (var statusMessage in statusMessages)
			{
				// Entries with an empty message are skipped, so blanking a text in the asset makes
				// that status use the fallback below.
				if (statusMessage != null && statusMessage.status == status.status && !string.IsNullOrEmpty(statusMessage.message))
				{
					return statusMessage.message;
				}
			}
		}
		// The fallback relies on the enum's numeric order: every status at or after
		// META_HASH_DOWNLOAD_ERROR counts as an error. Reordering the enum changes which statuses
		// get the error text.
		return status.status >= AssetDownloadStatus.Status.META_HASH_DOWNLOAD_ERROR ? defaultErrorMessage : defaultAssetBundleMessage;
	}
}
