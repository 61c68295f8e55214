/*
 * One factory builds the rendering resources, so callers ask it for buffers, vertex arrays,
 * textures and shaders.
 */
using Akytos.OpenGL;

namespace Akytos;

public interface IAssetFactory
{
    VertexBuffer CreateVertexBuffer(int size, BufferLayout layout);
    VertexBuffer CreateVertexBuffer(float[] vertices, int size, BufferLayout layout);
    IndexBuffer CreateIndexBuffer(uint[] indices, int count);
    FrameBuffer CreateFrameBuffer(FrameBufferSpecification specification);
    VertexArray CreateVertexArray();
    Texture2D CreateTexture2D(string path);
    /// <summary>
    /// Makes a texture from a name and dimensions, without loading a file.
    /// </summary>
    Texture2D CreateTexture2D(string name, int width, int height);
    IShader CreateShader(string path);
}
