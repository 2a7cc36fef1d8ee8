/*
 * Sets two float shader properties, _Mode and _Opacity, on materials; each array overload runs the
 * single-material version on every element. Making a material opaque also restores full opacity,
 * but making it transparent leaves opacity as it was. A fade therefore calls MakeTransparent and
 * then SetOpacity.
 */
using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// Switches materials between the opaque and the transparent render mode of the game's
    /// shaders, and sets the opacity of a transparent one (0 to 1).
    /// </summary>
    public static class TransparencyManager
    {
        private const string ModeProperty = "_Mode";
        private const string OpacityProperty = "_Opacity";
        private const float OpaqueMode = 0f;
        private const float TransparentMode = 3f;

        public static void MakeOpaque(Material material)
        {
            if (material == null)
            {
                return;
            }

            material.SetFloat(ModeProperty, OpaqueMode);
            // Resets opacity to 1, so a material faded earlier shows fully once it is opaque
            // again.
            material.SetFloat(OpacityProperty, 1f);
        }

        public static void MakeTransparent(Material material)
        {
            if (material != null)
            {
                // Only the mode changes here; a material left at a low _Opacity stays faded.
                material.SetFloat(ModeProperty, TransparentMode);
            }
        }

        public static void SetOpacity(Material material, float opacity)
        {
            if (material != null)
            {
                // Clamp01 keeps the value in range: 1.4 is written as 1, and -0.2 as 0.
                material.SetFloat(OpacityProperty, Mathf.Clamp01(opacity));
            }
        }

        /// <summary>
        /// Null entries are skipped by the single-material overload, but the array itself must not
        /// be null, since foreach over a null array throws.
        /// </summary>
        public static void MakeOpaque(Material[] materials)
        {
            foreach (Material material in materials)
            {
                MakeOpaque(material);
            }
        }

        public static void MakeTransparent(Material[] materials)
        {
            foreach (Material material in materials)
            {
                MakeTransparent(material);
            }
        }

        public static void SetOpacity(Material[] materials, float opacity)
        {
            foreach (Material material in materials)
            {
                SetOpacity(material, opacity);
            }
        }
    }
}
