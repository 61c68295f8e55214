/*
 * Base for GPU textures with a name and a size. Equality and hashing use only the texture ID, so
 * two objects with the same ID are equal. Equals(object) also requires the same runtime type,
 * while == and != do not, and two null references compare equal.
 */
namespace Akytos;

public abstract class Texture {
   protected uint textureID;

   public Texture(string name) {
      Name = name;
   }

   public string Name { get; set; }
   public int Width { get; protected set; }
   public int Height { get; protected set; }

   public abstract void Bind(int slot = 0);
   public abstract void SetData(uint data, int size);

   protected bool Equals(Texture other) {
      return textureID == other.textureID;
   }

   public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      if (obj.GetType() != GetType()) return false;
      return Equals((Texture)obj);
   }

   public override int GetHashCode() {
      return (int)this.textureID;
   }

   public static bool operator ==(Texture left, Texture right) {
      return left?.textureID == right?.textureID;
   }

   public static bool operator !=(Texture left, Texture right) {
      return !(left?.textureID == right?.textureID);
   }
}
