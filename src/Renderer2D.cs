/*
 * Batches sprites into quads so that each batch needs one indexed draw. BeginScene binds the
 * texture shader with the camera matrix and empties the batch. Each DrawSprite appends four
 * transformed vertices and claims a texture slot, and EndScene uploads the vertices and draws
 * them. A batch is drawn early once it holds 10000 quads or all 32 texture slots are taken. The
 * index buffer and white texture are built once in the constructor and reused for every batch.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Numerics;
using Akytos.Tools;

namespace Akytos;

public class Renderer2D : IRenderer2D {
   /// <summary>
   /// Batch limits: 10000 quads, which means 40000 vertices and 60000 indices, plus 32 texture
   /// slots.
   /// </summary>
   private const int MaxQuads = 10000;
   private const int MaxVertices = MaxQuads * 4;
   private const int MaxIndices = MaxQuads * 6;
   private const int MaxTextureSlots = 32;

   private readonly IRenderApi renderApi;
   private readonly IAssetFactory assetFactory;
   private readonly VertexArray quadVertexArray;
   private readonly VertexBuffer quadVertexBuffer;
   private readonly Vector3[] quadVertexPositions;
   private readonly List<QuadVertex> quadVertices;
   private readonly IShader textureShader;
   /// <summary>
   /// Textures bound for the current batch. Slot 0 always holds the 1x1 white texture, and slots
   /// from 1 up to textureSlotIndex are filled as sprites need them.
   /// </summary>
   private readonly Texture2D[] textureSlots;

   /// <summary>
   /// Six indices for each quad added to this batch. When it is zero, EndScene draws nothing.
   /// </summary>
   private int quadIndexCount;
   private int textureSlotIndex;

   public unsafe Renderer2D(IRenderApi renderApi, IAssetFactory assetFactory) {
      this.assetFactory = assetFactory;
      this.renderApi = renderApi;
      this.quadVertexArray = assetFactory.CreateVertexArray();

      BufferLayout layout = new(new BufferElement[] {
         new(ShaderDataType.Float3, "a_Position"),
         new(ShaderDataType.Float4, "a_Color"),
         new(ShaderDataType.Float2, "a_TexCoord"),
         new(ShaderDataType.Float, "a_TexIndex")
      }.ToList());

      // Sized for a full batch, MaxVertices times sizeof(QuadVertex). It is allocated once and
      // refilled through SetData at each flush.
      this.quadVertexBuffer = assetFactory.CreateVertexBuffer(MaxVertices * sizeof(QuadVertex), layout);

      this.quadVertexArray.AddVertexBuffer(this.quadVertexBuffer);

      this.quadVertexArray.IndexBuffer = this.CreateIndexBuffer();

      this.quadVertices = new List<QuadVertex>(MaxVertices);

      this.textureShader = CreateTextureShader();

      this.textureSlots = new Texture2D[MaxTextureSlots];

      // Set First slot to white (texture-less quad rendering)
      this.textureSlots[0] = CreateWhiteTexture();

      // Prepare default quad vertex positions
      this.quadVertexPositions = CreateQuadVertexPositions();
   }

   /// <summary>
   /// The counts build up across scenes, and only ResetStats starts them again from zero.
   /// </summary>
   public RenderStatistics Statistics { get; private set; } = new();

   public void BeginScene(ICamera camera) {
      this.textureShader.Bind();
      this.textureShader.SetMat4("u_ViewProjection", camera.ViewProjectionMatrix);

      this.quadIndexCount = 0;
      this.quadVertices.Clear();
      this.textureSlotIndex = 1; // 0 is reserved for white quad
   }

   public void ResetStats() {
      Statistics = new RenderStatistics();
   }

   public void DrawSprite(Sprite sprite, Color color, Transform2DComponent transform,
      SpriteRenderSettings additionalSettings) {
      // A full batch of 10000 quads is drawn and emptied before this quad is added.
      if (quadIndexCount >= MaxIndices) FlushAndReset();

      Transform2DComponent modifiedTransform = new(transform);

      Rectangle bounds = sprite.Bounds;
      Texture2D texture = sprite.Texture;

      // Defaults for an untextured quad, one per corner in the order of quadVertexPositions:
      // top-left, bottom-left, bottom-right, top-right.
      Vector2[] texCoords = {
         new(0.0f, 0.0f),
         new(0.0f, 1.0f),
         new(1.0f, 1.0f),
         new(1.0f, 0.0f)
      };
      Vector2 quadSize = Vector2.One;
      // Slot 0 selects the white texture, so a sprite without a texture draws in its plain color.
      float textureIndex = 0;
      if (texture != null) {
         //Search for already existing texture
         for (int i = 1; i < textureSlotIndex; i++)
            if (textureSlots[i] == texture) {
               textureIndex = i;
               break;
            }

         //When texture not found add to slot list
         if (textureIndex == 0) {
            // A texture not yet in this batch takes the next free slot; with every slot taken the
            // batch is flushed first.
            if (textureSlotIndex >= MaxTextureSlots) FlushAndReset();
            textureIndex = textureSlotIndex;
            textureSlots[textureSlotIndex] = texture;
            textureSlotIndex++;
         }

         //Texture Coords
         texCoords = new[] {
            new Vector2((float)bounds.X / sprite.Texture.Width, (float)bounds.Y / sprite.Texture.Height),
            new Vector2((float)bounds.X / sprite.Texture.Width, (float)(bounds.Y + bounds.Height) / sprite.Texture.Height),
            new Vector2((float)(bounds.X + bounds.Width) / sprite.Texture.Width,
               (float)(bounds.Y + bounds.Height) / sprite.Texture.Height),
            new Vector2((float)(bounds.X + bounds.Width) / sprite.Texture.Width, (float)bounds.Y / sprite.Texture.Height)
         };
         // World size is pixels divided by PixelsPerUnit, so a 16x16 sprite at the default of 32
         // becomes a 0.5 by 0.5 quad.
         quadSize *= new Vector2((float)sprite.Width / texture.PixelsPerUnit, (float)sprite.Height / texture.PixelsPerUnit);
      }
      int flipX = additionalSettings.FlipX ? -1 : 1;
      int flipY = additionalSettings.FlipY ? -1 : 1;
      // A negative scale mirrors the quad about its center, so FlipX and FlipY need no change to
      // the texture coordinates.
      quadSize *= new Vector2(flipX, flipY);
      modifiedTransform.Scale *= quadSize;

      for (int i = 0; i < 4; i++) {
         quadVertices.Add(CreateQuadVertex(i, modifiedTransform, color, textureIndex, texCoords));
      }

      this.quadIndexCount += 6;
      this.Statistics.QuadCount++;
   }

   /// <summary>
   /// Uploads the batch's vertices to the quad vertex buffer and draws them; an empty batch draws
   /// nothing.
   /// </summary>
   public unsafe void EndScene() {
      if (this.quadIndexCount == 0) return;

      // Flattens each vertex into 10 floats in layout order, 40 bytes per vertex, which matches
      // the layout's stride.
      float[] vertices = this.quadVertices.ToArray().ToFloatArray();
      fixed (float* data = vertices) {
         this.quadVertexBuffer.SetData(data, vertices.Length * sizeof(float));
      }

      this.Flush();
   }

   private void Flush() {
      // Binds every slot from 0 to the last used one to the texture unit of the same number, which
      // matches the sampler array set on the shader.
      for (int i = 0; i < this.textureSlotIndex; i++) textureSlots[i].Bind(i);
      this.quadVertexArray.Bind();
      renderApi.DrawIndexed(this.quadVertexArray, this.quadIndexCount);
      Statistics.DrawCalls++;
   }

   /// <summary>
   /// Draws the current batch and starts an empty one with the same view-projection. Slot 0 keeps
   /// the white texture.
   /// </summary>
   private void FlushAndReset() {
      EndScene();
      this.quadIndexCount = 0;
      this.quadVertices.Clear();
      this.textureSlotIndex = 1;
   }

   private IndexBuffer CreateIndexBuffer() {
      uint[] quadIndices = new uint[MaxIndices];

      uint offset = 0;
      // Quad n uses vertices 4n to 4n+3, split into triangles (0, 1, 3) and (3, 1, 2): top-left,
      // bottom-left, top-right, then top-right, bottom-left, bottom-right. Quad 1 gets 4, 5, 7, 7,
      // 5, 6.
      for (uint i = 0; i < MaxIndices; i += 6) {
         quadIndices[i] = offset;
         quadIndices[i + 1] = offset + 1;
         quadIndices[i + 2] = offset + 3;

         quadIndices[i + 3] = offset + 3;
         quadIndices[i + 4] = offset + 1;
         quadIndices[i + 5] = offset + 2;

         offset += 4;
      }

      return this.assetFactory.CreateIndexBuffer(quadIndices, quadIndices.Length);
   }

   private Texture2D CreateWhiteTexture() {
      Texture2D white = this.assetFactory.CreateTexture2D("white", 1, 1);
      white.SetData(0xffffffff, sizeof(uint));
      return white;
   }

   private IShader CreateTextureShader() {
      int[] samplers = new int[MaxTextureSlots];
      // Sampler i reads texture unit i, so the TextureIndex stored in a vertex picks the texture
      // in that slot.
      for (int i = 0; i < MaxTextureSlots; i++) samplers[i] = i;

      IShader shader = assetFactory.CreateShader("assets/shaders/Shader.glsl");
      shader.Bind();
      shader.SetIntArray("u_Textures", samplers);
      return shader;
   }

   private Vector3[] CreateQuadVertexPositions() {
      // A unit square centered on the origin at z 1, with corners in the order the texture
      // coordinates and index pattern expect.
      return new[] {
         new Vector3(-0.5f, 0.5f, 1.0f),
         new Vector3(-0.5f, -0.5f, 1.0f),
         new Vector3(0.5f, -0.5f, 1.0f),
         new Vector3(0.5f, 0.5f, 1.0f)
      };
   }

   /// <summary>
   /// The transform parameter is a Matrix4x4, so the Transform2DComponent that DrawSprite passes is
   /// converted to one before it moves each corner.
   /// </summary>
   private QuadVertex CreateQuadVertex(int index, Matrix4x4 transform, Color color, float textureIndex,
      Vector2[] texCoords) {
      return new QuadVertex {
         Position = Vector3.Transform(quadVertexPositions[index], transform),
         Color = color,
         TexCoord = texCoords[index],
         TextureIndex = textureIndex
      };
   }
}

/// <summary>
/// One vertex before flattening. ToFloatArray writes its members in this order.
/// </summary>
internal struct QuadVertex {
   public Vector3 Position { get; set; }
   public Color Color { get; set; }
   public Vector2 TexCoord { get; set; }
   public float TextureIndex { get; set; }
}

public class RenderStatistics {
   public int DrawCalls { get; set; }
   public int QuadCount { get; set; }

   /// <summary>
   /// Derived from the quad count, so 3 quads count as 12 vertices and 18 indices.
   /// </summary>
   public int TotalVertexCount => QuadCount * 4;
   public int TotalIndexCount => QuadCount * 6;
}
