/*
 * Groups vertex buffers with one index buffer. Bind, Unbind and AddVertexBuffer are empty here, so
 * a backend subclass supplies binding and buffer storage.
 */
using System.Collections.Generic;

namespace Akytos;

public abstract class VertexArray {
   public List<VertexBuffer> VertexBuffers { get; protected set; }
   public virtual IndexBuffer IndexBuffer { get; set; }

   public virtual void Bind() { }
   public virtual void Unbind() { }
   public virtual void AddVertexBuffer(VertexBuffer vertexBuffer) { }
}
