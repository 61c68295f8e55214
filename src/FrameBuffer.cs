/*
 * Describes an offscreen render target by its size and sample count. A backend subclass supplies
 * the color attachment's ID and must rebuild itself on Resize. The specification is held by
 * reference.
 */
namespace Akytos;

public class FrameBufferSpecification {
   public uint Width { get; set; }
   public uint Height { get; set; }
   public uint Samples { get; set; }
   public bool SwapChainTarget { get; set; } = false;
}

public abstract class FrameBuffer {
   public FrameBuffer(FrameBufferSpecification spec) {
      this.Specification = spec;
   }

   public FrameBufferSpecification Specification { get; }

   public virtual void Bind() { }
   public virtual void Unbind() { }
   public abstract uint ColorAttachmentRendererID { get; }
   public abstract void Resize(uint width, uint height);
}
