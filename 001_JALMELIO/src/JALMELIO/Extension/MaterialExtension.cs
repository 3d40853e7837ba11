using UnityEngine;

namespace JALMELIO.Extension
{
    public static class MaterialExtension
    {
        /// <summary>
        /// Looks the material's shader up again by name and reassigns it, so a material loaded from
        /// an asset bundle uses the shader of the running player. A shader that cannot be found is
        /// left as it is.
        /// </summary>
        public static void RefreshShader(this Material material)
        {
            if (material == null || material.shader == null)
            {
                return;
            }
            Shader shader = Shader.Find(material.shader.name);
            if (shader != null)
            {
                material.shader = shader;
            }
        }
    }
}
