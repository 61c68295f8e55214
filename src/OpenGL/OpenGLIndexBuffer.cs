using Silk.NET.GLFW;
using Silk.NET.OpenGL;

namespace Akytos.OpenGL
{
    internal class OpenGLIndexBuffer : IndexBuffer
    {
        private readonly uint rendererID;
        
        /// <summary>
        /// Byte size is count times 4, so 6 indices take 24 bytes. indices must be non-empty and
        /// hold at least count entries.
        /// </summary>
        public unsafe OpenGLIndexBuffer(uint[] indices, int count)
        {
            Count = count;
            var gl = GL.GetApi(Glfw.GetApi().GetProcAddress);
            rendererID = gl.GenBuffer();
            gl.BindBuffer(BufferTargetARB.ElementArrayBuffer, rendererID);
            fixed (uint* indicesArray = &indices[0])
            {
                gl.BufferData(BufferTargetARB.ElementArrayBuffer, (uint)(count * sizeof(uint)), indicesArray, BufferUsageARB.StaticDraw);
            }
        }

        unsafe ~OpenGLIndexBuffer()
        {
            // GL objects can be deleted only on a thread whose context is current, which the
            // finalizer thread never is; the context frees them when it is destroyed.
            if (Glfw.GetApi().GetCurrentContext() == null) return;
            var gl = GL.GetApi(Glfw.GetApi().GetProcAddress);
            gl.DeleteBuffer(rendererID);
        }

        public override void Bind()
        {
            var gl = GL.GetApi(Glfw.GetApi().GetProcAddress);
            gl.BindBuffer(BufferTargetARB.ElementArrayBuffer, rendererID);
        }

        public override void Unbind()
        {
            var gl = GL.GetApi(Glfw.GetApi().GetProcAddress);
            gl.BindBuffer(BufferTargetARB.ElementArrayBuffer, 0);
        }
    }
}
