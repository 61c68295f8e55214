using System;
using System.Numerics;
using Akytos.Tools;

namespace Akytos;

public class OrtographicCamera : ICamera {
   private Vector3 position;
   private Matrix4x4 projectionMatrix;
   private float rotation;
   private Matrix4x4 viewMatrix;
      
   /// <summary>
   /// The view spans -aspect*zoom to aspect*zoom in x and -zoom to zoom in y; aspect 1.5 and zoom 2
   /// give x -3..3 and y -2..2.
   /// </summary>
   public OrtographicCamera(float aspectRatio, float zoomLevel = 1.0f) {
      this.ZoomLevel = zoomLevel;
      SetProjectionMatrix(-aspectRatio*zoomLevel, aspectRatio*zoomLevel, -zoomLevel, zoomLevel);
   }

   public float Rotation {
      get => rotation;
      set {
         rotation = value;
         RecalculateViewMatrix();
      }
   }

   public Vector3 Position {
      get => position;
      set {
         position = value;
         RecalculateViewMatrix();
      }
   }

   public float ZoomLevel { get; }
      
   public Matrix4x4 ViewProjectionMatrix { get; private set; }

   public void SetProjectionMatrix(float left, float right, float bottom, float top) {
      // Only depths between 0.01 and 100 stay inside the view volume.
      projectionMatrix = Matrix4x4.CreateOrthographicOffCenter(left, right, bottom, top, 0.01f, 100.0f);
      RecalculateViewMatrix();
   }

   public void SetProjectionMatrix(float aspectRatio, float zoomLevel) {
      SetProjectionMatrix(-aspectRatio*zoomLevel, aspectRatio*zoomLevel, -zoomLevel, zoomLevel);
   }

   /// <summary>
   /// Reuses the construction zoom, which has no setter.
   /// </summary>
   public void SetProjectionMatrix(float aspectRatio) {
      SetProjectionMatrix(aspectRatio, ZoomLevel);
   }

   /// <summary>
   /// The view matrix is the inverse of the camera's own transform, its Z rotation and then its
   /// translation (row vectors), so moving the camera right shifts the world left and a rotated
   /// camera turns the world about itself.
   /// </summary>
   private void RecalculateViewMatrix() {
      Matrix4x4 translation = Matrix4x4.CreateTranslation(Position);

      Matrix4x4 rotation = Matrix4x4.CreateRotationZ(Rotation.ToRadians());

      bool success = Matrix4x4.Invert(rotation * translation, out viewMatrix);
      if (!success) {
         Debug.LogError("An error occured while attempting to inverse transform to view matrix");
         // Throwing here leaves ViewProjectionMatrix at its previous value.
         throw new ArgumentException("An error occured while attempting to inverse transform to view matrix");
      }

      // With System.Numerics row vectors, the view applies first and the projection second.
      ViewProjectionMatrix = viewMatrix  * projectionMatrix;
   }
}
