using System;
using System.Collections.Generic;
using System.Linq;
using Silk.NET.GLFW;
using Silk.NET.OpenGL;

namespace Akytos.OpenGL
{
    /// <summary>
    /// VAO wrapper that keeps its vertex buffers and its index buffer. Every GL call goes through
    /// GLFW's current context.
    /// </summary>
    internal class OpenGLVertexArray : VertexArray
    {
        private readonly uint rendererID;
        private IndexBuffer indexBuffer;

        public OpenGLVertexArray()
        {
            GL gl = GL.GetApi(Glfw.GetApi().GetProcAddress);
            this.rendererID = gl.GenVertexArray();
            this.VertexBuffers = new List<VertexBuffer>();
        }

        public override IndexBuffer IndexBuffer
        {
            get => this.indexBuffer;
            set => this.SetIndexBuffer(value);
        }

        unsafe ~OpenGLVertexArray()
        {
            // GL objects can be deleted only on a thread whose context is current, which the
            // finalizer thread never is; the context frees them when it is destroyed.
            if (Glfw.GetApi().GetCurrentContext() == null) return;
            GL gl = GL.GetApi(Glfw.GetApi().GetProcAddress);
            gl.DeleteVertexArray(this.rendererID);
        }

        public override void Bind()
        {
            GL gl = GL.GetApi(Glfw.GetApi().GetProcAddress);
            gl.BindVertexArray(this.rendererID);
        }

        public override void Unbind()
        {
            GL gl = GL.GetApi(Glfw.GetApi().GetProcAddress);
            gl.BindVertexArray(0);
        }

        public override unsafe void AddVertexBuffer(VertexBuffer vertexBuffer)
        {
            GL gl = GL.GetApi(Glfw.GetApi().GetProcAddress);
            // The VAO is bound before the buffer so the attribute pointers below are recorded into
            // this VAO.
            gl.BindVertexArray(this.rendererID);
            vertexBuffer.Bind();

            uint index = (uint) this.VertexBuffers.Sum(buffer => buffer.Layout.Elements.Count);
            var layout = vertexBuffer.Layout;
            // Attribute locations follow the layout order, starting after those of the buffers
            // added before. The offset is passed as a byte offset into the bound buffer. Integer
            // types reach the shader as integers, not converted to floats.
            foreach (var element in layout)
            {
                gl.EnableVertexAttribArray(index);

                if (element.Type.ToGLType() == GLEnum.Int)
                    gl.VertexAttribIPointer(index, element.ComponentCount, GLEnum.Int, (uint) layout.Stride,
                        (void*) (nint) element.Offset);
                else
                    gl.VertexAttribPointer(index, element.ComponentCount, element.Type.ToGLType(), element.Normalized,
                        (uint) layout.Stride, (void*) (nint) element.Offset);
                index++;
            }

            this.VertexBuffers.Add(vertexBuffer);
        }

        /// <summary>
        /// Binding the index buffer while this VAO is bound stores it in the VAO's state. The VAO
        /// stays bound afterwards, and a null value throws at value.Bind().
        /// </summary>
        private void SetIndexBuffer(IndexBuffer value)
        {
            GL gl = GL.GetApi(Glfw.GetApi().GetProcAddress);
            gl.BindVertexArray(this.rendererID);
            value.Bind();
            this.indexBuffer = value;
        }
    }
}
