/*
 * Owns one GL array buffer of vertex data and passes the layout to the base class. One constructor
 * uploads a float array once for static drawing, and the other only reserves storage for repeated
 * SetData uploads. Each method fetches the GL API and binds the buffer itself, so every call needs
 * the window's GL context to be current on the calling thread.
 */
using Silk.NET.Core.Contexts;
using Silk.NET.GLFW;
using Silk.NET.OpenGL;

namespace Akytos.OpenGL
{
    internal class OpenGLVertexBuffer : VertexBuffer
    {
        private readonly uint rendererID;

        public unsafe OpenGLVertexBuffer(float[] vertices, int size, BufferLayout layout) : base(layout)
        {
            var gl = GL.GetApi(Glfw.GetApi().GetProcAddress);
            rendererID = gl.GenBuffer();
            gl.BindBuffer(BufferTargetARB.ArrayBuffer, rendererID);
            // fixed pins the array while GL reads it; an empty array throws
            // IndexOutOfRangeException at vertices[0].
            fixed (float* v = &vertices[0])
            {
                // size is in bytes, not floats: three vertices of three floats each need 3 * 3 * 4
                // = 36.
                gl.BufferData(BufferTargetARB.ArrayBuffer, (uint)size, v, BufferUsageARB.StaticDraw);
            }
        }

        public unsafe OpenGLVertexBuffer(int size, BufferLayout layout) : base(layout)
        {
            var gl = GL.GetApi(Glfw.GetApi().GetProcAddress);
            rendererID = gl.GenBuffer();
            gl.BindBuffer(BufferTargetARB.ArrayBuffer, rendererID);
            // Null data allocates size bytes with undefined contents, and DynamicDraw marks the
            // buffer as one that is rewritten often.
            gl.BufferData(BufferTargetARB.ArrayBuffer, (uint)size, null, BufferUsageARB.DynamicDraw);
        }

        unsafe ~OpenGLVertexBuffer()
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
            gl.BindBuffer(BufferTargetARB.ArrayBuffer, rendererID);
        }

        public override void Unbind()
        {
            var gl = GL.GetApi(Glfw.GetApi().GetProcAddress);
            gl.BindBuffer(BufferTargetARB.ArrayBuffer, 0);
        }

        public override unsafe void SetData(void* data, int size)
        {
            var gl = GL.GetApi(Glfw.GetApi().GetProcAddress);
            // BufferSubData writes to whatever buffer is bound, so this buffer is bound first;
            // without that, a buffer bound in the meantime would receive the data.
            gl.BindBuffer(BufferTargetARB.ArrayBuffer, rendererID);
            // Writes start at offset 0 and must fit within the size reserved at construction.
            gl.BufferSubData(BufferTargetARB.ArrayBuffer, 0, (uint)size, data);
        }
    }
}
