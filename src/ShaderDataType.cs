/*
 * Shader data types kept in a byte; None is 0, the default.
 */
namespace Akytos;

public enum ShaderDataType : byte
{
    None = 0,
    Float,
    Float2,
    Float3,
    Float4,
    Mat3,
    Mat4,
    Int,
    Int2,
    Int3,
    Int4,
    Bool
}
