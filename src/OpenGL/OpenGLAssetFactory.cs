/*
 * Maps each render resource request to its OpenGL class, passing the arguments through unchanged.
 * The vertex and index buffers create their GL objects while they are constructed, so those calls
 * need a window's GL context to be current on the calling thread.
 */
namespace Akytos.OpenGL
{
    public class OpenGLAssetFactory : IAssetFactory
    {
        /// <summary>
        /// This size-only overload reserves an empty buffer that is filled later through SetData,
        /// while the array overload uploads the vertices once.
        /// </summary>
        public VertexBuffer CreateVertexBuffer(int size, BufferLayout layout)
        {
            return new OpenGLVertexBuffer(size, layout);
        }

        public VertexBuffer CreateVertexBuffer(float[] vertices, int size, BufferLayout layout)
        {
            return new OpenGLVertexBuffer(vertices, size, layout);
        }

        public IndexBuffer CreateIndexBuffer(uint[] indices, int count)
        {
            return new OpenGLIndexBuffer(indices, count);
        }

        public FrameBuffer CreateFrameBuffer(FrameBufferSpecification specification)
        {
            return new OpenGLFrameBuffer(specification);
        }

        public VertexArray CreateVertexArray()
        {
            return new OpenGLVertexArray();
        }

        public Texture2D CreateTexture2D(string path)
        {
            return new OpenGLTexture2D(path);
        }

        public Texture2D CreateTexture2D(string name, int width, int height)
        {
            return new OpenGLTexture2D(name, width, height);
        }

        public IShader CreateShader(string path)
        {
            return new OpenGLShader(path);
        }
    }
}
