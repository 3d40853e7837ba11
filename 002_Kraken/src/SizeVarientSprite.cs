/*
 * Holds up to three size variants of one sprite and returns the requested size, falling back to
 * another assigned size when that slot is empty. Implicit conversions to and from a plain Sprite
 * let it stand in for a single sprite. A display name is derived from the large variant.
 */
using UnityEngine;

[System.Serializable]
public class SizeVarientSprite
{
    public enum Size
    {
        SMALL,
        MEDIUM,
        LARGE,
        NONE = 9999,
    }

    public Sprite smallSprite;
    public Sprite mediumSprite;
    public Sprite largeSprite;

    [System.NonSerialized]
    private string _name;
    /// <summary>
    /// Cached on first read and not serialized. The text after the last underscore is stripped, so
    /// "Icon_Large" gives "Icon", while "_Icon" stays whole because an underscore at index 0 is not
    /// stripped. With no sprites it is "Unknown".
    /// </summary>
    public string name
    {
        get
        {
            if (_name == null)
            {
                var ss = this.Sprite(Size.LARGE);
                if (ss != null)
                {
                    var lastIndexOf_ = ss.name.LastIndexOf("_");
                    _name = lastIndexOf_ > 0 ? ss.name.Substring(0, lastIndexOf_) : ss.name;
                }
                else
                    _name = "Unknown";
            }
            return _name;
        }
        private set {}
    }

    /// <summary>
    /// Search orders: the requested size first, then the rest; medium tries large before small.
    /// </summary>
    private static readonly Size[] SMALL_ROTATION = new Size[] { Size.SMALL, Size.MEDIUM, Size.LARGE };
    private static readonly Size[] MEDIUM_ROTATION = new Size[] { Size.MEDIUM, Size.LARGE, Size.SMALL};
    private static readonly Size[] LARGE_ROTATION = new Size[] { Size.LARGE, Size.MEDIUM, Size.SMALL };

    public static readonly string ASSET_SMALL = "Small";
    public static readonly string ASSET_LARGE = "Large";

    /// <summary>
    /// NONE and any other value return null. For the three sizes, null means all slots are empty,
    /// because each rotation covers all three.
    /// </summary>
    public Sprite Sprite(Size size)
    {
        switch (size)
        {
            case Size.SMALL:
                return GetSpriteFromRotation(SMALL_ROTATION);
            case Size.MEDIUM:
                return GetSpriteFromRotation(MEDIUM_ROTATION);
            case Size.LARGE:
                return GetSpriteFromRotation(LARGE_ROTATION);
        }

        return null;
    }

    private Sprite GetSpriteFromRotation(Size[] rotation)
    {
        for (int index = 0; index < rotation.Length; ++index)
        {
            switch (rotation[index])
            {
                case Size.SMALL:
                    if (smallSprite != null)
                    {
                        return smallSprite;
                    }
                    break;
                case Size.MEDIUM:
                    if (mediumSprite != null)
                    {
                        return mediumSprite;
                    }
                    break;
                case Size.LARGE:
                    if (largeSprite != null)
                    {
                        return largeSprite;
                    }
                    break;
            }
        }

        return null;
    }

    /// <summary>
    /// Medium and large share the "Large" asset variant, and NONE returns null.
    /// </summary>
    public static string GetAssetSizeVariant(Size size)
    {
        switch (size)
        {
            case Size.SMALL:
                return ASSET_SMALL;
            case Size.MEDIUM:
            case Size.LARGE:
                return ASSET_LARGE;
        }

        return null;
    }

    public static implicit operator Sprite(SizeVarientSprite svs)
    {
        // Uses the small rotation, so a SizeVarientSprite holding only a large sprite still
        // converts to that sprite.
        return svs.Sprite(Size.SMALL);
    }

    /// <summary>
    /// The sprite goes in the large slot, so every requested size falls back to it.
    /// </summary>
    public static implicit operator SizeVarientSprite(Sprite sprite)
    {
        var svs = new SizeVarientSprite();
        svs.largeSprite = sprite;
        return svs;
    }
}
