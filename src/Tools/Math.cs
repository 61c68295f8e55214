/*
 * Extension helpers that flatten vertices and matrices into float arrays for upload, and convert
 * between degrees and radians.
 */
using System;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace Akytos.Tools;

public static class Math {
   internal static float[] ToFloatArray(this QuadVertex[] quadVertices) {
      // Ten floats per vertex: three for position, four for color, two for texture coordinates and
      // one for the texture index, matching the Renderer2D layout.
      float[] floatArray = new float[quadVertices.Length * 10];

      for (int i = 0; i < quadVertices.Length; i++) {
         int offset = i * 10;

         floatArray[offset] = quadVertices[i].Position.X;
         floatArray[offset + 1] = quadVertices[i].Position.Y;
         floatArray[offset + 2] = quadVertices[i].Position.Z;
         floatArray[offset + 3] = quadVertices[i].Color.R;
         floatArray[offset + 4] = quadVertices[i].Color.G;
         floatArray[offset + 5] = quadVertices[i].Color.B;
         floatArray[offset + 6] = quadVertices[i].Color.A;
         floatArray[offset + 7] = quadVertices[i].TexCoord.X;
         floatArray[offset + 8] = quadVertices[i].TexCoord.Y;
         floatArray[offset + 9] = quadVertices[i].TextureIndex;
      }

      return floatArray;
   }

   public static float[] ToFloatArray(this Matrix4x4 m) {
      // Row by row, with M11 through M14 first.
      return new[] {
            m.M11, m.M12, m.M13, m.M14,
            m.M21, m.M22, m.M23, m.M24,
            m.M31, m.M32, m.M33, m.M34,
            m.M41, m.M42, m.M43, m.M44
         };
   }

   public static float ToRadians(this float value) {
      // For example, 180 gives pi and 90 gives about 1.5708. ToDegrees is the inverse.
      return MathF.PI / 180 * value;
   }

   public static float ToDegrees(this float value) {
      return value / (MathF.PI / 180);
   }
}
