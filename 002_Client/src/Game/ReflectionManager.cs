using UnityEngine;
using UnityEngine.Rendering;

namespace Client.Game
{
	public class ReflectionManager
	{
		private readonly RenderTexture reflectionTexture;
		private readonly Shader reflectionShader;
		private readonly CommandBuffer cb;
		private readonly Texture sky;
		
		public Renderer renderer;
		
		private Material[] materials;
		
		internal ReflectionManager()
		{
			reflectionShader = Shader.Find("Custom/UnlitReflected");
			// The texture is half the screen size in each dimension with a 16-bit depth buffer, so
			// 1920x1080 gives 960x540.
			reflectionTexture = new RenderTexture(Screen.width / 2, Screen.height / 2, 16);
			sky = Resources.Load<Texture>("Textures/sky");
			
			cb = new CommandBuffer();
			// The buffer is attached once here and replayed every frame after opaque geometry.
			// SetReflectableObject replaces the commands in it.
			Camera.main.AddCommandBuffer(CameraEvent.AfterForwardOpaque, cb);
		}

		internal void SetReflectableObject(Renderer renderer)
		{
			var currentMaterials = renderer.materials;
			materials = new Material[currentMaterials.Length];

			for (int i = 0; i < currentMaterials.Length; i++)
			{
				materials[i] = new Material(currentMaterials[i])
				{
					shader = reflectionShader
				};
			}

			this.renderer = renderer;
		
			// Each call clears the commands from earlier calls and then records a full set of
			// commands into the same buffer.
			cb.Clear();
			cb.SetRenderTarget(reflectionTexture);
			cb.ClearRenderTarget(true, true, Color.blue);
			cb.Blit(sky, reflectionTexture);

			// Submesh i is drawn with its own copied material, so the copies must keep the same
			// order as renderer.materials.
			for (int i = 0; i < currentMaterials.Length; i++)
				cb.DrawRenderer(this.renderer, materials[i], i);
			
			cb.SetGlobalTexture("_ReflectionTex", reflectionTexture);
		}
	}
}
