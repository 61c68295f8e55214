/*
 * Enumerable name-to-shader store; shaders are added or loaded from a path, with optional explicit
 * names.
 */
using System.Collections;
using System.Collections.Generic;

namespace Akytos;

public interface IShaderLibrary : IEnumerable<KeyValuePair<string, IShader>>
{
    void Add(IShader shader);
    void Add(string name, IShader shader);
    
    IShader Load(string path);
    IShader Load(string name, string path);
    
    IShader Get(string name);
}
