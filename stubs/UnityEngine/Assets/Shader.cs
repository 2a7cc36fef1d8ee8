// Stand-in for UnityEngine.Shader (Unity engine): a named shader. Find hands out one shader object per
// name (shaders are part of the build, not loaded assets). The global shader values that code sets are
// kept by name.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        internal static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

        public static Shader Find(string name)
        {
            if (name == null) return null;
            Shader shader;
            if (!shaders.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader { name = name };
                shaders[name] = shader;
            }
            return shader;
        }

        public static void SetGlobalFloat(string name, float value) => globals[name] = value;
        public static void SetGlobalVector(string name, Vector4 value) => globals[name] = value;
        public static void SetGlobalColor(string name, Color value) => globals[name] = value;
        public static void SetGlobalTexture(string name, Texture value) => globals[name] = value;

    }
}
