/*
 * Replaces material shaders by name, using pairs set up in a ScriptableObject asset. OnEnable
 * rebuilds a lookup from each original shader's name to its swap shader. Later pairs with the same
 * name overwrite earlier ones.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShaderSwapMap : ScriptableObject
{
	private Dictionary<string, Shader> internalShaderSwapMap = new Dictionary<string, Shader>();
	[System.Serializable]
	public class ShaderPair
	{
		public Shader originalShader;
		public Shader swapShader;
	}
	public ShaderPair[] swapPairs;

	void OnEnable()
	{
		this.internalShaderSwapMap.Clear();
		for (var i = 0; i < swapPairs.Length; i++)
		{
			var pair = swapPairs[i];
			this.internalShaderSwapMap[pair.originalShader.name] = pair.swapShader;
		}
	}

	public void SwapMaterialShaders(Material[] materials)
	{
		for (var i = 0; i < materials.Length; i++)
		{
			var mat = materials[i];
			SwapMaterialShader(mat);
		}
	}

	/// <summary>
	/// A material whose shader name has no entry is left as it is. A match changes the shader on
	/// the given Material object itself.
	/// </summary>
	public void SwapMaterialShader(Material material)
	{
		Shader swapShader;
		if (this.internalShaderSwapMap.TryGetValue(material.shader.name, out swapShader))
		{
			material.shader = swapShader;
		}
	}
}
