/*
 * Wraps a GL framebuffer object whose colour and depth-stencil textures are sized from the
 * specification. The constructor and Resize both go through Invalidate, which deletes any previous
 * objects and builds new ones, so ColorAttachmentRendererID changes after each resize. Bind and
 * Unbind switch the render target and set the viewport to match it, the window's size on the way
 * back.
 */
using Silk.NET.GLFW;
using Silk.NET.OpenGL;

namespace Akytos.OpenGL
{
    /// <summary>
    /// A GL framebuffer sized by its specification, with a colour texture and a depth attachment.
    /// </summary>
    internal class OpenGLFrameBuffer : FrameBuffer
    {
        private readonly GL gl;
        private uint rendererID;
        private uint colorAttachment;
        private uint depthAttachment;

        public OpenGLFrameBuffer(FrameBufferSpecification specification) : base(specification)
        {
            // The GL entry points are looked up through GLFW, so a GL context must be current on
            // this thread when this runs.
            this.gl = GL.GetApi(Glfw.GetApi().GetProcAddress);
            this.Invalidate();
        }

        public override uint ColorAttachmentRendererID => this.colorAttachment;

        /// <summary>
        /// Makes this the render target, with the viewport at its size.
        /// </summary>
        public override void Bind()
        {
            this.gl.BindFramebuffer(FramebufferTarget.Framebuffer, this.rendererID);
            this.gl.Viewport(0, 0, this.Specification.Width, this.Specification.Height);
        }

        /// <summary>
        /// Returns rendering to the window, with the viewport at the window's size.
        /// </summary>
        public override void Unbind()
        {
            this.gl.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
            IWindow window = Application.Instance.Window;
            this.gl.Viewport(0, 0, window.Width, window.Height);
        }

        public override void Resize(uint width, uint height)
        {
            // The specification is changed in place, so anything holding this same specification
            // object sees the new size.
            this.Specification.Width = width;
            this.Specification.Height = height;
            this.Invalidate();
        }

        private unsafe void Invalidate()
        {
            // Zero means nothing has been built yet, as on the first call from the constructor; GL
            // never hands out 0 as a generated name.
            if (this.rendererID != 0)
            {
                this.gl.DeleteFramebuffer(this.rendererID);
                this.gl.DeleteTexture(this.colorAttachment);
                this.gl.DeleteTexture(this.depthAttachment);
            }

            this.rendererID = this.gl.GenFramebuffer();
            this.gl.BindFramebuffer(FramebufferTarget.Framebuffer, this.rendererID);

            this.colorAttachment = this.gl.GenTexture();
            this.gl.BindTexture(TextureTarget.Texture2D, this.colorAttachment);
            // Null data only reserves storage, so the content stays undefined until something
            // renders into it.
            this.gl.TexImage2D(TextureTarget.Texture2D, 0, InternalFormat.Rgba8, this.Specification.Width,
                this.Specification.Height, 0, PixelFormat.Rgba, PixelType.UnsignedByte, null);
            // The default minification filter uses mipmaps, which this texture lacks, and would
            // leave the texture incomplete for sampling.
            this.gl.TexParameterI(TextureTarget.Texture2D, GLEnum.TextureMinFilter, (int) GLEnum.Linear);
            this.gl.TexParameterI(TextureTarget.Texture2D, GLEnum.TextureMagFilter, (int) GLEnum.Linear);
            this.gl.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0,
                TextureTarget.Texture2D, this.colorAttachment, 0);

            this.depthAttachment = this.gl.GenTexture();
            this.gl.BindTexture(TextureTarget.Texture2D, this.depthAttachment);
            // One texture carries 24 bits of depth and 8 of stencil and is attached at the
            // combined depth-stencil point.
            this.gl.TexImage2D(TextureTarget.Texture2D, 0, InternalFormat.Depth24Stencil8, this.Specification.Width,
                this.Specification.Height, 0, PixelFormat.DepthStencil, PixelType.UnsignedInt248, null);
            this.gl.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.DepthStencilAttachment,
                TextureTarget.Texture2D, this.depthAttachment, 0);

            if (this.gl.CheckFramebufferStatus(FramebufferTarget.Framebuffer) != GLEnum.FramebufferComplete)
                Debug.LogError("Frame buffer is incomplete!");

            // Both bindings go back to 0, so creating or resizing leaves rendering on the default
            // framebuffer; Bind must be called before drawing into this one.
            this.gl.BindTexture(TextureTarget.Texture2D, 0);
            this.gl.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
        }
    }
}
