/*
 * Stores shaders by name in a dictionary. Load creates a shader from a file through the asset
 * factory, registers it under the shader's own Name or a given name, and returns it.
 */
using System.Collections;
using System.Collections.Generic;

namespace Akytos;

public class ShaderLibrary : IShaderLibrary {
   private readonly IAssetFactory assetFactory;
   private readonly Dictionary<string, IShader> shaders;

   public ShaderLibrary(IAssetFactory assetFactory) {
      this.assetFactory = assetFactory;
      this.shaders = new Dictionary<string, IShader>();
   }

   public IEnumerator<KeyValuePair<string, IShader>> GetEnumerator() {
      return this.shaders.GetEnumerator();
   }

   IEnumerator IEnumerable.GetEnumerator() {
      return this.shaders.GetEnumerator();
   }

   public void Add(IShader shader) {
      // Dictionary.Add throws ArgumentException when the name is already present, so each name can
      // be registered only once.
      this.shaders.Add(shader.Name, shader);
   }

   public void Add(string name, IShader shader) {
      this.shaders.Add(name, shader);
   }

   public IShader Load(string path) {
      IShader shader = this.assetFactory.CreateShader(path);
      this.Add(shader);
      return shader;
   }

   public IShader Load(string name, string path) {
      IShader shader = this.assetFactory.CreateShader(path);
      this.Add(name, shader);
      return shader;
   }

   public IShader Get(string name) {
      // An unknown name throws KeyNotFoundException from the dictionary indexer.
      return this.shaders[name];
   }
}
