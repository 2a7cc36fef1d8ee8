// Stand-in for UnityEngine.Material (Unity engine): a shader with its property values. The values set on
// it are kept by name; a copy made from another material takes its shader and values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            if (shader == null)
                throw new ArgumentNullException(nameof(shader), "Creating a material requires a shader.");
            this.shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            shader = source.shader;
            name = source.name;
            foreach (var pair in source.properties)
                properties[pair.Key] = pair.Value;
        }

        public Shader shader { get; set; }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetVector(string name, Vector4 value) => properties[name] = value;
        public void SetTexture(string name, Texture value) => properties[name] = value;

        public Texture GetTexture(string name) => properties.TryGetValue(name, out var v) ? v as Texture : null;
    }
}
