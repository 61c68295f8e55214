/*
 * Shader handle: bind, unbind, and set named matrix and int-array values.
 */
using System.Numerics;

namespace Akytos;

public interface IShader
{
    string Name { get; }

    void Bind();
    void Unbind();
    void SetMat4(string name, Matrix4x4 value);
    void SetIntArray(string name, int[] value);
}
