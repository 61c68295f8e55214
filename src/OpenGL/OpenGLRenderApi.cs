/*
 * Thin OpenGL layer for the renderer: Init turns on alpha blending and a less-or-equal depth test,
 * and the other methods clear, size the viewport and draw indexed triangles.
 */
using Silk.NET.GLFW;
using Silk.NET.OpenGL;

namespace Akytos.OpenGL
{
    internal class OpenGLRenderApi : IRenderApi
    {
        /// <summary>
        /// Loaded through GLFW at construction, so a context has to be current then.
        /// </summary>
        private readonly GL gl;

        public void Clear()
        {
            this.gl.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
        }

        public void SetViewport(int x, int y, int width, int height)
        {
            this.gl.Viewport(x, y, (uint) width, (uint) height);
        }

        /// <summary>
        /// Draws from whatever vertex array is bound, using 32-bit indices from offset 0; an
        /// indexCount of 0 means the whole index buffer. The 2D texture binding is cleared
        /// afterwards.
        /// </summary>
        public unsafe void DrawIndexed(VertexArray vertexArray, int indexCount = 0)
        {
            var count = indexCount == 0 ? vertexArray.IndexBuffer.Count : indexCount;

            this.gl.DrawElements(GLEnum.Triangles, (uint) count, GLEnum.UnsignedInt, (void*) 0);
            this.gl.BindTexture(TextureTarget.Texture2D, 0);
        }

        public void SetClearColor(Color color)
        {
            this.gl.ClearColor(color.R, color.G, color.B, color.A);
        }

        public void Init()
        {
            this.gl.Enable(EnableCap.Blend);
            this.gl.BlendFunc(GLEnum.SrcAlpha, GLEnum.OneMinusSrcAlpha);
            this.gl.Enable(EnableCap.DepthTest);
            this.gl.DepthFunc(GLEnum.Lequal);
        }

        public OpenGLRenderApi()
        {
            this.gl = GL.GetApi(Glfw.GetApi().GetProcAddress);
        }
    }
}
