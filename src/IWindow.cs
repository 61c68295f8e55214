/*
 * Window contract used by the application: size, clock, native handle, per-frame update and an
 * event callback.
 */
using System;
using System.Numerics;

using Akytos.Events;

namespace Akytos
{
    public interface IWindow : IDisposable
    {
        string Title { get; }
        uint Width { get; }
        uint Height { get; }
        float Time { get; }
        unsafe void* Handle { get; }
        
        void OnUpdate();

        /// <summary>
        /// Width is cast to float first, so 1280 by 720 gives 1.777… and not integer 1.
        /// </summary>
        public float AspectRatio => (float)Width / Height;

        public Vector2 Size => new(Width, Height);
        
        internal void SetEventCallback(OnEvent callback);
    }
}
