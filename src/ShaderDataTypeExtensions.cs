/*
 * Gives the byte size of each shader data type: four bytes per float or int component, and one
 * byte for Bool.
 */
namespace Akytos;

public static class ShaderDataTypeExtensions {
   public static int GetSize(this ShaderDataType type) {
      switch (type) {
         case ShaderDataType.Float: return 1 * 4;
         case ShaderDataType.Float2: return 2 * 4;
         case ShaderDataType.Float3: return 3 * 4;
         case ShaderDataType.Float4: return 4 * 4;
         case ShaderDataType.Mat3: return 3 * 3 * 4;
         case ShaderDataType.Mat4: return 4 * 4 * 4;
         case ShaderDataType.Int: return 1 * 4;
         case ShaderDataType.Int2: return 2 * 4;
         case ShaderDataType.Int3: return 3 * 4;
         case ShaderDataType.Int4: return 4 * 4;
         case ShaderDataType.Bool: return 1 * 1;
      }

      // Any type not listed gives -1, and BufferLayout adds that value into offsets and stride.
      return -1;
   }
}
