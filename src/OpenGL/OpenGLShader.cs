/*
 * Compiles and links a GL program from one source file that PreProcess splits into stages. Each
 * stage is compiled, checked and attached, then detached and deleted after linking, so only the
 * program object stays alive. Compile and link failures are logged, not thrown, so a broken shader
 * still yields an object. The uniform setters look their location up by name on every call.
 */
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using Akytos.Tools;
using Silk.NET.GLFW;
using Silk.NET.OpenGL;

namespace Akytos.OpenGL
{
    /// <summary>
    /// A program built from one GLSL file that holds both stages, each section opened by a line
    /// "#type vertex" or "#type fragment". The path is resolved like a texture's.
    /// </summary>
    internal class OpenGLShader : IShader
    {
        private readonly GL gl;
        private readonly uint rendererID;

        public OpenGLShader(string path)
        {
            this.Name = Path.GetFileNameWithoutExtension(path);
            this.gl = GL.GetApi(Glfw.GetApi().GetProcAddress);
            this.rendererID = this.gl.CreateProgram();

            var shaders = new List<uint>();
            foreach (var (type, source) in PreProcess(File.ReadAllText(FileUtils.GetExecutingPath(path))))
            {
                uint shader = this.gl.CreateShader(type);
                this.gl.ShaderSource(shader, source);
                this.gl.CompileShader(shader);
                this.gl.GetShader(shader, ShaderParameterName.CompileStatus, out var compiled);
                if (compiled == 0)
                    Debug.LogError("Shader {0} failed to compile:\n{1}", this.Name, this.gl.GetShaderInfoLog(shader));
                this.gl.AttachShader(this.rendererID, shader);
                shaders.Add(shader);
            }

            this.gl.LinkProgram(this.rendererID);
            this.gl.GetProgram(this.rendererID, ProgramPropertyARB.LinkStatus, out var linked);
            if (linked == 0)
                Debug.LogError("Shader {0} failed to link:\n{1}", this.Name, this.gl.GetProgramInfoLog(this.rendererID));

            // Deleting the stage objects after the link is allowed because the linked program
            // keeps the compiled code.
            foreach (uint shader in shaders)
            {
                this.gl.DetachShader(this.rendererID, shader);
                this.gl.DeleteShader(shader);
            }
        }

        public string Name { get; }

        public void Bind()
        {
            this.gl.UseProgram(this.rendererID);
        }

        public void Unbind()
        {
            this.gl.UseProgram(0);
        }

        /// <summary>
        /// Uploaded row by row as Math.ToFloatArray gives it, untransposed: GL reads the rows as
        /// columns, which turns System.Numerics' row-vector matrix into GL's column-vector one.
        /// </summary>
        public unsafe void SetMat4(string name, Matrix4x4 value)
        {
            // An unknown name gives location -1, which GL ignores on upload; the program must
            // already be bound, since this upload acts on the current program.
            int location = this.gl.GetUniformLocation(this.rendererID, name);
            fixed (float* data = value.ToFloatArray())
            {
                this.gl.UniformMatrix4(location, 1, false, data);
            }
        }

        public unsafe void SetIntArray(string name, int[] value)
        {
            int location = this.gl.GetUniformLocation(this.rendererID, name);
            fixed (int* data = value)
            {
                // The count is the array length, so the first value.Length entries of the uniform
                // array are written.
                this.gl.Uniform1(location, (uint) value.Length, data);
            }
        }

        private static IEnumerable<(ShaderType, string)> PreProcess(string source)
        {
            const string typeToken = "#type";
            // Text before the first token is skipped, and every #type token must be followed by a
            // newline, or endOfLine is -1 and Substring throws. For "#type vertex\nA\n#type
            // fragment\nB", the first pass yields "vertex" with "\nA\n" and the second yields
            // "fragment" with "\nB", running to the end.
            int position = source.IndexOf(typeToken);
            while (position != -1)
            {
                int endOfLine = source.IndexOf('\n', position);
                string type = source.Substring(position + typeToken.Length, endOfLine - position - typeToken.Length).Trim();
                int next = source.IndexOf(typeToken, endOfLine);
                string stage = next == -1 ? source[endOfLine..] : source[endOfLine..next];
                // Any type word other than "vertex" becomes a fragment stage.
                yield return (type == "vertex" ? ShaderType.VertexShader : ShaderType.FragmentShader, stage);
                position = next;
            }
        }
    }
}
