/*
 * Draws ImGui's output with OpenGL 3.3: NewFrame lazily builds a shader program, two streamed
 * buffers and the font atlas texture, and Render turns each draw list into scissored, indexed
 * triangles. Every pass over draw data saves the GL state it touches, sets its own, draws, and
 * then restores the saved state. When viewports are enabled, Initialize hands ImGui a native
 * render callback, and Render also updates and draws the extra platform windows. Shutdown destroys
 * the platform windows and then every GL object, after which the next NewFrame would build them
 * again.
 */
using System;
using System.Drawing;
using System.Numerics;
using System.Runtime.InteropServices;
using ImGuiNET;
using Silk.NET.GLFW;
using Silk.NET.OpenGL;

namespace Akytos.OpenGL
{
    internal partial class OpenGLImGuiController : IImGuiController
    {
        /// <summary>
        /// Function table loaded through GLFW's proc address lookup at construction, so a GL
        /// context has to be current when the controller is created.
        /// </summary>
        private readonly GL gl;
        /// <summary>
        /// Kept in a field so the delegate stays reachable while ImGui holds the native pointer
        /// made from it in InitPlatformInterface; if it were collected, that pointer would dangle.
        /// </summary>
        private readonly RenderWindow renderWindow;

        /// <summary>
        /// These two hold uniform locations, found once after linking and set again on every
        /// PrepareForRender call.
        /// </summary>
        private int attribLocationProjMtx;
        private int attribLocationTex;
        /// <summary>
        /// GL object names; zero means not created, which DestroyDeviceObjects checks before
        /// deleting and writes back after.
        /// </summary>
        private uint elementsHandle;
        /// <summary>
        /// Also the flag NewFrame checks: zero means the device objects still have to be created.
        /// </summary>
        private uint fontTexture;
        private uint fragHandle;
        private uint shaderHandle;
        private uint vboHandle;
        private uint vertHandle;

        public OpenGLImGuiController()
        {
            this.gl = GL.GetApi(Glfw.GetApi().GetProcAddress);
            this.renderWindow = new RenderWindow(this.RenderWindow);
        }

        /// <summary>
        /// RendererHasViewports is always set. The callback is installed only if ViewportsEnable
        /// was already in ConfigFlags, so the app must set its config flags before calling this.
        /// </summary>
        public void Initialize()
        {
            var io = ImGui.GetIO();
            io.BackendFlags |= ImGuiBackendFlags.RendererHasViewports;

            // Set the platform info only if the flag is set
            if ((io.ConfigFlags & ImGuiConfigFlags.ViewportsEnable) != 0)
                this.InitPlatformInterface();
        }

        /// <summary>
        /// Creation runs on the first frame, and again on the first frame after Shutdown, because
        /// fontTexture stays zero until CreateFontsTexture gives it a name.
        /// </summary>
        public void NewFrame()
        {
            if (this.fontTexture == 0) this.CreateDeviceObjects();
        }

        /// <summary>
        /// The given draw data is drawn first. Only when viewports are enabled does ImGui then
        /// update and present its platform windows, after which each non-minimized extra viewport
        /// is drawn.
        /// </summary>
        public void Render(ImDrawDataPtr drawData)
        {
            this.RenderDrawData(drawData);

            // Move all the viewports to the platform handlers if the flag is set
            if ((ImGui.GetIO().ConfigFlags & ImGuiConfigFlags.ViewportsEnable) == 0) return;
            // UpdatePlatformWindows creates, moves or resizes OS windows to match ImGui's
            // viewports. RenderPlatformWindowsDefault then calls the installed callbacks for them,
            // including the renderer callback that leads to RenderWindow.
            ImGui.UpdatePlatformWindows();
            ImGui.RenderPlatformWindowsDefault();

            // Update and render additional Platform Windows.
            var platformIo = ImGui.GetPlatformIO();
            // Starts at 1 to skip ImGui's main viewport, which sits at index 0.
            for (var i = 1; i < platformIo.Viewports.Size; i++)
            {
                var viewport = platformIo.Viewports[i];
                // RenderDrawData would return early anyway for a zero-size framebuffer; this check
                // avoids even starting.
                if ((viewport.Flags & ImGuiViewportFlags.Minimized) == 0)
                    this.RenderDrawData(viewport.DrawData);
            }
        }

        public void Shutdown()
        {
            this.ShutdownPlatformInterface();
            this.DestroyDeviceObjects();
        }

        /// <summary>
        /// Compiles and links the shader pair, looks up its uniforms, makes the vertex and index
        /// buffer names and uploads the font atlas. It then restores the texture, array buffer and
        /// vertex array bindings that were current before. A compile or link failure is logged and
        /// creation continues.
        /// </summary>
        private void CreateDeviceObjects()
        {
            // Backup GL state
            var lastTexture = (uint) this.gl.GetInteger(GetPName.TextureBinding2D);
            var lastArrayBuffer = (uint) this.gl.GetInteger(GetPName.ArrayBufferBinding);
            var lastVertexArray = (uint) this.gl.GetInteger(GetPName.VertexArrayBinding);

            // Create shaders
            this.vertHandle = this.gl.CreateShader(ShaderType.VertexShader);
            // Positions go through the projection. UV and color are passed on to the fragment
            // shader. Locations 0, 1 and 2 must match the attribute pointers set in
            // PrepareForRender.
            this.gl.ShaderSource(this.vertHandle, @"
                #version 330 core
   
                layout (location = 0) in vec2 Position;
                layout (location = 1) in vec2 UV;
                layout (location = 2) in vec4 Color;

                uniform mat4 ProjMtx;

                out vec2 Frag_UV;
                out vec4 Frag_Color;

                void main() {
                    Frag_UV = UV;
                    Frag_Color = Color;
                    gl_Position = ProjMtx * vec4(Position, 0, 1);
                }
                ");
            this.gl.CompileShader(this.vertHandle);
            this.CheckShader(this.vertHandle, "Vertex Shader");
            this.fragHandle = this.gl.CreateShader(ShaderType.FragmentShader);
            // Output is the vertex color times the texel at Frag_UV, so a white opaque texel
            // leaves the color unchanged.
            this.gl.ShaderSource(this.fragHandle, @"
                #version 330 core
  
                in vec2 Frag_UV;
                in vec4 Frag_Color;

                uniform sampler2D Texture;

                layout (location = 0) out vec4 Out_Color;

                void main() {
                    Out_Color = Frag_Color * texture(Texture, Frag_UV);
                }
            ");
            this.gl.CompileShader(this.fragHandle);
            this.CheckShader(this.fragHandle, "Fragment Shader");
            this.shaderHandle = this.gl.CreateProgram();
            this.gl.AttachShader(this.shaderHandle, this.vertHandle);
            this.gl.AttachShader(this.shaderHandle, this.fragHandle);
            this.gl.LinkProgram(this.shaderHandle);
            this.CheckProgram(this.shaderHandle, "Shader Program");
            // Queried after linking because uniform locations exist only in a linked program; a
            // result of -1 would mean the name is not an active uniform.
            this.attribLocationTex = this.gl.GetUniformLocation(this.shaderHandle, "Texture");
            this.attribLocationProjMtx = this.gl.GetUniformLocation(this.shaderHandle, "ProjMtx");

            // Create buffers
            this.vboHandle = this.gl.GenBuffer();
            this.elementsHandle = this.gl.GenBuffer();

            // Creating the font texture
            this.CreateFontsTexture();

            // Restoring default state
            this.gl.BindTexture(TextureTarget.Texture2D, lastTexture);
            this.gl.BindBuffer(BufferTargetARB.ArrayBuffer, lastArrayBuffer);
            this.gl.BindVertexArray(lastVertexArray);
        }

        /// <summary>
        /// Passes ImGui a native pointer to the delegate held in renderWindow, so
        /// RenderPlatformWindowsDefault can call back into RenderWindow for each extra viewport.
        /// </summary>
        private void InitPlatformInterface()
        {
            var platformIo = ImGui.GetPlatformIO();
            platformIo.Renderer_RenderWindow = Marshal.GetFunctionPointerForDelegate(this.renderWindow);
        }

        /// <summary>
        /// The font atlas is uploaded as an RGBA texture whose id becomes the atlas's texture id.
        /// The caller's texture binding is kept.
        /// </summary>
        private unsafe void CreateFontsTexture()
        {
            var io = ImGui.GetIO();
            // ImGui builds the atlas here if it has not been built yet; the pixel memory has 4
            // bytes per texel and belongs to ImGui.
            io.Fonts.GetTexDataAsRGBA32(out byte* pixels, out var width, out var height);

            var lastTexture = (uint) this.gl.GetInteger(GetPName.TextureBinding2D);
            this.fontTexture = this.gl.GenTexture();
            this.gl.BindTexture(TextureTarget.Texture2D, this.fontTexture);
            this.gl.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int) GLEnum.Linear);
            this.gl.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int) GLEnum.Linear);
            // A row length of 0 tells GL that rows are exactly width texels apart, overriding any
            // row length that other code left set.
            this.gl.PixelStore(PixelStoreParameter.UnpackRowLength, 0);
            this.gl.TexImage2D(TextureTarget.Texture2D, 0, InternalFormat.Rgba, (uint) width, (uint) height, 0,
                PixelFormat.Rgba, PixelType.UnsignedByte, pixels);

            // ImGui copies this id into draw commands, and Draw binds cmd.TextureId directly as a
            // GL texture name.
            io.Fonts.SetTexID((IntPtr) this.fontTexture);

            this.gl.BindTexture(TextureTarget.Texture2D, lastTexture);
        }

        /// <summary>
        /// Clears the atlas id and zeroes fontTexture even when no texture existed, so a repeat
        /// call deletes nothing and NewFrame will build the objects again.
        /// </summary>
        private void DestroyFontsTexture()
        {
            if (this.fontTexture != 0)
                this.gl.DeleteTexture(this.fontTexture);
            ImGui.GetIO().Fonts.SetTexID(IntPtr.Zero);
            this.fontTexture = 0;
        }

        private void ShutdownPlatformInterface()
        {
            ImGui.DestroyPlatformWindows();
        }

        /// <summary>
        /// Deletes the buffers, then each shader (detached from the program first), then the
        /// program, and finally the font texture. Every handle it deletes is set back to zero, so a
        /// second call finds nothing to delete.
        /// </summary>
        private void DestroyDeviceObjects()
        {
            if (this.vboHandle != 0)
                this.gl.DeleteBuffer(this.vboHandle);
            if (this.elementsHandle != 0)
                this.gl.DeleteBuffer(this.elementsHandle);
            this.vboHandle = this.elementsHandle = 0;

            if (this.shaderHandle != 0)
            {
                if (this.vertHandle != 0)
                {
                    // A shader still attached to a program is only flagged for deletion; detaching
                    // it first lets GL free it right away.
                    this.gl.DetachShader(this.shaderHandle, this.vertHandle);
                    this.gl.DeleteShader(this.vertHandle);
                    this.vertHandle = 0;
                }

                if (this.fragHandle != 0)
                {
                    this.gl.DetachShader(this.shaderHandle, this.fragHandle);
                    this.gl.DeleteShader(this.fragHandle);
                    this.fragHandle = 0;
                }

                this.gl.DeleteProgram(this.shaderHandle);
                this.shaderHandle = 0;
            }

            this.DestroyFontsTexture();
        }

        /// <summary>
        /// Per-viewport render callback. It clears to opaque black unless the viewport has
        /// NoRendererClear set, then draws the viewport's draw data.
        /// </summary>
        private void RenderWindow(ImGuiViewportPtr viewport, IntPtr args)
        {
            if ((viewport.Flags & ImGuiViewportFlags.NoRendererClear) == 0)
            {
                var color = new Vector4(0, 0, 0, 1);
                this.gl.ClearColor(color.X, color.Y, color.Z, color.W);
                this.gl.Clear(ClearBufferMask.ColorBufferBit);
            }

            this.RenderDrawData(viewport.DrawData);
        }

        /// <summary>
        /// Used for the main draw data and for every secondary viewport. It scales clip rects to
        /// framebuffer pixels, wraps the drawing in a save and restore of GL state, and returns
        /// early when either framebuffer side is zero or less.
        /// </summary>
        private void RenderDrawData(ImDrawDataPtr drawData)
        {
            // Avoid rendering when minimized, scale coordinates for retina displays (screen coordinates != framebuffer coordinates)
            var io = ImGui.GetIO();
            // Example: a 1280 x 720 display at scale 2 gives a 2560 x 1440 framebuffer, while a
            // minimized window reports size 0 and nothing is drawn.
            var fbWidth = (int) (drawData.DisplaySize.X * io.DisplayFramebufferScale.X);
            var fbHeight = (int) (drawData.DisplaySize.Y * io.DisplayFramebufferScale.Y);
            if (fbWidth <= 0 || fbHeight <= 0)
                return;

            // Scale and clip calculations
            drawData.ScaleClipRects(io.DisplayFramebufferScale);

            // Backup GL state
            var backup = this.SaveOpenGLBackup();

            // Setup desired GL state
            // Recreate the VAO every time (this is to easily allow multiple GL contexts to be rendered to. VAO are not shared among GL contexts)
            // The renderer would actually work without any VAO bound, but then our VertexAttrib calls would overwrite the default one currently bound.
            var vertexArrayObject = this.PrepareForRender(drawData, (uint) fbWidth, (uint) fbHeight);

            // Render command lists 
            this.Draw(drawData, vertexArrayObject, (uint) fbWidth, (uint) fbHeight);

            // Restore modified GL state
            this.LoadOpenGLBackup(backup);
        }

        /// <summary>
        /// Sets the GL state for ImGui's triangles and returns a new vertex array over the two
        /// buffers, laid out as ImDrawVert. The caller deletes it after drawing.
        /// </summary>
        private unsafe uint PrepareForRender(ImDrawDataPtr drawData, uint width, uint height)
        {
            // Alpha blending for smooth edges and text. Culling is off because ImGui's triangles
            // may wind either way. Depth testing is off so later commands draw over earlier ones.
            // Scissoring is on to enforce each command's clip rect.
            this.gl.Enable(EnableCap.Blend);
            this.gl.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);
            this.gl.Disable(EnableCap.CullFace);
            this.gl.Disable(EnableCap.DepthTest);
            this.gl.Enable(EnableCap.ScissorTest);

            this.gl.Viewport(0, 0, width, height);
            // Maps DisplayPos (top left) to DisplayPos + DisplaySize (bottom right), with y down.
            var left = drawData.DisplayPos.X;
            var right = drawData.DisplayPos.X + drawData.DisplaySize.X;
            var top = drawData.DisplayPos.Y;
            var bottom = drawData.DisplayPos.Y + drawData.DisplaySize.Y;
            // For DisplayPos (0, 0) and DisplaySize (800, 600): x is scaled by 2/800 and shifted
            // by -1, and y by 2/(0 - 600) and shifted by +1. So (0, 0) lands at clip (-1, 1) and
            // (800, 600) at (1, -1). Matrix4x4 is row-major and GL reads it as column-major with
            // transpose false, so the last row acts as the translation.
            var orthoProjection = new Matrix4x4(
                2.0f / (right - left), 0.0f, 0.0f, 0.0f,
                0.0f, 2.0f / (top - bottom), 0.0f, 0.0f,
                0.0f, 0.0f, -1.0f, 0.0f,
                (right + left) / (left - right), (top + bottom) / (bottom - top), 0.0f, 1.0f);

            // Uniforms go to the program in use, so it is bound first.
            this.gl.UseProgram(this.shaderHandle);
            // The Texture sampler reads unit 0, the unit SaveOpenGLBackup made active and that
            // Draw binds each command's texture on.
            this.gl.Uniform1(this.attribLocationTex, 0);
            this.gl.UniformMatrix4(this.attribLocationProjMtx, 1, false, (float*) &orthoProjection);
            // With no sampler object bound on unit 0, the texture's own filter parameters apply.
            this.gl.BindSampler(0, 0);

            var vertexArray = this.gl.GenVertexArray();
            this.gl.BindVertexArray(vertexArray);
            this.gl.BindBuffer(BufferTargetARB.ArrayBuffer, this.vboHandle);
            // The element buffer is bound while the new vertex array is bound, so it becomes part
            // of that array's state. Rebinding the saved vertex array later brings back the
            // previous element buffer.
            this.gl.BindBuffer(BufferTargetARB.ElementArrayBuffer, this.elementsHandle);
            this.gl.EnableVertexAttribArray(0);
            this.gl.EnableVertexAttribArray(1);
            this.gl.EnableVertexAttribArray(2);
            // ImDrawVert is 20 bytes: two position floats at offset 0, two UV floats at offset 8,
            // and a packed 4-byte color at offset 16, normalized from 0 to 255 into 0 to 1.
            var stride = (uint) sizeof(ImDrawVert);
            this.gl.VertexAttribPointer(0, 2, VertexAttribPointerType.Float, false, stride, (void*) 0);
            this.gl.VertexAttribPointer(1, 2, VertexAttribPointerType.Float, false, stride, (void*) 8);
            this.gl.VertexAttribPointer(2, 4, VertexAttribPointerType.UnsignedByte, true, stride, (void*) 16);
            return vertexArray;
        }

        /// <summary>
        /// Uploads each command list and draws its commands, scissored to their clip rects. The
        /// vertex array made by PrepareForRender is deleted at the end.
        /// </summary>
        private unsafe void Draw(ImDrawDataPtr drawData, uint vertexArray, uint width, uint height)
        {
            // The clip rects were scaled to framebuffer pixels in RenderDrawData, so the offset is
            // scaled the same way.
            var clipOffset = drawData.DisplayPos * ImGui.GetIO().DisplayFramebufferScale;
            for (var n = 0; n < drawData.CmdListsCount; n++)
            {
                var cmdList = drawData.CmdListsRange[n];
                // Each command list replaces the whole contents of both buffers, which are still
                // bound from PrepareForRender; StreamDraw fits data that is rewritten every frame.
                this.gl.BufferData(BufferTargetARB.ArrayBuffer, (nuint) (cmdList.VtxBuffer.Size * sizeof(ImDrawVert)),
                    (void*) cmdList.VtxBuffer.Data, BufferUsageARB.StreamDraw);
                this.gl.BufferData(BufferTargetARB.ElementArrayBuffer, (nuint) (cmdList.IdxBuffer.Size * sizeof(ushort)),
                    (void*) cmdList.IdxBuffer.Data, BufferUsageARB.StreamDraw);

                for (var i = 0; i < cmdList.CmdBuffer.Size; i++)
                {
                    var cmd = cmdList.CmdBuffer[i];
                    // A callback command draws nothing itself: its native pointer is turned into a
                    // UserCallback delegate and called with the list and the command.
                    if (cmd.UserCallback != IntPtr.Zero)
                    {
                        var callback = Marshal.GetDelegateForFunctionPointer<UserCallback>(cmd.UserCallback);
                        callback(cmdList, cmd);
                        continue;
                    }

                    // Example: clip rect (110, 70, 310, 270) with DisplayPos (50, 50) at scale 1
                    // gives (60, 20, 260, 220).
                    var clip = new Vector4(cmd.ClipRect.X - clipOffset.X, cmd.ClipRect.Y - clipOffset.Y,
                        cmd.ClipRect.Z - clipOffset.X, cmd.ClipRect.W - clipOffset.Y);
                    // Skips rects lying wholly right of or below the framebuffer, or wholly left
                    // of or above it.
                    if (clip.X >= width || clip.Y >= height || clip.Z < 0.0f || clip.W < 0.0f)
                        continue;

                    // GL's scissor origin is the bottom left, so y is flipped.
                    this.gl.Scissor((int) clip.X, (int) (height - clip.W), (uint) (clip.Z - clip.X),
                        (uint) (clip.W - clip.Y));
                    // With a 600-pixel-high framebuffer, clip (60, 20, 260, 220) becomes a scissor
                    // at x 60, y 380, 200 by 200.
                    this.gl.BindTexture(TextureTarget.Texture2D, (uint) cmd.TextureId);
                    // IdxOffset counts 2-byte indices, so an offset of 30 starts 60 bytes in;
                    // VtxOffset is added to every fetched index before the vertex lookup.
                    this.gl.DrawElementsBaseVertex(PrimitiveType.Triangles, cmd.ElemCount, DrawElementsType.UnsignedShort,
                        (void*) (cmd.IdxOffset * sizeof(ushort)), (int) cmd.VtxOffset);
                }
            }

            // A new vertex array is made on every RenderDrawData call, so it is deleted here; the
            // restore that follows rebinds the previous one.
            this.gl.DeleteVertexArray(vertexArray);
        }

        /// <summary>
        /// Puts back what SaveOpenGLBackup captured. The texture is rebound while unit 0 is still
        /// active, and only then is the saved active unit restored, so the binding lands on unit 0
        /// where it was read. Swapping these two steps would rebind it on the wrong unit.
        /// </summary>
        private void LoadOpenGLBackup(OpenGLBackup backup)
        {
            this.gl.UseProgram((uint) backup.LastProgram);
            this.gl.BindTexture(TextureTarget.Texture2D, (uint) backup.LastTexture);
            this.gl.BindSampler(0, (uint) backup.LastSampler);
            this.gl.ActiveTexture((GLEnum) backup.LastActiveTexture);
            this.gl.BindVertexArray((uint) backup.LastVertexArray);
            this.gl.BindBuffer(BufferTargetARB.ArrayBuffer, (uint) backup.LastArrayBuffer);

            // Blend equations and factors are restored separately for color and alpha, matching
            // how they were read, even though drawing set one function for both.
            this.gl.BlendEquationSeparate((GLEnum) backup.LastBlendEquationRgb,
                (GLEnum) backup.LastBlendEquationAlpha);
            this.gl.BlendFuncSeparate((GLEnum) backup.LastBlendSrcRgb, (GLEnum) backup.LastBlendDstRgb,
                (GLEnum) backup.LastBlendSrcAlpha, (GLEnum) backup.LastBlendDstAlpha);
            if (backup.LastEnableBlend)
                this.gl.Enable(EnableCap.Blend);
            else
                this.gl.Disable(EnableCap.Blend);
            if (backup.LastEnableCullFace)
                this.gl.Enable(EnableCap.CullFace);
            else
                this.gl.Disable(EnableCap.CullFace);
            if (backup.LastEnableDepthTest)
                this.gl.Enable(EnableCap.DepthTest);
            else
                this.gl.Disable(EnableCap.DepthTest);
            if (backup.LastEnableScissorTest)
                this.gl.Enable(EnableCap.ScissorTest);
            else
                this.gl.Disable(EnableCap.ScissorTest);

            // Each array holds x, y, width and height, in the order GL reports them.
            this.gl.Viewport(backup.LastViewport[0], backup.LastViewport[1], (uint) backup.LastViewport[2],
                (uint) backup.LastViewport[3]);
            this.gl.Scissor(backup.LastScissorBox[0], backup.LastScissorBox[1], (uint) backup.LastScissorBox[2],
                (uint) backup.LastScissorBox[3]);
        }

        /// <summary>
        /// The active unit is read before switching to unit 0, so the saved texture and sampler
        /// bindings are unit 0's, the unit ImGui's shader samples. The element buffer needs no
        /// entry because it belongs to the vertex array state, which is saved.
        /// </summary>
        private OpenGLBackup SaveOpenGLBackup()
        {
            var lastBackup = new OpenGLBackup();
            lastBackup.LastActiveTexture = this.gl.GetInteger(GetPName.ActiveTexture);
            this.gl.ActiveTexture(TextureUnit.Texture0);
            lastBackup.LastProgram = this.gl.GetInteger(GetPName.CurrentProgram);
            lastBackup.LastTexture = this.gl.GetInteger(GetPName.TextureBinding2D);
            lastBackup.LastSampler = this.gl.GetInteger(GetPName.SamplerBinding);
            lastBackup.LastArrayBuffer = this.gl.GetInteger(GetPName.ArrayBufferBinding);
            lastBackup.LastVertexArray = this.gl.GetInteger(GetPName.VertexArrayBinding);
            lastBackup.LastPolygonMode = new int[2];

            lastBackup.LastViewport = new int[4];
            this.gl.GetInteger(GetPName.Viewport, lastBackup.LastViewport);

            lastBackup.LastScissorBox = new int[4];
            this.gl.GetInteger(GetPName.ScissorBox, lastBackup.LastScissorBox);
            lastBackup.LastBlendSrcRgb = this.gl.GetInteger(GetPName.BlendSrcRgb);
            lastBackup.LastBlendSrcAlpha = this.gl.GetInteger(GetPName.BlendSrcAlpha);
            lastBackup.LastBlendDstRgb = this.gl.GetInteger(GetPName.BlendDstRgb);
            lastBackup.LastBlendDstAlpha = this.gl.GetInteger(GetPName.BlendDstAlpha);
            lastBackup.LastBlendEquationRgb = this.gl.GetInteger(GetPName.BlendEquation);
            lastBackup.LastBlendEquationAlpha = this.gl.GetInteger(GetPName.BlendEquationAlpha);
            lastBackup.LastEnableBlend = this.gl.IsEnabled(EnableCap.Blend);
            lastBackup.LastEnableCullFace = this.gl.IsEnabled(EnableCap.CullFace);
            lastBackup.LastEnableDepthTest = this.gl.IsEnabled(EnableCap.DepthTest);
            lastBackup.LastEnableScissorTest = this.gl.IsEnabled(EnableCap.ScissorTest);
            return lastBackup;
        }

        /// <summary>
        /// Returns true only for status 1 (GL_TRUE); on failure it logs just the description, with
        /// no shader info log, unlike CheckProgram.
        /// </summary>
        private bool CheckShader(uint handle, string description)
        {
            this.gl.GetShader(handle, ShaderParameterName.CompileStatus, out var status);
            if (status == 0)
                Debug.LogError($"Failed to compile shader {description}");
            return status == 1;
        }

        /// <summary>
        /// On failure it logs the description together with the program's info log; the result is
        /// true only for status 1.
        /// </summary>
        private bool CheckProgram(uint handle, string description)
        {
            this.gl.GetProgram(handle, ProgramPropertyARB.LinkStatus, out var status);
            if (status == 0)
            {
                var logInfo = this.gl.GetProgramInfoLog(handle);
                Debug.LogError($"Failed to link program: {description}!\nError: {logInfo}");
            }

            return status == 1;
        }

        /// <summary>
        /// Snapshot passed from SaveOpenGLBackup to LoadOpenGLBackup within one RenderDrawData
        /// call; GL enum values are kept as ints and cast back on restore.
        /// </summary>
        private struct OpenGLBackup
        {
            public int LastActiveTexture { get; set; }
            public int LastProgram { get; set; }
            public int LastTexture { get; set; }
            public int LastSampler { get; set; }
            public int LastArrayBuffer { get; set; }
            public int LastVertexArray { get; set; }
            public int[] LastPolygonMode { get; set; }
            public int[] LastViewport { get; set; }
            public int[] LastScissorBox { get; set; }
            public int LastBlendSrcRgb { get; set; }
            public int LastBlendDstRgb { get; set; }
            public int LastBlendSrcAlpha { get; set; }
            public int LastBlendDstAlpha { get; set; }
            public int LastBlendEquationRgb { get; set; }
            public int LastBlendEquationAlpha { get; set; }
            public bool LastEnableBlend { get; set; }
            public bool LastEnableCullFace { get; set; }
            public bool LastEnableDepthTest { get; set; }
            public bool LastEnableScissorTest { get; set; }
        }
    }
}
