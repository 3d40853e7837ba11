using TMPro;
using UnityEngine;

/// <summary>
/// The overlay of a realm site: an image layer (shield) and a text layer (name, level, owner) that
/// RealmController lays over the site on the shared image and label canvases. Setting Site fills
/// them; going back to the pool takes the layers home again.
/// </summary>
public class SiteCanvasController : PoolableObject
{
	public GameObject imageLayer;
	public GameObject textLayer;

	[Header("Image layer")]
	public GameObject shieldIcon;

	[Header("Text layer")]
	public TextMeshProUGUI nameText;
	public TextMeshProUGUI levelText;
	public TextMeshProUGUI ownerText;

	private Site site;

	public Site Site
	{
		get { return site; }
		set
		{
			site = value;
			Refresh();
		}
	}

	private void Refresh()
	{
		bool shown = site != null;
		if (imageLayer != null)
		{
			imageLayer.SetActive(shown);
		}
		if (textLayer != null)
		{
			textLayer.SetActive(shown);
		}
		if (!shown)
		{
			return;
		}
		if (shieldIcon != null)
		{
			shieldIcon.SetActive(site.isShielded);
		}
		if (nameText != null)
		{
			nameText.text = site.name ?? string.Empty;
		}
		if (levelText != null)
		{
			levelText.text = site.level.HasValue ? site.level.Value.ToString() : string.Empty;
		}
		if (ownerText != null)
		{
			ownerText.text = string.IsNullOrEmpty(site.ownerUsername) ? string.Empty
				: (string.IsNullOrEmpty(site.ownerGroupName) ? site.ownerUsername : string.Format("[{0}] {1}", site.ownerGroupName, site.ownerUsername));
		}
	}

	/// <summary>
	/// The layers come back under this object before it returns to its pool.
	/// </summary>
	public override bool Destroy()
	{
		site = null;
		if (imageLayer != null)
		{
			imageLayer.transform.SetParent(transform, false);
			imageLayer.SetActive(false);
		}
		if (textLayer != null)
		{
			textLayer.transform.SetParent(transform, false);
			textLayer.SetActive(false);
		}
		return base.Destroy();
	}
}
