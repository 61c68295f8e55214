/*
 * Keeps layers in one ordered list, split by an insertion index. Ordinary layers are inserted
 * before that index and overlays are appended after it, so enumeration yields all layers before
 * any overlay. A push adds the layer and then calls OnAttach, and a pop removes it and then calls
 * OnDetach. The generic push overloads get a new instance from the service factory, and the
 * generic pop overloads find an existing one by type.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Akytos.Tools;
using LightInject;

namespace Akytos;

internal class LayerStack : ILayerStack, IEnumerable<ILayer> {
   private readonly IServiceFactory serviceFactory;
   private readonly List<ILayer> layers = new();
   /// <summary>
   /// Count of ordinary layers, and also the index where the next one is inserted. Pushing A, B,
   /// overlay O, then C gives the list A, B, C, O with this at 3.
   /// </summary>
   private int iterator;

   public LayerStack(IServiceFactory serviceFactory) {
      this.serviceFactory = serviceFactory;
   }

   public IEnumerator<ILayer> GetEnumerator() {
      return layers.GetEnumerator();
   }

   IEnumerator IEnumerable.GetEnumerator() {
      return layers.GetEnumerator();
   }

   public void PushLayer(ILayer layer) {
      Debug.Log($"Attached layer {layer.Name}.");
      layers.Insert(iterator, layer);
      iterator++;
      layer.OnAttach();
   }

   public void PushLayer<T>() where T : ILayer {
      T layer = serviceFactory.GetInstance<T>();
      PushLayer(layer);
   }

   public void PushOverlay(ILayer overlay) {
      Debug.Log($"Attached overlay {overlay.Name}.");
      layers.Add(overlay);
      overlay.OnAttach();
   }

   public void PushOverlay<T>() where T : ILayer {
      T overlay = serviceFactory.GetInstance<T>();
      PushOverlay(overlay);
   }

   public void PopLayer(ILayer layer) {
      Debug.Log($"Detached layer {layer.Name}.");
      layers.Remove(layer);
      iterator--;
      layer.OnDetach();
   }

   public void PopLayer<T>() where T : ILayer {
      // Matches the exact runtime type only, so a subclass of T is not found.
      ILayer layer = layers.FirstOrDefault(l => l.GetType() == typeof(T));
      PopLayer(layer);
   }

   public void PopOverlay(ILayer overlay) {
      Debug.Log($"Detached overlay {overlay.Name}.");
      layers.Remove(overlay);
      overlay.OnDetach();
   }

   public void PopOverlay<T>() where T : ILayer {
      ILayer overlay = layers.FirstOrDefault(l => l.GetType() == typeof(T));
      PopOverlay(overlay);
   }

   internal void Clear() {
      foreach (ILayer layer in layers) layer.OnDetach();
      layers.Clear();
      iterator = 0;
   }
}
