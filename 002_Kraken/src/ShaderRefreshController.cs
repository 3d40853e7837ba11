/*
 * On Start, calls the RefreshShader extension on each assigned material.
 */
using UnityEngine;
using JALMELIO.Extension;

public class ShaderRefreshController : MonoBehaviour
{
    public Material[] materials;

    private void Start()
    {
        foreach (var material in materials)
        {
            material.RefreshShader();
        }
    }
}
