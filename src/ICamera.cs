/*
 * Exposes a camera's position and its combined view-projection matrix.
 */
using System.Numerics;
using Akytos.OpenGL;

namespace Akytos;

public interface ICamera
{
    Vector3 Position { get; }
    Matrix4x4 ViewProjectionMatrix { get; }
}
