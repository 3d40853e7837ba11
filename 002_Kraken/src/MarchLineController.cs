/*
 * Draws a march route as a scrolling textured strip from source to destination, trimmed at both
 * ends, plus an optional pulsing target marker. RenderMarch picks the colour from ownership and
 * sets scroll speed from march speed, then RenderPath stretches and rotates the strip while
 * RenderTarget places the marker. Hide fades the line and destroys it when the fade ends.
 * ReturnToPool kills the fade through the returningToPool flag so that kill does not destroy the
 * object a second time.
 */
using JALMELIO.Extension;
using DG.Tweening;
using UnityEngine;

public class MarchLineController : BasePoolableObject
{
    /// <summary>
    /// Strip thickness, also the length of one texture repeat along the path.
    /// </summary>
    public float width = 0.3f;
    /// <summary>
    /// Fraction of TILE_SIZE trimmed from each end of the path.
    /// </summary>
    public float padding = 0.3f;

    public bool      animated = true;
    public float     speed    = 1.0f;
    public Color     gatherColor;
    public Color     playerColor;
    public Color     allyColor;
    public Color     enemyColor;
    
    [HideInInspector]
    public Vector2  destinationPosition;
    [HideInInspector]
    public bool speedBoost;
    /// <summary>
    /// Set as march speed over March.DEFAULT_MARCH_SPEED, so a march at twice the default speed
    /// scrolls twice as fast.
    /// </summary>
    private float speedMultiplier = 1f;
    
    public Renderer lineRenderer;
    public Transform lineTransform;
    private Material lineMaterial;
    
    public Renderer targetRenderer;
    public Transform targetTransform;
    private Material targetMaterial;

    public Transform groupTransform;
    
    private bool hiding;
    private bool returningToPool;
    
    private void Awake()
    {
        lineRenderer.sortingOrder = RealmHelper.GetIndicatorSortingOrder();
        targetRenderer.sortingOrder = RealmHelper.GetIndicatorSortingOrder();
        // Reading .material gives each line its own material instance, so colour, fade and offset
        // changes don't spread to other lines.
        lineMaterial = lineRenderer.material;
        targetMaterial = targetRenderer.material;
    }
    
    void Update()
    {
        if(animated && lineRenderer.enabled && !hiding)
        {
            float delta = Time.deltaTime;
            // Moves the texture backwards by speed times speedMultiplier per second, so the
            // pattern appears to travel toward the destination.
            lineMaterial.mainTextureOffset += new Vector2(-delta * speed * speedMultiplier, 0);
        }
        
        if(animated && targetRenderer.enabled && !hiding)
        {
            // Pulses the marker between scales 2.9 and 3.1 with a 2-second period.
            float targetScale = 3 + Mathf.Sin(Mathf.PI * Time.time) * 0.1f;
            targetTransform.localScale = new Vector3(targetScale, targetScale, 1);
        }
    }

    public override void Setup()
    {
        base.Setup();
        this.groupTransform.SetToIndentity();
        this.lineRenderer.enabled = true;
        this.targetRenderer.enabled = false;
        this.hiding = false;
    }

    protected override bool ReturnToPool()
    {
        // The flag stays set while DOKill runs, so the OnKill callback from Hide sees it and skips
        // Destroy.
        returningToPool = true;
        lineMaterial.DOKill();
        lineRenderer.enabled = false;
        targetRenderer.enabled = false;
        destinationPosition = Vector2.zero;
        speedBoost = false;
        returningToPool = false;
        return base.ReturnToPool();
    }
    
    /// <summary>
    /// Reparents and activates only when the container changes; every call recomputes colour,
    /// speed, path and target.
    /// </summary>
    public void RenderMarch(March march, Transform container, bool faded, bool showTarget)
    {
        if(this.groupTransform.parent != container)
        {
            this.gameObject.SetActive(true);
            this.groupTransform.SetParent(container, false);
        }
        
        Vector3 marchSource = march.SourcePosition;
        Vector3 marchDestination = march.DestinationPosition;
        Vector3 dirNorm = Vector3.Normalize(marchDestination-marchSource);

        // Example: with padding 0.3 the path starts and ends 0.3 tiles inside each endpoint.
        float start = RealmLayoutTileController.TILE_SIZE*padding;

        Color color = Color.white;
        bool owned = march.ownerUserId != null && march.ownerUserId == UserStore.Instance.gameUser.userId;
        bool group = Singleton<GroupStore>.Instance.groupId != null && march.ownerGroupId != null && Singleton<GroupStore>.Instance.groupId == march.ownerGroupId;

        if(owned)
        {
            color = (march.marchType == MarchType.USER_GATHERING ? gatherColor : playerColor);
        }
        else if(group)
        {
            color = allyColor;
        }
        else
        {
            color = enemyColor;
        }

        speedMultiplier = (march.speed/March.DEFAULT_MARCH_SPEED);
        RenderPath(marchSource + dirNorm*start, marchDestination - dirNorm*start, color, faded);
        
        if (showTarget)
        {
            Color marchColor = color;
            marchColor.a = 0.9f;

            // The marker marks the source on outbound legs and the destination on returning ones,
            // at 90% opacity.
            RenderTarget(march.returning ? marchDestination : marchSource, marchColor);
            // The marker stays hidden while fading out or returning to pool.
            if(!hiding && !returningToPool)
            {
                this.targetRenderer.enabled = true;
            }
        } 
        else 
        {
            this.targetRenderer.enabled = false;
        }
    }

    void RenderPath(Vector3 start, Vector3 end, Color color, bool faded)
    {
        if (faded)
        {
            // A faded line uses full colour alpha and lets the shader's _Fade handle the look.
            color.a = 1f;
            lineMaterial.SetFloat("_Fade", 1f);
        }
        else
        {
            lineMaterial.SetFloat("_Fade", 0f);
        }
        // Kills any running Hide fade first, or it would keep overwriting the colour set next.
        lineMaterial.DOKill();
        lineMaterial.color = color;

        float distance = Vector3.Distance(start, end);
        // Tiles the texture once per strip width: a 3-unit path at width 0.3 repeats it 10 times.
        float textureWidthScale = distance / width;
        lineMaterial.mainTextureScale = new Vector2(textureWidthScale, 1);

        Vector3 dir = end-start;
        Vector3 position = Vector3.Lerp(start, end, 0.5f);
        // Pushes the strip to z -0.1 so it draws in front of the map plane.
        position.z = -0.1f;

        lineTransform.localPosition = position;
        lineTransform.localScale = new Vector3(distance, width, 1);

        // Turns the x-stretched quad to lie along the path direction.
        float angle = Mathf.Atan2(dir.y, dir.x)*Mathf.Rad2Deg;
        lineTransform.localRotation = Quaternion.Euler(0,0,angle);
    }

    void RenderTarget(Vector3 location, Color color)
    {
        Vector3 position = location;
        // Raises the marker 0.85 above the tile point and places it at the strip's depth.
        position.y += 0.85f;
        position.z = -0.1f;
        targetTransform.localPosition = position;
        targetMaterial.color = color;
    }

    /// <summary>
    /// Fades the line out over one second; DOTween runs OnKill when the tween ends or is killed,
    /// and that destroys the line unless it is already returning to its pool.
    /// </summary>
    public void Hide()
    {
        if(!hiding)
        {
            lineMaterial.DOFade(0, 1).OnKill(() => {
                if(!returningToPool)
                {
                    this.Destroy();
                }
            });
            targetRenderer.enabled = false;
            hiding = true;
        }
    }
}
