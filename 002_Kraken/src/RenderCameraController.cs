using UnityEngine;

/// <summary>
/// A camera that renders a backdrop into a texture shared by the screens that show it
/// (RenderedBackgroundController); it renders only when asked.
/// </summary>
public class RenderCameraController : SingletonBehaviour<RenderCameraController>
{
	public Camera renderCamera;
	public int textureWidth = 512;
	public int textureHeight = 512;

	private RenderTexture renderTexture;

	public RenderTexture texture
	{
		get
		{
			if (renderTexture == null)
			{
				renderTexture = new RenderTexture(textureWidth, textureHeight, 16);
				renderTexture.Create();
				if (renderCamera != null)
				{
					renderCamera.targetTexture = renderTexture;
				}
			}
			return renderTexture;
		}
	}

	private void Awake()
	{
		_instance = this;
		if (renderCamera == null)
		{
			renderCamera = GetComponent<Camera>();
		}
		if (renderCamera != null)
		{
			// Rendering happens on request only.
			renderCamera.enabled = false;
		}
	}

	/// <summary>
	/// Draws the backdrop into the texture once.
	/// </summary>
	public void RefreshRender()
	{
		if (renderCamera == null)
		{
			return;
		}
		renderCamera.targetTexture = texture;
		renderCamera.Render();
	}
}
