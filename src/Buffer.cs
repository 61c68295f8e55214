/*
 * Describes how vertex data is laid out for the GPU. Each BufferElement takes its byte size from
 * its shader type. When a BufferLayout is built, it places its elements end to end, giving each
 * one a byte offset and adding their sizes into the layout's stride. VertexBuffer and IndexBuffer
 * are bases whose Bind, Unbind and SetData do nothing here, so a graphics backend overrides them.
 */
using System.Collections;
using System.Collections.Generic;

namespace Akytos;

public abstract class VertexBuffer {
   public BufferLayout Layout { get; }

   /// <summary>
   /// The layout is kept as given, and its offsets and stride were already fixed by the
   /// BufferLayout constructor.
   /// </summary>
   public VertexBuffer(BufferLayout layout) {
      this.Layout = layout;
   }

   public virtual void Bind() { }
   public virtual void Unbind() { }
   public virtual unsafe void SetData(void* data, int size) { }
}

public class IndexBuffer {
   public int Count { get; protected set; }
   public virtual void Bind() { }

   public virtual void Unbind() { }
}


public class BufferElement {
   public BufferElement(ShaderDataType type, string name, bool normalized = false) {
      this.Name = name;
      this.Type = type;
      this.Size = type.GetSize();
      this.Offset = 0;
      this.Normalized = normalized;
   }

   public string Name { get; }
   public ShaderDataType Type { get; }
   public int Offset { get; set; }
   public int Size { get; }
   public bool Normalized { get; }

   public int ComponentCount => this.GetComponentCount();

   /// <summary>
   /// Counts components, not bytes: Mat4 gives 16 here while GetSize gives 64. Any type not listed
   /// gives -1.
   /// </summary>
   private int GetComponentCount() {
      switch (Type) {
         case ShaderDataType.Float: return 1;
         case ShaderDataType.Float2: return 2;
         case ShaderDataType.Float3: return 3;
         case ShaderDataType.Float4: return 4;
         case ShaderDataType.Mat3: return 3 * 3;
         case ShaderDataType.Mat4: return 4 * 4;
         case ShaderDataType.Int: return 1;
         case ShaderDataType.Int2: return 2;
         case ShaderDataType.Int3: return 3;
         case ShaderDataType.Int4: return 4;
         case ShaderDataType.Bool: return 1;
      }

      return -1;
   }
}

public class BufferLayout : IEnumerable<BufferElement> {
   public BufferLayout(List<BufferElement> elements) {
      this.Elements = elements;

      this.CalculateOffsetsAndStride();
   }

   public List<BufferElement> Elements { get; }
   public int Stride { get; private set; }

   public IEnumerator<BufferElement> GetEnumerator() {
      return this.Elements.GetEnumerator();
   }

   IEnumerator IEnumerable.GetEnumerator() {
      return this.Elements.GetEnumerator();
   }

   /// <summary>
   /// Each offset is the running sum of the sizes before it. For Float3, Float4, Float2 and Float
   /// the offsets are 0, 12, 28 and 36, and the stride is 40. This runs only from the constructor,
   /// so elements added to the list later are not counted in the stride. An element shared by two
   /// layouts keeps the offset from whichever layout was built last.
   /// </summary>
   private void CalculateOffsetsAndStride() {
      int offset = 0;
      this.Stride = 0;
      foreach (BufferElement element in this.Elements) {
         element.Offset = offset;
         offset += element.Size;
         this.Stride += element.Size;
      }
   }
}
