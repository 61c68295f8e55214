/*
 * Makes GL 2D textures, either from an image file loaded with GDI+ and uploaded in its stored byte
 * order, or empty at a given size and later filled by SetData with one repeated color. Both
 * constructors set repeat wrapping, linear minifying and nearest magnifying filters, and leave no
 * texture bound. Bind attaches the texture to a chosen unit for drawing.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Akytos.Tools;
using Silk.NET.GLFW;
using Silk.NET.OpenGL;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace Akytos.OpenGL
{
    internal class OpenGLTexture2D : Texture2D
    {
        private readonly GLEnum dataFormat;
        private readonly InternalFormat internalFormat;

        /// <summary>
        /// The texture is named after the file without its extension, e.g. "player" for
        /// "sprites/player.png"; the path goes through FileUtils.GetExecutingPath before loading.
        /// </summary>
        public unsafe OpenGLTexture2D(string path) : base(Path.GetFileNameWithoutExtension(path))
        {
            using var image = new Bitmap(FileUtils.GetExecutingPath(path));
            this.Width = image.Width;
            this.Height = image.Height;
            var rectangle = new Rectangle(0, 0, image.Width, image.Height);
            // Locking in the image's own format yields its raw bytes without conversion; Scan0
            // stays readable until UnlockBits below.
            var bmpdata = image.LockBits(rectangle, ImageLockMode.ReadOnly, image.PixelFormat);

            this.internalFormat = default;
            this.dataFormat = default;

            if (image.PixelFormat == PixelFormat.Format24bppRgb ||
                image.PixelFormat == PixelFormat.Format32bppRgb)
            {
                // GDI+ stores these pixels as B, G, R (and an unused byte for 32-bit) in memory.
                this.internalFormat = InternalFormat.Rgb8;
                // Format32bppRgb has an unused fourth byte, so it is read as BGRA but stored as
                // Rgb8, which drops that byte.
                this.dataFormat = image.PixelFormat == PixelFormat.Format24bppRgb ? GLEnum.Bgr : GLEnum.Bgra;
            
            }
            else if(image.PixelFormat == PixelFormat.Format32bppPArgb ||
                                                image.PixelFormat == PixelFormat.Format32bppArgb)
            {
                // Both ARGB formats sit in memory as B, G, R, A; premultiplied data is uploaded
                // unchanged.
                this.internalFormat = InternalFormat.Rgba8;
                this.dataFormat = GLEnum.Bgra;
            }
            
            // Obtained per call through GLFW, so a context must be current on the calling thread.
            var gl = GL.GetApi(Glfw.GetApi().GetProcAddress);

            this.textureID = gl.GenTexture();
            gl.BindTexture(TextureTarget.Texture2D, this.textureID);

            gl.TexParameterI(TextureTarget.Texture2D, GLEnum.TextureWrapS, (int) GLEnum.Repeat);
            gl.TexParameterI(TextureTarget.Texture2D, GLEnum.TextureWrapT, (int) GLEnum.Repeat);
            gl.TexParameterI(TextureTarget.Texture2D, GLEnum.TextureMinFilter, (int) GLEnum.Linear);
            gl.TexParameterI(TextureTarget.Texture2D, GLEnum.TextureMagFilter, (int) GLEnum.Nearest);

            // GDI+ pads each row to a multiple of 4 bytes, and alignment 4 reads the rows the same
            // way. For example, a 3-pixel BGR row of 9 bytes is read as 12.
            gl.PixelStore(PixelStoreParameter.UnpackAlignment, 4);

            gl.PixelStore(GLEnum.TextureInternalFormat, (int) this.internalFormat);
            // Storage is allocated first with no data, then TexSubImage2D fills it from the locked
            // bitmap bytes.
            gl.TexImage2D(TextureTarget.Texture2D, 0, this.internalFormat, (uint) this.Width, (uint) this.Height, 0,
                this.dataFormat, GLEnum.UnsignedByte, (void*) 0);
            gl.TexSubImage2D(TextureTarget.Texture2D, 0, 0, 0, (uint) this.Width, (uint) this.Height, this.dataFormat,
                GLEnum.UnsignedByte, (void*) bmpdata.Scan0);
            // Unlocked only after the upload has read from Scan0.
            image.UnlockBits(bmpdata);
            gl.GenerateMipmap(TextureTarget.Texture2D);

            // Unbinding keeps later texture calls from changing this texture by accident.
            gl.BindTexture(TextureTarget.Texture2D, 0);
        }

        /// <summary>
        /// Allocates only a texture name, with RGBA8 storage and BGRA input chosen; pixel storage
        /// is created when SetData is called.
        /// </summary>
        public OpenGLTexture2D(string name, int width, int height) : base(name)
        {
            this.Width = width;
            this.Height = height;
            this.internalFormat = InternalFormat.Rgba8;
            this.dataFormat = GLEnum.Bgra;
            
            var gl = GL.GetApi(Glfw.GetApi().GetProcAddress);
            
            this.textureID = gl.GenTexture();
            gl.BindTexture(TextureTarget.Texture2D, this.textureID);

            gl.TexParameterI(TextureTarget.Texture2D, GLEnum.TextureWrapS, (int) GLEnum.Repeat);
            gl.TexParameterI(TextureTarget.Texture2D, GLEnum.TextureWrapT, (int) GLEnum.Repeat);
            gl.TexParameterI(TextureTarget.Texture2D, GLEnum.TextureMinFilter, (int) GLEnum.Linear);
            gl.TexParameterI(TextureTarget.Texture2D, GLEnum.TextureMagFilter, (int) GLEnum.Nearest);

            // Alignment 1 reads rows with no padding; with 4-byte texels the rows are aligned
            // anyway.
            gl.PixelStore(PixelStoreParameter.UnpackAlignment, 1);

            gl.PixelStore(GLEnum.TextureInternalFormat, (int) this.internalFormat);
            
            gl.BindTexture(TextureTarget.Texture2D, 0);
        }

        unsafe ~OpenGLTexture2D()
        {
            // GL objects can be deleted only on a thread whose context is current, which the
            // finalizer thread never is; the context frees them when it is destroyed.
            if (Glfw.GetApi().GetCurrentContext() == null) return;
            var gl = GL.GetApi(Glfw.GetApi().GetProcAddress);
            gl.DeleteTexture(this.textureID);
        }

        /// <summary>
        /// The slot is added to Texture0, e.g. slot 2 selects Texture2, and that unit stays active
        /// afterwards.
        /// </summary>
        public override void Bind(int slot = 0)
        {
            var gl = GL.GetApi(Glfw.GetApi().GetProcAddress);
            gl.ActiveTexture(TextureUnit.Texture0 + slot);
            gl.BindTexture(TextureTarget.Texture2D, this.textureID);
        }

        /// <summary>
        /// Fills every texel with data, one pixel packed as 0xAARRGGBB.
        /// </summary>
        public override unsafe void SetData(uint data, int size)
        {
            // One 4-byte value per texel. On little-endian machines 0xFFFF0000 is stored as bytes
            // 00 00 FF FF, which BGRA reads as opaque red.
            var pixels = new uint[this.Width * this.Height];
            System.Array.Fill(pixels, data);
            var gl = GL.GetApi(Glfw.GetApi().GetProcAddress);
            gl.BindTexture(TextureTarget.Texture2D, this.textureID);
            // Storage is reallocated on every call before the fill.
            gl.TexImage2D(TextureTarget.Texture2D, 0, this.internalFormat, (uint) this.Width, (uint) this.Height, 0,
                this.dataFormat, GLEnum.UnsignedByte, null);
            fixed (uint* pixelData = pixels)
            {
                gl.TexSubImage2D(TextureTarget.Texture2D, 0, 0, 0, (uint) this.Width, (uint) this.Height, this.dataFormat,
                    GLEnum.UnsignedByte, pixelData);
            }
            gl.GenerateMipmap(TextureTarget.Texture2D);

            gl.BindTexture(TextureTarget.Texture2D, 0);
        }
    }
}
