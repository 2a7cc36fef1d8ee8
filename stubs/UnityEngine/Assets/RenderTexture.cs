// Stand-in for UnityEngine.RenderTexture (Unity engine): a render target. Nothing renders here; it keeps
// its size, depth and format. GetTemporary hands out pooled textures that ReleaseTemporary takes back.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> temporaryPool = new List<RenderTexture>();

        public RenderTexture(int width, int height, int depth)
            : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            for (int i = 0; i < temporaryPool.Count; i++)
            {
                RenderTexture t = temporaryPool[i];
                if (t.width == width && t.height == height && t.depth == depthBuffer && t.format == format)
                {
                    temporaryPool.RemoveAt(i);
                    return t;
                }
            }
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            // A released texture stays in this pool until GetTemporary hands it out again, whereas
            // Unity also destroys temporary textures that stay unused for a few frames.
            if (temp != null && !temporaryPool.Contains(temp))
                temporaryPool.Add(temp);
        }

        public void DiscardContents() { }
    }
}
