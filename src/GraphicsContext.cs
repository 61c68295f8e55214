/*
 * Base for a backend context that is initialized first and then presents each frame by swapping
 * buffers.
 */
namespace Akytos; 

public abstract class GraphicsContext {
   public abstract void Initialize();
   public abstract void SwapBuffers();
}
