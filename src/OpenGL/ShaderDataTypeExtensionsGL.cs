/*
 * Translates the engine's shader data types into the GL component type for GL calls that take one.
 * Every float scalar, vector and matrix becomes Float, the int types become Int, and Bool becomes
 * Bool. Component counts are not carried, so Float3 and Mat4 both give the same value.
 */
using Silk.NET.GLFW;
using Silk.NET.OpenGL;

namespace Akytos.OpenGL
{
    internal static class ShaderDataTypeExtensionsGL
    {
        public static GLEnum ToGLType(this ShaderDataType type)
        {
            switch (type)
            {
                case ShaderDataType.Float:
                    return GLEnum.Float;
                case ShaderDataType.Float2:
                    return GLEnum.Float;
                case ShaderDataType.Float3:
                    return GLEnum.Float;
                case ShaderDataType.Float4:
                    return GLEnum.Float;
                case ShaderDataType.Mat3:
                    return GLEnum.Float;
                case ShaderDataType.Mat4:
                    return GLEnum.Float;
                case ShaderDataType.Int:
                    return GLEnum.Int;
                case ShaderDataType.Int2:
                    return GLEnum.Int;
                case ShaderDataType.Int3:
                    return GLEnum.Int;
                case ShaderDataType.Int4:
                    return GLEnum.Int;
                case ShaderDataType.Bool:
                    return GLEnum.Bool;
                // Any other value returns 0, which matches none of the types listed above.
                default:
                    return 0;
            }
        }
    }
}
