/*
 * Applies a full-screen pass to the attached camera. The frame is downsampled and blurred a
 * configurable number of times, then combined with the original by pass 0 of the
 * Hidden/PostEffects shader using the vignette, tone and blur settings.
 */
using UnityEngine;

public class PostEffects : MonoBehaviour
{
    [Range(0f, 4f)]
    public float vignette = 0.25f;
    [Range(0f, 1f)]
    public float vignetteAttenuation = 0.25f;
    [Range(0f, 1f)]
    public float vignetteBlur = 0.25f;
    [Range(0f, 1f)]
    public float blurDepth = 1f;
    [Range(0f, 1f)]
    public float tone = 0.25f;
    [Range(0f, 3f)]
    public float toneBrightness = 2f;

    [Range(1, 8)]
    public int blurIterationCount;

    public Texture toneMap;

    private Material postEffectMaterial = null;

    void Start()
    {
        postEffectMaterial = new Material(Shader.Find("Hidden/PostEffects"));
        postEffectMaterial.SetTexture("_ToneTex", toneMap);

        Camera camera = GetComponent<Camera>();
        camera.depthTextureMode = DepthTextureMode.None;           // For fast blur (DepthTextureMode.None) or with depth blur (DepthTextureMode.Depth)
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        postEffectMaterial.SetTexture("_ToneTex", toneMap);

        // On a 1920x1080 source, pass 1 writes to a 960x1080 target and pass 2 then writes to
        // 960x540.
        RenderTexture half0 = RenderTexture.GetTemporary(source.width / 2, source.height, 0, source.format);
        Graphics.Blit(source, half0, postEffectMaterial, 1);

        RenderTexture quarter0 = RenderTexture.GetTemporary(source.width / 2, source.height / 2, 0, source.format);
        Graphics.Blit(half0, quarter0, postEffectMaterial, 2);
        RenderTexture.ReleaseTemporary(half0);

        half0 = RenderTexture.GetTemporary(source.width / 2, source.height / 2, 0, source.format);
        // Each iteration ping-pongs passes 3 and 4, so the result ends back in quarter0. A count
        // of 1 runs no extra iterations, and 3 runs two. DiscardContents skips preserving the old
        // target contents.
        for (int i = 0; i < blurIterationCount - 1; i++)
        {
            half0.DiscardContents();
            Graphics.Blit(quarter0, half0, postEffectMaterial, 3);

            quarter0.DiscardContents();
            Graphics.Blit(half0, quarter0, postEffectMaterial, 4);
        }
        RenderTexture.ReleaseTemporary(half0);

        // blurDepth is squared, so 0.5 is sent as 0.25.
        postEffectMaterial.SetVector("_Parameters", new Vector4(vignette, blurDepth * blurDepth, tone, toneBrightness));
        postEffectMaterial.SetVector("_Vignette", new Vector4(vignetteBlur, vignetteAttenuation, vignette));
        postEffectMaterial.SetTexture("_Blur", quarter0);

        Graphics.Blit(source, destination, postEffectMaterial, 0);
        // quarter0 is released only after the final blit, which reads it through _Blur.
        RenderTexture.ReleaseTemporary(quarter0);
    }
}
